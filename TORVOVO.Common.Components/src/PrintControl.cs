/*
 * Turns the user's print settings into the list of print jobs sent to the label printer, and keeps
 * the dialog's summary text, preview and validation in step with them. The side-to-print combo is
 * mapped onto the shared PrintOptions and back. That choice also sets the active region, whose
 * label contents supply per-label or per-row copy counts. Each labels-to-print mode rebuilds
 * PrintOptions.PrintRanges from scratch as one-label ranges, either repeated per copy when
 * collating or with the copies multiplied in. The summary strings and the counter validation that
 * enables the print button read from that result.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;
    using Microsoft.Win32;
    using TORVOVO.CommonData;
    using TORVOVO.Core;
    using TORVOVO.Core.Extensions;
    using TORVOVO.Presentation;
    using PrintEngine.Common.Framework;
    using PrintEngine.Common;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.PrinterServices.Caltenor;
    using PrintEngine.Printing;
    using PrintEngine.UDF;

    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged, IDataErrorInfo
    {
        private void SetSideToPrintOptions()
        {
            // Does nothing until a design with at least one region and the print options exist.
            // The side-2 cases below read the second region, Regions[1].
            if (this.LabelDesignFile == null || this.LabelDesignFile.UDFDesign == null || this.LabelDesignFile.UDFDesign.Regions == null || this.LabelDesignFile.UDFDesign.Regions.Count == 0 || this.PrintOptions == null)
            {
                return;
            }

            CheckBox ldeckBox = new CheckBox();

            // Each combination sets three things together: which side the printer prints, whether
            // side 2 is mirrored, and which region the preview and copy lookups use.
            switch (this.SelectedSideToPrintCombination)
            {
                case SideToPrintCombination.Side1Standard:
                    this.PrintOptions.SideToPrint = SideToPrint.Side1;
                    this.PrintOptions.PrintSide2As = Side2PrintType.Standard;
                    // Only the single-side cases switch the preview between sides. The both-sides
                    // cases leave IsDisplaySide2Preview as it was.
                    this.IsDisplaySide2Preview = false;
                    this.PrintRegion = this.UDFDesign.Regions[0];
                    this.LowerPrintHeadCheckboxEnabled = true;
                    break;

                case SideToPrintCombination.Side2Standard:
                    this.PrintOptions.SideToPrint = SideToPrint.Side2;
                    this.PrintOptions.PrintSide2As = Side2PrintType.Standard;
                    this.IsDisplaySide2Preview = true;
                    this.PrintRegion = this.UDFDesign.Regions[1];
                    this.LowerPrintHeadCheckboxEnabled = true;
                    break;

                case SideToPrintCombination.Side2Reverse:
                    this.PrintOptions.SideToPrint = SideToPrint.Side2;
                    this.PrintOptions.PrintSide2As = Side2PrintType.Mirror;
                    this.IsDisplaySide2Preview = true;
                    this.PrintRegion = this.UDFDesign.Regions[1];
                    this.LowerPrintHeadCheckboxEnabled = true;
                    break;

                case SideToPrintCombination.BothSidesStandard:
                    this.PrintOptions.SideToPrint = SideToPrint.Both;
                    this.PrintOptions.PrintSide2As = Side2PrintType.Standard;
                    this.PrintRegion = this.UDFDesign.Regions[0];
                    // When printing both sides, the lower print head cannot be disabled. The
                    // checkbox is locked and forced off here, and the choice is persisted so the
                    // stored setting also reads false.
                    this.LowerPrintHeadCheckboxEnabled = false;
                    if (this.LabelPartTape.OutputOrientation == LabelOutputOrientation.Landscape)
                    {
                        // Landscape and portrait layouts each have their own checkbox. Only the
                        // one in the layout for the tape's current orientation is cleared.
                        ldeckBox = this.printControlLandscape.LowerPrintHeadDisabled;
                    }
                    else
                    {
                        ldeckBox = this.printControlPortrait.LowerPrintHeadDisabled;
                    }

                    ldeckBox.IsChecked = false;
                    this.PrintOptions.IsLowerPrintHeadDisabled = false;
                    this._commonSettings.LowerPrintHeadCheckboxChecked = false;
                    // Saves the cleared flag so the both-sides restriction also holds the next
                    // time the stored settings are loaded.
                    this._commonSettings.SaveToStorage();

                    break;

                case SideToPrintCombination.BothSidesReverse:
                    this.PrintOptions.SideToPrint = SideToPrint.Both;
                    this.PrintOptions.PrintSide2As = Side2PrintType.Mirror;
                    this.PrintRegion = this.UDFDesign.Regions[0];
                    this.LowerPrintHeadCheckboxEnabled = false;
                    if (this.LabelPartTape.OutputOrientation == LabelOutputOrientation.Landscape)
                    {
                        ldeckBox = this.printControlLandscape.LowerPrintHeadDisabled;
                    }
                    else
                    {
                        ldeckBox = this.printControlPortrait.LowerPrintHeadDisabled;
                    }

                    ldeckBox.IsChecked = false;

                    this.PrintOptions.IsLowerPrintHeadDisabled = false;
                    this._commonSettings.LowerPrintHeadCheckboxChecked = false;
                    this._commonSettings.SaveToStorage();

                    break;

                // Unknown values fall back to side 1 standard, the same as Side1Standard apart
                // from the preview flag, which is left untouched.
                default:
                    this.PrintOptions.SideToPrint = SideToPrint.Side1;
                    this.PrintOptions.PrintSide2As = Side2PrintType.Standard;
                    this.PrintRegion = this.LabelDesignFile.UDFDesign.Regions[0];
                    this.LowerPrintHeadCheckboxEnabled = true;
                    break;
            }

            // The preview is redrawn after every change so it shows the newly chosen region and
            // mirroring.
            this.RefreshPreview();
        }

        /// <summary>
        /// This is the inverse of SetSideToPrintOptions. It rebuilds the combo selection from the
        /// stored PrintOptions, for example after options are loaded.
        /// </summary>
        private void SetSelectedSideToPrintCombination()
        {
            switch (this.PrintOptions.SideToPrint)
            {
                case SideToPrint.Side1:
                    this.SelectedSideToPrintCombination = SideToPrintCombination.Side1Standard;
                    break;

                case SideToPrint.Side2:
                    // Any Side2PrintType other than Standard is shown as the Reverse variant.
                    if (this.PrintOptions.PrintSide2As == Side2PrintType.Standard)
                    {
                        this.SelectedSideToPrintCombination = SideToPrintCombination.Side2Standard;
                    }
                    else
                    {
                        this.SelectedSideToPrintCombination = SideToPrintCombination.Side2Reverse;
                    }

                    break;

                case SideToPrint.Both:
                    if (this.PrintOptions.PrintSide2As == Side2PrintType.Standard)
                    {
                        this.SelectedSideToPrintCombination = SideToPrintCombination.BothSidesStandard;
                    }
                    else
                    {
                        this.SelectedSideToPrintCombination = SideToPrintCombination.BothSidesReverse;
                    }

                    break;
                default:
                    this.SelectedSideToPrintCombination = SideToPrintCombination.Side1Standard;
                    break;
            }
        }

        // This function gets the total number of labels by adding up the number
        // of copies for each print range
        private void GenerateTotalPrintedLabelCountString()
        {
            var totalPrintedLabelCount = 0;

            // With collation, a label appears once per copy in PrintRanges, and each appearance
            // adds its Copies. Either way the total counts every label that will come out of the
            // printer.
            foreach (PrintRange printRange in this.PrintOptions.PrintRanges)
            {
                totalPrintedLabelCount += printRange.Copies;
            }

            // The result is the resource text, a space, and the total number.
            this.TotalPrintedLabelCountString = Properties.Resources.PrintControl_TotalLabels + " " + totalPrintedLabelCount.ToString();
        }

        // This function generates the Print Range string.
        private void GeneratePrintRangeString()
        {
            // The resulting summary starts with the range resource text followed by a space. Each
            // mode then appends its part.
            var printableLabelsQty = this.PrintableLabelsCount;
            this.PrintRangeString = Properties.Resources.PrintControll_Range + " ";

            switch (this.PrintOptions.LabelsToPrint)
            {
                case LabelsToPrint.AllLabels:
                    this.PrintRangeString += 1 + " - " + printableLabelsQty;
                    break;
                case LabelsToPrint.SelectedLabels:
                    // Sorts the list itself, so the summary and the print ranges both list labels
                    // in ascending order.
                    this.SelectedLabelsList.Sort();
                    var i = 0;
                    var maxLengthReached = false;
                    foreach (int selectedLabelIndex in this.SelectedLabelsList)
                    {
                        i++;
                        // Selected labels are stored as zero-based indexes but shown as one-based
                        // numbers.
                        int selectedLabelNumber = selectedLabelIndex + 1;
                        // Numbers are appended only while the string is at most 22 characters
                        // long, so it can grow past 22 by the length of one entry. For example, at
                        // 20 characters, "12, " is still added, giving 24, and every later label
                        // is skipped.
                        if (this.PrintRangeString.Length <= 22)
                        {
                            if (i < this.SelectedLabelsList.Count)
                            {
                                this.PrintRangeString = this.PrintRangeString + selectedLabelNumber + ", ";
                            }
                            else
                            {
                                // The last label gets no trailing separator. When truncation
                                // happened, the string ends with the last shown number and ", "
                                // before the "..." is added.
                                this.PrintRangeString += selectedLabelNumber;
                            }
                        }
                        else
                        {
                            maxLengthReached = true;
                        }
                    }

                    if (maxLengthReached)
                    {
                        this.PrintRangeString += "...";
                    }

                    break;
                case LabelsToPrint.Range:
                case LabelsToPrint.Counter:
                    // Counter mode shows the same start-end text as Range. A reversed range is
                    // shown as written, for example "9 - 3".
                    this.PrintRangeString = this.PrintRangeString + this.PrintRange.StartLabel + " - " + this.PrintRange.EndLabel;
                    break;

                case LabelsToPrint.CustomPrintRanges:
                    // Replaces the whole string, prefix included, with the text that
                    // CustomPrintRangeString builds.
                    this.PrintRangeString = this.CustomPrintRangeString();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the job list for every printable label. Slit-sleeve parts using row copies print
        /// a whole sheet row per range. All other parts print one range per label.
        /// </summary>
        private void GeneratePrintRanges_AllLabels()
        {
            this.PrintOptions.PrintRanges.Clear();
            var labelCopies = this.PrintOptions.LabelCopies;

            // In row mode the copies come from the content at the start of each row, not from each
            // label.
            if (this.PrintOptions.LabelPartInfo.IsSlitSleeve && this.PrintOptions.UseRowCopies)
            {
                var printableLabelQty = this.PrintRegion.LabelContents.GetPrintableLabelQty();
                var columnsPerSheet = this.PrintOptions.LabelPartInfo.ColumnsPerSheet;
                // The sheet count is rounded up. With 10 printable labels and 4 columns that gives
                // 3 rows: ranges 1-4, 5-8 and 9-12.
                var sheetCount = (int)Math.Ceiling((float)printableLabelQty / (float)columnsPerSheet);

                List<PrintRange> printRanges = new List<PrintRange>();

                for (int sheet = 0; sheet < sheetCount; ++sheet)
                {
                    // Defaults to one copy per row unless content copies are requested and the
                    // row's first cell has content.
                    var copies = 1;
                    var RowStart = sheet * columnsPerSheet;

                    if (this.PrintOptions.CopiesToPrint == CopiesToPrint.PrintContentCopies)
                    {
                        // Find is given the zero-based index of the row's first label. The range
                        // below converts it to one-based numbers.
                        LabelContent labelContent = this.PrintRegion.LabelContents.Find(RowStart);

                        if (labelContent != null)
                        {
                            copies = labelContent.RowCopies;
                        }
                    }

                    printRanges.Add(
                        new PrintRange
                        {
                            StartLabel = RowStart + 1,
                            EndLabel = RowStart + columnsPerSheet,
                            Copies = copies
                        });
                }

                // Collated output repeats the whole row sequence per copy, for example rows
                // 1,2,3,1,2,3. Uncollated output repeats each row in place: 1,1,2,2,3,3. Both add
                // the same PrintRange instance several times.
                if (this.PrintOptions.Collate)
                {
                    for (int copy = 0; copy < labelCopies; ++copy)
                    {
                        foreach (var printRange in printRanges)
                        {
                            this.PrintOptions.PrintRanges.Add(printRange);
                        }
                    }
                }
                else
                {
                    foreach (var printRange in printRanges)
                    {
                        for (int copy = 0; copy < labelCopies; ++copy)
                        {
                            this.PrintOptions.PrintRanges.Add(printRange);
                        }
                    }
                }
            }
            else
            {
                // Outside row mode, collating repeats the full label sequence once per copy.
                // Without collation, each label appears once with its copy count multiplied by
                // LabelCopies. With 2 copies, a label set to 3 copies is either two ranges of 3 or
                // one range of 6.
                if (this.PrintOptions.Collate)
                {
                    for (int copy = 0; copy < labelCopies; ++copy)
                    {
                        for (int labelNumber = 1; labelNumber <= this.PrintableLabelsCount; ++labelNumber)
                        {
                            // Label numbers are one-based, but GetCopiesForLabel takes the
                            // zero-based index, hence the minus one.
                            this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1)));
                        }
                    }
                }
                else
                {
                    for (int labelNumber = 1; labelNumber <= this.PrintableLabelsCount; ++labelNumber)
                    {
                        this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1) * labelCopies));
                    }
                }
            }
        }

        /// <summary>
        /// Builds one range per selected label in ascending order. It also copies the sorted
        /// selection into PrintOptions.SelectedLabels so the options hold the same list that was
        /// printed.
        /// </summary>
        private void GeneratePrintRanges_SelectedLabels()
        {
            this.PrintOptions.PrintRanges.Clear();

            this.SelectedLabelsList.Sort();

            this.PrintOptions.SelectedLabels.Clear();
            this.PrintOptions.SelectedLabels.AddRange(this.SelectedLabelsList);

            var labelCopies = this.PrintOptions.LabelCopies;

            if (this.PrintOptions.Collate)
            {
                for (int copy = 0; copy < labelCopies; ++copy)
                {
                    foreach (int selectedLabelIndex in this.SelectedLabelsList)
                    {
                        // Selected indexes are zero-based. They are passed directly to
                        // GetCopiesForLabel and converted to one-based numbers for the range.
                        this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(selectedLabelIndex + 1, this.GetCopiesForLabel(selectedLabelIndex)));
                    }
                }
            }
            else
            {
                foreach (int selectedLabelIndex in this.SelectedLabelsList)
                {
                    this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(selectedLabelIndex + 1, this.GetCopiesForLabel(selectedLabelIndex) * labelCopies));
                }
            }
        }

        /// <summary>
        /// Expands the single start-end range into one-label ranges. It walks downward when the
        /// start is larger, so 5 to 2 prints labels 5,4,3,2.
        /// </summary>
        private void GeneratePrintRanges_Ranges()
        {
            this.PrintOptions.PrintRanges.Clear();
            var labelCopies = this.PrintOptions.LabelCopies;

            // Collation is handled the same way as in GeneratePrintRanges_AllLabels: repeat the
            // sequence per copy, or multiply each label's copies.
            if (this.PrintOptions.Collate)
            {
                for (int copy = 0; copy < labelCopies; ++copy)
                {
                    if (this.PrintRange.StartLabel > this.PrintRange.EndLabel)
                    {
                        for (int labelNumber = this.PrintRange.StartLabel; labelNumber >= this.PrintRange.EndLabel; --labelNumber)
                        {
                            this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1)));
                        }
                    }
                    else
                    {
                        for (int labelNumber = this.PrintRange.StartLabel; labelNumber <= this.PrintRange.EndLabel; ++labelNumber)
                        {
                            this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1)));
                        }
                    }
                }
            }
            else
            {
                if (this.PrintRange.StartLabel > this.PrintRange.EndLabel)
                {
                    for (int labelNumber = this.PrintRange.StartLabel; labelNumber >= this.PrintRange.EndLabel; --labelNumber)
                    {
                        this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1) * labelCopies));
                    }
                }
                else
                {
                    for (int labelNumber = this.PrintRange.StartLabel; labelNumber <= this.PrintRange.EndLabel; ++labelNumber)
                    {
                        this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1) * labelCopies));
                    }
                }
            }
        }

        /// <summary>
        /// Expands every custom range in list order, each one forward or backward like the single
        /// range. It also stores how many distinct label entries one pass produces in
        /// CounterNumberOfLabels, which is then validated.
        /// </summary>
        private void GeneratePrintRanges_CustomRanges()
        {
            this.PrintOptions.PrintRanges.Clear();

            if (this.PrintOptions.Collate)
            {
                for (int copy = 0; copy < this.PrintOptions.LabelCopies; ++copy)
                {
                    foreach (ReversablePrintRange printRange in this.CustomPrintRanges)
                    {
                        if (printRange.StartLabel > printRange.EndLabel)
                        {
                            for (int labelNumber = printRange.StartLabel; labelNumber >= printRange.EndLabel; --labelNumber)
                            {
                                this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1)));
                            }
                        }
                        else
                        {
                            for (int labelNumber = printRange.StartLabel; labelNumber <= printRange.EndLabel; ++labelNumber)
                            {
                                this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1)));
                            }
                        }
                    }
                }
                // With collation, PrintRanges holds LabelCopies passes of the same sequence.
                // Dividing gives one pass, so 2 copies of ranges 1-3 and 7-5 give 12 entries and a
                // count of 6.
                this.CounterNumberOfLabels = this.PrintOptions.PrintRanges.Count / this.PrintOptions.LabelCopies;
            }
            else
            {
                foreach (ReversablePrintRange printRange in this.CustomPrintRanges)
                {
                    if (printRange.StartLabel > printRange.EndLabel)
                    {
                        for (int labelNumber = printRange.StartLabel; labelNumber >= printRange.EndLabel; --labelNumber)
                        {
                            this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1) * this.PrintOptions.LabelCopies));
                        }
                    }
                    else
                    {
                        for (int labelNumber = printRange.StartLabel; labelNumber <= printRange.EndLabel; ++labelNumber)
                        {
                            this.PrintOptions.PrintRanges.Add(this.CreatePrintRangeForLabel(labelNumber, this.GetCopiesForLabel(labelNumber - 1) * this.PrintOptions.LabelCopies));
                        }
                    }
                }
                // Without collation, each label appears once, so the count of entries is already
                // the number of labels in one pass.
                this.CounterNumberOfLabels = this.PrintOptions.PrintRanges.Count;
            }
        }

        // This function uses a controls label number to return the number of copies
        // that should be printed if the label is to be printed.
        private int GetCopiesForLabel(int labelNumber)
        {
            // Falls back to one copy when there is no active region or the label has no content
            // entry.
            var labelCopies = 1;
            if (this.PrintRegion != null)
            {
                // The parameter is a zero-based label index, as callers pass labelNumber - 1 or a
                // selected index.
                var labelContent = this.PrintRegion.LabelContents.Find(labelNumber);

                if (labelContent != null)
                {
                    // For slit sleeves in row mode, the label's own content only decides whether
                    // to look further. The copies come from the first cell of its row. With 4
                    // columns, index 6 rounds down to row start 4.
                    if (this.PrintOptions.LabelPartInfo.IsSlitSleeve && this.PrintOptions.UseRowCopies)
                    {
                        var rowStart = labelNumber - labelNumber % this.PrintOptions.LabelPartInfo.ColumnsPerSheet;
                        labelContent = this.PrintRegion.LabelContents.Find(rowStart);

                        if (labelContent != null)
                        {
                            // If the row's first cell has no content, the default of one copy
                            // remains, even though the label itself has content.
                            labelCopies = labelContent.RowCopies;
                        }
                    }
                    else
                    {
                        labelCopies = labelContent.LabelCopies;
                    }
                }
            }

            return labelCopies;
        }

        // This function creates a PrintRange that printes a single lable with a certain
        // number of copies
        private PrintRange CreatePrintRangeForLabel(int labelNumber, int copies)
        {
            // Every generator builds its output from these single-label ranges, so StartLabel and
            // EndLabel are always equal here and hold the one-based number.
            var printRange = new PrintRange
            {
                StartLabel = labelNumber,
                EndLabel = labelNumber,
                Copies = copies
            };
            return printRange;
        }

        /// <summary>
        /// The edit print properties.
        /// </summary>
        private void EditPrintProperties()
        {
            // Nothing happens without a chosen printer.
            if (this.SelectedPrinter == null)
            {
                return;
            }

            try
            {
                var server = new LocalPrintServer();
                // Searches both local queues and network connections, so a shared printer can be
                // matched too.
                var queueFilters = new[]
                                        {
                                            EnumeratedPrintQueueTypes.Local,
                                            EnumeratedPrintQueueTypes.Connections
                                        };
                // The queue is matched on its full name, ignoring case. If no queue matches, the
                // method returns without showing a dialog.
                var printQueue = server.GetPrintQueues(queueFilters).FirstOrDefault(q =>
                                                                   string.Compare(
                                                                       this.SelectedPrinter.PrinterName,
                                                                       q.FullName,
                                                                       StringComparison.OrdinalIgnoreCase) == 0);
                if (printQueue == null)
                {
                    return;
                }

                // Refreshes the queue so the properties dialog starts from the queue's current
                // settings.
                printQueue.Refresh();

                // The dialog is modal, so the mirror check below runs after the user has closed it
                // and any driver change has taken effect.
                BWServiceLocator.Current.GetInstance<StandardWinDialogsService>().ShowPrinterPropertiesModal(printQueue, this.SelectedPrinter.PrinterName);

                // The window label warning is hidden only when the label part's mirror type agrees
                // with the driver's mirror flag, either both mirrored or both not. A mismatch
                // leaves the warning as it was.
                if ((this.PrintOptions.LabelPartInfo.Name.IsMirrorLabelPart() && this.DriverPrintMirrorFlag) || (!this.PrintOptions.LabelPartInfo.Name.IsMirrorLabelPart() && !this.DriverPrintMirrorFlag))
                {
                    this.ShowWindowLabelWarningMessage = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Valid counts run from 1 to 10000 inclusive. For example, 0 gives the
        /// less-than-or-equal-zero message, 10001 gives the maximum message, and 10000 passes.
        /// </summary>
        private string ValidateCounterNumberOfLabels()
        {
            string res = string.Empty;
            if (this.CounterNumberOfLabels <= 0)
            {
                res = Properties.Resources.CounterNumberOfLabelsLessThanOrEqualZeroError;
            }

            // The upper bound is checked only when the lower one passed, so exactly one message is
            // returned at most.
            if (res == string.Empty && this.CounterNumberOfLabels > 10000)
            {
                res = Properties.Resources.CounterMaximumPrintableLabelsExceed;
            }

            // Besides returning the message, this validation enables or disables the print button,
            // so running it changes the UI.
            this.printButton.IsEnabled = res == string.Empty;
            return res;
        }

        /// <summary>
        /// Only CounterNumberOfLabels is validated. Every other column name returns an empty
        /// string, which means no error.
        /// </summary>
        private string Validate(string columnName)
        {
            string errorMessage = string.Empty;

            if (columnName == "CounterNumberOfLabels")
            {
                errorMessage = this.ValidateCounterNumberOfLabels();
            }
            else
            {
                errorMessage = string.Empty;
            }

            return errorMessage;
        }
    }
}
