/*
 * A dialog content control that lets the user pick files to add, then raises Closed to tell its
 * host whether the dialog finished. The constructor creates its AddFilesViewModel as the
 * DataContext, initializes the category list from the shared FileMetadataManager and hooks
 * mouse-up on the Browse tab. The Add command is enabled only while the model has selected items.
 * It closes the dialog with IsCompleted true only if the filtered result still holds at least one
 * item. Close reports IsCompleted false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.Common;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for AddFilesView.xaml
    /// </summary>
    public partial class AddFilesView : UserControl, ICloseableDialogContent
    {
        public event EventHandler<CloseableDialogContentEventArgs> Closed;

        public RelayCommand AddCommand { get; set; }

        public AddFilesViewModel ViewModel
        {
            get
            {
                return (AddFilesViewModel)this.DataContext;
            }
            set
            {
                // Assigning the same instance returns early, so the DataContext is not reset and
                // bindings are not disturbed.
                if (this.DataContext == value)
                {
                    return;
                }
                this.DataContext = value;
            }
        }

        public AddFilesView()
        {
            this.InitializeComponent();

            ViewModel = new AddFilesViewModel();

            this.AddCommand = new RelayCommand(Add, IsCanAdd);

            TORVOVO.Common.Components.FileMetadataManager metadataManager = TORVOVO.Core.BWServiceLocator.Current.GetInstance<TORVOVO.Common.Components.FileMetadataManager>();

            this.CategoryFiles.Initialize(metadataManager);

            this.tabBrowse.PreviewMouseUp += PreviewMouseUpOnBrowse;
        }

        private void Add(object obj)
        {
            // The dialog closes only when the list returned by FilterOutDesignOnlyPrinterFiles is
            // non-empty; when every selected file is filtered out, the dialog stays open.
            var itemsAdded = this.ViewModel.FilterOutDesignOnlyPrinterFiles(null, true);

            if (Closed != null && itemsAdded.Count > 0)
            {
                Closed(this, new CloseableDialogContentEventArgs { IsCompleted = true });
            }
        }

        private Boolean IsCanAdd(Object obj)
        {
            return ViewModel.Model.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The mouse press has already selected the Browse tab (CurrentFileView Browse, which
        /// BrowseFile shows the chosen files in); a cancelled browse goes back to Recent. The
        /// dialog closes only when BrowseFile returns true.
        /// </summary>
        private void PreviewMouseUpOnBrowse(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops other handlers along the route from also processing
            // this mouse-up.
            e.Handled = true;
            if (this.ViewModel.BrowseFile() && Closed != null)
            {
                this.Closed(this, new CloseableDialogContentEventArgs { IsCompleted = true }); ;
            }
        }

        /// <summary>
        /// Reports a cancelled close; nothing happens when no handler is attached to Closed.
        /// </summary>
        private void Close(object sender, RoutedEventArgs e)
        {
            if (this.Closed != null)
            {
                this.Closed(this, new CloseableDialogContentEventArgs { IsCompleted = false });
            }
        }
    }


}
