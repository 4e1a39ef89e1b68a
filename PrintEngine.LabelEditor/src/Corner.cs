/*
 * Defines a corner resize handle, built on HandleBase, whose Constrain keeps a dragged point from
 * passing the handle's anchor, checking X and Y separately.
 */
namespace PrintEngine.LabelEditor
{
    using System;
    using System.Windows;

    public class Corner : HandleBase
    {
        public Corner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        public Corner(UIElement adornedElement, Guid resizeTool)
            : base(adornedElement, resizeTool)
        {
        }

        public override Point Constrain(bool isShapeRotated, Point point)
        {
            Point constrained = point;
            if (isShapeRotated || KeepAspectRatio)
            {
                constrained = point;
            }

            // Each axis is tested on its own: when DoesValueCrossAnchor is true, that coordinate
            // is replaced by CalcValueNearAnchor's result from Location and AnchorPoint, and the
            // other coordinate keeps its passed value.
            if (DoesValueCrossAnchor(point.X, this.Location.X, this.AnchorPoint.X))
            {
                constrained.X = CalcValueNearAnchor(this.Location.X, this.AnchorPoint.X);
            }

            if (DoesValueCrossAnchor(point.Y, this.Location.Y, this.AnchorPoint.Y))
            {
                constrained.Y = CalcValueNearAnchor(this.Location.Y, this.AnchorPoint.Y);
            }

            return constrained;
        }
    }
}
