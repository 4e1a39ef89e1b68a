/*
 * Submits the feedback held by the control's view model, then closes the surrounding window and
 * shows a thank-you message. The submit call runs inside the scope returned by
 * WaitStateManager.StartWaitState. It blocks until the HTTP post finishes or fails.
 */
using System.Windows;
using System.Windows.Controls;

using TORVOVO.Common;
using TORVOVO.Core;
using TORVOVO.Presentation;

using TORVOVO.Shell.Dialogs.FeedbackDialog;
using TORVOVO.Shell.Properties;

namespace TORVOVO.Shell.Dialogs.FeedbackDialog
{
    /// <summary>
    /// Interaction logic for ReviewControl.xaml
    /// </summary>
    public partial class ReviewControl : UserControl
    {
        public ReviewControl()
        {
            InitializeComponent();
        }

        private void OnSubmitReviewClicked(object sender, RoutedEventArgs e)
        {
            using (WaitStateManager.StartWaitState())
            {
                if (this.DataContext is FeedbackDialogViewModel viewModel)
                {
                    viewModel.OnSubmitReviewProcess();
                }
            }

            // Close the parent window (Feedback Control window).
            var parentWindow = Window.GetWindow(this);
            // The window closes and the thank-you box appears whether or not anything was posted,
            // and even when DataContext is not a FeedbackDialogViewModel.
            parentWindow.Close();

            // Finally, display the thank you message 
            var service = new MessageService(Properties.Resources.MainShell_CustomerFeedbackDialogTitleLowerCase);

            service.Show(null, Properties.Resources.MainShell_CustomerFeedbackThankYou, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus in the review box as soon as the control loads.
            ReviewTextbox.Focus();
        }
    }
}
