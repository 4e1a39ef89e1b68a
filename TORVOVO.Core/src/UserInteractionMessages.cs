// Written for the build: the message boxes that the apps and the common components show through
// their IUserInteractionService (errors, warnings, questions), as a plain message box owned by
// the active window, under the given title or else the main window's.
using System.Linq;
using System.Windows;
using TORVOVO.Core.Services;

namespace TORVOVO.Core
{
    public static class UserInteractionMessages
    {
        public static void ShowError(this IUserInteractionService service, string message, string title = null)
        {
            Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowWarning(this IUserInteractionService service, string message, string title = null)
        {
            Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>OK gives true, Cancel false, closing the box null.</summary>
        public static bool? ShowWarningWithResult(this IUserInteractionService service, string message, string title = null)
        {
            switch (Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Warning))
            {
                case MessageBoxResult.OK:
                    return true;
                case MessageBoxResult.Cancel:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>Anything but Yes, closing the box included, counts as No.</summary>
        public static bool ShowYesNoQuestion(this IUserInteractionService service, string message, string title = null)
        {
            return Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>Yes gives true, No false, Cancel or closing the box null.</summary>
        public static bool? ShowQuestion(this IUserInteractionService service, string message, string title = null)
        {
            switch (Show(message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                    return false;
                default:
                    return null;
            }
        }

        public static MessageBoxResult ShowMessage(this IUserInteractionService service, string message, string title, MessageBoxButton buttons, MessageBoxImage image = MessageBoxImage.None)
        {
            return Show(message, title, buttons, image);
        }

        private static MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        {
            Window owner = System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? System.Windows.Application.Current?.MainWindow;
            string caption = title ?? System.Windows.Application.Current?.MainWindow?.Title ?? string.Empty;
            return owner != null
                ? MessageBox.Show(owner, message, caption, buttons, image)
                : MessageBox.Show(message, caption, buttons, image);
        }
    }
}
