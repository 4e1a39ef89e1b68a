// Written for the build: the preview pane of Manage Files (label picture, keywords and category edit,
// batch print of the file).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PrintEngine.LabelPartsDB;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// Shows one file's label and lets the user edit its keywords and category; closing raises
    /// ClosePreviewFileEvent with the edits (or Canceled), which the main control saves.
    /// </summary>
    public partial class PreviewFileControl : UserControl
    {
        public const string BATCH_PRINT_APP_NAME = "BatchPrint";

        public static readonly RoutedEvent ClosePreviewFileEvent = EventManager.RegisterRoutedEvent(
            "ClosePreviewFile", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PreviewFileControl));

        private LabelFileEntry _fileEntry;
        private PartsDatabase _partsDatabase;

        public PreviewFileControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the parts database that the previews draw the labels on (the application builds it
        /// from the shared parts folder given here).
        /// </summary>
        public void InitializeControl(string sharedPartsComponentPath)
        {
            _partsDatabase = BWServiceLocator.Current.GetPartsDatabase();
        }

        /// <summary>Shows the batch print action for the local label files it can take.</summary>
        public void InitializeBatchPrint(FileMetadataManager fileMetadataManager)
        {
            CheckBatchPrintOptions();
        }

        /// <summary>The batch print action shows only while the batch print application is installed.</summary>
        public void CheckBatchPrintOptions()
        {
            BatchPrintControl.Visibility = IsBatchPrintInstalled() ? Visibility.Visible : Visibility.Collapsed;
        }

        public void RefreshCategories(IEnumerable<string> categories)
        {
            CategoryComboBox.ItemsSource = categories?.ToList();
        }

        public void SetLabelFileEntryForPreview(LabelFileEntry fileEntry)
        {
            _fileEntry = fileEntry;
            var metadata = fileEntry.FileMetadata;
            FileNameText.Text = metadata.FileName;
            KeywordsTextBox.Text = metadata.Keywords;
            CategoryComboBox.Text = metadata.Category;
            BatchPrintControl.IsEnabled = !(metadata is CloudFileMetadata);

            if (metadata is CloudFileMetadata)
            {
                PreviewControl.DisplayCloudStream(metadata, _partsDatabase);
            }
            else
            {
                PreviewControl.DisplayFile(metadata.FilePath, _partsDatabase);
            }
        }

        public void ClearLabelFileEntryForPreview()
        {
            _fileEntry = null;
            FileNameText.Text = string.Empty;
            KeywordsTextBox.Text = string.Empty;
            CategoryComboBox.Text = string.Empty;
            PreviewControl.ClearLayout();
        }

        internal static bool IsBatchPrintInstalled()
        {
            var properties = ManageFilesApp.Current?.Host?.GetIApplicationManagementService()?.GetApplicationsProperties();
            Dictionary<string, object> batchPrint;
            return properties != null && properties.TryGetValue(BATCH_PRINT_APP_NAME, out batchPrint)
                && batchPrint.ContainsKey("Installed") && (bool)batchPrint["Installed"];
        }

        private void BatchPrintControl_Click(object sender, RoutedEventArgs e)
        {
            if (_fileEntry != null)
            {
                OpenInBatchPrint(new[] { _fileEntry.FileMetadata.FilePath });
            }
        }

        /// <summary>Hands the local label files to the batch print application and shows it.</summary>
        internal static void OpenInBatchPrint(IEnumerable<string> filePaths)
        {
            var host = ManageFilesApp.Current.Host;
            var fileService = host.GetApplicationService(BATCH_PRINT_APP_NAME, nameof(IApplicationFileService)) as IApplicationFileService;
            if (fileService == null)
            {
                return;
            }

            var opened = false;
            foreach (var filePath in filePaths)
            {
                opened |= fileService.OpenFile(filePath);
            }

            if (opened)
            {
                host.GetIApplicationManagementService().NavigateToApplication(BATCH_PRINT_APP_NAME);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new ClosePreviewFileEventArgs(ClosePreviewFileEvent) { Canceled = true, FileToUpdate = _fileEntry });
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // A cloud label is not saved from here: its edits are dropped as on cancel.
            RaiseEvent(new ClosePreviewFileEventArgs(ClosePreviewFileEvent)
            {
                Canceled = _fileEntry == null || _fileEntry.FileMetadata is CloudFileMetadata,
                FileToUpdate = _fileEntry,
                Keywords = KeywordsTextBox.Text,
                Category = CategoryComboBox.Text
            });
        }
    }
}
