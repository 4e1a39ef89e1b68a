// Written for the build: the import that a parts list hands on (ImportViewModel implements it).
namespace TORVOVO.ManageParts.App
{
    public interface IDataImporter
    {
        void Refresh();
    }
}
