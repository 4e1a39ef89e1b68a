/*
 * View model that AdvancedSettingsUserControl also picks for full-color continuous parts when
 * extended print options are supported; saving needs an absolute PrintFileName only when printing
 * to file.
 */
using System.Globalization;
using System.Windows.Controls;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    public class DirectContinuousSpotAndMonoColorViewModel : AdvancedSettingsViewModel
    {
        public DirectContinuousSpotAndMonoColorViewModel(AdvancedSettingsModel model)
            : base(model)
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
