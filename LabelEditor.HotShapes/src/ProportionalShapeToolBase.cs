/*
 * Holds a dragged shape to a fixed width-to-height ratio, which derived tools set through
 * WidthRatio and HeightRatio and which is 1:1 by default. HotShapeToolBase calls
 * ContsrainPointForShape on each mouse move. The method rotates pointer and anchor into the
 * unrotated label frame, derives one coordinate from the other and rotates the result back.
 */
using System;
using System.Linq;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.HotShapes
{
    public abstract class ProportionalShapeToolBase : HotShapeToolBase
    {
        private double _widthRatio = 1;
        private double _heightRatio = 1;

        protected double WidthRatio
        {
            get { return _widthRatio; }
            set {  _widthRatio = value; }
        }

        protected double HeightRatio
        {
            get { return _heightRatio; }
            set {  _heightRatio = value; }
        }

        public override Point ContsrainPointForShape(Point point)
        {
            // Any view rotation other than 0 or 180 swaps the label's on-screen width and height,
            // so they are exchanged here.
            double actulLabelWidth = 
                CurrentEditorSurface.LabelViewRotation == 0 || CurrentEditorSurface.LabelViewRotation == 180
                ? CurrentLabel.ActualWidth : CurrentLabel.ActualHeight;

            double actualLabelHeight =
                CurrentEditorSurface.LabelViewRotation == 0 || CurrentEditorSurface.LabelViewRotation == 180
                ? CurrentLabel.ActualHeight : CurrentLabel.ActualWidth;

            Point pointRotating = point.RotatePoint(new Point(actulLabelWidth / 2, actualLabelHeight / 2), -CurrentEditorSurface.LabelViewRotation);
            Point anchorRotating = AnchorPoint.RotatePoint(new Point(actulLabelWidth / 2, actualLabelHeight / 2), -CurrentEditorSurface.LabelViewRotation);

            double newWidth = pointRotating.X - anchorRotating.X;
            double newHeight = pointRotating.Y - anchorRotating.Y;

            double x, y;
            // The product's sign keeps the derived offset on the pointer's side of the anchor: a
            // negative width with a positive height gives -1, so x = anchor.X - newHeight moves
            // left.
            double sign = newWidth * newHeight < 0 ? -1 : 1;

            Rect labelBounds = new Rect(0, 0, actulLabelWidth, actualLabelHeight);
            // The smaller drag offset sets the size: with ratios of 1 and no rotation, anchor
            // (10,10) and pointer (40,20) give offsets 30 and 10, so y stays 20 and x becomes 10 +
            // 10 = 20, a 10 by 10 square.
            if (Math.Abs(newWidth) < Math.Abs(newHeight)) // get X from Y coordinate.
            {
                x = pointRotating.X;
                y = anchorRotating.Y + sign * newWidth * HeightRatio/WidthRatio;

                // If the derived point falls outside the label, the other axis is used instead.
                if (!labelBounds.Contains(new Point(x, y)))
                {
                    y = pointRotating.Y;
                    x = anchorRotating.X + sign * newHeight * WidthRatio / HeightRatio;
                }
            }
            else // get Y from X coordinate.
            {
                y = pointRotating.Y;
                x = anchorRotating.X + sign * newHeight * WidthRatio / HeightRatio;

                if (!labelBounds.Contains(new Point(x, y)))
                {
                    x = pointRotating.X;
                    y = anchorRotating.Y + sign * newWidth * HeightRatio / WidthRatio;
                }
            }

            return (new Point(x, y)).RotatePoint(new Point(actulLabelWidth / 2, actualLabelHeight / 2), CurrentEditorSurface.LabelViewRotation);
        }
    }
}
