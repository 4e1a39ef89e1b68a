/*
 * Code-behind for a scheme search panel that works through its LoadSchemeViewModel DataContext.
 * Pressing Enter in the search box or clicking the button runs the search. The result text is
 * shown only when the returned count is positive. Double-clicking a list entry sets the hosting
 * dialog's result when the view model is in change-template modal mode, then opens a file if the
 * entry holds FileMetadata. The file itself is not passed along; the view model decides what to
 * open.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.Core;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components.Schemes
{
    /// <summary>
    /// Interaction logic for SearchForSchemeControl.xaml
    /// </summary>
    public partial class SearchForSchemeControl : UserControl
    {
        public LoadSchemeViewModel ViewModel => this.DataContext as LoadSchemeViewModel;
        public SearchForSchemeControl()
        {
            this.InitializeComponent();                       
        }

        private void MouseDoubleClick_Event(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            FileMetadata fileItem = null;
            // fileItem stays null when the sender is not a ListBoxItem or its data is not
            // FileMetadata.
            if (item != null)
                fileItem = item.DataContext as FileMetadata;
  
                                  
            // The dialog result is set before, and whatever, the check for a file entry, so in
            // modal mode a double-click on any item completes the dialog.
            if (ViewModel.IsChangeTemplateModal)
            {                
                HostableControl hostable = this.FindAncestor<HostableControl>();
                if (hostable != null)
                {
                    hostable.Host.DialogResult = true;
                }
            }


            if (fileItem != null)
            {
                ViewModel.OpenFile(true);
            }

            e.Handled = true;

        }

        private void txtSearchText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                GetSearchResults();
            }

            // Every key-up is marked handled, not only Return.
            e.Handled = true;
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            GetSearchResults();
        }

        private void GetSearchResults()
        {
            if (this.DataContext is LoadSchemeViewModel viewModel)
            {
                // The count comes back as a plain int from a direct call, with nothing awaited.
                int fileCount = viewModel.SearchForFileAsync(txtSearchText.Text);                
                // Hidden keeps the text's layout space, so the panel does not shift. A count of
                // zero or less hides it.
                txtResultText.Visibility = (fileCount > 0) ? Visibility.Visible : Visibility.Hidden;
            }
        }        
    }
}
