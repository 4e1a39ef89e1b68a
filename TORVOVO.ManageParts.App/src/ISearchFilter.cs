// Written for the build: what PartsCollection holds as its filter (SearchFilter<T> implements it).
namespace TORVOVO.ManageParts.App
{
    public interface ISearchFilter
    {
        void Reset();
    }
}
