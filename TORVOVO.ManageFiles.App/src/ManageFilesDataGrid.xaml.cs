/*
 * Hosts the file-list grid of the file manager and turns clicks, checkbox changes, hovers and sort
 * requests into changes on the view model and its LabelFileEntry items. The mouse-down handler and
 * the checkbox handlers keep each entry's IsSelected and IsChecked flags in step, and they share
 * the _checkBoxesChanging flag so that changes made inside one handler are not handled again.
 * Preview and open actions do not act directly; they raise bubbling routed events that carry the
 * chosen entries to parent controls. A hover timer delays the thumbnail popup. Sharing to the
 * cloud takes two steps: a row button opens a popup and remembers the entry, and the popup's
 * button then uploads it through the view model's label client.
 */
using log4net;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.ManageFiles.App.Properties;
using TORVOVO.Presentation;
using PrintEngine.LabelEditor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// Carries the entries to open when the open routed event is raised; the sender fills
    /// FilesToOpen after construction.
    /// </summary>
    public class OpenSelectedFilesEventArgs : RoutedEventArgs
    {
        public List<LabelFileEntry> FilesToOpen;

        public OpenSelectedFilesEventArgs(RoutedEvent id) : base(id)
        {
        }
    }

    /// <summary>
    /// Carries the entries to delete in FilesToDelete, which is filled after construction in the
    /// same way as the open arguments.
    /// </summary>
    public class DeleteSelectedFilesEventArgs : RoutedEventArgs
    {
        public List<LabelFileEntry> FilesToDelete;

        public DeleteSelectedFilesEventArgs(RoutedEvent id) : base(id)
        {
        }
    }

    /// <summary>
    /// Interaction logic for ManageFilesDataGrid.xaml
    /// </summary>
    public partial class ManageFilesDataGrid : UserControl
    {
        /// <summary>
        /// Uses the bubble strategy, so a handler on any ancestor element receives the preview
        /// request raised from a row button.
        /// </summary>
        public static readonly RoutedEvent PreviewFileEvent = EventManager.RegisterRoutedEvent("PreviewFile", RoutingStrategy.Bubble, typeof(EventHandler<PreviewFileEventArgs>), typeof(ManageFilesDataGrid));

        /// <summary>
        /// Delays the thumbnail popup. The mouse-enter handler starts it, mouse-leave stops it, and
        /// its Tick stops it again so the popup opens once for each hover.
        /// </summary>
        private readonly DispatcherTimer _fileThumbnailHoverTimer;
        /// <summary>
        /// Set while a handler is changing checkbox state in bulk, so the checkbox handlers it may
        /// trigger return at once instead of recomputing.
        /// </summary>
        private bool _checkBoxesChanging;
        private bool _initialized;
        /// <summary>
        /// Set by the share button and read by the popup's share button, because the popup itself
        /// has no row context.
        /// </summary>
        private LabelFileEntry _selectedLabelToShareToTheCloud;

        /// <summary>
        /// Is null when DataContext is not a ManageFilesViewModel, yet most handlers dereference
        /// it, so the control expects that context to be set before the user interacts with it.
        /// </summary>
        public ManageFilesViewModel ViewModel => DataContext as ManageFilesViewModel;

        private static readonly ILog _logger = ServiceLocatorExtension.GetLogger<ILog>(BWServiceLocator.Current);

        /// <summary>
        /// AddOwner reuses the existing unit-of-measure property, with its metadata, so the value
        /// can inherit or bind the same way as on UnitsDependentControl.
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof (ManageFilesDataGrid));

        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit) GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        protected IUserInteractionService MessageService { get; set; }

        /// <summary>
        /// Returns a new, unattached empty collection when the grid has no items source. Changes
        /// made to that collection then have no effect on any view.
        /// </summary>
        public SortDescriptionCollection SortDescriptions
        {
            get
            {
                var cv = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
                return cv == null ? new SortDescriptionCollection() : cv.SortDescriptions;
            }
        }

        /// <summary>
        /// Copies the whole file into memory and closes the file stream before returning, so the
        /// caller owns the returned MemoryStream and the file is not held open during the upload.
        /// FileShare.Read lets other readers open the file while the copy runs.
        /// </summary>
        private MemoryStream GetLabelStream(string filePath)
        {
            var labelMemoryStream = new MemoryStream();
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fileStream.CopyTo(labelMemoryStream);
                return labelMemoryStream;
            }
        }

        public ManageFilesDataGrid()
        {
            InitializeComponent();
            // 400 ms is how long the pointer must stay over a thumbnail cell before the popup
            // appears.
            _fileThumbnailHoverTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, 400)
            };
            _fileThumbnailHoverTimer.Tick += Show_Thumbnail;
            _initialized = false;
            // Removing the handler before adding it keeps exactly one subscription to the grid's
            // preview mouse-down.
            dataGrid.PreviewMouseDown -= DataGrid_OnPreviewMouseDown;
            dataGrid.PreviewMouseDown += DataGrid_OnPreviewMouseDown;
            dataGrid.Sorting += DataGrid_Sorting;

            MessageService = BWServiceLocator.Current.GetUserInteractionService();
        }

        /// <summary>
        /// Handles three click cases, in this order: a click on a row checkbox, a Ctrl+click, and a
        /// plain click. A click with no element source, or on an element whose context is not a
        /// LabelFileEntry, releases the held selection and changes nothing.
        /// </summary>
        private void DataGrid_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var dependecyObject = e.OriginalSource as FrameworkElement;
            if (dependecyObject == null)
            {
                ViewModel.UnholdSelection();
                return;
            }

            if (!(dependecyObject.DataContext is LabelFileEntry))
            {
                ViewModel.UnholdSelection();
                return; //Check for invalid selection of the header.
            }

            var currentItem = (LabelFileEntry)dependecyObject.DataContext;

            // A checkbox click toggles both flags and sets Handled so the grid does not apply its
            // own row selection as well. If the entry became selected, every entry that is either
            // selected or checked becomes both, which merges the two sets. For example, with A
            // checked and B selected, clicking C's box leaves A, B and C all selected and checked.
            if (UIHelper.FindAncestor<CheckBox>(dependecyObject) != null)
            {
                currentItem.IsSelected = !currentItem.IsSelected;
                currentItem.IsChecked = !currentItem.IsChecked;
                e.Handled = true;

                if (currentItem.IsSelected)
                {
                    foreach (var itemObj in dataGrid.ItemsSource)
                    {
                        var labelFileItem = itemObj as LabelFileEntry;
                        if (labelFileItem != null)
                        {
                            if (labelFileItem.IsSelected || labelFileItem.IsChecked)
                            {
                                labelFileItem.IsChecked = true;
                                labelFileItem.IsSelected = true;
                            }
                        }
                    }
                }
                // unholding but should still hold dragging if shift key is pressed
                ViewModel.UnholdSelection();

            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl ))
            {

                // Ctrl+click toggles only IsSelected. The loop then checks every selected entry
                // but never unchecks one, so an entry that was deselected this way stays checked.
                currentItem.IsSelected = !currentItem.IsSelected;
                e.Handled = true;

                foreach (var itemObj in dataGrid.ItemsSource)
                {
                    var labelFileItem = itemObj as LabelFileEntry;
                    if (labelFileItem != null)
                    {
                        if (labelFileItem.IsSelected)
                        {
                            labelFileItem.IsChecked = true;
                        }
                    }
                }
                // unholding but should still hold dragging if shift key is pressed
                ViewModel.UnholdSelection();
            }
            else
            {
                // A plain click acts only when the grid already has a selection or the click lands
                // inside a DragIndicator. Handled is not set here, so the grid still processes the
                // click afterwards. HoldSelection is called last, after the toggle and the merge
                // of selected and checked entries.
                if (dataGrid.SelectedItems.Count >= 1 || UIHelper.FindAncestor<DragIndicator>(dependecyObject) != null)
                {
                    // unholding but should still hold dragging if shift key is pressed
                    ViewModel.UnholdSelection();
                    currentItem.IsSelected = !currentItem.IsSelected;
                    currentItem.IsChecked = !currentItem.IsChecked;

                    if (currentItem.IsSelected)
                    {
                        foreach (var itemObj in dataGrid.ItemsSource)
                        {
                            var labelFileItem = itemObj as LabelFileEntry;
                            if (labelFileItem != null)
                            {
                                if (labelFileItem.IsSelected || labelFileItem.IsChecked)
                                {
                                    labelFileItem.IsChecked = true;
                                    labelFileItem.IsSelected = true;
                                }
                            }
                        }
                    }
                    ViewModel.HoldSelection();
                }
            }
        }

        /// <summary>
        /// Can be called more than once; only the first call resets the reentrancy flag and marks
        /// the control as initialized.
        /// </summary>
        public void InitializeControl()
        {
            if (_initialized)
                return;

            _checkBoxesChanging = false;
            _initialized = true;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ManageFilesDataGridAutomationPeer(this);
        }

        /// <summary>
        /// Checks every entry. In cloud mode, any entry whose cloud metadata denies writing, or
        /// which is locked, clears the local flag, and that flag then becomes
        /// OpenDeleteButtonEnabled. For example, one locked cloud file among ten checked files
        /// leaves the button disabled. Outside cloud mode the flag stays true.
        /// </summary>
        private void SelectAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_checkBoxesChanging)
                return;

            if (ViewModel.LabelFileList.Count <= 0) // Do nothing if the list is empty.
                return;

            // Raised before the loop so that checkbox events fired by setting IsChecked on the
            // items return early instead of recomputing the button state once per item.
            _checkBoxesChanging = true;
            var anyFileCanNotWrite = true;

            foreach (var item in ViewModel.LabelFileList)
            {
                item.IsChecked = true;

                if (ViewModel.IsCloud)
                {
                    var metadata = item.FileMetadata as CloudFileMetadata;
                    if (metadata != null)
                    {
                        if (!metadata.CanWrite || item.IsLocked)
                        {
                            anyFileCanNotWrite = false;
                        }
                    }
                }
            }

            // If its a cloud file and it can be written to, then you can act on it (open in edit mode or delete).
            ViewModel.OpenDeleteButtonEnabled = anyFileCanNotWrite;
            ViewModel.CheckAllFilesIsChecked = true;
            _checkBoxesChanging = false;
        }


        /// <summary>
        /// Clears both flags on every entry and disables the open/delete button. Like the check-all
        /// handler, it does nothing for an empty list or while another bulk change is running.
        /// </summary>
        private void SelectAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_checkBoxesChanging)
                return;

            if (ViewModel.LabelFileList.Count <= 0) // Do nothing if the list is empty.
                return;

            _checkBoxesChanging = true;

            foreach (var item in ViewModel.LabelFileList)
            {
                item.IsChecked = false;
                item.IsSelected = false;
            }

            ViewModel.OpenDeleteButtonEnabled = false;
            ViewModel.CheckAllFilesIsChecked = false;
            _checkBoxesChanging = false;
        }

        /// <summary>
        /// A single checkbox change hands the recount to the view model, which updates the
        /// open/delete button and the check-all box. The flag stops the check-all box's own
        /// handlers from running a bulk change in reaction.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_checkBoxesChanging)
                return;

            _checkBoxesChanging = true;

            ViewModel.CheckEnableOpenDeleteButtonAndCheckAllCheckbox();

            _checkBoxesChanging = false;
        }

        /// <summary>
        /// Mirrors CheckBox_Checked; both directions run the same recount on the view model.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_checkBoxesChanging)
                return;

            _checkBoxesChanging = true;

            ViewModel.CheckEnableOpenDeleteButtonAndCheckAllCheckbox();

            _checkBoxesChanging = false;
        }

        private void PreviewLabelButton_Click(object sender, RoutedEventArgs e)
        {
            var currentItem = ((FrameworkElement) sender).DataContext as LabelFileEntry;

            if (currentItem == null)
                return;

            // We lose the current selection in the Printer drivers dialog since a new instance 
            // of this is created for the Preview dialog but we never uncheck the print dialogs list since its sharing the same list instance 
            // as this one.  We need to make sure that child printer drivers dialog is initialized (i.e. sharing the same list instance)
            // before we can unchecked any selection in the object
            currentItem.IsChecked = false;
            // The entry's drag hold and selection are cleared together with its checkbox, so the
            // previewed file does not stay part of a multi-file action.
            currentItem.HoldDrag = false;
            currentItem.IsSelected = false;

            // A file that exists locally is previewed as it is. A cloud entry whose path is not on
            // disk first has its label populated from its LabelId, so the preview has content. Any
            // other entry only produces an error naming the file.
            if (File.Exists(currentItem.FileMetadata.FilePath))
            {
                var eventArgs = new PreviewFileEventArgs(PreviewFileEvent) {FileToPreview = currentItem};
                RaiseEvent(eventArgs);
            }
            else if (currentItem.FileMetadata is CloudFileMetadata)
            {
                var eventArgs = new PreviewFileEventArgs(PreviewFileEvent);

                var cloudFileMetadata = currentItem.FileMetadata as CloudFileMetadata;
                cloudFileMetadata.PopulateLabel(cloudFileMetadata.LabelId, false);
                eventArgs.FileToPreview = currentItem;
                RaiseEvent(eventArgs);

            }
            else
            {
                MessageService.ShowError(string.Format(Properties.Resources.CannotFindFile, currentItem.FileMetadata.FileName));
            }
        }

        private void OpenLabelButton_Click(object sender, RoutedEventArgs e)
        {
            var currentItem = ((FrameworkElement)sender).DataContext as LabelFileEntry;

            if (currentItem == null)
                return;
            
            // Cloud entries skip the local existence check. The request is raised as the parent
            // control's OpenSelectedFilesEvent, with a one-element list, so this button and a
            // multi-selection open reach the same handler.
            if (File.Exists(currentItem.FileMetadata.FilePath) || currentItem.FileMetadata is CloudFileMetadata)
            {
                var eventArgs = new OpenSelectedFilesEventArgs(ManageFilesControl.OpenSelectedFilesEvent);
                eventArgs.FilesToOpen = new List<LabelFileEntry>();
                eventArgs.FilesToOpen.Add(currentItem);
                RaiseEvent(eventArgs);
            }
            else
            {
                MessageService.ShowError(string.Format(Properties.Resources.CannotFindFile, currentItem.FileMetadata.FileName));
            }
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true; // We dont want the event to bubble up, it causes object selection on other controls.
        }

        /// <summary>
        /// Only records which entry is hovered and starts the delay. The popup opens later in
        /// Show_Thumbnail, using ViewModel.HoverPopupFileEntry.
        /// </summary>
        private void ThumbnailColumn_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            var currentItem = ((FrameworkElement) sender).DataContext as LabelFileEntry;
            if (currentItem == null)
                return;

            ViewModel.HoverPopupFileEntry = currentItem;
            _fileThumbnailHoverTimer.Start();
        }

        /// <summary>
        /// Stopping the timer here means a pointer that leaves within 400 ms never opens the popup.
        /// </summary>
        private void ThumbnailColumn_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            _fileThumbnailHoverTimer.Stop();
            FileThumbnailPopup.IsOpen = false;
        }

        /// <summary>
        /// Opens the popup even when no hover entry is set or its metadata is not a FileMetadata;
        /// in that case the null-conditional calls just skip loading the thumbnail.
        /// </summary>
        private void Show_Thumbnail(object o, EventArgs sender)
        {
            _fileThumbnailHoverTimer.Stop();
            // The thumbnail is read from the file's header the first time the file is hovered.
            (ViewModel.HoverPopupFileEntry?.FileMetadata as FileMetadata)?.SetLabelThumbnail();
            FileThumbnailPopup.IsOpen = true;
        }


        /// <summary>
        /// Only the two date columns are sorted here, with a custom comparer; every other column
        /// keeps the grid's default sorting because Handled stays false for them.
        /// </summary>
        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (e.Column.SortMemberPath == "FileMetadata.LastSaveDate" || e.Column.SortMemberPath == "FileMetadata.CreateDate")
            {
                var dataColumn = e.Column;
                e.Handled = true;

                // Determine the new sort direction.
                var sortDirection = dataColumn.SortDirection != ListSortDirection.Descending 
                        ? ListSortDirection.Descending
                        : ListSortDirection.Ascending;

                // Update the sort direction.
                dataColumn.SortDirection = sortDirection;

                // Get the underlying collection view.
                var collectionView = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource) as ListCollectionView;
                // The direction has already been set on the column before this check, so the
                // column header can show a direction even though no sort was applied.
                if (collectionView == null)
                {
                    return;
                }

                if (e.Column.SortMemberPath == "FileMetadata.LastSaveDate")
                {
                    var customComparer = new SaveDateComparison
                    {
                        SortDirection = sortDirection
                    };
                    // Apply the new custom sorting based upon the comparer, and sort direction.
                    collectionView.CustomSort = customComparer;
                }
                // We need some sorting function to sort by created date if its selected
                else
                {
                    var customComparer = new CreateDateComparison
                    {
                        SortDirection = sortDirection
                    };
                    // Apply the new custom sorting based upon the comparer, and sort direction.
                    collectionView.CustomSort = customComparer;
                }
                // Refresh the view.
                collectionView.Refresh();
            }
        }

        /// <summary>
        /// Any exception from the unlock is caught and shown as an error naming the file, so a
        /// failed unlock never propagates out of the click handler.
        /// </summary>
        private void UnlockFile_Click(object sender, RoutedEventArgs e)
        {
            var currentItem = ((FrameworkElement)sender).DataContext as LabelFileEntry;

            if (currentItem == null)
                return;
        
            try
            {
                ViewModel.UnlockFile(currentItem);
            }
            catch (Exception)
            {
                MessageService.ShowError(string.Format(Properties.Resources.CannotUnlockFile, currentItem.FileMetadata.FileName));
            }
        }

        private void ShowShareBtn_Click(object sender, RoutedEventArgs e)
        {

            var labelFileEntry = (sender as FrameworkElement)?.DataContext as LabelFileEntry;
            if (labelFileEntry == null) return;
            _selectedLabelToShareToTheCloud = labelFileEntry;
            // Adds up the widths of the columns that come before the share column and uses the
            // total, plus a further 300, as the popup's horizontal offset from the row. The
            // popup's position therefore follows the current column widths.
            var widthOfTheColumns = CheckBoxColumn.ActualWidth + AppIconColumn.ActualWidth + FileNameColumn.ActualWidth + LockIconColumn.ActualWidth
                                   + CategoryColumn.ActualWidth + PrinterColumn.ActualWidth + PartInfoColumn.ActualWidth + LastSaveDateColumn.ActualWidth + CreateDateColumn.ActualWidth;
            // ContainerFromItem returns null for a row that has no generated container, for
            // example one scrolled out of view under virtualization; PlacementTarget then becomes
            // null.
            SharedToCloudPopup.PlacementTarget = dataGrid.ItemContainerGenerator.ContainerFromItem(labelFileEntry) as DataGridRow;
            SharedToCloudPopup.HorizontalOffset = widthOfTheColumns + 300;
            SharedToCloudPopup.IsOpen = true;

        }

        private void BtnCloseSharedPopup_Click(object sender, RoutedEventArgs e)
        {
            SharedToCloudPopup.IsOpen = false;
        }

        /// <summary>
        /// Takes the classification as the text of the combo box's current selection box item. The
        /// entry's flags are cleared and the popup closed even when the save returns early or the
        /// user declines to replace.
        /// </summary>
        private void SharedToCloud_Click(object sender, RoutedEventArgs e)
        {
            var currentItem = _selectedLabelToShareToTheCloud;

            if (currentItem == null) return;

            var selectedClassification = CBClassificationSelector.SelectionBoxItem.ToString();
            SaveToEnterpriseCloud(currentItem, selectedClassification);
            currentItem.IsChecked = false;
            currentItem.HoldDrag = false;
            currentItem.IsSelected = false;
            SharedToCloudPopup.IsOpen = false;
        }

        /// <summary>
        /// Uploads a local label file. First it searches the cloud for a label with the same name,
        /// application, extension and classification. If one exists, it asks the user before
        /// replacing it and checks the lock. Then it saves the file content together with metadata
        /// built from the local entry. A missing local file only shows an error.
        /// </summary>
        private void SaveToEnterpriseCloud(LabelFileEntry fileEntry, string selectedClassification)
        {
            if (File.Exists(fileEntry.FileMetadata.FilePath))
            {
                using (WaitStateManager.StartWaitState())
                {
                    var metaData = fileEntry.FileMetadata;
                    if (metaData != null)
                    {
                        string fileExt = string.Empty;
                        // Template files are uploaded with one extension and all other labels with
                        // the other. The extension is used both to filter the search and as the
                        // saved FileExtension.
                        if (metaData.IsTemplateFile)
                        {
                            fileExt = ".BWT";
                        }
                        else
                        {
                            fileExt = ".VELMENIX";
                        }

                        var searchRequest = EnterpriseSearchQueryBuilder.CreateWildCardQuery(LabelSearchField.Name, metaData.FileName);
                        var filterRequest = EnterpriseSearchQueryBuilder.CreateFieldFilter(metaData.Application, fileExt, new[] { selectedClassification });
                        LabelMetadata previousLabel = null;
                        // Asks the label service for matches sorted by ModifiedUtc descending,
                        // with 1 and 20 as the last two arguments.
                        var res = ViewModel.LabelClient.Search(searchRequest, filterRequest, "ModifiedUtc desc", 1, 20);

                        if ((res?.Result != null) && (res.Result.Any()))
                        {
                            // The results are filtered again here, exactly on application and
                            // classification and case-insensitively on name and extension, because
                            // the search is a wildcard query on the name.
                            var matches = res.Result.Where(c => c.AppName == metaData.Application && c.Classification == selectedClassification
                                && c.Name.ToUpperInvariant() == metaData.FileName.ToUpperInvariant() && c.FileExtension.ToUpperInvariant() == fileExt.ToUpperInvariant()).ToList();

                            if (matches.Any())
                            {
                                if (matches.Count > 1)
                                {
                                    _logger.ErrorFormat($"There was more than one file match for search: [{searchRequest}] filter: [{filterRequest}]"
                                        , string.Join(";", matches.Select(m => m.Id)));
                                }

                                // When several labels match, the details are logged and the most
                                // recently modified one is the one that gets replaced.
                                previousLabel = matches.OrderByDescending(m => m.ModifiedUtc).First();

                                bool? ans = UserInteractionMessagesExtensions.ShowYesNoQuestion(
                                    this.GetUiService(),
                                    string.Format(Properties.Resources.LabelEditor_AlreadyExistsAndReplace, metaData.FileName),
                                    null);
                                // A null answer, such as a dismissed dialog, cancels the upload
                                // just like No.
                                if (!ans.HasValue || !ans.Value)
                                {
                                    return;
                                }

                                // If the matched file is locked, but not owned by the user, then we must not let the
                                // file get overwritten.  The file may have been updated by the enterprise
                                // cloud between the Manage Files' retrieval of the label, and the Save operation.
                                if (fileEntry.IsLocked)
                                {
                                    LabelLock fileLock = ViewModel.LabelClient.RetrieveLock(previousLabel.Id);

                                    // The lock owners are compared case-insensitively. When the
                                    // existing lock belongs to another user, the upload stops with
                                    // a warning that names the owner.
                                    if ((fileLock != null) && (fileLock.LockedBy.ToUpperInvariant() != fileEntry.LockedBy.ToUpperInvariant()))
                                    {
                                        this.GetUiService().ShowError(string.Format(Properties.Resources.LockNotOwnedWarning, fileLock.LockedBy));
                                        return;
                                    }
                                }
                            }
                        }

                        // The file is read only after every check has passed, and its length goes
                        // into LabelFileLengthInBytes.
                        var labelMemoryStream = GetLabelStream(metaData.FilePath);

                        // New labels are sent with null identifiers. The dates come from the
                        // metadata strings through DateTimeOffset.Parse, which throws if they
                        // cannot be parsed, and that exception leaves this method.
                        var labelToSave = new LabelMetadata
                        {
                            Id = null,
                            InternalLabelId = null,
                            InternalThumbnailId = null,
                            ThumbnailUrl = null,
                            AppName = metaData.Application,
                            Area = metaData.Area,
                            Author = ViewModel.UserProfile.Email,
                            Category = selectedClassification,
                            DirectoryName = @"\",
                            Classification = selectedClassification,
                            Equipment = metaData.Equipment,
                            Keywords = metaData.Keywords,
                            Name = metaData.FileName,
                            FileExtension = fileExt,
                            Site = metaData.Site,
                            ParentTreeNodeId = 1,
                            PartId = metaData.PartInfo.Id.ToString(),
                            PrinterName = metaData.PrinterName,
                            PrinterDriverName = metaData.DriverName,
                            LabelFileLengthInBytes = labelMemoryStream.Length,
                            UserId = ViewModel.UserProfile.Email,
                            ModifiedUtc = DateTimeOffset.Parse(metaData.LastSaveDate).UtcDateTime,
                            CreatedUtc = DateTimeOffset.Parse(metaData.CreateDate).UtcDateTime
                        };

                        // When replacing, the identifiers, the thumbnail URL and the name are
                        // taken from the existing cloud label instead of the local entry, so the
                        // stored name keeps the existing label's casing.
                        if (previousLabel != null)
                        {
                            labelToSave.Id = previousLabel.Id;
                            labelToSave.InternalLabelId = previousLabel.InternalLabelId;
                            labelToSave.InternalThumbnailId = previousLabel.InternalThumbnailId;
                            labelToSave.ThumbnailUrl = previousLabel.ThumbnailUrl;
                            labelToSave.Name = previousLabel.Name;
                        }

                        // The confirmation appears only when the save returns a result. It is an
                        // auto-closing message on the host window, shown with the value 2.
                        var saved = ViewModel.LabelClient.Save(ViewModel.UserProfile.Email, labelToSave, labelMemoryStream, false);
                        if (saved != null)
                        {
                            AutoCloseMessageBox.DisplayMessage(Properties.Resources.FileUploadedConfirmation, ((ApplicationBase)ManageFilesApp.Current).Host.MainWindowHandle, 2);
                        }
                    }
                }
            }
            else
            {
                MessageService.ShowError(string.Format(Properties.Resources.CannotFindFile, fileEntry.FileMetadata.FileName));
            }
        }
    }


    public class PreviewFileEventArgs : RoutedEventArgs
    {
        public LabelFileEntry FileToPreview;
        public PreviewFileEventArgs(RoutedEvent id) : base(id)
        {
        }
    }

    /// <summary>
    /// Maps text to visibility. Null, non-string values and text that is empty after trimming give
    /// Collapsed; for example, "  " gives Collapsed and "A" gives Visible.
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;

            var text = value as string;
            if (text == null)
                return Visibility.Collapsed;

            return string.IsNullOrEmpty(text.Trim()) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Returns null for every input, so this converter supports one-way bindings only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
