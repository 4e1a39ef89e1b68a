// Written for the build: the screen the load-scheme window shows (LoadSchemeViewModel.CurrentScreen).
namespace TORVOVO.Common.Components.Schemes
{
    public enum LoadSchemeScreen
    {
        Recent,
        Search
    }
}
