// Written for the build: the content of a message box that the apps hand to the user interaction
// service (IUserInteractionService.Show), which hosts it in its modal window under a title.
using System.Windows;
using TORVOVO.Core.Services;

namespace TORVOVO.Presentation.Controls
{
    /// <summary>
    /// A message with its buttons and icon, shown in a modal host.
    /// </summary>
    public class MessageViewModel : IHostableContent
    {
        public MessageViewModel(string message, MessageBoxButton buttons, MessageBoxImage image, IUserInteractionService userInteraction = null)
        {
            Message = message;
            Buttons = buttons;
            Image = image;
            UserInteraction = userInteraction;
        }

        public string Message { get; private set; }

        public MessageBoxButton Buttons { get; private set; }

        public MessageBoxImage Image { get; private set; }

        /// <summary>
        /// The service that shows this message, when the caller names one.
        /// </summary>
        public IUserInteractionService UserInteraction { get; private set; }

        public IModalContentHost Host { get; set; }
    }
}
