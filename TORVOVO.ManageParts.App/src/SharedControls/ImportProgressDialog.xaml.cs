// Written for the build: the content of the import's progress dialog; it shows the importer it is given.
using TORVOVO.ManageParts.App.ViewModels;

namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class ImportProgressDialog
    {
        public ImportProgressDialog()
        {
            InitializeComponent();
        }

        public ImportViewModel Importer
        {
            get { return (ImportViewModel)DataContext; }
            set { DataContext = value; }
        }

        public string Title { get; set; }
    }
}
