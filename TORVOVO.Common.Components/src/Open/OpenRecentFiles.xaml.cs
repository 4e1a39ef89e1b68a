/*
 * Lists recent label files and previews the selected one. Selecting an item does one of three
 * things: deserializes a local file into the preview, downloads a cloud label and previews its
 * stream, or clears the preview and reports the file as missing. A successful cloud selection
 * raises the bubbling RecentItemChanged event. Double-clicking opens the file through the view
 * model, and the Delete key removes the last selected item, kept in currentListBoxItem, from the
 * recent-files list.
 */
using log4net;
using TORVOVO.Core;
using TORVOVO.Presentation;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;

namespace TORVOVO.Common.Components.Open
{
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling")]
    public partial class OpenRecentFiles : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Resolved once, when the type is first used, through the service locator.
        /// </summary>
        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<ILog>();
        /// <summary>
        /// Set by thumbNail_Selected and read by the Delete key handler.
        /// </summary>
        private ListBoxItem currentListBoxItem;
        #endregion Fields

        #region Events

        /// <summary>
        /// Bubbles, so ancestors can handle it; its source is the selected CloudFileMetadata.
        /// </summary>
        public static readonly RoutedEvent RecentItemChangedEvent =
            EventManager.RegisterRoutedEvent("RecentItemChanged",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(OpenRecentFiles));

        public event RoutedEventHandler RecentItemChanged
        {
            add => AddHandler(RecentItemChangedEvent, value);
            remove => RemoveHandler(RecentItemChangedEvent, value);
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Null when the DataContext is not an OpenControlsViewModel.
        /// </summary>
        public OpenControlsViewModel ViewModel => DataContext as OpenControlsViewModel;

        private System.Predicate<object> _filter;
        /// <summary>
        /// Setting the filter does nothing, not even storing the value, until the list has an
        /// ItemsSource. Once it has one, the predicate is applied to the source's default view and
        /// the view is refreshed so the items are filtered at once.
        /// </summary>
        public System.Predicate<object> Filter
        {
            get { return _filter; }
            set
            {
                if (lstRecentFiles?.ItemsSource == null)
                {
                    return;
                }
                _filter = value;
                var view = CollectionViewSource.GetDefaultView(lstRecentFiles.ItemsSource);
                view.Filter = value;
                view.Refresh();
            }
        }

        #endregion Properties

        #region Constructor
        public OpenRecentFiles()
        {
            InitializeComponent();
        }
        #endregion

        #region OnCreateAutomationPeer
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new TORVOVO.Common.Components.OpenControl.OpenControlTabContent.OpenRecentFilesAutomationPeer(this);
        }
        #endregion
        #region EventHandler
        private void MouseDoubleClick_Event(object sender,
                                            MouseButtonEventArgs e)
        {
            // Looked up by name inside the nearest UserControl ancestor; a missing or hidden
            // button means the file opens in the designer.
            var btnOpenPrintPartner = this.FindAncestor<UserControl>().FindChild<Button>("btnOpenPrintPartner");
            var item = sender as ListBoxItem;
            FileMetadata fileMetadata = null;
            // Items whose DataContext is not FileMetadata are ignored.
            if (item != null)
            {
                fileMetadata = item.DataContext as FileMetadata;
            }
            if (fileMetadata != null)
            {
                // If the print partner button exists, open in print partner instead of the designer
                if (btnOpenPrintPartner != null && btnOpenPrintPartner.IsVisible)
                {
                    // If the print partner is disabled, we can assume it's because ePedigree
                    // is disabled and open should be disabled as well
                    if (btnOpenPrintPartner.IsEnabled)
                    {
                        ViewModel.OpenFileInPrintPartner();
                    }
                    else
                    {
                        this.GetUiService().ShowError(Properties.Resources.OpenFile_PrintPartner, Properties.Resources.OpenFile_PrintPartner);
                    }
                }
                else
                {
                    ViewModel.OpenFile(true);
                }
            }
        }

        private void thumbNail_Selected(object sender,
                                        RoutedEventArgs e)
        {
            var item = sender as ListBoxItem;
            FileMetadata fileMetadata = null;
            if (item != null)
            {
                fileMetadata = item.DataContext as FileMetadata;
                currentListBoxItem = item;
            }
            if (fileMetadata != null)
            {
                // A local file is tried first: the view model deserializes it into a design. If
                // that throws, the error is logged and the preview falls back to loading the path
                // with the view model's parts database.
                if (File.Exists(fileMetadata.FilePath))
                {
                    var model = DataContext as OpenControlsViewModel;
                    if (model != null)
                    {
                        try
                        {
                            var design = model.DeserializeLabelDesignFromPath(fileMetadata.FilePath);
                            openPreviewControl.DisplayDesign(design);
                        }
                        catch (Exception ex)
                        {
                            BWServiceLocator.Current?.GetLogger<ILog>()?.Error(ex);
                            openPreviewControl.DisplayFile(fileMetadata.FilePath, ViewModel.PartsDb);
                        }
                    }
                }
                else if (item.DataContext.GetType() == typeof(CloudFileMetadata))
                {
                    var cfm = fileMetadata as CloudFileMetadata;
                    // The label is fetched under a wait state. On failure the preview is cleared
                    // and the error shown and logged, and the method returns before previewing or
                    // raising RecentItemChanged.
                    using (WaitStateManager.StartWaitState())
                    {
                        try
                        {
                            cfm.PopulateLabel(cfm.LabelId, false);
                        }
                        catch (Exception ex)
                        {
                            openPreviewControl.ClearLayout();
                            this.GetUiService().ShowError(
                                string.Format(Properties.Resources.Common_ErrorMessages_FileNotFound, cfm.FileName));
							_logger.Error(ex.ToString());
                            return;
                        }
                    }

                    if (DataContext is OpenControlsViewModel)
                    {
                        // Use the model's parts db in case we need to download a new one
                        // Weird circumstances can cause an empty default DB to be created and this
                        // would cause errors when previewing the label
                        openPreviewControl.DisplayCloudStream(cfm, ((OpenControlsViewModel)DataContext).PartsDb);
                    }
                    // Raised after the preview step, even when the DataContext is not the expected
                    // view model.
                    var args = new RoutedEventArgs(RecentItemChangedEvent, cfm);
                    RaiseEvent(args);
                }
                else
                {
                    // Neither local nor cloud: the preview is cleared and the view model's
                    // selection is reset before the error is shown.
                    openPreviewControl.ClearLayout();
                    var model = DataContext as OpenControlsViewModel;
                    if (model != null)
                    {
                        model.SelectedRecentFile = null;
                    }
                    this.GetUiService().ShowError(
                        string.Format(Properties.Resources.Common_ErrorMessages_FileNotFound, fileMetadata.FileName));
                }
            }
        }

        private void lstRecentFiles_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the metadata of the last selected item from the recent-files manager;
            // if no item was ever selected, nothing happens.
            if(e.Key == Key.Delete)
            {
                FileMetadata fileMetadata = null;
                if (currentListBoxItem != null)
                {
                    fileMetadata = currentListBoxItem.DataContext as FileMetadata;
                    ViewModel.MetadataManager.RecentFilesManager.RemoveFileFromList(fileMetadata);
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propName)
        {
            // Raises PropertyChanged only when a handler is attached.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
