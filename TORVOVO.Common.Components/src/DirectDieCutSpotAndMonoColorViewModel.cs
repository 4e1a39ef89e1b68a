/*
 * View model for die-cut parts that are not full color on direct or J7300 printers; the host
 * control toggles its post-print combo box flag with validation errors, and GetIsValid checks only
 * the print-to-file path.
 */
using System.Globalization;
using System.Windows.Controls;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    public class DirectDieCutSpotAndMonoColorViewModel : AdvancedSettingsViewModel
    {
        public DirectDieCutSpotAndMonoColorViewModel(AdvancedSettingsModel model) :
            base(model)
        {
        }

        public override bool GetIsValid()
        {
            if (!Model.PrintOptions.PrintToFile) return true;

            var pathValidationRule = new AbsolutePathValidationRule();
            var validationResult = pathValidationRule.Validate(Model.PrintOptions.PrintFileName, CultureInfo.InstalledUICulture);
            return validationResult.IsValid;
        }
    }
}
