// Written for the build: the update dialog that UpdatePrinter shows. It reports the chosen mode (firmware or
// label library), the chosen process and, for a download kept on disk or an install from a file, the path.
// Closing it without a choice aborts the update.
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Presentation;

namespace TORVOVO.NetworkPrinters.App
{
    public partial class UpdateDialog : UserControl, IModalDialogContent
    {
        private readonly string _firmwareText;
        private readonly string _labelLibraryText;
        private readonly bool _updateAvailableFirmware;
        private readonly bool _updateAvailableLabelLibrary;
        private readonly bool _canReachPrinter;

        public UpdateDialog(bool isFirmwareMode,
                            string firmwareText,
                            string labelLibraryText,
                            bool updateAvailableFirmware,
                            bool updateAvailableLabelLibrary,
                            bool connectionFailure,
                            bool isOnline,
                            bool onlySupportsLabelLibraryUpgrade,
                            bool onlySupportsFirmwareUpgrade,
                            bool offerTwoDownloads,
                            string primaryDownloadText,
                            string secondaryDownloadText)
        {
            InitializeComponent();

            _firmwareText = firmwareText;
            _labelLibraryText = labelLibraryText;
            _updateAvailableFirmware = updateAvailableFirmware;
            _updateAvailableLabelLibrary = updateAvailableLabelLibrary;
            _canReachPrinter = isOnline && !connectionFailure;

            FirmwareRadioButton.IsEnabled = !onlySupportsLabelLibraryUpgrade;
            LabelLibraryRadioButton.IsEnabled = !onlySupportsFirmwareUpgrade;

            DownloadOnlyButton.Content = primaryDownloadText ?? Properties.Resources.Update_ButtonDownloadOnly;
            if (offerTwoDownloads)
            {
                DownloadVariantButton.Content = secondaryDownloadText;
                DownloadVariantButton.Visibility = Visibility.Visible;
            }

            if (isFirmwareMode)
                FirmwareRadioButton.IsChecked = true;
            else
                LabelLibraryRadioButton.IsChecked = true;
        }

        public IModalDialog Dialog { get; set; }

        public bool IsFirmwareMode { get; private set; }

        /// <summary>The folder a download is kept in, or the update file to install; null for a download that is installed at once.</summary>
        public string FileDownloadPath { get; private set; }

        public UpdateProcessResult UpdateProcessResult { get; private set; } = UpdateProcessResult.AbortUpdateDialog;

        public UpdateProcessResult UpdateProcessStartedResult { get; private set; } = UpdateProcessResult.AbortUpdateDialog;

        public void FirmwareMode(object sender, RoutedEventArgs e)
        {
            IsFirmwareMode = true;
            if (FirmwareRadioButton.IsChecked != true)
                FirmwareRadioButton.IsChecked = true;
            ShowMode(_firmwareText, _updateAvailableFirmware);
        }

        private void LabelLibraryMode(object sender, RoutedEventArgs e)
        {
            IsFirmwareMode = false;
            ShowMode(_labelLibraryText, _updateAvailableLabelLibrary);
        }

        private void ShowMode(string fileTypeText, bool updateAvailable)
        {
            FileTypeTextBlock.Text = fileTypeText;
            StatusTextBlock.Text = !_canReachPrinter ? Properties.Resources.TestConnection_Failure
                : updateAvailable ? "An update is available." : "The printer is up to date.";
            DownloadAndInstallButton.IsEnabled = _canReachPrinter && updateAvailable;
            InstallFromFileButton.IsEnabled = _canReachPrinter;
        }

        private void OnDownloadAndInstallClick(object sender, RoutedEventArgs e)
        {
            Finish(UpdateProcessResult.DownloadAndProgram, null);
        }

        private void OnDownloadOnlyClick(object sender, RoutedEventArgs e)
        {
            var folder = PickFolder();
            if (folder != null)
                Finish(UpdateProcessResult.DownloadAndSave, folder);
        }

        private void OnDownloadVariantClick(object sender, RoutedEventArgs e)
        {
            var folder = PickFolder();
            if (folder != null)
                Finish(UpdateProcessResult.DownloadAndSaveVariant, folder);
        }

        private void OnInstallFromFileClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog { CheckFileExists = true };
            if (openFileDialog.ShowDialog() == true)
                Finish(UpdateProcessResult.UseSavedDownloadAndProgram, openFileDialog.FileName);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Finish(UpdateProcessResult.AbortUpdateDialog, null);
        }

        private static string PickFolder()
        {
            using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                return folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? folderDialog.SelectedPath : null;
            }
        }

        private void Finish(UpdateProcessResult result, string path)
        {
            UpdateProcessResult = result;
            UpdateProcessStartedResult = result;
            FileDownloadPath = path;
            Dialog?.Close();
        }
    }
}
