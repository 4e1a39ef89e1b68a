// Written for the build: builds the print ranges of one job file (PrintOptions.PrintRanges) from its
// labels-to-print choice, the way the print page does: every printable label, the selected labels,
// one range (walked backwards when it starts above its end) or the custom ranges, each label with
// its own copy count, and the label copies applied per pass when collated or per label otherwise.
using System.Collections.Generic;
using PrintEngine.Printing;
using PrintEngine.UDF;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    public class PrintRangeHelper
    {
        private readonly PrintOptions _printOptions;
        private readonly ReversablePrintRange _printRange;
        private readonly Region _region;
        private readonly int _printableLabelsCount;
        private readonly IEnumerable<ReversablePrintRange> _customPrintRanges;

        public PrintRangeHelper(PrintOptions printOptions, ReversablePrintRange printRange, Region region, int printableLabelsCount, IEnumerable<ReversablePrintRange> customPrintRanges)
        {
            _printOptions = printOptions;
            _printRange = printRange;
            _region = region;
            _printableLabelsCount = printableLabelsCount;
            _customPrintRanges = customPrintRanges ?? new List<ReversablePrintRange>();
        }

        public void GeneratePrintRanges()
        {
            var labelNumbers = new List<int>();
            switch (_printOptions.LabelsToPrint)
            {
                case LabelsToPrint.SelectedLabels:
                    var selected = new List<int>(_printOptions.SelectedLabels);
                    selected.Sort();
                    selected.ForEach(index => labelNumbers.Add(index + 1));
                    break;
                case LabelsToPrint.Range:
                    AddRange(labelNumbers, _printRange.StartLabel, _printRange.EndLabel);
                    break;
                case LabelsToPrint.CustomPrintRanges:
                    foreach (ReversablePrintRange range in _customPrintRanges)
                    {
                        AddRange(labelNumbers, range.StartLabel, range.EndLabel);
                    }
                    break;
                default:
                    AddRange(labelNumbers, 1, _printableLabelsCount);
                    break;
            }

            _printOptions.PrintRanges.Clear();
            int labelCopies = _printOptions.LabelCopies;
            if (_printOptions.Collate)
            {
                for (int copy = 0; copy < labelCopies; ++copy)
                {
                    labelNumbers.ForEach(number => _printOptions.PrintRanges.Add(CreatePrintRange(number, GetCopiesForLabel(number - 1))));
                }
            }
            else
            {
                labelNumbers.ForEach(number => _printOptions.PrintRanges.Add(CreatePrintRange(number, GetCopiesForLabel(number - 1) * labelCopies)));
            }
        }

        private static void AddRange(List<int> labelNumbers, int start, int end)
        {
            int step = start > end ? -1 : 1;
            for (int number = start; number != end + step; number += step)
            {
                labelNumbers.Add(number);
            }
        }

        /// <summary>The label's own copy count (its row's on a slit sleeve printed by rows); 1 when it has no content.</summary>
        private int GetCopiesForLabel(int labelIndex)
        {
            LabelContent labelContent = _region?.LabelContents.Find(labelIndex);
            if (labelContent == null)
            {
                return 1;
            }

            if (_printOptions.LabelPartInfo.IsSlitSleeve && _printOptions.UseRowCopies)
            {
                var rowStart = labelIndex - labelIndex % _printOptions.LabelPartInfo.ColumnsPerSheet;
                return _region.LabelContents.Find(rowStart)?.RowCopies ?? 1;
            }

            return labelContent.LabelCopies;
        }

        private static PrintRange CreatePrintRange(int labelNumber, int copies)
        {
            return new PrintRange { StartLabel = labelNumber, EndLabel = labelNumber, Copies = copies };
        }
    }
}
