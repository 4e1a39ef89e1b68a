/*
 * Code-behind for a file list that previews the selected entry, opens it on double-click, and
 * removes it through the recent-files manager on Delete. When the file exists, selection
 * deserializes it and shows it as a design, falling back to a raw file preview if that fails. When
 * the file is missing, selection clears the preview, clears the view model's selected recent file
 * and shows a not-found error. Unlike the recent-files list, it has no cloud or PrintPartner
 * handling.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.Common.Components.OpenControl.OpenControlTabContent;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;

namespace TORVOVO.Common.Components.Open
{
    public partial class OpenLMFiles 
    {
        public OpenControlsViewModel ViewModel => DataContext as OpenControlsViewModel;

        /// <inheritdoc/>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new OpenRecentFilesAutomationPeer(this);
        }

        public OpenLMFiles()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Hook up to the mouse double click event to open the file.
        /// </summary>
        /// <param name="sender">The mouse event sender.</param>
        /// <param name="e">Mouse event args</param>
        private void MouseDoubleClick_Event(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListBoxItem;
            FileMetadata file = null;

            if (item != null)
            {
                file = item.DataContext as FileMetadata;
            }

            // The clicked item is not passed on; OpenFile(true) acts on the view model's own
            // state.
            if (file != null)
            {
                ViewModel.OpenFile(true);
            }
        }

        /// <summary>
        /// Set on each selection and read by the Delete key handler.
        /// </summary>
        private ListBoxItem currentListBoxItem;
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

            // File.Exists returns false for a null or empty path, so such entries take the
            // not-found branch.
            if (File.Exists(file.FilePath))
            {
                if (DataContext is OpenControlsViewModel viewModel)
                {
                    // Any deserialization failure is logged and the preview falls back to showing
                    // the raw file.
                    try
                    {
                        LabelDesignFile design = viewModel.DeserializeLabelDesignFromPath(file.FilePath);
                        openPreviewControl.DisplayDesign(design);
                    }
                    catch (Exception exception)
                    {
                        //hot fix 04/04/16 Multiple print group: for old print group job file from PP3.7
                        BWServiceLocator.Current?.GetLogger<log4net.ILog>()?.Error(exception);
                        openPreviewControl.DisplayFile(file.FilePath, ViewModel.PartsDb);
                    }
                }
            }
            else
            {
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

        private void OpenLMFiles_Loaded(object sender, RoutedEventArgs e)
        {      
        }

        private void lstLMFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                FileMetadata file = null;

                if (currentListBoxItem != null)
                {
                    file = currentListBoxItem.DataContext as FileMetadata;
                    // If nothing has been selected yet, Delete does nothing.
                    ViewModel.MetadataManager.RecentFilesManager.RemoveFileFromList(file);
                }
            }
        }
    }
}
