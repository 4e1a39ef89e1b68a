/*
 * Code-behind that reads its DataContext as the view model and passes setup on to its embedded
 * data grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// Interaction logic for ManageFilesRecent.xaml
    /// </summary>
    public partial class ManageFilesRecent : UserControl
    {
        public ManageFilesRecent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is unset or of another type.
        /// </summary>
        public ManageFilesViewModel ViewModel { get { return this.DataContext as ManageFilesViewModel; } }

        public void InitializeControl()
        {
            // Needs the XAML-built grid, so it must run after the constructor.
            manageFilesDataGrid.InitializeControl();
        }
    }
}
