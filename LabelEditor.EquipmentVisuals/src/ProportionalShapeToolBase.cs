/*
 * Constrains a drag so that the box from AnchorPoint to the pointer keeps a WidthRatio:HeightRatio
 * aspect. The work is done in the label's unrotated frame, so the ratio holds at any view
 * rotation.
 */
using System;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;

namespace LabelEditor.EquipmentVisuals
{
    public abstract class ProportionalShapeToolBase : LeanShapeToolBase
    {

        /// <summary>
        /// Both ratios default to 1, which keeps the shape square until a subclass changes them.
        /// </summary>
        private double _widthRatio = 1;
        private double _heightRatio = 1;

        protected double WidthRatio {
            get { return _widthRatio; }
            set { _widthRatio = value; }
        }

        protected double HeightRatio
        {
            get { return _heightRatio; }
            set { _heightRatio = value; }
        }

        public override Point ContsrainPointForShape( Point point ) {

            // At any view rotation other than 0 or 180, the label's width and height are swapped.
            var labelWidth = CurrentEditorSurface.LabelViewRotation == 0 || CurrentEditorSurface.LabelViewRotation == 180 ?
                                         CurrentLabel.ActualWidth : CurrentLabel.ActualHeight;

            var labelHeight = CurrentEditorSurface.LabelViewRotation == 0 || CurrentEditorSurface.LabelViewRotation == 180 ?
                                       CurrentLabel.ActualHeight : CurrentLabel.ActualWidth;


            // The point and anchor are rotated back by the view rotation about the label centre,
            // constrained there, and the result is rotated forward again.
            var rotatedPoint = point.RotatePoint(new Point(labelWidth / 2, labelHeight / 2), -CurrentEditorSurface.LabelViewRotation);
            var rotatedAnchorPoint = AnchorPoint.RotatePoint(new Point(labelWidth / 2, labelHeight / 2), -CurrentEditorSurface.LabelViewRotation);

            var diffX = rotatedPoint.X - rotatedAnchorPoint.X;
            var diffY = rotatedPoint.Y - rotatedAnchorPoint.Y;

            double x;
            double y;

            var constrainedPoint = new Rect(0, 0, labelWidth, labelHeight);

            // The smaller offset sets the size. With ratio 2:1, anchor (0,0) and pointer (30,100),
            // |dx| 30 < 100, so y = 30·1/2 = 15, which gives a 30×15 box. If that point lies
            // outside the label, the other axis sets the size instead. A purely horizontal drag
            // gives |dy| = 0, so the box collapses to the anchor.
            if ( Math.Abs(diffX) < Math.Abs(diffY) ) {
                x = rotatedPoint.X;
                y = rotatedAnchorPoint.Y + Math.Sign(diffY) * Math.Abs(diffX) * HeightRatio / WidthRatio;
                if ( !constrainedPoint.Contains(new Point(x, y)) ) {
                    y = rotatedPoint.Y;
                    x = rotatedAnchorPoint.X + Math.Sign(diffX) * Math.Abs(diffY) * WidthRatio / HeightRatio;
                }
            }
            else {
                y = rotatedPoint.Y;
                x = rotatedAnchorPoint.X + Math.Sign(diffX) * Math.Abs(diffY) * WidthRatio / HeightRatio;

                if ( !constrainedPoint.Contains(new Point(x, y)) ) {
                    x = rotatedPoint.X;
                    y = rotatedAnchorPoint.Y + Math.Sign(diffY) * Math.Abs(diffX) * HeightRatio / WidthRatio;
                }
            }

            return new Point(x, y).RotatePoint(new Point(labelWidth / 2, labelHeight / 2),
                    CurrentEditorSurface.LabelViewRotation);
        }
    }
}
