/*
 * Provides the advanced print settings for the printer whose id is Constants.I5311PrinterID, which
 * has a post-print cutter. GetAdvancedSettingsPrintOptions replaces the cached PrinterSettings,
 * queries the printer, and when bidirectional data comes back fills the cut option, cut row count,
 * speed and energy. It overwrites the user's values in PrintOptions only when printer settings are
 * in use or the printer is changing; otherwise it updates only the cache.
 * SetUserPostPrintOperation does the reverse, turning the chosen cut option into a "Cut;n" header
 * string in the format GetUserPostPrintOperationCutOption parses. The analytics methods report the
 * chosen and changed settings inside super events.
 */
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Logging;
using PrintEngine.PrinterServices;
using PrintEngine.Printing;
using System;
using System.Linq;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Box Cutter Printer
    /// </summary>
    public class ExtendedPrintOptionsI5311 : ExtendedPrintOptions
    {
        /// <summary>
        /// Returned unchanged by GetMinLabelLengthForCutOptionInches; the unit is inches.
        /// </summary>
        private const double MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES = 0.4;

        /// <summary>
        /// Floor for the cut row count: the parser starts from it and raises any smaller parsed
        /// value to it, so "Cut;4;1" yields 2. GetMinCutAfterSetValue also returns it.
        /// </summary>
        private const int MIN_CUT_AFTER_SET = 2;
        public ExtendedPrintOptionsI5311()
        {
            // The initial cache has mode None and a cutter with CutAfterSet;
            // GetAdvancedSettingsPrintOptions later replaces it with an object whose mode is
            // UsePrinterSettings.
            this.PrinterSettings = new CachedAdvancedSettings
            {
                PostPrintEnergyValue = 0,
                PostPrintSpeedValue = 0,
                PostPrintUserSelectedMode = PostPrintUserSelectedMode.None,
                PostPrintUserSelectedPeelMode = PostPrintUserSelectedPeelMode.None,
                PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.HasPostPrintCutter,
                EndOfJobCutOption = EndOfJobCutOption.CutAfterSet,
                PerfCutOption = PerforationCutOption.None,
                PostPrintCutAfterRowValue = 0,
                PostPrintPerfCutAfterRowValue = 0,
                IsPerforationCutterPerforationOptionSelected = false
            };
        }

        public override void GetAdvancedSettingsPrintOptions(PrinterComboBoxModel printerComboBoxModel, PrinterServicesWrapper printerServicesWrapper, PrintOptions printOptions, bool convertUnits = true, bool changingSelectedPrinter = false)
        {
            // Returns without changes for a null model, a different printer id or null options.
            if (printerComboBoxModel == null || printerComboBoxModel.PrinterId != PrintEngine.Common.Framework.Constants.I5311PrinterID || printOptions == null)
                return;

            printOptions.IsFlashAccessoryOptionsVisible = false;
            // Printer settings stay hidden unless bidirectional data is read below.
            printOptions.IsPrinterSettingsVisible = false;
            printOptions.PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.HasPostPrintCutter;

            // When true, values read from the printer overwrite the user's fields in printOptions;
            // when false, only PrinterSettings receives them.
            var shouldRefreshFromPrinter = printOptions.PostPrintUsePrinterSettings || changingSelectedPrinter;

            // A new object on each call, so no value from an earlier call or printer carries over;
            // the helper methods below fill in the real values.
            PrinterSettings = new CachedAdvancedSettings
            {
                PostPrintEnergyValue = 0,
                PostPrintSpeedValue = 0,
                PostPrintUserSelectedMode = PostPrintUserSelectedMode.UsePrinterSettings,
                PostPrintUserSelectedPeelMode = PostPrintUserSelectedPeelMode.None,
                PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.HasPostPrintCutter,
                EndOfJobCutOption = EndOfJobCutOption.CutAfterSet,
                PerfCutOption = PerforationCutOption.None,
                PostPrintCutAfterRowValue = 0,
                PostPrintPerfCutAfterRowValue = 0,
                IsPerforationCutterPerforationOptionSelected = false
            };

            // A null result or a null NativeBiDi leads to the else branch, which only logs.
            var supplyInfo = printerServicesWrapper.GetSupplyInfoFromPrinter(printerComboBoxModel.PrinterName, true, true);
            var bidi = supplyInfo?.NativeBiDi;
            if (bidi != null)
            {
                printOptions.IsPrinterSettingsVisible = true;

                // True only when the printer reports SubstrateModeSmart.
                printOptions.IsSubstrateSmart = bidi != null && (bidi.SubstrateMode == SubstrateMode.SubstrateModeSmart);
                printOptions.FirmwareVersion = bidi.FirmwareVersion;

                if (shouldRefreshFromPrinter)
                {
                    printOptions.PostPrintUserSelectedMode = PostPrintUserSelectedMode.UsePrinterSettings;
                    // Only a provisional value: GetPostPrintOptionValues overwrites
                    // EndOfJobCutOption with the parsed printer value whenever
                    // shouldRefreshFromPrinter is true.
                    printOptions.EndOfJobCutOption = EndOfJobCutOption.CutAfterSet;
                }

                // Both calls write into the PrinterSettings object created above.
                GetPostPrintOptionValues(bidi, printOptions, shouldRefreshFromPrinter);
                GetSpeedAndEnergyPrintValues(bidi, printOptions, shouldRefreshFromPrinter, convertUnits);
            }
            else
            {
                ProxyLogger.Instance.Debug("While initializing 'Advanced Settings' dialog with I5311 values bidirectional information object cannot be null");
            }
        }

        public override void SetUserPostPrintOperation(PrinterComboBoxModel printerComboBoxModel, PrintOptions printOptions)
        {
            if (printerComboBoxModel == null || printerComboBoxModel.PrinterId != PrintEngine.Common.Framework.Constants.I5311PrinterID || printOptions == null)
                return;

            // With printer settings in use the cut option is ignored and the header only says
            // "SetByPrinter".
            if (printOptions.PostPrintUsePrinterSettings)
            {
                printOptions.PostPrintPrnHeaderUserOption = "SetByPrinter";
                return;
            }

            // Codes 0, 1, 2 and 4 match the ones the parser reads; any enum value not listed
            // leaves the header unchanged.
            switch (printOptions.EndOfJobCutOption)
            {
                case EndOfJobCutOption.None:
                    printOptions.PostPrintPrnHeaderUserOption = "Cut;0";
                    break;

                case EndOfJobCutOption.CutAfterLabel:
                    printOptions.PostPrintPrnHeaderUserOption = "Cut;1";
                    break;

                case EndOfJobCutOption.CutAfterSet:
                    printOptions.PostPrintPrnHeaderUserOption = "Cut;2";
                    break;

                case EndOfJobCutOption.CutAfterEvenRows:
                    // A row value of 3 gives "Cut;4;3"; the value is not clamped here.
                    printOptions.PostPrintPrnHeaderUserOption = string.Format("Cut;4;{0}", printOptions.PostPrintCutAfterRowValue);
                    break;
            }
        }

        public override void GetSpeedAndEnergyPrintValues(IBidirectionalInformation bidi, PrintOptions printOptions, bool shouldRefreshFromPrinter, bool convertUnits = true)
        {
            const int maxSmartSupportedSpeed = 4000;
            const int maxClassicSupportedSpeed = 3000;
            printOptions.PostPrintSpeedMin = 0;
            // Integer division truncates, so a density of 12 gives 2; a null bidi gives 0.
            int energyValue = (bidi?.UserPrintDensityAdjustment ?? 0) / 5;
            // Mils per second divided by 1000 gives inches per second, truncated, so 2500 gives 2.
            int speedValue = (bidi?.UserPrintSpeedInMilsPerSec ?? 0) / 1000;
            // A missing or zero maximum falls back to 4000, giving a maximum of 4; the smart-cell
            // maximum below falls back to 3000, giving 3.
            var maxPrinterSpeed = bidi != null && bidi.MaximumPrinterSupportedPrintSpeedInMilsPerSec != 0 ? bidi.MaximumPrinterSupportedPrintSpeedInMilsPerSec : maxSmartSupportedSpeed;
            var maxSmartCellSpeed = bidi != null && bidi.MaximumSmartCellSupportedPrintSpeedInMilsPerSec != 0 ? bidi.MaximumSmartCellSupportedPrintSpeedInMilsPerSec : maxClassicSupportedSpeed;

            printOptions.PostPrintSpeedMaxValue = maxPrinterSpeed / 1000;
            printOptions.PostPrintSpeedMaxSmartCellValue = maxSmartCellSpeed / 1000;

            if (shouldRefreshFromPrinter)
            {
                printOptions.PostPrintSpeedValue = speedValue;
                printOptions.PostPrintEnergyValue = energyValue;
            }

            if (convertUnits)
            {
                // Converts the speed fields in printOptions to the user's selected unit.
                ExtendedPrintOptionsHelper.SetSpeedValuesToMmForUserSelectedInchesUnit(printOptions, null);
            }

            //Have to re-assign this value due to SetSpeedValuesToMmForUserSelectedInchesUnit,
            // it will also convert the value to inch if is not a page width select
            if (shouldRefreshFromPrinter)
            {
                // After refreshing, the cache takes the converted speed from printOptions so the
                // two agree.
                speedValue = printOptions.PostPrintSpeedValue;
            }
            else if (convertUnits)
            {
                // Without a refresh, the raw printer speed is converted from inches to the current
                // unit and rounded to the nearest integer.
                speedValue = (int)Math.Round(speedValue.FromInches(ExtendedPrintOptionsHelper.GetCurrentUnitOfMeasure()));
            }
            // Set PrinterSettings back
            PrinterSettings.PostPrintSpeedValue = speedValue;
            // Energy is never unit-converted; the cache holds the density divided by 5.
            PrinterSettings.PostPrintEnergyValue = energyValue;
        }

        /// <summary>
        /// Parses the printer's UserPostPrintOperation and always writes the result to the cache,
        /// but writes it to printOptions only when refreshing; the cutter accessory is set on both
        /// regardless.
        /// </summary>
        private void GetPostPrintOptionValues(IBidirectionalInformation bidi, PrintOptions printOptions, bool shouldRefreshFromPrinter)
        {
            string userPostPrintOperation = bidi?.UserPostPrintOperation;
            EndOfJobCutOption postPrintCutType = GetUserPostPrintOperationCutOption(userPostPrintOperation, out int cutAfterSetLabelValue);

            if (shouldRefreshFromPrinter)
            {
                printOptions.EndOfJobCutOption = postPrintCutType;
                printOptions.PostPrintCutAfterRowValue = cutAfterSetLabelValue;
            }

            PrinterSettings.EndOfJobCutOption = postPrintCutType;
            PrinterSettings.PostPrintCutAfterRowValue = cutAfterSetLabelValue;

            printOptions.PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.HasPostPrintCutter;
            PrinterSettings.PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.HasPostPrintCutter;
        }

        /// <summary>
        /// Parses "Prefix;code[;rows]". "Cut;4;6" gives CutAfterEvenRows with 6 rows, and "Cut;0"
        /// gives None with 2 rows. Any prefix other than "Cut" followed by a numeric code gives
        /// CutAfterSet. A null, empty or single-field string returns CutAfterSet with 2.
        /// </summary>
        private EndOfJobCutOption GetUserPostPrintOperationCutOption(string userPostPrintOperation, out int cutAfterSetLabelValue)
        {
            // Default is Cut After Set
            // If Print Using Dip Switch then use default 
            var eoJCutOption = EndOfJobCutOption.CutAfterSet;
            cutAfterSetLabelValue = MIN_CUT_AFTER_SET;

            if (!string.IsNullOrEmpty(userPostPrintOperation))
            {
                var postPrintSplit = userPostPrintOperation.Split(';');
                if (postPrintSplit.Length > 1 && !string.IsNullOrEmpty(postPrintSplit[1]))
                {
                    if (int.TryParse(postPrintSplit[1], out var printOption))
                    {
                        // Ordinal, case-sensitive comparison, so "cut" falls to the else branch.
                        if (postPrintSplit[0].Equals("Cut"))
                        {
                            switch (printOption)
                            {
                                case 0:
                                    eoJCutOption = EndOfJobCutOption.None;
                                    break;
                                case 1:
                                    eoJCutOption = EndOfJobCutOption.CutAfterLabel;
                                    break;
                                case 2:
                                    eoJCutOption = EndOfJobCutOption.CutAfterSet;
                                    break;
                                case 4:
                                    eoJCutOption = EndOfJobCutOption.CutAfterEvenRows;
                                    break;
                                default:
                                    // If new values from printer that aren't handled assume Print using Dip Switch so is "Cut After Set"
                                    eoJCutOption = EndOfJobCutOption.CutAfterSet;
                                    break;
                            }
                        }
                        else
                        {
                            // Percent(%) will be reported on I5311 if Print Using Dip Switch is used, so always default to "Cut After Set" for values that aren't "Cut"
                            eoJCutOption = EndOfJobCutOption.CutAfterSet;
                        }
                    }
                    else
                    {
                        // A non-numeric code field returns the default before the row field is
                        // read, so the row count stays 2.
                        ProxyLogger.Instance.Debug("'User Post Print Operation' value for post print cut operation cut option could not be parsed into an integer, value: " + postPrintSplit[1]);
                        return eoJCutOption; // Can't continue parsing cut after set value, return default
                    }

                    // The row field is read for any code and any prefix; a non-numeric row field
                    // leaves the count at 2.
                    if (postPrintSplit.Length > 2)
                    {
                        if(int.TryParse(postPrintSplit[2], out var value))
                        {
                            cutAfterSetLabelValue = value < MIN_CUT_AFTER_SET ? MIN_CUT_AFTER_SET : value;
                        }
                    }
                }
            }

            return eoJCutOption;
        }

        public override void TrackAnalytics_OnPrintOrStore(IAnalyticsService analyticsService, PrintOptions printOptions)
        {
            // The five events are grouped under one super event, with each value sent as a string.
            using (analyticsService.StartSuperEvent("Post-Print Options Super Event"))
            {
                analyticsService.TrackEvent("Printer settings printer", "i5311");
                analyticsService.TrackEvent("Use printer settings", $"{printOptions.PostPrintUsePrinterSettings}");
                analyticsService.TrackEvent("Printer print speed", $"{printOptions.PostPrintSpeedValue}");
                analyticsService.TrackEvent("Printer print density", $"{printOptions.PostPrintEnergyValue}");
                analyticsService.TrackEvent("Printer post-print option", Enum.GetName(typeof(EndOfJobCutOption), printOptions.EndOfJobCutOption));
            }
        }

        public override void TrackAnalytics_SavedWithChanges(IAnalyticsService analyticsService, PrintOptions printOptionsBefore, PrintOptions printOptionsAfter)
        {
            if (printOptionsBefore == null || printOptionsAfter == null)
                return;

            // Each flag compares the options from before and after the save.
            var usePrinterSettingsChanged = !(printOptionsBefore.PostPrintUsePrinterSettings == printOptionsAfter.PostPrintUsePrinterSettings);
            var densityChanged = !(printOptionsBefore.PostPrintEnergyValue == printOptionsAfter.PostPrintEnergyValue);
            var speedChanged = !(printOptionsBefore.PostPrintSpeedValue == printOptionsAfter.PostPrintSpeedValue);
            // Toggling use-printer-settings also counts as a cut option change, so that toggle
            // always sends the cut option event too.
            var cutOptionChanged = !(printOptionsBefore.EndOfJobCutOption == printOptionsAfter.EndOfJobCutOption) || usePrinterSettingsChanged;

            // Nothing is tracked when none of the four values differ.
            if (densityChanged || speedChanged || usePrinterSettingsChanged || cutOptionChanged)
            {
                using (analyticsService.StartSuperEvent("Printer Settings Changed Super Event"))
                {
                    analyticsService.TrackEvent("Printer settings changed printer", "i5311");

                    if (usePrinterSettingsChanged)
                        analyticsService.TrackEvent("Use printer settings changed", $"{printOptionsAfter.PostPrintUsePrinterSettings}");

                    if (speedChanged)
                        analyticsService.TrackEvent("Printer print speed changed", $"{printOptionsBefore.PostPrintSpeedValue},{printOptionsAfter.PostPrintSpeedValue}");

                    if (densityChanged)
                        analyticsService.TrackEvent("Printer print density changed", $"{printOptionsBefore.PostPrintEnergyValue},{printOptionsAfter.PostPrintEnergyValue}");

                    if (cutOptionChanged)
                    {
                        // The report shows "Use Printer Settings" rather than the enum name while
                        // that flag is on.
                        var printerSettingsOption = printOptionsAfter.PostPrintUsePrinterSettings ? "Use Printer Settings" : Enum.GetName(typeof(EndOfJobCutOption), printOptionsAfter.EndOfJobCutOption);
                    analyticsService.TrackEvent("Printer post-print cut option changed", printerSettingsOption);
                    }
                }
            }
        }

        public override bool ShouldCheckSelectedCutOption(PrintOptions printOptions)
        {
            // True for every option except CutAfterSet, including None.
            return printOptions.EndOfJobCutOption != EndOfJobCutOption.CutAfterSet;
        }

        public override double GetMinLabelLengthForCutOptionInches()
        {
            // Returns MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES (0.4).
            return MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES;
        }

        public override int GetMinCutAfterSetValue()
        {
            // Returns the same floor the parser applies to row counts.
            return MIN_CUT_AFTER_SET;
        }
    }
}
