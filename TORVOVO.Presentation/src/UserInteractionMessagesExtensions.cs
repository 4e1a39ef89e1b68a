// Written for the build: the name under which some callers reach the message boxes of
// IUserInteractionService (TORVOVO.Core.UserInteractionMessages), called as plain static methods.
using TORVOVO.Core;
using TORVOVO.Core.Services;

namespace TORVOVO.Presentation
{
    public static class UserInteractionMessagesExtensions
    {
        public static bool ShowYesNoQuestion(IUserInteractionService service, string message, string title)
        {
            return service.ShowYesNoQuestion(message, title);
        }
    }
}
