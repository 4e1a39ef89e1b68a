/*
 * Static helpers that decide whether an end-of-job cut or perforate option would leave a strip of
 * stock shorter than a given minimum. The three IsCutOptionTooSmall overloads estimate the strip
 * length from different inputs: label contents with a height, a print region, or the print options
 * alone. For continuous stock they use per-label override lengths where any exist, and hand
 * row-interval cases to the two Calculate helpers. For sheet stock they build a sheet length from
 * the part's margins, rows and vertical gap. The speed helpers rescale post-print speed values
 * between the environment's unit and inches through GetCurrentUnitOfMeasure.
 */
using System;
using System.Linq;
using PrintEngine.Common;
using PrintEngine.Common.ExtensionMethods;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.UDF;
using TORVOVO.Presentation;
using System.Collections.Generic;
using PrintEngine.UDF.Logic;
using PrintEngine.LabelEditor;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components
{
    public static class ExtendedPrintOptionsHelper
    {
        /// <summary>
        /// Returns the length of one interval of cutAfterRowValue rows from a print region. Only
        /// contents that have both an override length and an entity list count toward the override
        /// path. For example, override lengths 2 and 3 with an interval of 4 under auto calculation
        /// give (2 + 3) / 2 * 4 = 10.
        /// </summary>
        public static double CalculateContinuousLabelLengthFromPrintRegion(Region printRegion, bool isAutoCalculate, int cutAfterRowValue)
        {
            var labelContentsWithOverrideLabelLength = printRegion.LabelContents.Where(l => l.OverrideLabelLength != null && l.LabelEntities != null).ToList();
            double labelLengthForCutOption = 0;

            // With fewer override rows than the interval, the average override length is scaled up
            // to the interval. When no content has both an override and entities, the region
            // height is used instead.
            if (labelContentsWithOverrideLabelLength.Count < cutAfterRowValue)
            {
                // Without auto calculation, the region height is used even when override rows
                // exist.
                if (isAutoCalculate && labelContentsWithOverrideLabelLength.Count > 0)
                    labelLengthForCutOption = (labelContentsWithOverrideLabelLength.Select(lc => lc.OverrideLabelLength.Value.FromPartUnits()).Average())
                        * cutAfterRowValue;
                else
                {
                    labelLengthForCutOption = printRegion.Height * cutAfterRowValue;
                }
            }
            else
            {
                // With at least as many override rows as the interval, the first cutAfterRowValue
                // of them are summed in region order. For example, overrides 1, 2 and 3 with an
                // interval of 2 give 3. An interval of 0 reaches this branch and yields 0, which
                // callers do not report as too small.
                if (isAutoCalculate)
                    for (int i = 0; i < cutAfterRowValue; i++)
                    {
                        labelLengthForCutOption += labelContentsWithOverrideLabelLength[i].OverrideLabelLength.Value.FromPartUnits();
                    }
                else
                {
                    labelLengthForCutOption = printRegion.Height * cutAfterRowValue;
                }
            }
            return labelLengthForCutOption;
        }

        /// <summary>
        /// Same interval estimate as above, but for a plain list of contents and a per-label
        /// margin. Callers pass isAutoCalculate as "any content has an override", so the filtered
        /// sequence averaged below is never empty on that path.
        /// </summary>
        public static double CalculateContiuousLabelLength(List<LabelContent> labelContents, bool isAutoCalculate, double height, int cutAfterRowValue,double margin)
        {
            double labelLengthForCutOption = 0;
            // An interval equal to the content count also takes the averaged path, with the margin
            // added to each override before averaging. For example, overrides 1.0 and 2.0, margin
            // 0.2 and an interval of 3 give 1.7 * 3 = 5.1.
            if (cutAfterRowValue >= labelContents.Count)
            {
                double heightForCalculation = 0;
                if (isAutoCalculate)
                    heightForCalculation = labelContents.Where(p => p.OverrideLabelLength != null).Select(lc => lc.OverrideLabelLength.Value.FromPartUnits() + margin).Average();
                else
                    heightForCalculation = height;

                labelLengthForCutOption = heightForCalculation * cutAfterRowValue;
            }
            else
            {
                // Sums the overrides of the first cutAfterRowValue contents and skips rows without
                // one. For example, overrides 2, none and 3 with an interval of 3 out of 5
                // contents give 5.
                if (isAutoCalculate)
                    for (int i = 0; i < cutAfterRowValue; i++)
                    {
                        if (labelContents[i].OverrideLabelLength != null)
                        {
                            labelLengthForCutOption += labelContents[i].OverrideLabelLength.Value.FromPartUnits();
                        }
                    }
                else
                    labelLengthForCutOption = height * cutAfterRowValue;
            }
            return labelLengthForCutOption;
        }

        /// <summary>
        /// Converts the post-print speed and its maximum from the current unit to inches.
        /// Math.Round with no mode rounds midpoints to even before the cast to int, so a value such
        /// as 2.5 becomes 2.
        /// </summary>
        public static void SetSpeedValuesToInchesForUserSelectedMmUnit(PrintOptions printOptions, PrinterComboBoxModel printerComboBoxModel = null)
        {
            if (printOptions == null)
                return;

            printOptions.PostPrintSpeedValue = (int)Math.Round(printOptions.PostPrintSpeedValue.ToInches(GetCurrentUnitOfMeasure()));
            // Each conversion reads the unit of measure again, so both values use whatever the
            // environment reports at the time of the call.
            printOptions.PostPrintSpeedMaxValue = (int)Math.Round(printOptions.PostPrintSpeedMaxValue.ToInches(GetCurrentUnitOfMeasure()));
        }

        /// <summary>
        /// Reverse of the method above: converts the speed values from inches into the current
        /// unit, with the same rounding to int.
        /// </summary>
        public static void SetSpeedValuesToMmForUserSelectedInchesUnit(PrintOptions printOptions, PrinterComboBoxModel printerComboBoxModel = null)
        {
            if (printOptions == null)
                return;

            printOptions.PostPrintSpeedValue = (int)Math.Round(printOptions.PostPrintSpeedValue.FromInches(GetCurrentUnitOfMeasure()));
            printOptions.PostPrintSpeedMaxValue = (int)Math.Round(printOptions.PostPrintSpeedMaxValue.FromInches(GetCurrentUnitOfMeasure()));
        }

        /// <summary>
        /// Returns Millimeter only when the environment singleton exists and its unit string equals
        /// "Millimeter" exactly (case-sensitive). A null environment or any other string gives
        /// Inch.
        /// </summary>
        public static RulerUnit GetCurrentUnitOfMeasure()
        {
            if (ApplicationBase.EnvironmentForSingleton != null && ApplicationBase.EnvironmentForSingleton.UnitOfMeasure == "Millimeter")
            {
                return RulerUnit.Millimeter;
            }
            else
                return RulerUnit.Inch;
        }

        /// <summary>
        /// Checks label contents against the minimum and returns the flag together with a formatted
        /// error message. Height and each override length are widened by twice the unprintable top.
        /// CutAtEndOfLabel on continuous stock returns early; every other path goes through the
        /// final zero-guarded comparison.
        /// </summary>
        public static ResultForCutOption IsCutOptionTooSmall(List<LabelContent> labelContents, double height, PrintOptions printOptions, double minLabelLengthForCutOptionInches, double capacity = 0, string unit = "")
        {
            double labelLengthForCutOption = 0;
            bool hasError = false;
            string errorMessage = string.Empty;
            // For example, an unprintable top of 0.1 gives a margin of 0.2, so a height of 1.0 is
            // compared as 1.2.
            double margin = printOptions.LabelPartInfo.UnPrintableTop.PartDimensionInInches() * 2;
            height += margin;

            if (printOptions.LabelPartInfo.IsContinuous)
            {
                var isAnyContentApplyLabelLength = labelContents.Any(i => i.OverrideLabelLength != null);
                // Null entries and entries without an override never count as too small here.
                bool containsAnyLabelContentTooSmall = labelContents != null && labelContents.Any(lc => lc?.OverrideLabelLength == null ? false : lc.OverrideLabelLength.Value.FromPartUnits() + margin < minLabelLengthForCutOptionInches);

                //Subsequently in any case where an individual label is shorter than the minimum, a job can error out
                if (printOptions.EndOfJobCutOption == EndOfJobCutOption.CutAtEndOfLabel)
                {
                    // An error is raised when any override is short, or when the padded base
                    // height is short even though overrides exist.
                    if ((isAnyContentApplyLabelLength && containsAnyLabelContentTooSmall) || height < minLabelLengthForCutOptionInches)
                    {
                        hasError = true;
                        errorMessage = string.Format(Properties.Resources.PrintCopiesControl_CutAtEndOfLabelErrorMessageForI7500, capacity, unit);
                    }
                    return new ResultForCutOption { IsCutAtEndOfJobSinceLabelTooSmall = hasError, CutAtEndOfLabelErrorMessage = errorMessage };
                }
                else if (printOptions.EndOfJobCutOption == EndOfJobCutOption.LabelOnly || printOptions.EndOfJobCutOption == EndOfJobCutOption.EveryLabel)
                {
                    // Accumulates padded override lengths row by row and stops once the minimum is
                    // reached, because only reaching the minimum matters. For example, with a
                    // minimum of 3 and a margin of 0.2, overrides 1, 1 and 1 give 1.2, 2.4, then
                    // 3.6 and stop.
                    if (isAnyContentApplyLabelLength)
                    {
                        for (int row = 0; row < labelContents.Count; row++)
                        {
                            if (labelContents[row].OverrideLabelLength != null)
                                labelLengthForCutOption += labelContents[row].OverrideLabelLength.Value.FromPartUnits() + margin;
                            if (labelLengthForCutOption >= minLabelLengthForCutOptionInches)
                                break;
                        }
                    }
                    else
                        labelLengthForCutOption = height * labelContents.Count;
                }
                else // calculate with rows for other cut options
                {
                    // For cut-and-perforate, the shorter of the two intervals decides. Any other
                    // option leaves the length at 0, which the final check does not report.
                    switch (printOptions.EndOfJobCutOption)
                    {
                        case EndOfJobCutOption.CutAfterRowInterval:
                            labelLengthForCutOption = CalculateContiuousLabelLength(labelContents, isAnyContentApplyLabelLength, height, printOptions.PostPrintCutAfterRowValue, margin);
                            break;
                        case EndOfJobCutOption.PerforateAfterRowInterval:
                            labelLengthForCutOption = CalculateContiuousLabelLength(labelContents, isAnyContentApplyLabelLength, height, printOptions.PostPrintPerfAfterRowValue, margin);
                            break;
                        case EndOfJobCutOption.CutAndPerforateAfterRowInterval:
                            double cutheight = CalculateContiuousLabelLength(labelContents, isAnyContentApplyLabelLength, height, printOptions.PostPrintCutAfterRowValue, margin);
                            double perfHeight = CalculateContiuousLabelLength(labelContents, isAnyContentApplyLabelLength, height, printOptions.PostPrintPerfAfterRowValue, margin);
                            labelLengthForCutOption = Math.Min(cutheight, perfHeight);
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Sheet stock measures along Height when output runs down the roll and along Width
                // otherwise.
                int heightOrWidth = printOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.DownTheRoll ? printOptions.LabelPartInfo.Height : printOptions.LabelPartInfo.Width;
                // Sheet length is two top margins, plus rows times label size, plus a gap between
                // each pair of rows. For example, margin 10, size 100, 3 rows and gap 5 give 20 +
                // 300 + 10 = 330 part units before conversion.
                double labelLength = (printOptions.LabelPartInfo.MarginTop * 2 + heightOrWidth * printOptions.LabelPartInfo.RowsPerSheet + printOptions.LabelPartInfo.GapVertical * (printOptions.LabelPartInfo.RowsPerSheet - 1)).FromPartUnits();

                if (printOptions.EndOfJobCutOption == EndOfJobCutOption.CutAtEndOfLabel)
                {
                    labelLengthForCutOption = labelLength;
                }
                else if (printOptions.EndOfJobCutOption == EndOfJobCutOption.LabelOnly || printOptions.EndOfJobCutOption == EndOfJobCutOption.EveryLabel)
                {
                    // The number of sheets needed is the content count divided by columns, rounded
                    // up. For example, 5 contents in 2 columns give 3 sheets times the sheet
                    // length.
                    labelLengthForCutOption = (int)Math.Ceiling((double)labelContents.Count / printOptions.LabelPartInfo.ColumnsPerSheet) * labelLength;
                }
                else // calculate with rows for other cut options
                {
                    switch (printOptions.EndOfJobCutOption)
                    {
                        case EndOfJobCutOption.CutAfterRowInterval:
                            labelLengthForCutOption = printOptions.PostPrintCutAfterRowValue * labelLength;
                            break;
                        case EndOfJobCutOption.PerforateAfterRowInterval:
                            labelLengthForCutOption = printOptions.PostPrintPerfAfterRowValue * labelLength;
                            break;
                        case EndOfJobCutOption.CutAndPerforateAfterRowInterval:
                            var cutHeight = printOptions.PostPrintCutAfterRowValue * labelLength;
                            var perfHeight = printOptions.PostPrintPerfAfterRowValue * labelLength;
                            labelLengthForCutOption = Math.Min(cutHeight, perfHeight);
                            break;
                        default:
                            break;
                    }
                }
            }

            // A length of 0 means no option produced a length, so it is never flagged.
            if (labelLengthForCutOption != 0 && labelLengthForCutOption < minLabelLengthForCutOptionInches)
            {
                hasError = true;
                errorMessage = string.Format(Properties.Resources.PrintCopiesControl_CutAtEndOfLabelErrorMessageForI7500, capacity, unit);
            }

            return new ResultForCutOption { IsCutAtEndOfJobSinceLabelTooSmall = hasError, CutAtEndOfLabelErrorMessage = errorMessage };
        }

        /// <summary>
        /// Region-based check that returns only a flag. No unprintable margin is added here, and
        /// the LabelOnly and EveryLabel paths scale by numberOfCopies.
        /// </summary>
        public static bool IsCutOptionTooSmall(PrintOptions printOptions, Region printRegion, double minLabelLengthForCutOptionInches, int numberOfCopies = 1)
        {
            double labelLengthForCutOption = 0;
            if (printOptions.LabelPartInfo.IsContinuous)
            {
                var isMultipleSettings = printRegion.LabelContents.Any(i => i.OverrideLabelLength != null);

                if (printOptions.EndOfJobCutOption == EndOfJobCutOption.CutAtEndOfLabel)
                {
                    var hasError = false;
                    // With no override on any content, only the region height is compared, and the
                    // result returns at once.
                    if (!isMultipleSettings)
                        return printRegion.Height < minLabelLengthForCutOptionInches;
                    else
                    {
                        hasError = printRegion.LabelContents.Any(l =>
                        {
                            if (l.OverrideLabelLength != null)
                            {
                                //Includes the case there are fewer than 5 labels (when printregion.LabelContent.Count < printRegionOptions Num of labels) such as a name badge
                                if (l.OverrideLabelLength.Value.FromPartUnits() < minLabelLengthForCutOptionInches)
                                {
                                    // A short label is flagged when it is the only content, or
                                    // when its LabelNumber is below Count - 1. For example, with 4
                                    // contents, a short label numbered 3 is ignored but one
                                    // numbered 2 is flagged.
                                    return printRegion.LabelContents.Count == 1 || l.LabelNumber < printRegion.LabelContents.Count - 1;
                                }
                            }
                            return false;
                        });
                    }
                    return hasError;
                }
                else if (printOptions.EndOfJobCutOption == EndOfJobCutOption.LabelOnly || printOptions.EndOfJobCutOption == EndOfJobCutOption.EveryLabel)
                {
                    if (isMultipleSettings)
                    {
                        // Sums every override that also has entities, not just enough to reach the
                        // minimum, then multiplies by the copy count.
                        var labelContentsWithOverrideLabelLength = printRegion.LabelContents.Where(l => l.OverrideLabelLength != null && l.LabelEntities != null).ToList();
                        for (int row = 0; row < labelContentsWithOverrideLabelLength.Count; row++)
                        {
                            labelLengthForCutOption += labelContentsWithOverrideLabelLength[row].OverrideLabelLength.Value.FromPartUnits();
                        }
                    }
                    else
                        labelLengthForCutOption = printRegion.Height;

                    labelLengthForCutOption = labelLengthForCutOption * numberOfCopies;
                }
                else // calculate with rows for other cut options
                {
                    switch (printOptions.EndOfJobCutOption)
                    {
                        case EndOfJobCutOption.CutAfterRowInterval:
                            // Delegates to the region interval helper, with isMultipleSettings
                            // acting as its auto-calculate switch. Cut-and-perforate again takes
                            // the smaller interval.
                            labelLengthForCutOption = CalculateContinuousLabelLengthFromPrintRegion(printRegion, isMultipleSettings, printOptions.PostPrintCutAfterRowValue);
                            break;
                        case EndOfJobCutOption.PerforateAfterRowInterval:
                            labelLengthForCutOption = CalculateContinuousLabelLengthFromPrintRegion(printRegion, isMultipleSettings, printOptions.PostPrintPerfAfterRowValue);
                            break;
                        case EndOfJobCutOption.CutAndPerforateAfterRowInterval:
                            double cutLabelLength = CalculateContinuousLabelLengthFromPrintRegion(printRegion, isMultipleSettings, printOptions.PostPrintCutAfterRowValue);
                            double perfLabelLength = CalculateContinuousLabelLengthFromPrintRegion(printRegion, isMultipleSettings, printOptions.PostPrintPerfAfterRowValue);
                            labelLengthForCutOption = Math.Min(cutLabelLength, perfLabelLength);
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Keeps contents whose entity list is non-empty. A null list gives null, which is
                // not equal to 0, so such contents are kept.
                var availableLabels = printRegion.LabelContents.Where(a => a.LabelEntities?.Count != 0).ToList();
                int heightOrWidth = printOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.DownTheRoll ? printOptions.LabelPartInfo.Height : printOptions.LabelPartInfo.Width;
                double labelLength = (printOptions.LabelPartInfo.MarginTop * 2 + heightOrWidth * printOptions.LabelPartInfo.RowsPerSheet + printOptions.LabelPartInfo.GapVertical * (printOptions.LabelPartInfo.RowsPerSheet - 1)).FromPartUnits();

                if (printOptions.EndOfJobCutOption == EndOfJobCutOption.CutAtEndOfLabel)
                {
                    labelLengthForCutOption = labelLength;
                }
                else if (printOptions.EndOfJobCutOption == EndOfJobCutOption.LabelOnly || printOptions.EndOfJobCutOption == EndOfJobCutOption.EveryLabel)
                {
                    // Sheets needed (available labels divided by columns, rounded up) times the
                    // sheet length and the copy count. For example, 3 labels in 2 columns with 2
                    // copies give 2 * 2 = 4 sheet lengths.
                    labelLengthForCutOption = (int)Math.Ceiling((double)availableLabels.Count / printOptions.LabelPartInfo.ColumnsPerSheet) * labelLength * numberOfCopies;
                }
                else if (printOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterRowInterval)
                {
                    // The row-interval options here do not scale by numberOfCopies.
                    labelLengthForCutOption = printOptions.PostPrintCutAfterRowValue * labelLength;
                }
                else if (printOptions.EndOfJobCutOption == EndOfJobCutOption.PerforateAfterRowInterval)
                {
                    labelLengthForCutOption = printOptions.PostPrintPerfAfterRowValue * labelLength;
                }
                else if (printOptions.EndOfJobCutOption == EndOfJobCutOption.CutAndPerforateAfterRowInterval)
                {
                    var cutLabelLength = printOptions.PostPrintCutAfterRowValue * labelLength;
                    var perfLabelLength = printOptions.PostPrintPerfAfterRowValue * labelLength;
                    labelLengthForCutOption = Math.Min(cutLabelLength, perfLabelLength);
                }
            }

            // As in the other overloads, a length of 0 is treated as no error.
            if (labelLengthForCutOption != 0 && labelLengthForCutOption < minLabelLengthForCutOptionInches)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Check driven only by print options: the page length stands in for a label, and copies
        /// are the sum over all print ranges.
        /// </summary>
        public static bool IsCutOptionTooSmall(PrintOptions printOptions, double minLabelLengthForCutOptionInches)
        {
            double labelLengthForCutOption = 0;
            int totalCopies = 0;
            foreach (var printRange in printOptions.PrintRanges)
            {
                // For example, ranges with 2 and 3 copies give a total of 5.
                totalCopies += printRange.Copies;
            }

            if (printOptions.LabelPartInfo.IsContinuous)
            {
                if (printOptions.EndOfJobCutOption == EndOfJobCutOption.CutAtEndOfLabel)
                {
                    // Returns before the zero guard, so a page length of 0 is reported as too
                    // small whenever the minimum is positive.
                    return printOptions.LabelPartInfo.LabelPageLength < minLabelLengthForCutOptionInches;
                }
                else if (printOptions.EndOfJobCutOption == EndOfJobCutOption.LabelOnly || printOptions.EndOfJobCutOption == EndOfJobCutOption.EveryLabel)
                {
                    // For example, a page length of 1.5 with 2 total copies gives 3.
                    labelLengthForCutOption = printOptions.LabelPartInfo.LabelPageLength * totalCopies;
                }
                else // calculate with rows for other cut options
                {
                    switch (printOptions.EndOfJobCutOption)
                    {
                        case EndOfJobCutOption.CutAfterRowInterval:
                            labelLengthForCutOption = printOptions.PostPrintCutAfterRowValue * printOptions.LabelPartInfo.LabelPageLength;
                            break;
                        case EndOfJobCutOption.PerforateAfterRowInterval:
                            labelLengthForCutOption = printOptions.PostPrintPerfAfterRowValue * printOptions.LabelPartInfo.LabelPageLength;
                            break;
                        case EndOfJobCutOption.CutAndPerforateAfterRowInterval:
                            var cutHeight = printOptions.PostPrintCutAfterRowValue * printOptions.LabelPartInfo.LabelPageLength;
                            var printHeight = printOptions.PostPrintPerfAfterRowValue * printOptions.LabelPartInfo.LabelPageLength;
                            // The smaller of the cut and perforate intervals is kept, since the
                            // shorter strip decides.
                            labelLengthForCutOption = Math.Min(cutHeight, printHeight);
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                int heightOrWidth = printOptions.LabelPartInfo.OutputOrientation == LabelOutputOrientation.DownTheRoll ? printOptions.LabelPartInfo.Height : printOptions.LabelPartInfo.Width;
                // Same sheet length formula as the other overloads: two top margins, rows times
                // size, and gaps between rows.
                double labelLength = (printOptions.LabelPartInfo.MarginTop * 2 + heightOrWidth * printOptions.LabelPartInfo.RowsPerSheet + printOptions.LabelPartInfo.GapVertical * (printOptions.LabelPartInfo.RowsPerSheet - 1)).FromPartUnits();

                if (printOptions.EndOfJobCutOption == EndOfJobCutOption.CutAtEndOfLabel)
                {
                    labelLengthForCutOption = labelLength;
                }
                else if (printOptions.EndOfJobCutOption == EndOfJobCutOption.LabelOnly || printOptions.EndOfJobCutOption == EndOfJobCutOption.EveryLabel)
                {
                    // Here sheet stock is scaled by total copies rather than by the number of
                    // labels.
                    labelLengthForCutOption = labelLength * totalCopies;
                }
                else // calculate with rows for other cut options
                {
                    switch (printOptions.EndOfJobCutOption)
                    {
                        case EndOfJobCutOption.CutAfterRowInterval:
                            labelLengthForCutOption = printOptions.PostPrintCutAfterRowValue * labelLength;
                            break;
                        case EndOfJobCutOption.PerforateAfterRowInterval:
                            labelLengthForCutOption = printOptions.PostPrintPerfAfterRowValue * labelLength;
                            break;
                        case EndOfJobCutOption.CutAndPerforateAfterRowInterval:
                            var cutHeight = printOptions.PostPrintCutAfterRowValue * labelLength;
                            var printHeight = printOptions.PostPrintPerfAfterRowValue * labelLength;
                            labelLengthForCutOption = Math.Min(cutHeight, printHeight);
                            break;
                        default:
                            break;
                    }
                }
            }

            // A length of 0 from an unmatched option is not flagged.
            if (labelLengthForCutOption != 0 && labelLengthForCutOption < minLabelLengthForCutOptionInches)
                return true;
            else
                return false;
        }
    }
}
