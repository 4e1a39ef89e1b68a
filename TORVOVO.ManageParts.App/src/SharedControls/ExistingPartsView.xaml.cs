// Written for the build: the code-behind of the view (plainest form; its DataContext is set by the caller).
namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class ExistingPartsView
    {
        public ExistingPartsView()
        {
            InitializeComponent();
        }
    }
}
