/*
 * View model for full-color die-cut parts on direct or J7300 printers; GetIsValid accepts any
 * settings unless print-to-file is enabled, when PrintFileName must pass the absolute-path rule.
 */
using System.Globalization;
using System.Windows.Controls;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    public class DirectDieCutFullColorViewModel : AdvancedSettingsViewModel
    {
        public DirectDieCutFullColorViewModel(AdvancedSettingsModel model) : base(model)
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
