/*
 * Moves a handle that sets a rounded rectangle preview's corner radius from the pointer's distance
 * to the right of the preview's left edge. Constrain keeps that distance between zero and half the
 * smaller side of the bounds given at construction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintRenderers = PrintEngine.Renderers;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    public class CornerRadiusHandle : HandleBase
    {
        private Rect _boundsInDots;

        private CornerRadiusHandle(UIElement adornedElement) : base(adornedElement) { }
        private CornerRadiusHandle(UIElement adornedElement, Guid resizeTool) : base(adornedElement, resizeTool) { }

        public CornerRadiusHandle(UIElement adornedElement, Point handlePoint, Point anchorPoint, HandleType handleType, Cursor cursor, Color handleColor, Rect boundsInDots, Guid resizeTool)
            : this(adornedElement, resizeTool)
        {
            Location = handlePoint;
            AnchorPoint = anchorPoint;
            Cursor = cursor;
            HandleColor = handleColor;
            Radius = 4;
            HandleType = handleType;
            _boundsInDots = boundsInDots;
        }

        /// <summary>
        /// Handles setting the corner radius of the shape preview
        /// </summary>
        public override void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
        {
            // The preview must be a RoundedRectanglePreview. The horizontal distance in dots
            // becomes the radius in inches, so a pointer at X 130 with the left edge at 100 gives
            // 30 dots.
            var roundedShapePreview = (RoundedRectanglePreview)shapePreview;

            double roundedRadiusInDots = point.X - roundedShapePreview.Bounds.TopLeft.X;
            roundedShapePreview.SetCornerRadius(roundedRadiusInDots.DotsToInches());

            Location = new Point(point.X, point.Y);
        }

        public override Point Constrain(bool isShapeRotated, Point point)
        {
            // Example: bounds 100 by 40 dots with the left edge at 10 give a maximum radius of 20,
            // so X 50 becomes 30. Any X left of 10 returns the top-left corner itself.
            double maxRadius = RoundedRectangleBuilder.GetMaxCornerRadius(_boundsInDots.Width, _boundsInDots.Height);

            if (point.X < _boundsInDots.TopLeft.X)
                return _boundsInDots.TopLeft;
            else if (point.X - _boundsInDots.TopLeft.X > maxRadius)
                return new Point(_boundsInDots.TopLeft.X + maxRadius, point.Y);

            return point;
        }

    }
}
