/*
 * Suggests workspace item names that no open item already uses, by numbering a resource pattern or
 * a given prefix with one static counter shared by both overloads.
 */
using TORVOVO.Common.Components.Properties;
using TORVOVO.Presentation;
using System.Linq;

namespace TORVOVO.Common.Components
{
    public static class GeneratingNewLabelName
    {
        /// <summary>
        /// Process-wide and never reset; both overloads advance it, so numbers keep rising across
        /// calls and across both name styles.
        /// </summary>
        static int _nextTabIndex = 1;

        public static string Generate(IWorkspaceService workspaceService, bool isTemplate = false)
        {
            string suggestedName;
            do
            {
                // Automatically create a unique tab name.
                suggestedName = isTemplate
                   ? string.Format(Resources.NewPage_NewTemplateFile, _nextTabIndex)
                   : string.Format(Resources.CustomAppControl_NewLabelDefaultName, _nextTabIndex);
                _nextTabIndex++;
            } while (workspaceService.Items.FirstOrDefault(t => t.Name == suggestedName) != null);

            return suggestedName;
        }
        /// <summary>
        /// Example: with the counter at 1 and an item named "Report 1", nameCore "Report" yields
        /// "Report 2" and leaves the counter at 3.
        /// </summary>
        public static string Generate(IWorkspaceService workspaceService, string nameCore)
        {
            string suggestedName;
            do
            {
                // Automatically create a unique tab name.
               suggestedName = $"{nameCore} {_nextTabIndex}";
                _nextTabIndex++;
            } while (workspaceService.Items.FirstOrDefault(t => t.Name == suggestedName) != null);

            return suggestedName;
        }



    }
}
