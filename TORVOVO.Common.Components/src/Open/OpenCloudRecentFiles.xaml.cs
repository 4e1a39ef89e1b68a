/*
 * Code-behind for a list of local and cloud recent files. It previews the selected item, opens it
 * on double-click, and removes it from the recent list on Delete. An item whose path exists on
 * disk is deserialized and previewed as a design, with a raw file preview as fallback. A missing
 * cloud file is fetched through PopulateLabel under a wait state, previewed as a stream, and
 * announced through the bubbling RecentItemChanged event. The selected ListBoxItem is remembered
 * so the Delete key knows which entry to remove.
 */
#region  Uses
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using TORVOVO.Common.Components.OpenControl.OpenControlTabContent;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Presentation;

#endregion

namespace TORVOVO.Common.Components.Open
{
    public partial class OpenCloudRecentFiles : INotifyPropertyChanged
    {
        #region Member Fields

        /// <summary>
        /// The logger is resolved once, when the type is first used, so BWServiceLocator.Current
        /// must already be set by then; this line does not guard against null.
        /// </summary>
        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<ILog>();
        /// <summary>
        /// Holds the last item passed to thumbNail_Selected, which the Delete key handler reads.
        /// </summary>
        private ListBoxItem currentListBoxItem;
        private Predicate<object> _filter;

        /// <summary>
        /// Routed event raised when recent item has been changed to load preview.
        /// </summary>
        public static readonly RoutedEvent RecentItemChangedEvent =
            EventManager.RegisterRoutedEvent("RecentItemChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(OpenCloudRecentFiles));

        #endregion

        #region Events

        /// <summary>
        /// CLR wrapper so handlers can attach to the routed event from code or XAML.
        /// </summary>
        public event RoutedEventHandler RecentItemChanged
        {
            add { AddHandler(RecentItemChangedEvent, value); }
            remove { RemoveHandler(RecentItemChangedEvent, value); }
        }

        #endregion

        public Predicate<object> Filter
        {
            get => _filter;
            set
            {
                // Without an items source the value is dropped, and the getter keeps returning the
                // old predicate. Filter must therefore be set after ItemsSource.
                if (lstRecentFiles?.ItemsSource == null)
                {
                    return;
                }

                _filter = value;
                // The default view is shared by every control bound to the same collection, so
                // this filter applies to all of them. Refresh re-evaluates the predicate at once.
                System.Windows.Data.CollectionViewSource.GetDefaultView(lstRecentFiles.ItemsSource).Filter = value;
                System.Windows.Data.CollectionViewSource.GetDefaultView(lstRecentFiles.ItemsSource).Refresh();
                ViewModel.NotifyPropertyChanged("CloudRecentFiles");
            }
        }
        public OpenControlsViewModel ViewModel => DataContext as OpenControlsViewModel;
        public OpenCloudRecentFiles()
        {
            this.InitializeComponent();
        }

        /// <inheritdoc/>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new OpenRecentFilesAutomationPeer(this);
        }

        /// <summary>
        /// Hook up to the mouse double click event to open the file.
        /// </summary>
        /// <param name="sender">The mouse event sender.</param>
        /// <param name="e">Mouse event args</param>
        private void MouseDoubleClick_Event(object sender, MouseButtonEventArgs e)
        {
            // The button is looked up by name inside the nearest ancestor UserControl on every
            // double-click.
            var openPrintPartnerButton = this.FindAncestor<UserControl>()
              .FindChild<Button>("btnOpenPrintPartner");

            var item = sender as ListBoxItem;
            FileMetadata fileMetadata = null;

            if (item != null)
            {
                fileMetadata = item.DataContext as FileMetadata;
            }

            // Double-clicks on items whose data is not FileMetadata are ignored.
            if (fileMetadata == null)
            {
                return;
            }

            // If the "Open in PrintPartner" button is visible, prioritize the logic around opening
            // directly in PP. Meaning ignore the double click event on this listbox if
            // the "Open in PrintPartner" button is available
            if (openPrintPartnerButton != null && openPrintPartnerButton.IsVisible)
            {
                // When the button is visible but disabled, the click shows an error and opens
                // nothing.
                if (!openPrintPartnerButton.IsEnabled)
                {
                    this.GetUiService().ShowError(
                        Properties.Resources.OpenFile_PrintPartner,
                        Properties.Resources.OpenFile_PrintPartner);
                    return;
                }

            ViewModel.OpenFileInPrintPartner();
                return;
            }

            // Plain open, used only when the PrintPartner button is absent or hidden.
            ViewModel.OpenFile(true);
        }

        private void thumbNail_Selected(object sender, RoutedEventArgs e)
        {
            var item = sender as ListBoxItem;
            FileMetadata file = null;

            if (item != null)
            {
                file = item.DataContext as FileMetadata;
                currentListBoxItem = item;
            }

            if (file == null)
            {
                return;
            }
            // The disk check comes first, so a cloud file already present locally is previewed
            // like a local file.
            if (File.Exists(file.FilePath))
            {
                if (DataContext is OpenControlsViewModel viewModel)
                {
                    try
                    {
                        LabelDesignFile design =  viewModel.DeserializeLabelDesignFromPath(file.FilePath);
                        openPreviewControl.DisplayDesign(design);
                    }
                    catch (Exception exception)
                    {
                        //hot fix 04/04/16 Multiple print group: for old print group job file from PP3.7
                        BWServiceLocator.Current?.GetLogger<ILog>()?.Error(exception);
                        openPreviewControl.DisplayFile(file.FilePath, ViewModel.PartsDb);
                    }
                }
            }
            else
            {
                // This is an exact type comparison, so a subclass of CloudFileMetadata falls
                // through to the not-found branch.
                if (item.DataContext.GetType() == typeof(CloudFileMetadata))
                {
                    CloudFileMetadata fileFromCloud = file as CloudFileMetadata;
                    // The using block ends the wait state even when PopulateLabel throws or the
                    // catch returns.
                    using (WaitStateManager.StartWaitState())
                    {
                        try
                        {
                            fileFromCloud.PopulateLabel(fileFromCloud.LabelId, false);
                        }
                        catch (Exception exception)
                        {
                            openPreviewControl.ClearLayout();
                            this.GetUiService().ShowError(
                                 string.Format(Properties.Resources.Common_ErrorMessages_FileNotFound, fileFromCloud.FileName)
                               );

                            _logger.Error(exception.ToString());
                            // Returning here means a failed fetch never raises RecentItemChanged
                            // or shows a stream preview.
                            return;
                        }
                    }

                    if (this.DataContext is OpenControlsViewModel)
                    {
                        openPreviewControl.DisplayCloudStream(fileFromCloud,
                          ViewModel.PartsDb);
                    }

                    // The cloud file becomes the event's Source, so handlers up the tree can read
                    // which file was loaded.
                    var args = new RoutedEventArgs(RecentItemChangedEvent, fileFromCloud);
                    this.RaiseEvent(args);
                }
                else
                {
                    // A missing non-cloud file clears the preview, clears the view model's
                    // selection and reports the file as not found.
                    openPreviewControl.ClearLayout();
                    var dataContext = DataContext as OpenControlsViewModel;
                    if (dataContext != null)
                    {
                        dataContext.SelectedRecentFile = null;
                    }

                    this.GetUiService().ShowError(
                        string.Format(Properties.Resources.Common_ErrorMessages_FileNotFound, file.FileName)
                    );
                }
            }
        }

        private void lstRecentFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                FileMetadata file = null;

                if (currentListBoxItem != null)
                {
                    file = currentListBoxItem.DataContext as FileMetadata;
                    // Delete acts only after some item has been selected. The remembered item is
                    // not cleared after removal.
                    ViewModel.MetadataManager.RecentFilesManager.RemoveFileFromList(file);
                }
            }
        }

        #region Protected Methods
        protected virtual void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
