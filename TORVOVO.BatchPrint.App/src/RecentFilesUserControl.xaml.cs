// Written for the build: the list of recent label files (add-files page) or job packages (open and delete pages).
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
