/*
 * Drag handle that sets an angle arrow's head width. HandleThePreview chooses the bounds edge to
 * measure the head from, using both the label entity's rotation and whether the adorned shape's
 * adapter marks the arrow as right-sided. It floors the result at the stem width and writes it in
 * inches to the preview. Constrain keeps the pointer's X at least one stem width in from the right
 * edge for right-sided arrows, or from the left edge otherwise. Both methods return early, or pass
 * the point through, when the adorned element is not an AngleArrowShape.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.EquipmentVisuals
{
	public class AngleArrowHeadWidthHandle : HandleBase
	{
        private readonly AngleArrowShape _shape;
        private AngleArrowHeadWidthHandle(UIElement adornedElement) : base(adornedElement) { }
        private AngleArrowHeadWidthHandle(UIElement adornedElement, Guid resizeTool) : base(adornedElement, resizeTool) { }
		
		public AngleArrowHeadWidthHandle(UIElement adornedElement, Point handlePoint, Point anchorPoint,
			HandleType handleType, Cursor cursor, Color handleColor, Guid resizeTool)
			: this(adornedElement, resizeTool)
		{
			this.Location = handlePoint;
			this.AnchorPoint = anchorPoint;
			this.Cursor = cursor;
			this.HandleColor = handleColor;
			this.Radius = 4;
			this.HandleType = handleType;
            this._shape = adornedElement as AngleArrowShape;
		}

		public override void HandleThePreview(Point point, PrintEngine.LabelEditor.IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
        {
            if (_shape == null)
            {
                return;
            }

            AngleArrowShapePreview shape = (AngleArrowShapePreview)shapePreview;
            double width = 0;

            // Right-sided and other arrows measure from opposite edges, and that pair of edges
            // turns with the rotation. At 0 the right-sided case measures from Right and the other
            // from Left; at 90 it is Bottom and Top, at 180 Left and Right, and at 270 Top and
            // Bottom. Unlisted rotations keep width at 0, which the floor below then raises to the
            // stem width.
            if (shapePreview.LabelEntity.Rotation == 0)
            {
                if (_shape.EntityAdapter.IsRightSidedArrow)
                {
                    width = shape.Bounds.Right - point.X;
                }
                else
                {
                    width = point.X - shape.Bounds.Left;
                }
            }
            else if (shapePreview.LabelEntity.Rotation == 90)
            {
                if (_shape.EntityAdapter.IsRightSidedArrow)
                {
                    width = shape.Bounds.Bottom - point.Y;
                }
                else
                {
                    width = point.Y - shape.Bounds.Top;
                }
            }
            else if (shapePreview.LabelEntity.Rotation == 180)
            {
                if (_shape.EntityAdapter.IsRightSidedArrow)
                {
                    width = point.X - shape.Bounds.Left;
                }
                else
                {
                    width = shape.Bounds.Right - point.X;
                }
            }
            else if (shapePreview.LabelEntity.Rotation == 270)
            {
                if (_shape.EntityAdapter.IsRightSidedArrow)
                {
                    width = point.Y - shape.Bounds.Top;
                }
                else
                {
                    width = shape.Bounds.Bottom - point.Y;
                }
            }

            // The comparison is in inches, but the replacement is the dot value, so width stays in
            // dots until the conversion on the next line. Example: a width of 0.05 inch against a
            // 0.1 inch stem becomes 0.1 inch.
            if (width.DotsToInches() < _shape.EntityAdapter.ArrowStemWidth)
            {
                width = _shape.EntityAdapter.ArrowStemWidth.InchesToDots();
            }

            shape.SetArrowHeadWidth(width.DotsToInches());
			this.Location = new Point(point.X, point.Y);
        }

        public override Point Constrain(bool isShapeRotated, Point point)
        {
            if (_shape == null)
            {
                return point;
            }

            // Only X is measured here, whatever the rotation, and Y is returned unchanged in every
            // case. Example: right edge 300, a 20-dot stem and pointer X 290 give a length of 10,
            // so X snaps to 280.
            double length = _shape.EntityAdapter.IsRightSidedArrow ? _shape.BoundsInDots.Right - point.X : point.X - _shape.BoundsInDots.Left;

            if (length < _shape.EntityAdapter.ArrowStemWidth.InchesToDots())
            {
                if (_shape.EntityAdapter.IsRightSidedArrow)
                {
                    return new Point(_shape.BoundsInDots.Right -
                    _shape.EntityAdapter.ArrowStemWidth.InchesToDots(), point.Y);
                }
                else
                { 
                    return new Point(_shape.BoundsInDots.Left + _shape.EntityAdapter.ArrowStemWidth.InchesToDots(), point.Y);
                }
            }
            return point;
        }
	}
}
