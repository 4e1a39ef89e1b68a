// Written for the build: the custom parts list; its view model is the menu's CustomParts.
using TORVOVO.ManageParts.App.ViewModels;

namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class CustomPartsView
    {
        public CustomPartsView()
        {
            InitializeComponent();
        }

        public CustomPartsViewModel ViewModel
        {
            get { return (CustomPartsViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
