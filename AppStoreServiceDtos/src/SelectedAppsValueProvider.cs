/*
 * Groups a shell flag with selected app, suite and layout pack id arrays, without data contract
 * attributes.
 */
namespace AppStoreServiceDtos
{
    public class SelectedAppsValueProvider
    {
        public bool IncludeShell { get; set; }

        public int[] SelectedAppIds { get; set; }

        public int[] SelectedSuiteIds { get; set; }

        public int[] SelectedLayoutPackIds { get; set; }
    }
}
