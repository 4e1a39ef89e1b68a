// Written for the build: the help page the zones tab opens in a dialog (plainest form).
using TORVOVO.ManageParts.App.Resources;

namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class ZonesInformation
    {
        public ZonesInformation()
        {
            InitializeComponent();
        }

        public string Title => LocalizedResources.ZonesInformation_Title;
    }
}
