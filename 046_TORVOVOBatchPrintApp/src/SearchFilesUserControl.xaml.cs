// Written for the build: the add-files page's search for label files.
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
