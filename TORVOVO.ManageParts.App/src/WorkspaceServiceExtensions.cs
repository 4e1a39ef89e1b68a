// Written for the build: the workspace look-ups that the app calls on IWorkspaceService.
using System;
using System.Linq;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App
{
    public static class WorkspaceServiceExtensions
    {
        public static WorkspaceItem GetSelectedWorkspace(this IWorkspaceService service)
        {
            return service.SelectedItem;
        }

        /// <summary>Whether a part editor tab holds the part; with select set, that tab is selected.</summary>
        public static bool LabelFileOpenInWorkspace(this IWorkspaceService service, Guid partId, bool select)
        {
            var item = service.Items.FirstOrDefault(i => i.Content is LabelEditor editor && editor.Id == partId);
            if (item != null && select)
            {
                service.SelectedItem = item;
            }
            return item != null;
        }
    }
}
