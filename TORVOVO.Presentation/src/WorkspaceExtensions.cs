/*
 * Checks whether a service already holds the content, comparing Content by reference; a null
 * service throws ArgumentNullException.
 */
using System;
using System.Linq;

namespace TORVOVO.Presentation;

public static class WorkspaceExtensions
{
    public static bool IsOpened(this IWorkspaceService service, IWorkspaceContent content)
    {
        if (service == null)
            throw new ArgumentNullException("service");

        return service.Items.Any(i => i.Content == content);
    }
}
