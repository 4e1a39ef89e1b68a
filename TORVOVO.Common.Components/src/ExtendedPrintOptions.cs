/*
 * Declares the per-printer contract for advanced print options: filling PrintOptions from a
 * printer's advanced settings or from bidirectional speed and energy values, applying the user's
 * post-print operation, reporting analytics on print and save, and exposing cut-option limits.
 * ExtendedPrintOptionsFactory picks the concrete subclass for a given printer.
 */
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using PrintEngine.PrinterServices;
using PrintEngine.Printing;

namespace TORVOVO.Common.Components
{
    public abstract class ExtendedPrintOptions
    {
        /// <summary>
        /// Advanced-settings cache shared with subclasses inside this assembly; nothing in this
        /// class sets it.
        /// </summary>
        internal CachedAdvancedSettings PrinterSettings { get; set; }

        public abstract void GetAdvancedSettingsPrintOptions(PrinterComboBoxModel printerComboBoxModel, PrinterServicesWrapper printerServicesWrapper, PrintOptions printOptions, bool convertUnits = true, bool changingSelectedPrinter = false);
        public abstract void SetUserPostPrintOperation(PrinterComboBoxModel printerComboBoxModel, PrintOptions printOptions);
        public abstract void GetSpeedAndEnergyPrintValues(IBidirectionalInformation bidi, PrintOptions printOptions, bool shouldRefreshFromPrinter, bool convertUnits = true);
        public abstract void TrackAnalytics_OnPrintOrStore(IAnalyticsService analyticsService, PrintOptions printOptions);
        public abstract void TrackAnalytics_SavedWithChanges(IAnalyticsService analyticsService, PrintOptions printOptionsBefore, PrintOptions printOptionsAfter);
        public abstract bool ShouldCheckSelectedCutOption(PrintOptions printOptions);
        public abstract double GetMinLabelLengthForCutOptionInches();
        public abstract int GetMinCutAfterSetValue();
    }
}
