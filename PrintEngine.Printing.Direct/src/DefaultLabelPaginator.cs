// Written for the build: splits the labels of a region into printed pages for DirectPaginator.
// The labels come from the print options (all, the selected ones, or the ranges), each printed
// LabelCopies times (collated: the whole run repeated; otherwise each label repeated in place), and
// fill the pages in order, LabelsPerPage at a time (one per page under supply saver).
using System;
using System.Collections.Generic;
using System.Linq;
using Region = PrintEngine.UDF.Region;

namespace PrintEngine.Printing.Direct
{
    public static class DefaultLabelPaginator
    {
        /// <summary>How many labels the job prints, copies included.</summary>
        public static int GetLabelCount(Region region, PrintOptions options)
        {
            return GetLabelsToPrint(region, options).Count;
        }

        /// <summary>The pages of the job; each holds the zero-based numbers of its labels.</summary>
        public static List<List<int>> Paginate(Region region, PrintOptions options)
        {
            int labelsPerPage = Math.Max(1, region.PageProperties.LabelsPerPage);
            if (options.SupplySaver)
                labelsPerPage = 1;

            var labels = GetLabelsToPrint(region, options);
            var pages = new List<List<int>>();
            for (int i = 0; i < labels.Count; i += labelsPerPage)
                pages.Add(labels.GetRange(i, Math.Min(labelsPerPage, labels.Count - i)));
            return pages;
        }

        private static List<int> GetLabelsToPrint(Region region, PrintOptions options)
        {
            int labelCount = region.LabelContents.Count;
            IEnumerable<int> labels;
            switch (options.LabelsToPrint)
            {
                case LabelsToPrint.Selection:
                    labels = options.SelectedLabels;
                    break;
                case LabelsToPrint.Range:
                case LabelsToPrint.CustomPrintRanges:
                    labels = options.PrintRanges.SelectMany(r => Enumerable.Repeat(Enumerable.Range(r.StartLabel - 1, Math.Max(0, r.EndLabel - r.StartLabel + 1)), Math.Max(1, r.Copies)).SelectMany(run => run));
                    break;
                default:
                    labels = Enumerable.Range(0, labelCount);
                    break;
            }

            var run = labels.Where(n => n >= 0 && n < labelCount).ToList();
            int copies = Math.Max(1, options.LabelCopies);
            if (options.Collate)
                return Enumerable.Repeat(run, copies).SelectMany(r => r).ToList();
            return run.SelectMany(n => Enumerable.Repeat(n, copies)).ToList();
        }
    }
}
