/*
 * Shows one row of labels at a time. The extent is one row tall and LabelsPerRow labels wide at
 * the current zoom, and offsets depend only on the column. The visible labels are those in the row
 * holding the first selected label surface that also intersect the viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    public class SingleRowView : BaseView
    {
        public override EditorSurfaceViewType ViewType
        {
            get { return EditorSurfaceViewType.SingleRow; }
        }

        public override Size CalculateExtent()
        {
            // The height is always one child high, however many labels exist.
            const double numberOfRows = 1;
            int labelsPerRow = EditorSurface.LabelsPerRow;
            Size maxChildSize = EditorSurface.GetChildSize();
            double zoomFactor = EditorSurface.ZoomFactor / 100.0;

            return new Size(labelsPerRow * maxChildSize.Width * zoomFactor,
                            numberOfRows * maxChildSize.Height * zoomFactor);
        }

        public override Point CalcLabelOffset(int index, Func<Size> maxChildSize)
        {
            // Every index maps to row 0, so index 6 at 4 per row sits two child widths right of
            // the origin.
            int col = index % EditorSurface.LabelsPerRow;
            Size childSize = maxChildSize();
            return new Point(col * childSize.Width, 0);
        }


        public override ICollection<int> GetVisibleChildren(Rect logicalViewport)
        {
            Size childSize = EditorSurface.GetChildSize();

            // Holds the child height; a zero height yields no visible labels.
            double zoomFactor = childSize.Height;
            var lines = new List<int>();
            if (zoomFactor != 0)
            {
                // Calculate the indexes of the labels that should be redrawn
                int numberOfLabels = EditorSurface.LabelsPerRow;

                // With nothing selected this is 0, so the first row is used.
                int selectedIndex = EditorSurface.SelectedLabelSurfaceNumbers.FirstOrDefault();

                // Rounds down to the first index of the selected row. For example, selection 6 at
                // 4 per row gives 4, and the loop then covers indexes 4 to 7.
                int selectedRowIndex = (selectedIndex / EditorSurface.LabelsPerRow)*EditorSurface.LabelsPerRow;
                
                int startLabelIndex = selectedRowIndex;
                int endLabelIndex = selectedRowIndex + numberOfLabels - 1;

                for (int labelDrawIndex = startLabelIndex; labelDrawIndex <= endLabelIndex; labelDrawIndex++)
                {
                    Point localPoint = CalcLabelOffset(labelDrawIndex, () => childSize);
                    Rect localViewport = new Rect(localPoint, childSize);
                    if (logicalViewport.IntersectsWith(localViewport))
                    {
                        lines.Add(labelDrawIndex);
                    }
                }
            }
            return lines;
        }
    }
}
