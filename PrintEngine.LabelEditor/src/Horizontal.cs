/*
 * Handle that stretches a shape preview along X only, with the Y scale fixed at 1. Each update
 * scales by the ratio of the pointer's distance from AnchorPoint to the handle's previous
 * distance, then moves Location to the pointer's X, so each call applies only the change since the
 * last one.
 */
using System;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;

namespace PrintEngine.LabelEditor
{
    public class Horizontal : HandleBase
    {
        public Horizontal(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        public Horizontal(UIElement adornedElement, Guid resizeTool)
            : base(adornedElement, resizeTool)
        {
        }
        
        public override void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
        {
            Point startLocation = Location;
            double newXScale = 0.0;

            double adjustedX = point.X - AnchorPoint.X;

            double currentX = startLocation.X - AnchorPoint.X;

            // Example: anchor X 10, Location X 30 and pointer X 50 give 40 / 20 = 2; a zero
            // distance on either side gives a scale of 1 instead.
            if (currentX != 0)
                newXScale = (double)(adjustedX / currentX);

            const double newYScale = 1.0;
            if (currentX == 0) { newXScale = newYScale; }
            if (adjustedX == 0) { newXScale = newYScale; }

            shapePreview.Resize(newXScale, newYScale, AnchorPoint);
            
            Location = new Point(point.X, Location.Y);
        }
        
        public override Point Constrain(bool isShapeRotated, Point point)
        {

            if (DoesValueCrossAnchor(point.X, Location.X, AnchorPoint.X))
            {
                point.X = CalcValueNearAnchor(Location.X, AnchorPoint.X);                    
            }
            return point;
        }
    }

}
