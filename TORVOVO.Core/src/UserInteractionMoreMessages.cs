// Written for the build: two more message boxes of IUserInteractionService that the network-printers app
// shows: a plain information message, and an error with its details below it.
using System;
using System.Windows;
using TORVOVO.Core.Services;

namespace TORVOVO.Core
{
    public static class UserInteractionMoreMessages
    {
        public static void ShowMessage(this IUserInteractionService service, string message)
        {
            service.ShowMessage(message, null, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowErrorWithMoreDetails(this IUserInteractionService service, string message, string moreDetails)
        {
            service.ShowError(string.IsNullOrEmpty(moreDetails) ? message : message + Environment.NewLine + Environment.NewLine + moreDetails);
        }
    }
}
