/*
 * Fetches the user interaction service from the global locator; the Control overload ignores its
 * argument, and Current is null until a provider is set.
 */
using System.Windows.Controls;
using TORVOVO.Core.Services;

namespace TORVOVO.Core
{
    public static class UserInteractionServiceExtension
    {
        public static IUserInteractionService GetUiService(this Control control)
        {
            return BWServiceLocator.Current.GetUserInteractionService();
        }

        public static IUserInteractionService GetUiService()
        {
            return BWServiceLocator.Current.GetUserInteractionService();
        }
    }
}
