/*
 * Search control that copies the typed text into the view model's CurrentSearchText. It then runs
 * the view model's search and refreshes the grid when the button is clicked or Return is released.
 * InitializeControl also runs one search at once with whatever text the view model already holds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVOVO.ManageFiles.App
{
  /// <summary>
  /// Interaction logic for ManageFilesSearch.xaml
  /// </summary>
  public partial class ManageFilesSearch : UserControl
  {
    public ManageFilesViewModel ViewModel { get { return this.DataContext as ManageFilesViewModel; } }

    public ManageFilesSearch()
    {
      this.InitializeComponent();
    }

    public void InitializeControl()
    {
      this.manageFilesDataGrid.InitializeControl();
      GetSearchResults();
    }

    private void SearchButton_Click(object sender, RoutedEventArgs e)
    {
      this.ViewModel.CurrentSearchText = txtSearchText.Text;
      this.GetSearchResults();
      e.Handled = true;
    }

    private void txtSearchText_KeyUp(object sender, KeyEventArgs e)
    {
      this.ViewModel.CurrentSearchText = txtSearchText.Text;
      // The text is stored on every key release, but only Return starts a search.
      if (e.Key == Key.Return)
      {
        GetSearchResults();
      }
      e.Handled = true;
    }

    private void GetSearchResults()
    {
      // A null DataContext returns early, but a DataContext of another type makes this cast throw.
      var viewModel = (ManageFilesViewModel)this.DataContext;
      if (viewModel == null)
      {
        return;
      }

      viewModel.SearchForFile();
      // Refreshing the items view redraws the grid so the new results appear.
      this.manageFilesDataGrid.dataGrid.Items.Refresh();
    }
  }
}
