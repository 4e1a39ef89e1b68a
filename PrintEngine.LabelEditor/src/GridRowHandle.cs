/*
 * Drag handle on one edge of a single grid row. The row at RowIndex is resized against the anchor,
 * and the handle snaps to the row's actual height. Only when the handle is on the bottom edge and
 * a row exists below does that row take the opposite change, measured from OppositeY. Otherwise
 * the grid height changes, and the preview moves when the top edge is dragged so the bottom stays
 * put.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class GridRowHandle : Vertical
    {
        public int RowIndex { get; set; }
        public double OppositeY { get; set; }
        
        /// <summary>
        /// True when the anchor lies below OppositeY, meaning the handle is on the row's top edge.
        /// </summary>
        public bool IsTop { get { return this.AnchorPoint.Y > this.OppositeY; } }

        public GridRowHandle(UIElement adornedElement) : base(adornedElement) { }

        public override void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            GridShapePreview gridShapePreview = shapePreview as GridShapePreview;
            // Height before any resize, used to shift the position when no neighbor absorbs the
            // change.
            double preHeight = gridShapePreview.Grid.Height;

            GridHandleHelper.ResizeRowsVerticaly(gridShapePreview.Grid, new int[] { RowIndex }, IsTop ? RowsResizeDirection.Top : RowsResizeDirection.Bottom, this.Location.Y, this.AnchorPoint.Y, point.Y);

            double height = gridShapePreview.Grid.Structure.GetRowBounds(this.RowIndex).Height.InchesToDots();
            if (this.Location.Y > this.AnchorPoint.Y)
            {
                point.Y = this.AnchorPoint.Y + height;
            }
            else if (this.Location.Y < this.AnchorPoint.Y)
            {
                point.Y = this.AnchorPoint.Y - height;
            }

            List<int> rowIndexes = new List<int>();
            if (!IsTop && RowIndex < gridShapePreview.Grid.Structure.RowCount - 1)
            {
                rowIndexes.Add(RowIndex + 1);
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
