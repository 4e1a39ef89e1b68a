using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;

namespace TORVOVO.Common.Components.Open
{
    public partial class OpenCategories 
    {
        public delegate void MouseButtonEventHandler(object obj, MouseButtonEventArgs args);

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public OpenControlsViewModel ViewModel => DataContext as OpenControlsViewModel;

        public OpenCategories()
        {
            InitializeComponent();
            // Double-clicks come from the category control's own file list. The preview is driven
            // by its CategoryItemChanged event.
            categoryControl.FileListBox.MouseDoubleClick += MouseDoubleClick_Event;
            categoryControl.CategoryItemChanged += CategoriesControl_CategoryItemChanged;
        }

        /// <summary>
        /// Occurs when category item has changed
        /// </summary>
        /// <param name="sender">The object where the event handler is attached</param>
        /// <param name="e">The event data</param>
        private void CategoriesControl_CategoryItemChanged(object sender, CategoryItemChangedEventArgs e)
        {
            // A null item means nothing is selected, so the preview is cleared.
            if (e.CategoryItem != null)
            {
                if (File.Exists(e.CategoryItem.FilePath))
                {
                    if (DataContext is OpenControlsViewModel viewModel)
                    {
                        try
                        {
                            LabelDesignFile design = viewModel.DeserializeLabelDesignFromPath(e.CategoryItem.FilePath);
                            openPreviewControl.DisplayDesign(design);
                        }
                        catch (Exception exception)
                        {
                            //hot fix 04/04/16 Multiple print group: for old print group job file from PP3.7
                            BWServiceLocator.Current?.GetLogger<log4net.ILog>()?.Error(exception);
                            openPreviewControl.DisplayFile(e.CategoryItem.FilePath, ViewModel.PartsDb);
                        }
                    }
                }
                else
                {
                    // The previous preview stays on screen when the file is missing.
                    this.GetUiService().ShowError(
                        string.Format(Properties.Resources.Common_ErrorMessages_FileNotFound, e.CategoryItem.FileName)
                   );
                }
            }
            else
            {
                openPreviewControl.ClearLayout();
            }

            // Re-measures after the preview content changes size.
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Hook up to the mouse double click event to open the file.
        /// </summary>
        /// <param name="sender">The mouse event sender.</param>
        /// <param name="e">Mouse event args</param>
        private void MouseDoubleClick_Event(object sender, MouseButtonEventArgs e)
        {
            var listView = sender as ListView;

            // Opens only when the sender is a ListView whose selection is FileMetadata.
            if (listView?.SelectedItem is FileMetadata)
            {
                // Double click gives an open file
                ViewModel.OpenFile(true);
            }

            // Always marked handled, so the double-click never bubbles further, even when nothing
            // was opened.
            e.Handled = true;
        }
    }
}
