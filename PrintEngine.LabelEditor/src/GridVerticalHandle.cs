/*
 * Resizes a grid shape vertically: the handle passes its old Y, the anchor's Y and the pointer's
 * new Y to the grid helper, then follows the pointer.
 */
using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class GridVerticalHandle : Vertical
    {
        public GridVerticalHandle(UIElement adornedElement) : base(adornedElement)
        {
            

        }

        public override void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            if (!(shapePreview is GridShapePreview gridShapePreview))
            {
                throw new ArgumentException("shapePreview must be of type GridShapePreview", nameof(shapePreview));
            }

            GridHandleHelper.ResizeGridVerticaly(gridShapePreview, Location.Y, AnchorPoint.Y, point.Y);
            // Updated after the resize so the helper gets the old Y; X stays fixed.
            Location = new Point(Location.X, point.Y);

        }
    }
}
