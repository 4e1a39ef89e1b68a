// Written for the build: the tabs of the Manage Files screen (recent, by category, search, cloud) and
// their open and delete actions.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Common.Components;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// Hosts one view model shared by all tabs; selecting a tab loads its files. Open and Delete raise
    /// OpenSelectedFilesEvent and DeleteSelectedFilesEvent with the checked files, which the main
    /// control handles.
    /// </summary>
    public partial class ManageFilesControl : UserControl, IWorkspaceContent
    {
        public static readonly RoutedEvent OpenSelectedFilesEvent = EventManager.RegisterRoutedEvent(
            "OpenSelectedFiles", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ManageFilesControl));

        public static readonly RoutedEvent DeleteSelectedFilesEvent = EventManager.RegisterRoutedEvent(
            "DeleteSelectedFiles", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ManageFilesControl));

        private const string SearchTag = "Search";

        private IAnalyticsService _analyticsService;

        public ManageFilesControl(FileMetadataManager metadataManager, IUserInteractionService messageService,
            IApplicationManagementService applicationManagementService, IUser userProfile, CloudMetadataManager cloudMetadataManager)
        {
            InitializeComponent();
            Model = new ManageFilesModel(metadataManager, messageService, applicationManagementService, cloudMetadataManager);
            // The cloud tab is offered only to a signed-in user whose cloud files are loaded.
            CloudTab.Visibility = userProfile?.AccessToken != null && cloudMetadataManager != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public ManageFilesModel Model { get; }

        public ManageFilesViewModel ViewModel => DataContext as ManageFilesViewModel;

        public void InitializeControl(ManageFilesModel model, IUserInteractionService messageService, IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
            DataContext = new ManageFilesViewModel(model, messageService);
            RecentFiles.InitializeControl();
            CategoryFiles.InitializeControl();
            CloudFiles.InitializeControl();
            ViewModel.LoadFilesForTab(ManageType.Recent);
        }

        /// <summary>The batch print action shows only while the batch print application is installed.</summary>
        public void CheckBatchPrintOptions()
        {
            BatchPrintButton.Visibility = PreviewFileControl.IsBatchPrintInstalled() ? Visibility.Visible : Visibility.Collapsed;
        }

        public void RefreshSelectedScreen()
        {
            if (ViewModel == null)
            {
                return;
            }

            if (IsSearchSelected())
            {
                ViewModel.SearchForFile();
            }
            else
            {
                ViewModel.LoadFilesForTab(ViewModel.CurrentScreen);
            }
        }

        public void DeleteFiles(List<LabelFileEntry> filesToDelete)
        {
            Model.DeleteFiles(filesToDelete);
            if (Model.FilesToDelete == null)
            {
                return;
            }

            foreach (var deleted in Model.FilesToDelete)
            {
                ViewModel.LabelFileList.Remove(deleted);
            }

            ViewModel.CheckEnableOpenDeleteButtonAndCheckAllCheckbox();
        }

        #region IWorkspaceContent (the one tab of the app's workspace; it stays open while the app runs)

        string IWorkspaceContent.Name => Properties.Resources.ManageFilesControl_Name;

        event System.EventHandler<ValueChangedEventArgs<string>> IWorkspaceContent.NameChanged { add { } remove { } }

        event System.EventHandler IWorkspaceContent.Closed { add { } remove { } }

        bool IWorkspaceContent.CanClose() => true;

        bool IWorkspaceContent.TryClose() => true;

        void IWorkspaceContent.ForceClose()
        {
        }

        void IWorkspaceContent.Refresh() => RefreshSelectedScreen();

        void IWorkspaceContent.OnActivated()
        {
        }

        void IWorkspaceContent.OnDeactivated()
        {
        }

        #endregion

        private bool IsSearchSelected()
        {
            return (manageFilesTabControl.SelectedItem as TabItem)?.Tag as string == SearchTag;
        }

        private void ManageFilesTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of the grids inside bubble up here too: only the tabs' own count.
            if (e.OriginalSource != manageFilesTabControl || ViewModel == null)
            {
                return;
            }

            var tag = (manageFilesTabControl.SelectedItem as TabItem)?.Tag as string;
            _analyticsService?.TrackEvent("ManageFiles. Tab selected", tag);
            if (tag == SearchTag)
            {
                SearchFiles.InitializeControl();
            }
            else if (tag != null)
            {
                ViewModel.LoadFilesForTab(tag);
            }
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            var files = ViewModel?.CheckedFiles;
            if (files == null || !files.Any())
            {
                return;
            }

            RaiseEvent(new OpenSelectedFilesEventArgs(OpenSelectedFilesEvent) { FilesToOpen = files });
        }

        private void BatchPrintButton_Click(object sender, RoutedEventArgs e)
        {
            var files = ViewModel?.CheckedFiles.Where(f => !(f.FileMetadata is CloudFileMetadata)).ToList();
            if (files != null && files.Any())
            {
                PreviewFileControl.OpenInBatchPrint(files.Select(f => f.FileMetadata.FilePath));
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var files = ViewModel?.CheckedFiles;
            if (files == null || !files.Any())
            {
                return;
            }

            RaiseEvent(new DeleteSelectedFilesEventArgs(DeleteSelectedFilesEvent) { FilesToDelete = files });
        }
    }
}
