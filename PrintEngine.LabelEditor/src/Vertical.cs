using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Top or bottom centre resize handle: it scales the shape along Y only (the sibling of
    /// <see cref="Horizontal"/>).
    /// </summary>
    public class Vertical : HandleBase
    {
        public Vertical(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        public Vertical(UIElement adornedElement, Guid resizeTool)
            : base(adornedElement, resizeTool)
        {
        }

        /// <summary>
        /// Scales the preview along Y only, relative to the anchor; X scale stays 1. Example:
        /// anchor Y 10, handle at 30 dragged to 50 gives scale 40/20 = 2.
        /// </summary>
        public override void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
        {
            Point startLocation = Location;
            double newYScale = 0.0;

            double adjustedY = point.Y - AnchorPoint.Y;

            double currentY = startLocation.Y - AnchorPoint.Y;

            if (currentY != 0)
                newYScale = adjustedY / currentY;

            const double newXScale = 1.0;
            if (currentY == 0) { newYScale = newXScale; }
            if (adjustedY == 0) { newYScale = newXScale; }

            shapePreview.Resize(newXScale, newYScale, AnchorPoint);

            Location = new Point(Location.X, point.Y);
        }

        public override Point Constrain(bool isShapeRotated, Point point)
        {
            // Keeps the handle from crossing the anchor, which would flip the shape or give a zero
            // or negative scale.
            if (DoesValueCrossAnchor(point.Y, Location.Y, AnchorPoint.Y))
            {
                point.Y = CalcValueNearAnchor(Location.Y, AnchorPoint.Y);
            }
            return point;
        }
    }
}
