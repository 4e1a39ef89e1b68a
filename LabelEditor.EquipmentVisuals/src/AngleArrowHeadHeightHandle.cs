/*
 * Drag handle that sets an angle arrow's head height from the pointer position. HandleThePreview
 * measures, in dots, how far the pointer is from the bounds edge that matches the label entity's
 * rotation. It raises that distance to at least the stem width and writes it in inches to the
 * preview. Constrain, separately, caps how far down the pointer may move on the adorned shape. The
 * public constructor chains to the base with the resize tool, then sets placement and appearance.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.EquipmentVisuals
{
	public class AngleArrowHeadHeightHandle : HandleBase
	{
        /// <summary>
        /// Adorned element as an AngleArrowShape; it is null when the handle adorns some other
        /// element, and then Constrain passes points through unchanged.
        /// </summary>
        private readonly AngleArrowShape _shape;
		private AngleArrowHeadHeightHandle(UIElement adornedElement) : base(adornedElement){}
		private AngleArrowHeadHeightHandle(UIElement adornedElement, Guid resizeTool) : base(adornedElement, resizeTool){}
		
		public AngleArrowHeadHeightHandle(UIElement adornedElement, Point handlePoint, Point anchorPoint,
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
            AngleArrowShapePreview shape = (AngleArrowShapePreview) shapePreview;
            double length = 0;
            
            // Each quarter turn measures from a different edge: rotation 0 from Top down to the
            // pointer, 90 from the pointer to Right, 180 from the pointer to Bottom, and 270 from
            // Left to the pointer. Any other rotation leaves length at 0, which is passed on as
            // is.
            if (shapePreview.LabelEntity.Rotation == 0)
            {
                length = point.Y - shape.Bounds.Top;
                // When the length would be less than one stem width, the length
                // falls back to the stem width.
                if (length < shape._adapter.ArrowStemWidth.InchesToDots())
                {
                    length = shape._adapter.ArrowStemWidth.InchesToDots();
                }
            }
            else if (shapePreview.LabelEntity.Rotation == 90)
            {
                length = shape.Bounds.Right - point.X;
                if (length < shape._adapter.ArrowStemWidth.InchesToDots())
                {
                    length = shape._adapter.ArrowStemWidth.InchesToDots();
                }
            }
            else if (shapePreview.LabelEntity.Rotation == 180)
            {
                length = shape.Bounds.Bottom - point.Y;
                if (length < shape._adapter.ArrowStemWidth.InchesToDots())
                {
                    length = shape._adapter.ArrowStemWidth.InchesToDots();
                }
            }
            else if (shapePreview.LabelEntity.Rotation == 270)
            {
                length = point.X - shape.Bounds.Left;
                if (length < shape._adapter.ArrowStemWidth.InchesToDots())
                {
                    length = shape._adapter.ArrowStemWidth.InchesToDots();
                }
            }

            // Location follows the raw pointer rather than the clamped length, so the handle is
            // not held back when the head height is floored.
            shape.SetArrowHeadHeight(length.DotsToInches());
			this.Location = new Point(point.X, point.Y);
		}

        public override Point Constrain(bool isShapeRotated, Point point)
        {
            if (_shape == null)
            {
                return point;
            }

            // Overhang of the head beyond the stem on one side, in inches. Example: head width 0.5
            // and stem 0.3 give 0.1, so Y is capped at Bottom minus 0.4 inch in dots. X is never
            // changed here.
            double edgeLength = (_shape.EntityAdapter.ArrowHeadWidth - _shape.EntityAdapter.ArrowStemWidth) / 2;
            if (point.Y > _shape.BoundsInDots.Bottom -
                (_shape.EntityAdapter.ArrowStemWidth + edgeLength).InchesToDots())
            {
                return new Point(point.X, _shape.BoundsInDots.Bottom -
                    (_shape.EntityAdapter.ArrowStemWidth + edgeLength).InchesToDots());
            }
            return point;
        }
	}
}
