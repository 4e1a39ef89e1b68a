// Written for the build: lets the custom-app navigation read and restore the workspace's tabs by
// index and reach the editor that each tab holds (the tab's content).
using System.Collections.Generic;
using System.Linq;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components.CustomApp
{
    public static class WorkspaceServiceExtensions
    {
        public static T GetItemEditor<T>(this WorkspaceItem item) where T : class
        {
            return item?.Content as T;
        }

        public static T GetSelectedEditor<T>(this IWorkspaceService service) where T : class
        {
            return service.SelectedItem.GetItemEditor<T>();
        }

        public static IEnumerable<T> Editors<T>(this IWorkspaceService service) where T : class
        {
            return service.Items.Select(item => item.GetItemEditor<T>()).Where(editor => editor != null);
        }

        /// <summary>The index of the selected tab, -1 when none is selected.</summary>
        public static int GetSelectedIndex(this IWorkspaceService service)
        {
            return service.Items.ToList().IndexOf(service.SelectedItem);
        }

        /// <summary>Selects the tab at the index; an index outside the tabs leaves the selection.</summary>
        public static void SetSelectedIndex(this IWorkspaceService service, int index)
        {
            var items = service.Items.ToList();
            if (index >= 0 && index < items.Count)
            {
                service.SelectedItem = items[index];
            }
        }
    }
}
