/*
 * Connects the I4311 printer's bidirectional status report with the advanced-settings dialog's
 * PrintOptions. GetAdvancedSettingsPrintOptions fetches that report, then fills the post-print cut
 * choice and the speed and density through the two helper methods, which also fill the
 * PrinterSettings cache with the printer-side values. SetUserPostPrintOperation goes the other
 * way: it encodes the chosen cut mode into a "Cut;code[;count]" header string, the same shape
 * GetUserPostPrintOperationCutOption parses from the printer. PrinterSettings is state shared
 * across calls. GetAdvancedSettingsPrintOptions replaces it before the helpers write into it, so
 * the helpers must run after that reset. The analytics methods only report option values and
 * changes.
 */
extern alias PrinterServicesNamespaceAlias;

using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Logging;
using PrintEngine.Printing;
using System;
using PrintEngine.PrinterServices;
using TORVOVO.Core.Application;
using PrintEngine.UDF.Logic;

namespace TORVOVO.Common.Components
{
    public class ExtendedPrintOptionsI3311 : ExtendedPrintOptions
    {
        /// <summary>
        /// Value in inches, returned by GetMinLabelLengthForCutOptionInches.
        /// </summary>
        private const double MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES = 0.4;
        /// <summary>
        /// Smallest cut-after-set count. It is the default when the printer gives no count or one
        /// that cannot be parsed, and the floor for any count that is parsed.
        /// GetMinCutAfterSetValue also returns it.
        /// </summary>
        private const int MIN_CUT_AFTER_SET = 2;
        /// <summary>
        /// Starts the cache in mode None with cut-after-set. GetAdvancedSettingsPrintOptions later
        /// replaces it with a cache whose mode is PrinterSettings.
        /// </summary>
        public ExtendedPrintOptionsI3311()
        {
            PrinterSettings = new CachedAdvancedSettings
            {
                PostPrintEnergyValue = 0,
                PostPrintSpeedValue = 0,
                PostPrintUserSelectedMode = PostPrintUserSelectedMode.None,
                PostPrintUserSelectedPeelMode = PostPrintUserSelectedPeelMode.PeelOff,
                PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.AccessoryCarrierHMI,
                EndOfJobCutOption = EndOfJobCutOption.CutAfterSet,
                PerfCutOption = PerforationCutOption.NoCutAfterRow,
                PostPrintCutAfterRowValue = 0,
                PostPrintPerfCutAfterRowValue = 0,
                IsPerforationCutterPerforationOptionSelected = false
            };
        }

        public override void GetAdvancedSettingsPrintOptions(PrinterComboBoxModel printerComboBoxModel, PrinterServicesWrapper printerServicesWrapper, PrintOptions printOptions, bool convertUnits = true, bool changingSelectedPrinter = false)
        {
            // Returns early for any other printer model or a missing combo box model or options
            // object, so both PrinterSettings and printOptions keep their previous state.
            if (printerComboBoxModel == null || printerComboBoxModel.PrinterId != PrintEngine.Common.Framework.Constants.I3311PrinterID || printOptions == null) return;

            // Both sections start hidden. The printer-settings section is shown again only if a
            // status report arrives below.
            printOptions.IsFlashAccessoryOptionsVisible = false;
            printOptions.IsPrinterSettingsVisible = false;
            printOptions.PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.AccessoryCarrierHMI;

            // Values are re-read from the printer when the user already chose printer settings, or
            // when the selected printer is changing. Otherwise the helpers leave the user's dialog
            // values alone and fill only the cache.
            var usePrinterSettings = printOptions.PostPrintUsePrinterSettings;
            if (!usePrinterSettings)
                usePrinterSettings = changingSelectedPrinter;

            // A fresh cache is built on every call. If no status report arrives, the cache stays
            // at these defaults.
            PrinterSettings = new CachedAdvancedSettings
            {
                PostPrintEnergyValue = 0,
                PostPrintSpeedValue = 0,
                PostPrintUserSelectedMode = PostPrintUserSelectedMode.PrinterSettings,
                PostPrintUserSelectedPeelMode = PostPrintUserSelectedPeelMode.PeelOff,
                PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.AccessoryCarrierHMI,
                EndOfJobCutOption = EndOfJobCutOption.CutAfterSet,
                PerfCutOption = PerforationCutOption.NoCutAfterRow,
                PostPrintCutAfterRowValue = 0,
                PostPrintPerfCutAfterRowValue = 0,
                IsPerforationCutterPerforationOptionSelected = false
            };

            // The null-conditional means a missing supply-info result gives a null report, which
            // takes the logging branch.
            var bidirectionalInformation = printerServicesWrapper.GetSupplyInfoFromPrinter(printerComboBoxModel.PrinterName, true, true)?.NativeBiDi;

            if (bidirectionalInformation != null)
            {
                printOptions.IsPrinterSettingsVisible = true;
                // True only when the printer reports SmartCell sensor mode.
                printOptions.IsSubstrateSmart = bidirectionalInformation != null ? bidirectionalInformation.SubstrateMode == NativeBiDirectionalEnums.SensorMode.SmartCell : false;
                printOptions.FirmwareVersion = bidirectionalInformation.FirmwareVersion;

                if (usePrinterSettings)
                {
                    // Presets cut-after-set. GetPostPrintOptionValues then overwrites
                    // EndOfJobCutOption with the printer's parsed value, because the same flag
                    // drives its refresh.
                    printOptions.PostPrintUserSelectedMode = PostPrintUserSelectedMode.PrinterSettings;
                    printOptions.EndOfJobCutOption = EndOfJobCutOption.CutAfterSet;
                }

                // Cut options are read first, then speed and density. Both write into the
                // PrinterSettings created above.
                GetPostPrintOptionValues(bidirectionalInformation, printOptions, usePrinterSettings);

                GetSpeedAndEnergyPrintValues(bidirectionalInformation, printOptions, usePrinterSettings, convertUnits);
            }
            else
            {
                ProxyLogger.Instance.Debug("While initializing 'Advanced Settings' dialog with I3311 values bidirectional information object cannot be null");
            }
        }
        public override void SetUserPostPrintOperation(PrinterComboBoxModel printerComboBoxModel, PrintOptions printOptions)
        {
            if (printerComboBoxModel == null || printerComboBoxModel.PrinterId != PrintEngine.Common.Framework.Constants.I3311PrinterID || printOptions == null) return;

            // In printer-settings mode the printer decides, so no cut code is sent.
            if (printOptions.PostPrintUsePrinterSettings == true)
                printOptions.PostPrintPrnHeaderUserOption = "SetByPrinter";
            else
            {
                // These codes are the ones GetUserPostPrintOperationCutOption parses. An enum
                // value not listed here leaves the header field unchanged.
                switch (printOptions.EndOfJobCutOption)
                {
                    case EndOfJobCutOption.None:
                        printOptions.PostPrintPrnHeaderUserOption = "Cut;0";
                        break;
                    case EndOfJobCutOption.CutAfterJob:
                        printOptions.PostPrintPrnHeaderUserOption = "Cut;1";
                        break;
                    case EndOfJobCutOption.CutAfterSet:
                        printOptions.PostPrintPrnHeaderUserOption = "Cut;2";
                        break;
                    case EndOfJobCutOption.PerforationCut:
                        // Perforation appends the row count. For example, a
                        // PostPrintCutAfterRowValue of 5 gives "Cut;4;5".
                        printOptions.PostPrintPrnHeaderUserOption = String.Format("Cut;4;{0}", printOptions.PostPrintCutAfterRowValue);
                        break;
                }
            }
        }

        public override void GetSpeedAndEnergyPrintValues(IBidirectionalInformation bidi, PrintOptions printOptions, bool shouldRefreshFromPrinter, bool convertUnits = true)
        {
            // Fallback maximum speeds in mils per second (1000 mils = 1 inch). They are used when
            // there is no report or the report gives 0.
            int defaultBeveneerMaxSpeedMilsPerSec = 4000;
            int defaultBeveneerSmartCellMaxSpeedMilsPerSec = 3000;

            printOptions.PostPrintSpeedMin = 0;

            // printDensity is the reported density adjustment divided by 5. printDensityAdjustment
            // holds the speed in inches per second, so 6000 mils/s becomes 6.
            var printDensity = (bidi != null ? bidi.UserPrintDensityAdjustment : 0) / 5;
            var printDensityAdjustment = (bidi != null ? bidi.UserPrintSpeedInMilsPerSec : 0) / 1000;
            // For example, when the report gives 0 the default applies, so the dialog maximum
            // becomes 4000 / 1000 = 4, and 3000 / 1000 = 3 for SmartCell media.
            var maxSpeedMilsPerSec = (bidi != null && bidi.MaximumPrinterSupportedPrintSpeedInMilsPerSec != 0 ? bidi.MaximumPrinterSupportedPrintSpeedInMilsPerSec : defaultBeveneerMaxSpeedMilsPerSec);
            var smartCellMaxSpeedMilsPerSec = (bidi != null && bidi.MaximumSmartCellSupportedPrintSpeedInMilsPerSec != 0 ? bidi.MaximumSmartCellSupportedPrintSpeedInMilsPerSec : defaultBeveneerSmartCellMaxSpeedMilsPerSec);
            printOptions.PostPrintSpeedMaxValue = maxSpeedMilsPerSec / 1000;
            printOptions.PostPrintSpeedMaxSmartCellValue = smartCellMaxSpeedMilsPerSec / 1000;

            // Only a refresh copies the printer's speed and density into the dialog values.
            if (shouldRefreshFromPrinter)
            {
                printOptions.PostPrintSpeedValue = printDensityAdjustment;
                printOptions.PostPrintEnergyValue = printDensity;
            }

            // Runs after that copy so the helper sees the refreshed speed values.
            if (convertUnits)
                ExtendedPrintOptionsHelper.SetSpeedValuesToMmForUserSelectedInchesUnit(printOptions);

            // The cached speed follows the dialog's unit. On a refresh it is read back from
            // printOptions after the helper has run. Otherwise the printer's inch value is
            // converted with the current unit of measure and rounded. With convertUnits false it
            // stays in inches.
            if (shouldRefreshFromPrinter)
                printDensityAdjustment = printOptions.PostPrintSpeedValue;
            else if (convertUnits)
                printDensityAdjustment = (int)Math.Round(TerminalBlockUnitOfMeasureExtensions.FromInches(printDensityAdjustment, ExtendedPrintOptionsHelper.GetCurrentUnitOfMeasure()));

            PrinterSettings.PostPrintSpeedValue = printDensityAdjustment;
            // Density is cached without any unit conversion.
            PrinterSettings.PostPrintEnergyValue = printDensity;
        }

        private void GetPostPrintOptionValues(IBidirectionalInformation bidi, PrintOptions printOptions, bool shouldRefreshFromPrinter)
        {
            // A null report gives null, which the parser maps to cut-after-set with a count of 2.
            var bidiEndOfJobCutOption = bidi != null ? bidi.UserPostPrintOperation : null;

            EndOfJobCutOption eojCutOption = GetUserPostPrintOperationCutOption(bidiEndOfJobCutOption, out var cutAfterSetValue);

            // Without a refresh the user's dialog choice is kept, while the cache still receives
            // the printer's value.
            if (shouldRefreshFromPrinter)
            {
                printOptions.EndOfJobCutOption = eojCutOption;
                printOptions.PostPrintCutAfterRowValue = cutAfterSetValue;
            }

            PrinterSettings.EndOfJobCutOption = eojCutOption;
            PrinterSettings.PostPrintCutAfterRowValue = cutAfterSetValue;

            // The accessory type is fixed for this model, whatever the report says.
            printOptions.PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.AccessoryCarrierHMI;
            PrinterSettings.PostPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.AccessoryCarrierHMI;
        }

        /// <summary>
        /// Parses a printer string shaped "Cut;code;count". The defaults, cut-after-set and
        /// MIN_CUT_AFTER_SET, are returned unchanged for null, empty or single-field input.
        /// </summary>
        private EndOfJobCutOption GetUserPostPrintOperationCutOption(string userPostPrintOperation, out int cutAfterSetLabelValue)
        {
            EndOfJobCutOption userPostPrintOperationCutOption = EndOfJobCutOption.CutAfterSet;
            cutAfterSetLabelValue = MIN_CUT_AFTER_SET;

            if (!string.IsNullOrEmpty(userPostPrintOperation))
            {
                string[] splitUserPostPrintOption = userPostPrintOperation.Split(';');

                // Needs at least two fields and a non-empty code, so "Cut" or "Cut;" keeps the
                // defaults.
                if (splitUserPostPrintOption.Length > 1 && !string.IsNullOrEmpty(splitUserPostPrintOption[1]))
                {
                    if (Int32.TryParse(splitUserPostPrintOption[1], out int userPostPrintOperationValue))
                    {
                        // Case-sensitive match on the first field. Any other command word falls
                        // back to cut-after-set.
                        if (splitUserPostPrintOption[0].Equals("Cut"))
                        {
                            // Codes: 0 none, 1 after job, 2 after set, 4 perforation. Any other
                            // number, such as 3, falls back to cut-after-set.
                            switch (userPostPrintOperationValue)
                            {
                                case 0:
                                    userPostPrintOperationCutOption = EndOfJobCutOption.None;
                                    break;
                                case 1:
                                    userPostPrintOperationCutOption = EndOfJobCutOption.CutAfterJob;
                                    break;
                                case 2:
                                    userPostPrintOperationCutOption = EndOfJobCutOption.CutAfterSet;
                                    break;
                                case 4:
                                    userPostPrintOperationCutOption = EndOfJobCutOption.PerforationCut;
                                    break;
                                default:
                                    userPostPrintOperationCutOption = EndOfJobCutOption.CutAfterSet;
                                    break;
                            }
                        }
                        else
                            userPostPrintOperationCutOption = EndOfJobCutOption.CutAfterSet;
                    }
                    else
                    {
                        // A code that cannot be parsed returns at once, so the count is never
                        // read: "Cut;x;5" yields cut-after-set with 2.
                        ProxyLogger.Instance.Debug("'User Post Print Operation' value for post print cut operation cut option could not be parsed into an integer, value: " + splitUserPostPrintOption[1]);
                        return userPostPrintOperationCutOption;
                    }

                    // The count is read whatever the command word or code was. For example,
                    // "Cut;4;1" gives perforation with 2 (raised to the floor), "Cut;4;10" gives
                    // 10, and a non-numeric count keeps 2. Fields after the third are ignored.
                    if (splitUserPostPrintOption.Length > 2)
                    {
                        if (Int32.TryParse(splitUserPostPrintOption[2], out int userPostPrintOperationCutAfterSetValue))
                        {
                            cutAfterSetLabelValue = (userPostPrintOperationCutAfterSetValue >= MIN_CUT_AFTER_SET) ? userPostPrintOperationCutAfterSetValue : MIN_CUT_AFTER_SET;
                        }
                    }
                }
            }

            return userPostPrintOperationCutOption;
        }

        public override void TrackAnalytics_OnPrintOrStore(IAnalyticsService analyticsService, PrintOptions printOptions)
        {
            // The using block closes the super event once the five events are tracked, so they are
            // grouped under it.
            using (analyticsService.StartSuperEvent("Post-Print Options Super Event"))
            {
                analyticsService.TrackEvent("Printer settings printer", "i3311");
                analyticsService.TrackEvent("Use printer settings", printOptions.PostPrintUsePrinterSettings.ToString());
                analyticsService.TrackEvent("Printer print speed", printOptions.PostPrintSpeedValue.ToString());
                analyticsService.TrackEvent("Printer print density", printOptions.PostPrintEnergyValue.ToString());
                analyticsService.TrackEvent("Printer post-print option", Enum.GetName(typeof(EndOfJobCutOption), printOptions.EndOfJobCutOption));
            }
        }

        public override void TrackAnalytics_SavedWithChanges(IAnalyticsService analyticsService, PrintOptions printOptionsBefore, PrintOptions printOptionsAfter)
        {
            if (printOptionsBefore == null || printOptionsAfter == null)
                return;

            var hasUsePrinterSettingsChanged = !printOptionsBefore.PostPrintUsePrinterSettings.Equals(printOptionsAfter.PostPrintUsePrinterSettings);
            var hasPrintDensityChanged = !printOptionsBefore.PostPrintEnergyValue.Equals(printOptionsAfter.PostPrintEnergyValue);
            var hasPrintSpeedChanged = !printOptionsBefore.PostPrintSpeedValue.Equals(printOptionsAfter.PostPrintSpeedValue);
            // Toggling use-printer-settings also counts as a post-print option change, because the
            // reported option then switches to or from "Use Printer Settings".
            var hasPostPrintOptionChanged = !printOptionsBefore.EndOfJobCutOption.Equals(printOptionsAfter.EndOfJobCutOption) || hasUsePrinterSettingsChanged;

            if (hasPrintDensityChanged || hasPrintSpeedChanged || hasUsePrinterSettingsChanged || hasPostPrintOptionChanged)
            {
                using (var settingsChangedSuperEvent = analyticsService.StartSuperEvent("Printer Settings Changed Super Event"))
                {
                    analyticsService.TrackEvent("Printer settings changed printer", "i3311");

                    if (hasUsePrinterSettingsChanged)
                        analyticsService.TrackEvent("Use printer settings changed", printOptionsAfter.PostPrintUsePrinterSettings.ToString());

                    // Speed and density events carry "before,after", for example "4,6".
                    if (hasPrintSpeedChanged)
                        analyticsService.TrackEvent("Printer print speed changed", $"{printOptionsBefore.PostPrintSpeedValue.ToString()},{printOptionsAfter.PostPrintSpeedValue.ToString()}");

                    if (hasPrintDensityChanged)
                        analyticsService.TrackEvent("Printer print density changed", $"{printOptionsBefore.PostPrintEnergyValue.ToString()},{printOptionsAfter.PostPrintEnergyValue.ToString()}");

                    if (hasPostPrintOptionChanged)
                    {
                        // Reports "Use Printer Settings" instead of the cut name when that mode is
                        // on after the save.
                        var printOptionsValue = printOptionsAfter.PostPrintUsePrinterSettings ? "Use Printer Settings" : Enum.GetName(typeof(EndOfJobCutOption), printOptionsAfter.EndOfJobCutOption);
                        analyticsService.TrackEvent("Printer post-print cut option changed", printOptionsValue);
                    }
                }
            }
        }

        public override bool ShouldCheckSelectedCutOption(PrintOptions printOptions)
        {
            // Any cut choice other than cut-after-set returns true.
            return printOptions.EndOfJobCutOption != EndOfJobCutOption.CutAfterSet;
        }

        public override double GetMinLabelLengthForCutOptionInches()
        {
            return MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES;
        }

        public override int GetMinCutAfterSetValue()
        {
            // The same floor the parser applies to counts read from the printer.
            return MIN_CUT_AFTER_SET;
        }
    }
}
