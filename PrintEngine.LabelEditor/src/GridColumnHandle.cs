/*
 * Drag handle on the border between two grid columns. The column at ColumnIndex is resized against
 * its anchor edge. The column to its right then takes the opposite change, measured from
 * OppositeX, so the shared border follows the drag.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class GridColumnHandle : Horizontal
    {
        public GridColumnHandle(UIElement adornedElement) : base(adornedElement) { }
        public int ColumnIndex { get; set; }
        public double OppositeX { get; set; }

        public override void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            var gridShapePreview = (GridShapePreview)shapePreview;

            GridHandleHelper.ResizeColumnsHorizontaly(gridShapePreview.Grid, new int[] { ColumnIndex }, this.Location.X, this.AnchorPoint.X, point.X);

            // Reads back the width the column actually got, which the minimum width may have held
            // away from the pointer. It then moves the point to that edge, so the right-hand
            // column is sized to the same border.
            double width = gridShapePreview.Grid.Structure.GetColumnBounds(ColumnIndex).Width.InchesToDots();
            if (this.Location.X > this.AnchorPoint.X)
            {
                point.X = this.AnchorPoint.X + width;
            }
            else if (this.Location.X < this.AnchorPoint.X)
            {
                point.X = this.AnchorPoint.X - width;
            }

            GridHandleHelper.ResizeColumnsHorizontaly(gridShapePreview.Grid, new int[] { ColumnIndex + 1 }, this.Location.X, this.OppositeX, point.X);
            this.Location = new Point(point.X, this.Location.Y);
        }
}
}
