/*
 * Null implementation of ExtendedPrintOptions for printers without advanced settings. The
 * constructor fills PrinterSettings with neutral defaults: zero speed and density, Standard mode,
 * no accessory, NeverCut and zero counts. The overrides then do nothing or report that no cut
 * check is needed. The only change made to PrintOptions is hiding the printer settings section.
 */
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.Printing;

namespace TORVOVO.Common.Components
{
    public class ExtendedPrintOptionsNotSupported : ExtendedPrintOptions
    {
        /// <summary>
        /// Zero here means no minimum label length applies to cut options.
        /// </summary>
        public const double MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES = 0.0;
        public const int MIN_CUT_AFTER_SET = 0;

        public ExtendedPrintOptionsNotSupported()
        {
            // Unlike the I7500 class, the cache is built once here and is never refreshed
            // afterwards, since no printer values are ever read.
            PrinterSettings = new CachedAdvancedSettings
            {
                PostPrintEnergyValue = 0,
                PostPrintSpeedValue = 0,
                PostPrintUserSelectedMode = PrintEngine.PrinterServices.PostPrintUserSelectedMode.Standard,
                PostPrintUserSelectedPeelMode = PrintEngine.PrinterServices.PostPrintUserSelectedPeelMode.Disabled,
                PostPrintAccessoryTypeInstalled = PrintEngine.PrinterServices.PostPrintAccessoryInstalled.NotInstalled,
                EndOfJobCutOption = EndOfJobCutOption.NeverCut,
                PerfCutOption = PerforationCutOption.None,
                PostPrintCutAfterRowValue = MIN_CUT_AFTER_SET,
                PostPrintPerfCutAfterRowValue = MIN_CUT_AFTER_SET,
                IsPerforationCutterPerforationOptionSelected = false
            };
        }

        /// <summary>
        /// The printer model and the services wrapper are ignored; a null PrintOptions is tolerated
        /// and nothing is changed.
        /// </summary>
        public override void GetAdvancedSettingsPrintOptions(PrinterComboBoxModel printerComboBoxModel, PrinterServicesWrapper printerServicesWrapper, PrintEngine.Printing.PrintOptions printOptions, bool convertUnits = true, bool changingSelectedPrinter = false)
        {
            // Other visibility flags, such as the accessory options flag, are left as they were.
            if (printOptions != null)
            {
                printOptions.IsPrinterSettingsVisible = false;
            }
        }

        /// <summary>
        /// Leaves PostPrintPrnHeaderUserOption unchanged, so no post-print operation is encoded for
        /// these printers.
        /// </summary>
        public override void SetUserPostPrintOperation(PrinterComboBoxModel printerComboBoxModel, PrintEngine.Printing.PrintOptions printOptions)
        {
        }

        public override void GetSpeedAndEnergyPrintValues(PrintEngine.PrinterServices.IBidirectionalInformation bidi, PrintEngine.Printing.PrintOptions printOptions, bool shouldRefreshFromPrinter, bool convertUnits = true)
        {
            // intentionally does nothing, because there are no such options to set for printers that do not support advanced settings
        }

        public override void TrackAnalytics_OnPrintOrStore(IAnalyticsService analyticsService, PrintOptions printOptions)
        {
            // intentionally does nothing, because there are no such options to set for printers that do not support advanced settings
        }

        public override void TrackAnalytics_SavedWithChanges(IAnalyticsService analyticsService, PrintOptions printOptionsBefore, PrintOptions printOptionsAfter)
        {
            // intentionally does nothing, because there are no such options to set for printers that do not support advanced settings
        }

        /// <summary>
        /// Always false, so callers never run the label-length check for cut options.
        /// </summary>
        public override bool ShouldCheckSelectedCutOption(PrintOptions printOptions)
        {
            return false;
        }

        public override double GetMinLabelLengthForCutOptionInches()
        {
            return MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES;
        }

        /// <summary>
        /// Returns zero, so no minimum cut-after-set count applies.
        /// </summary>
        public override int GetMinCutAfterSetValue()
        {
            return MIN_CUT_AFTER_SET;
        }
    }
}
