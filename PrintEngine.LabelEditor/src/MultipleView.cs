/*
 * Lays labels out in a grid with LabelsPerRow columns. The extent covers every row, scaled by
 * zoom, and each index maps to a row and column cell of the unzoomed child size. Visibility turns
 * the viewport's vertical range into a band of rows, then tests each label's cell in that band
 * against the viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    public class MultipleView : BaseView
    {
        public override EditorSurfaceViewType ViewType
        {
            get { return EditorSurfaceViewType.Multiple; }
        }

        public override Size CalculateExtent()
        {
            int labelsPerRow = EditorSurface.LabelsPerRow;
            // For example, 10 labels at 4 per row give Ceiling(2.5) = 3 rows. With zero labels per
            // row and some labels present, the division is infinite and is treated as zero rows.
            double numberOfRows = Math.Ceiling((double)EditorSurface.TotalNumberOfLabels / labelsPerRow);

            if (double.IsInfinity(numberOfRows))
                numberOfRows = 0;

            var maxChildSize = EditorSurface.GetChildSize();

            // ZoomFactor is a percentage, so 150 becomes 1.5.
            double zoomFactor = EditorSurface.ZoomFactor / 100.0;

            return new Size(labelsPerRow * maxChildSize.Width * zoomFactor,
                numberOfRows * maxChildSize.Height * zoomFactor);
        }


        public override Point CalcLabelOffset(int index, Func<Size> maxChildSize)
        {
            // For example, index 5 at 4 per row gives row 1, column 1: one child width right and
            // one child height down.
            int row = index / EditorSurface.LabelsPerRow;
            int col = index % EditorSurface.LabelsPerRow;
            Size childSize = maxChildSize();
            return new Point(col * childSize.Width, row * childSize.Height); 
        }

        public override ICollection<int> GetVisibleChildren(Rect logicalViewport)
        {
            Size childSize = EditorSurface.GetChildSize();

            // This holds the child height, used below as the row height; a zero height yields no
            // visible labels.
            double zoomFactor = childSize.Height;
            var lines = new List<int>();
            if (zoomFactor != 0)
            {
                // Calculate the indexes of the labels that should be redrawn
                var firstRow =
                    Math.Max(Convert.ToInt32(
                            Math.Floor(logicalViewport.Top / zoomFactor)), 0);

                // An infinite viewport bottom keeps every row up to MaxNumberOfRows.
                int lastRow = EditorSurface.MaxNumberOfRows;

                if (!double.IsInfinity(logicalViewport.Bottom))
                {
                    // For example, a child height of 100 with a top of 250 and a bottom of 480
                    // gives rows 2 to 4.
                    lastRow = Convert.ToInt32(Math.Ceiling(logicalViewport.Bottom / zoomFactor)) - 1;
                }

                int startLabelIndex = firstRow * EditorSurface.LabelsPerRow;
                // The end index is clamped to the last label of the active region, and every
                // candidate is still filtered by the intersection test.
                int endLabelIndex = Math.Min((lastRow + 1) * EditorSurface.LabelsPerRow,EditorSurface.ActiveRegion.LabelContents.Count - 1);
                for (int index = startLabelIndex; index <= endLabelIndex; index++)
                {
                    var point = CalcLabelOffset(index,()=>{ return childSize; });
                    Rect localViewport = new Rect(point, childSize);
                    if (logicalViewport.IntersectsWith(localViewport))
                    {
                        lines.Add(index);
                    }
                }
            }
            return lines;
        }
    }
}
