// Written for the build: the search for label files (add-files page) or job packages (open and delete pages).
using System.Windows.Controls;

namespace TORVOVO.BatchPrint.App
{
    public partial class SearchFilesUserControl : UserControl
    {
        public SearchFilesUserControl()
        {
            InitializeComponent();
        }
    }
}
