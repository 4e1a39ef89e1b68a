// Written for the build: the add-files page's list of recent label files.
using System.Windows.Controls;

namespace TORVOVO.BatchPrint.App
{
    public partial class RecentFilesUserControl : UserControl
    {
        public RecentFilesUserControl()
        {
            InitializeComponent();
        }
    }
}
