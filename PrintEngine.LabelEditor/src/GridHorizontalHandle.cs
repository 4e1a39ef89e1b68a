/*
 * Resizes the grid's width while its side handle is dragged, by passing the handle's last X,
 * anchor X and new X to GridHandleHelper. The handle then moves to the new X and keeps its Y.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using static PrintEngine.UDF.Ranges;
using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Resizes the whole grid's width from a side handle, keeping Y unchanged.
    /// </summary>
    public class GridHorizontalHandle : Horizontal
    {
        public GridHorizontalHandle(UIElement adornedElement) : base(adornedElement) { }

        public override void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            var gridShapePreview = shapePreview as GridShapePreview;
            if (!(shapePreview is GridShapePreview))
                throw new ArgumentException("shapePreview must be of type GridShapePreview", "shapePreview");

            // The helper gets the previous X because Location is updated only after this call.
            GridHandleHelper.ResizeGridHorizontaly(gridShapePreview, this.Location.X, this.AnchorPoint.X, point.X);

            this.Location = new Point(point.X, this.Location.Y);

        }
    }
}
