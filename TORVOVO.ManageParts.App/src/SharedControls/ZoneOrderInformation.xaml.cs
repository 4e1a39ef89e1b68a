// Written for the build: the help page the zones tab opens in a dialog (plainest form).
using TORVOVO.ManageParts.App.Resources;

namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class ZoneOrderInformation
    {
        public ZoneOrderInformation()
        {
            InitializeComponent();
        }

        public string Title => LocalizedResources.ZoneOrderInformation_Title;
    }
}
