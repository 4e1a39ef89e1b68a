/*
 * Drag handle on an edge of a group of rows. The rows in RowsGroup are resized against the anchor
 * edge, and the handle is snapped to where the group actually ends. The rows just across the edge
 * then take the opposite change, measured from OppositeY. With no such rows, the grid's height
 * changes instead, and the preview is moved when its top edge is the one dragged.
 */
using static PrintEngine.UDF.Ranges;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class GridRowGroupHandle : Vertical
    {
        public ReadonlyRange RowsGroup { get; set; }
        public double OppositeY { get; set; }

        /// <summary>
        /// True when the anchor lies below OppositeY, which puts the handle on the group's top
        /// edge. The group is then resized with direction Top and its neighbors with Bottom.
        /// </summary>
        public bool IsTop { get { return this.AnchorPoint.Y > this.OppositeY; } }

        public GridRowGroupHandle(UIElement adornedElement) : base(adornedElement) { }

        public override void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            GridShapePreview gridShapePreview = shapePreview as GridShapePreview;
            
            double preHeight = gridShapePreview.Grid.Height;

            GridHandleHelper.ResizeRowsVerticaly(gridShapePreview.Grid, this.RowsGroup, IsTop ? RowsResizeDirection.Top : RowsResizeDirection.Bottom, this.Location.Y, this.AnchorPoint.Y, point.Y);

            // The group's real height after resizing, which minimum heights may hold away from the
            // pointer, sets the handle point so the neighbors meet the same edge.
            double height = gridShapePreview.Grid.Structure.GetRowGroupBounds(this.RowsGroup).Height.InchesToDots();
            if (this.Location.Y > this.AnchorPoint.Y)
            {
                point.Y = this.AnchorPoint.Y + height;
            }
            else if (this.Location.Y < this.AnchorPoint.Y)
            {
                point.Y = this.AnchorPoint.Y - height;
            }

            // The neighbor rows are the range next to the group if that is set, otherwise the
            // single adjacent row. There are none when the group touches the grid's top or bottom.
            IEnumerable<int> rowIndexes = Enumerable.Empty<int>();
            if (IsTop)
            {
                if (this.RowsGroup.ImmediatePrevious != null)
                    rowIndexes = this.RowsGroup.ImmediatePrevious;
                else if (this.RowsGroup.Start > 0)
                    rowIndexes = Enumerable.Repeat(this.RowsGroup.Start - 1, 1);
            }
            else
            {
                if (this.RowsGroup.ImmediateNext != null)
                    rowIndexes = this.RowsGroup.ImmediateNext;
                else if (this.RowsGroup.End != gridShapePreview.Grid.Structure.RowCount - 1)
                    rowIndexes = Enumerable.Repeat(this.RowsGroup.End + 1, 1);
            }

            if (rowIndexes.Count() > 0)
            {
                GridHandleHelper.ResizeRowsVerticaly(gridShapePreview.Grid, rowIndexes, !IsTop ? RowsResizeDirection.Top : RowsResizeDirection.Bottom, this.Location.Y, this.OppositeY, point.Y);
            }
            else if (this.Location.Y < this.AnchorPoint.Y)
            {
                Point position = gridShapePreview.Position;
                position.Offset(0, (preHeight - gridShapePreview.Grid.Height).InchesToDots());
                gridShapePreview.Position = position;
            }

            this.Location = new Point(this.Location.X, point.Y);
        }
    }
}
