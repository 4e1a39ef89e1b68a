/*
 * Implements advanced print settings for the printer whose id matches I7500PrinterID.
 * GetAdvancedSettingsPrintOptions reads the printer's bidirectional status, sets visibility,
 * substrate and RFID flags, then fills PrintOptions and a new PrinterSettings cache with
 * accessory, cut, speed and density values. PrintOptions is overwritten from the printer only when
 * the user chose printer settings or is switching printers; the cache is always refreshed.
 * SetUserPostPrintOperation goes the other way, encoding the user's choices into a header string.
 * GetUserPostPrintOperationCutOption decodes the printer's own semicolon-separated operation
 * string, and the remaining methods report analytics and detect mismatches between printer state
 * and user choices.
 */
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Logging;
using PrintEngine.PrinterServices;
using PrintEngine.Printing;
using System;

namespace TORVOVO.Common.Components
{
    public class ExtendedPrintOptionsI7500 : ExtendedPrintOptions
    {
        /// <summary>
        /// Returned by GetMinLabelLengthForCutOptionInches.
        /// </summary>
        public const double MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES = 0.4;
        /// <summary>
        /// Default cut-after-set count when the printer string gives none and the installed
        /// accessory is not a label cutter; also returned by GetMinCutAfterSetValue.
        /// </summary>
        public const int MIN_CUT_AFTER_SET = 2;
        /// <summary>
        /// Default perforation-after-set count; with a label cutter installed it becomes the
        /// default cut count as well.
        /// </summary>
        private const int MIN_PERF_CUT_AFTER_SET = 1;

        /// <summary>
        /// Starts with an empty cache; each GetAdvancedSettingsPrintOptions call replaces it with a
        /// new one.
        /// </summary>
        public ExtendedPrintOptionsI7500()
        {
            PrinterSettings = new CachedAdvancedSettings();
        }

        public override void GetAdvancedSettingsPrintOptions(PrinterComboBoxModel printerComboBoxModel, PrinterServicesWrapper printerServicesWrapper, PrintOptions printOptions, bool convertUnits = true, bool changingSelectedPrinter = false)
        {
            // Calls for any other printer, or with no printer or options, return without touching
            // anything.
            if (printerComboBoxModel == null || printerComboBoxModel.PrinterId != PrintEngine.Common.Framework.Constants.I7500PrinterID || printOptions == null)
            {
                return;
            }

            // Both flags start hidden and are shown again only when the printer returns
            // bidirectional data, so a failed read leaves the settings hidden.
            printOptions.IsFlashAccessoryOptionsVisible = false;
            printOptions.IsPrinterSettingsVisible = false;

            // This flag decides whether PrintOptions is overwritten with printer values in the two
            // helper calls below, which receive it as shouldRefreshFromPrinter.
            bool userHasSelectPrinterSetting = printOptions.PostPrintUsePrinterSettings || changingSelectedPrinter;

            // A new cache per call keeps values read for a previously selected printer from
            // carrying over.
            PrinterSettings = new CachedAdvancedSettings();

            // The null-conditional operator yields null when no supply info comes back, which is
            // handled by the else branch.
            var bidi = printerServicesWrapper.GetSupplyInfoFromPrinter(printerComboBoxModel.PrinterName, true, true)?.NativeBiDi;

            if (bidi != null)
            {
                printOptions.IsFlashAccessoryOptionsVisible = true;
                printOptions.IsPrinterSettingsVisible = true;
                printOptions.IsSubstrateSmart = bidi != null ? bidi.SubstrateMode == AdvancedSettingsConstants.SUBSTRATE_MODE_SMART : false;
                printOptions.IsRfidLabel = bidi != null ? bidi.SubstrateIsRfidMedia : false;
                printOptions.IsRfidPrinter = bidi != null ? bidi.EncodeRfidDataSupported : false;

                // These defaults are then replaced by printer values, because the same flag makes
                // GetPostPrintAccessoryOptionValues write mode and cut option into PrintOptions.
                if (userHasSelectPrinterSetting)
                {
                    printOptions.PostPrintUserSelectedMode = PostPrintUserSelectedMode.Standard;
                    printOptions.EndOfJobCutOption = EndOfJobCutOption.NeverCut;
                }

                // Accessory and cut values are read before speed and density; both helpers also
                // write into PrinterSettings.
                GetPostPrintAccessoryOptionValues(bidi, printOptions, userHasSelectPrinterSetting);
                GetSpeedAndEnergyPrintValues(bidi, printOptions, userHasSelectPrinterSetting, convertUnits);
            }
            else
            {
                // A null status object is only logged at debug level; no exception is thrown and
                // PrintOptions keeps its previous post-print values.
                ProxyLogger.Instance.Debug("While initializing 'Advanced Settings' dialog with I7500 values bidirectional information object cannot be null");
            }
        }

        /// <summary>
        /// Encodes the user's post-print choice into PostPrintPrnHeaderUserOption, as opposed to
        /// GetUserPostPrintOperationCutOption, which decodes the printer's string in a different
        /// format.
        /// </summary>
        public override void SetUserPostPrintOperation(PrinterComboBoxModel printerComboBoxModel, PrintOptions printOptions)
        {
            if (printerComboBoxModel == null || printerComboBoxModel.PrinterId != PrintEngine.Common.Framework.Constants.I7500PrinterID || printOptions == null)
            {
                return;
            }

            // Using printer settings overrides every mode and cut choice with the single
            // SetByPrinter value.
            if (printOptions.PostPrintUsePrinterSettings)
            {
                printOptions.PostPrintPrnHeaderUserOption = "SetByPrinter";
                return;
            }

            // Modes not listed here, such as Standard, leave PostPrintPrnHeaderUserOption with
            // whatever value it already had.
            switch (printOptions.PostPrintUserSelectedMode)
            {
                case PostPrintUserSelectedMode.TearOff:
                    printOptions.PostPrintPrnHeaderUserOption = "TearOff";
                    break;
                case PostPrintUserSelectedMode.PeelAndPresent:
                    // Any peel mode other than Manual, including Disabled, is encoded as
                    // automatic.
                    if (printOptions.PostPrintUserSelectedPeelMode == PostPrintUserSelectedPeelMode.Manual)
                    {
                        printOptions.PostPrintPrnHeaderUserOption = "PeelAndPresentManualNext";
                    }
                    else
                    {
                        printOptions.PostPrintPrnHeaderUserOption = "PeelAndPresentAutoNext";
                    }
                    break;
                case PostPrintUserSelectedMode.InternalRewind:
                    printOptions.PostPrintPrnHeaderUserOption = "InternalRewind";
                    break;
                case PostPrintUserSelectedMode.Cutter:
                    // Counts are appended after semicolons; for example,
                    // CutAfterSetAndPerfCutAfterSet with cut count 3 and perforation count 2 gives
                    // BothCutAfterSet;3;2.
                    switch (printOptions.EndOfJobCutOption)
                    {
                        case EndOfJobCutOption.CutBetween:
                            printOptions.PostPrintPrnHeaderUserOption = "CutBetween";
                            break;
                        case EndOfJobCutOption.CutAtEnd:
                            printOptions.PostPrintPrnHeaderUserOption = "CutAtEnd";
                            break;
                        case EndOfJobCutOption.NeverCut:
                            printOptions.PostPrintPrnHeaderUserOption = "NeverCut";
                            break;
                        case EndOfJobCutOption.CutAfterSet:
                            printOptions.PostPrintPrnHeaderUserOption = string.Format("CutAfterSet;{0}", printOptions.PostPrintCutAfterRowValue);
                            break;
                        case EndOfJobCutOption.PerfCutAtEnd:
                            printOptions.PostPrintPrnHeaderUserOption = "PerfCutAtEnd";
                            break;
                        case EndOfJobCutOption.PerfCutAfterSet:
                            printOptions.PostPrintPrnHeaderUserOption = string.Format("PerfCutAfterSet;{0}", printOptions.PostPrintPerfAfterRowValue);
                            break;
                        case EndOfJobCutOption.CutAfterSetAndPerfCutAfterSet:
                            printOptions.PostPrintPrnHeaderUserOption = string.Format("BothCutAfterSet;{0};{1}", printOptions.PostPrintCutAfterRowValue, printOptions.PostPrintPerfAfterRowValue);
                            break;
                    }
                    break;
            }
        }

        public override void TrackAnalytics_OnPrintOrStore(IAnalyticsService analyticsService, PrintOptions printOptions)
        {
            // All five post-print events are grouped under one super event, which is closed when
            // the using block ends.
            using (analyticsService.StartSuperEvent("Post-Print Options Super Event"))
            {
                analyticsService.TrackEvent("Printer settings printer", "i7500", null);
                analyticsService.TrackEvent("Use printer settings", printOptions.PostPrintUsePrinterSettings.ToString(), null);
                analyticsService.TrackEvent("Printer print speed", printOptions.PostPrintSpeedValue.ToString(), null);
                analyticsService.TrackEvent("Printer print density", printOptions.PostPrintEnergyValue.ToString(), null);
                analyticsService.TrackEvent("Printer post-print option", Enum.GetName(typeof(EndOfJobCutOption), printOptions.EndOfJobCutOption), null);
            }
        }

        public override void TrackAnalytics_SavedWithChanges(IAnalyticsService analyticsService, PrintOptions printOptionsBefore, PrintOptions printOptionsAfter)
        {
            if (printOptionsBefore == null || printOptionsAfter == null)
            {
                return;
            }

            // Each flag compares one field before and after editing the dialog; nothing is sent
            // when none of them differ.
            bool hasPrinterSettingChanged = (printOptionsBefore.PostPrintUsePrinterSettings != printOptionsAfter.PostPrintUsePrinterSettings);
            bool hasEnergyChanged = (printOptionsBefore.PostPrintEnergyValue != printOptionsAfter.PostPrintEnergyValue);
            bool hasSpeedChanged = (printOptionsBefore.PostPrintSpeedValue != printOptionsAfter.PostPrintSpeedValue);
            // Toggling the use-printer-settings flag also counts as a cut option change, since the
            // effective cut behavior changes with it.
            bool hasCutOptionChanged = (printOptionsBefore.EndOfJobCutOption != printOptionsAfter.EndOfJobCutOption) || hasPrinterSettingChanged;

            if (hasEnergyChanged || hasSpeedChanged || hasPrinterSettingChanged || hasCutOptionChanged)
            {
                using (analyticsService.StartSuperEvent("Printer Settings Changed Super Event"))
                {
                    analyticsService.TrackEvent("Printer settings changed printer", "i7500", null);

                    if (hasPrinterSettingChanged)
                    {
                        analyticsService.TrackEvent("Use printer settings changed", printOptionsAfter.PostPrintUsePrinterSettings.ToString(), null);
                    }

                    if (hasSpeedChanged)
                    {
                        // Sends before and after values separated by a comma, for example 6,8 when
                        // the speed went from 6 to 8.
                        analyticsService.TrackEvent("Printer print speed changed", string.Format("{0},{1}", printOptionsBefore.PostPrintSpeedValue, printOptionsAfter.PostPrintSpeedValue), null);
                    }

                    if (hasEnergyChanged)
                    {
                        analyticsService.TrackEvent("Printer print density changed", string.Format("{0},{1}", printOptionsBefore.PostPrintEnergyValue, printOptionsAfter.PostPrintEnergyValue), null);
                    }

                    if (hasCutOptionChanged)
                    {
                        // With printer settings in use, the enum name is replaced by a fixed
                        // label, because the user's own cut choice no longer applies.
                        string value = printOptionsAfter.PostPrintUsePrinterSettings ? "Use Printer Settings" : Enum.GetName(typeof(EndOfJobCutOption), printOptionsAfter.EndOfJobCutOption);
                        analyticsService.TrackEvent("Printer post-print cut option changed", value, null);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when the printer reports a non-Standard accessory mode with a Rewind
        /// or RewindWithLaminator accessory installed, and that mode is anything other than
        /// TearOff. A null status object gives false. On true it also records an analytics event
        /// through the service locator before returning.
        /// </summary>
        public static bool IsTwoSidedPrintingMismatchedWithPrinterOptions(IBidirectionalInformation bidi)
        {
            PostPrintUserSelectedMode printerAccessoryMode = PostPrintUserSelectedMode.Standard;
            PostPrintAccessoryInstalled postPrintAccessoryTypeInstalled = PostPrintAccessoryInstalled.NotInstalled;

            if (bidi != null)
            {
                printerAccessoryMode = (PostPrintUserSelectedMode)bidi.PrinterAccessoryMode;
                postPrintAccessoryTypeInstalled = (PostPrintAccessoryInstalled)bidi.PostPrintAccessoryType;
            }
            if (printerAccessoryMode != PostPrintUserSelectedMode.Standard && postPrintAccessoryTypeInstalled != PostPrintAccessoryInstalled.NotInstalled)
            {
                if ((postPrintAccessoryTypeInstalled == PostPrintAccessoryInstalled.Rewind || postPrintAccessoryTypeInstalled == PostPrintAccessoryInstalled.RewindWithLaminator) && printerAccessoryMode != PostPrintUserSelectedMode.TearOff)
                {
                    ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current).TrackEvent("I7500 double-sided print mode mismatch", "true", null);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false for a null status object or when the installed accessory is neither Rewind
        /// nor RewindWithLaminator. For PeelAndPresent on the printer, the user must also pick
        /// PeelAndPresent with the same Auto or Manual peel mode; any other combination, including
        /// a printer peel mode that is neither Auto nor Manual, counts as a mismatch. For
        /// InternalRewind and TearOff, only the user's mode must match. Any other printer mode
        /// gives false.
        /// </summary>
        public bool IsPeelPrintModeMismatchedWithUserOptions(IBidirectionalInformation bidi, PrintOptions printOptions)
        {
            if (bidi != null)
            {
                PostPrintAccessoryInstalled printerAccessoryInstalled = (PostPrintAccessoryInstalled)(bidi != null ? bidi.PostPrintAccessoryType : -1);
                if (printerAccessoryInstalled != PostPrintAccessoryInstalled.Rewind && printerAccessoryInstalled != PostPrintAccessoryInstalled.RewindWithLaminator)
                {
                    return false;
                }

                PostPrintUserSelectedMode printerAccessoryMode = (PostPrintUserSelectedMode)(bidi != null ? bidi.PrinterAccessoryMode : -1);
                switch (printerAccessoryMode)
                {
                    case PostPrintUserSelectedMode.PeelAndPresent:
                        if (printOptions.PostPrintUserSelectedMode == PostPrintUserSelectedMode.PeelAndPresent)
                        {
                            PostPrintUserSelectedPeelMode peelAndPresentMode = (PostPrintUserSelectedPeelMode)(bidi != null ? bidi.PeelAndPresentMode : -1);
                            switch (peelAndPresentMode)
                            {
                                case PostPrintUserSelectedPeelMode.Auto:
                                    return (printOptions.PostPrintUserSelectedPeelMode != PostPrintUserSelectedPeelMode.Auto);
                                case PostPrintUserSelectedPeelMode.Manual:
                                    return (printOptions.PostPrintUserSelectedPeelMode != PostPrintUserSelectedPeelMode.Manual);
                            }
                        }
                        return true;
                    case PostPrintUserSelectedMode.InternalRewind:
                        return (printOptions.PostPrintUserSelectedMode != PostPrintUserSelectedMode.InternalRewind);
                    case PostPrintUserSelectedMode.TearOff:
                        return (printOptions.PostPrintUserSelectedMode != PostPrintUserSelectedMode.TearOff);
                }
            }
            return false;
        }

        /// <summary>
        /// Casting -1 to an enum is legal in C#, so a null status object produces out-of-range enum
        /// values instead of an exception.
        /// </summary>
        private void GetPostPrintAccessoryOptionValues(IBidirectionalInformation bidi, PrintOptions printOptions, bool shouldRefreshFromPrinter)
        {
            PostPrintAccessoryInstalled printerAccessoryInstalled = (PostPrintAccessoryInstalled)(bidi != null ? bidi.PostPrintAccessoryType : -1);
            PostPrintUserSelectedMode printerAccessoryMode = (PostPrintUserSelectedMode)(bidi != null ? bidi.PrinterAccessoryMode : -1);
            PostPrintUserSelectedPeelMode peelAndPresentMode = (PostPrintUserSelectedPeelMode)(bidi != null ? bidi.PeelAndPresentMode : -1);
            string sUserPostPrintOption = bidi != null ? bidi.UserPostPrintOperation : null;

            int cutAfterSetLabelValue;
            int perfAfterSetLabelValue;
            // Both counts come back from the parser with defaults when the printer string carries
            // none.
            EndOfJobCutOption value = GetUserPostPrintOperationCutOption(sUserPostPrintOption, printerAccessoryInstalled, out cutAfterSetLabelValue, out perfAfterSetLabelValue);

            // PrintOptions keeps the user's own choices unless a refresh from the printer is
            // requested.
            if (shouldRefreshFromPrinter)
            {
                printOptions.PostPrintUserSelectedMode = printerAccessoryMode;
                printOptions.PostPrintUserSelectedPeelMode = peelAndPresentMode;
                printOptions.PostPrintAccessoryTypeInstalled = printerAccessoryInstalled;
                printOptions.EndOfJobCutOption = value;
                printOptions.PostPrintCutAfterRowValue = cutAfterSetLabelValue;
                printOptions.PostPrintPerfAfterRowValue = perfAfterSetLabelValue;
            }

            // The cache always records what the printer reports, whether or not PrintOptions was
            // refreshed.
            PrinterSettings.PostPrintUserSelectedMode = printerAccessoryMode;
            PrinterSettings.PostPrintUserSelectedPeelMode = peelAndPresentMode;
            PrinterSettings.PostPrintAccessoryTypeInstalled = printerAccessoryInstalled;
            PrinterSettings.EndOfJobCutOption = value;
            PrinterSettings.PostPrintCutAfterRowValue = cutAfterSetLabelValue;
            PrinterSettings.PostPrintPerfCutAfterRowValue = perfAfterSetLabelValue;
        }

        public override void GetSpeedAndEnergyPrintValues(IBidirectionalInformation bidi, PrintOptions printOptions, bool shouldRefreshFromPrinter, bool convertUnits = true)
        {
            // Used only when there is no status object, giving a maximum of 12 after division by
            // 1000.
            const int DEFAULT_MAX_SPEED_MILS_SEC = 12000;

            // The lower bound is fixed at zero regardless of the printer.
            printOptions.PostPrintSpeedMin = 0;
            // Integer division truncates; for example, a reported density of 23 gives 4.
            int energyValue = (bidi != null ? bidi.UserPrintDensityAdjustment : 0) / 5;
            // Mils per second divided by 1000 gives whole inches per second; for example, 8000
            // gives 8.
            int speedMils = (bidi != null ? bidi.UserPrintSpeedInMilsPerSec : 0) / 1000;

            int maxSpeed = bidi != null ? bidi.MaximumPrinterSupportedPrintSpeedInMilsPerSec : DEFAULT_MAX_SPEED_MILS_SEC;
            printOptions.PostPrintSpeedMaxValue = maxSpeed / 1000;
            // Without a status object the smart-cell maximum is 0.
            printOptions.PostPrintSpeedMaxSmartCellValue = bidi != null ? bidi.MaximumSmartCellSupportedPrintSpeedInMilsPerSec / 1000 : 0;

            if (shouldRefreshFromPrinter)
            {
                printOptions.PostPrintSpeedValue = speedMils;
                printOptions.PostPrintEnergyValue = energyValue;
            }

            // The helper runs after the refresh, so it sees the printer values just written into
            // PrintOptions.
            if (convertUnits)
            {
                ExtendedPrintOptionsHelper.SetSpeedValuesToMmForUserSelectedInchesUnit(printOptions);
            }

            // After a refresh the cache takes the speed as it now stands in PrintOptions, so both
            // agree. Otherwise the inches-per-second value read above is converted from inches to
            // the current unit and rounded to an integer. Density is never converted.
            if (shouldRefreshFromPrinter)
            {
                speedMils = printOptions.PostPrintSpeedValue;
            }
            else
            {
                // need extra conversion when elsewhere the control is unfamiliar with the user's preferred
                // unit of measure
                if (convertUnits)
                {
                    speedMils = ((int)Math.Round(TerminalBlockUnitOfMeasureExtensions.FromInches(speedMils, ExtendedPrintOptionsHelper.GetCurrentUnitOfMeasure())));
                }
            }
            PrinterSettings.PostPrintSpeedValue = speedMils;
            PrinterSettings.PostPrintEnergyValue = energyValue;
        }

        /// <summary>
        /// Defaults are NeverCut, a cut count of 2 and a perforation count of 1, or 1 and 1 with a
        /// label cutter installed. A null or empty string, or one without a non-empty second field,
        /// returns these defaults. The first field must equal Cut exactly, with a case-sensitive
        /// comparison, for the second field to pick the cut option. The third field sets a count or
        /// turns CutAtEnd into PerfCutAtEnd, and the fourth sets the perforation count only for the
        /// combined option. For example, Cut;5;3;2 gives CutAfterSetAndPerfCutAfterSet with counts
        /// 3 and 2.
        /// </summary>
        internal EndOfJobCutOption GetUserPostPrintOperationCutOption(string userPostPrintOperation, PostPrintAccessoryInstalled postPrintAccessoryInstalled, out int cutAfterSetLabelValue, out int perfAfterSetLabelValue)
        {
            EndOfJobCutOption endOfJobCutOption = EndOfJobCutOption.NeverCut;
            cutAfterSetLabelValue = MIN_CUT_AFTER_SET;
            perfAfterSetLabelValue = MIN_PERF_CUT_AFTER_SET;

            if (postPrintAccessoryInstalled == PostPrintAccessoryInstalled.LabelCutter)
            {
                cutAfterSetLabelValue = MIN_PERF_CUT_AFTER_SET;
                perfAfterSetLabelValue = MIN_PERF_CUT_AFTER_SET;
            }

            if (!string.IsNullOrEmpty(userPostPrintOperation))
            {
                string[] strArray = userPostPrintOperation.Split(';');
                if (strArray.Length > 1 && !string.IsNullOrEmpty(strArray[1]))
                {
                    int result;
                    if (int.TryParse(strArray[1], out result))
                    {
                        // A different first field gives NeverCut but still falls through to the
                        // count parsing below, where NeverCut matches no case.
                        if (strArray[0].Equals("Cut"))
                        {
                            // Code 3 and any other unlisted code fall to NeverCut.
                            switch (result)
                            {
                                case 0:
                                    endOfJobCutOption = EndOfJobCutOption.CutBetween;
                                    break;
                                case 1:
                                    endOfJobCutOption = EndOfJobCutOption.CutAtEnd;
                                    break;
                                case 2:
                                    endOfJobCutOption = EndOfJobCutOption.NeverCut;
                                    break;
                                case 4:
                                    endOfJobCutOption = EndOfJobCutOption.CutAfterSet;
                                    break;
                                case 5:
                                    endOfJobCutOption = EndOfJobCutOption.CutAfterSetAndPerfCutAfterSet;
                                    break;
                                case 6:
                                    endOfJobCutOption = EndOfJobCutOption.PerfCutAfterSet;
                                    break;
                                default:
                                    endOfJobCutOption = EndOfJobCutOption.NeverCut;
                                    break;
                            }
                        }
                        else
                        {
                            endOfJobCutOption = EndOfJobCutOption.NeverCut;
                        }
                    }
                    else
                    {
                        // An unparseable code returns the defaults at once and skips the count
                        // fields.
                        ProxyLogger.Instance.Debug("'User Post Print Operation' value for post print cut operation cut option could not be parsed into an integer, value: " + strArray[1]);
                        return endOfJobCutOption;
                    }

                    int cutAfterSetParsedRowConfiguration;
                    // The same third field means the cut count or the perforation count depending
                    // on the option; for example, Cut;1;1 becomes PerfCutAtEnd and Cut;1;0 stays
                    // CutAtEnd.
                    if (strArray.Length > 2 && int.TryParse(strArray[2], out cutAfterSetParsedRowConfiguration))
                    {
                        switch (endOfJobCutOption)
                        {
                            case EndOfJobCutOption.CutAfterSetAndPerfCutAfterSet:
                            case EndOfJobCutOption.CutAfterSet:
                                cutAfterSetLabelValue = cutAfterSetParsedRowConfiguration;
                                break;
                            case EndOfJobCutOption.PerfCutAfterSet:
                                perfAfterSetLabelValue = cutAfterSetParsedRowConfiguration;
                                break;
                            case EndOfJobCutOption.CutAtEnd:
                                endOfJobCutOption = cutAfterSetParsedRowConfiguration == 1 ? EndOfJobCutOption.PerfCutAtEnd : EndOfJobCutOption.CutAtEnd;
                                break;
                        }
                    }

                    int perfAfetrSetParsedRowConfiguration;
                    // A fourth field is read only for the combined option; for the others it is
                    // ignored.
                    if (strArray.Length > 3 && int.TryParse(strArray[3], out perfAfetrSetParsedRowConfiguration))
                    {
                        if (endOfJobCutOption == EndOfJobCutOption.CutAfterSetAndPerfCutAfterSet)
                        {
                            perfAfterSetLabelValue = perfAfetrSetParsedRowConfiguration;
                        }
                    }
                }
            }

            return endOfJobCutOption;
        }
        /// <summary>
        /// True only in Cutter mode with a cut option other than NeverCut.
        /// </summary>
        public override bool ShouldCheckSelectedCutOption(PrintOptions printOptions)
        {
            return printOptions.PostPrintUserSelectedMode == PostPrintUserSelectedMode.Cutter &&
                !(printOptions.EndOfJobCutOption == EndOfJobCutOption.NeverCut);
        }

        public override double GetMinLabelLengthForCutOptionInches()
        {
            return MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES;
        }

        public override int GetMinCutAfterSetValue()
        {
            return MIN_CUT_AFTER_SET;
        }
    }
}
