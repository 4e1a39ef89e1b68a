// Written for the build: the examples of sensor types that the part's general page opens in a dialog (plainest form).
using TORVOVO.ManageParts.App.Resources;

namespace TORVOVO.ManageParts.App.Views
{
    public partial class SensorTypesExamples
    {
        public SensorTypesExamples()
        {
            InitializeComponent();
        }

        public string Title => LocalizedResources.SensorTypes_Title;
    }
}
