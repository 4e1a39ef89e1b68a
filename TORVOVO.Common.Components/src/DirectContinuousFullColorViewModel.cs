/*
 * Advanced-settings view model for full-color continuous parts on direct printers; GetIsValid
 * passes unless print-to-file is on, and then requires PrintFileName to satisfy
 * AbsolutePathValidationRule.
 */
using System.Globalization;
using System.Windows.Controls;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    public class DirectContinuousFullColorViewModel : AdvancedSettingsViewModel
    {
        public DirectContinuousFullColorViewModel(AdvancedSettingsModel model)
            :base(model)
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
