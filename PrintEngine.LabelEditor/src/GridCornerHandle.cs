/*
 * Corner handle that resizes the whole grid both ways at once. It scales every column and every
 * row against the anchor corner, and it shifts the grid when the dragged corner lies left of or
 * above the anchor.
 */
using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class GridCornerHandle : Corner
    {

        public GridCornerHandle(UIElement adornedElement) : base(adornedElement) { }

        public override void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            var gridShapePreview = shapePreview as GridShapePreview;
            if (!(shapePreview is GridShapePreview))
                throw new ArgumentException("shapePreview must be of type GridShapePreview", "shapePreview");

            GridHandleHelper.ResizeGridHorizontaly(gridShapePreview, this.Location.X, this.AnchorPoint.X, point.X);
            GridHandleHelper.ResizeGridVerticaly(gridShapePreview, this.Location.Y, this.AnchorPoint.Y, point.Y);

            this.Location = new Point(point.X, point.Y);
        }
    }
}
