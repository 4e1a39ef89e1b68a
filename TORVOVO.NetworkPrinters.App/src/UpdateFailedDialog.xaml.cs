// Written for the build: the dialog shown when a firmware or label-library download or install fails.
// Closing it any other way than Retry counts as Cancel.
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Presentation;

namespace TORVOVO.NetworkPrinters.App
{
    public partial class UpdateFailedDialog : UserControl, IModalDialogContent
    {
        public UpdateFailedDialog()
        {
            InitializeComponent();
        }

        public IModalDialog Dialog { get; set; }

        public UpdateDialogFailedResult UpdateDialogFailedResult { get; private set; } = UpdateDialogFailedResult.Cancel;

        public void SetButtonsText(string cancelText, string retryText)
        {
            CancelButton.Content = cancelText;
            RetryButton.Content = retryText;
        }

        public void SetTextBlockAProblemOccuredDescription(string text)
        {
            TextBlockAProblemOccuredDescription.Text = text;
        }

        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            UpdateDialogFailedResult = UpdateDialogFailedResult.Retry;
            Dialog?.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            UpdateDialogFailedResult = UpdateDialogFailedResult.Cancel;
            Dialog?.Close();
        }
    }
}
