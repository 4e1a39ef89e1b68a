// Written for the build: the create page and the part editor's content.
using TORVOVO.ManageParts.App.ViewModels;

namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class CreatePartView
    {
        public CreatePartView()
        {
            InitializeComponent();
        }

        public CreatePartViewModel ViewModel
        {
            get { return (CreatePartViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
