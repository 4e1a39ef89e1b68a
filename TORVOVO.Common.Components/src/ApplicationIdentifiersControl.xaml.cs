/*
 * Code-behind for the application identifier picker that passes list clicks, search text changes
 * and clear-button clicks to commands on the view model's ApplicationIdentifiersVM, and keeps
 * keyboard focus on the search box. The view model is read from DataContext on each call, so no
 * handler does anything while the DataContext is not a GS1BarcodeBuilderViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for ApplicationIdentifiersControl.xaml.
    /// </summary>
    public partial class ApplicationIdentifiersControl : VELMENIXUserControl
    {
        #region Constructor

        public ApplicationIdentifiersControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            SearchTermTextBox.Focus();
        }

        private void OnApplicationIdentifierListBoxItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The command runs only when the clicked item is selected after the mouse-up, and the
            // item's bound DataContext is passed as the parameter.
            if (sender is ListBoxItem listBoxItem && listBoxItem.IsSelected)
            {
                ViewModel?.ApplicationIdentifiersVM.ApplicationIdentifiersListBoxClickCommand.Execute(listBoxItem?.DataContext);
            }
        }

        private void OnSearchTermTextBoxEntered(object sender, TextChangedEventArgs e)
        {
            var searchTextBox = sender as TextBox;
            // This runs on every text change and passes the text box's DataContext, not its text.
            ViewModel?.ApplicationIdentifiersVM.ApplicationIdentifiersSearchTextEnteredCommand.Execute(searchTextBox?.DataContext);
        }

        private void OnSearchTermClearButtonClicked(object sender, RoutedEventArgs e)
        {
            var clearSearchTextButton = sender as Button;
            ViewModel?.ApplicationIdentifiersVM.ApplicationIdentifiersSearchButtonClickCommand.Execute(clearSearchTextButton?.DataContext);
            // Focus goes back to the search box after clearing so the user can type again at once.
            SearchTermTextBox.Focus();
        }

        #endregion

        #region Properties

        private GS1BarcodeBuilderViewModel ViewModel => DataContext as GS1BarcodeBuilderViewModel;

        #endregion
    }
}
