/*
 * Drag handle that sets an angle arrow's stem width during a preview. HandleThePreview measures,
 * in dots, from the bounds edge that the label entity's rotation picks to the pointer. When the
 * adorned shape's adapter marks the arrow as both right- and left-sided, it subtracts the head's
 * one-side overhang. It then caps the result at the head width and writes it in inches to the
 * preview. The overhang comes from the preview's adapter, while the side flags and the cap come
 * from the adorned shape's adapter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.EquipmentVisuals
{
	public class AngleArrowStemWidthHandle : HandleBase
	{
        private readonly AngleArrowShape _shape;

        private AngleArrowStemWidthHandle(UIElement adornedElement) : base(adornedElement) { }
		private AngleArrowStemWidthHandle(UIElement adornedElement, Guid resizeTool) : base(adornedElement, resizeTool) { }
		
		public AngleArrowStemWidthHandle(UIElement adornedElement, Point handlePoint, Point anchorPoint,
            HandleType handleType, Cursor cursor, Color handleColor, Rect boundsInDots, Guid resizeTool)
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
            AngleArrowShapePreview shape = (AngleArrowShapePreview)shapePreview;
            double width = 0;
            // Half the difference between head and stem widths, converted to dots on the next
            // line. For a 0.5 inch head and a 0.3 inch stem this is 0.1 inch.
            double edge = (shape._adapter.ArrowHeadWidth - shape._adapter.ArrowStemWidth) / 2.0;
            edge = edge.InchesToDots();
            
            // Rotation 0 measures up from Bottom, 90 right from Left, 180 down from Top and 270
            // left from Right. Example at 0: Bottom 300, pointer Y 200 and an edge of 20 dots give
            // 80 for a two-sided arrow and 100 otherwise. Other rotations leave width at 0.
            if (shapePreview.LabelEntity.Rotation == 0)
            {
                if (_shape.EntityAdapter.IsRightSidedArrow && _shape.EntityAdapter.IsLeftSidedArrow)
                {
                    width = shape.Bounds.Bottom - edge - point.Y;
                }
                else
                {
                    width = shape.Bounds.Bottom - point.Y;
                }
            }
            else if (shapePreview.LabelEntity.Rotation == 90)
            {
                if (_shape.EntityAdapter.IsRightSidedArrow && _shape.EntityAdapter.IsLeftSidedArrow)
                {
                    width = point.X - shape.Bounds.Left - edge;
                }
                else
                {
                    width = point.X - shape.Bounds.Left;
                }
            }
            else if (shapePreview.LabelEntity.Rotation == 180)
            {
                if (_shape.EntityAdapter.IsRightSidedArrow && _shape.EntityAdapter.IsLeftSidedArrow)
                {
                    width = point.Y - shape.Bounds.Top - edge;
                }
                else
                {
                    width = point.Y - shape.Bounds.Top;
                }
            }
            else if (shapePreview.LabelEntity.Rotation == 270)
            {
                if (_shape.EntityAdapter.IsRightSidedArrow && _shape.EntityAdapter.IsLeftSidedArrow)
                {
                    width = shape.Bounds.Right - point.X - edge;
                }
                else
                {
                    width = shape.Bounds.Right - point.X;
                }
            }

            // Only an upper bound is applied here, so the stem never comes out wider than the
            // head; there is no lower floor in this method.
            if (width.DotsToInches() > _shape.EntityAdapter.ArrowHeadWidth)
            {
                width = _shape.EntityAdapter.ArrowHeadWidth.InchesToDots();
            }

            shape.SetArrowStemWidth(width.DotsToInches());
			this.Location = new Point(point.X, point.Y);
        }
	}
}
