using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.EquipmentVisuals
{
	/// <summary>
	/// Handle that sets the corner radius of a bent arrow: it sits on the arrow's outer edge at the
	/// radius' distance from the bottom edge (as seen at the arrow's rotation), and the radius is
	/// that distance while it is dragged.
	/// </summary>
	public class AngleArrowRoundedCornerRadius : HandleBase
	{
		private AngleArrowRoundedCornerRadius(UIElement adornedElement, Guid resizeTool) : base(adornedElement, resizeTool) { }

		public AngleArrowRoundedCornerRadius(UIElement adornedElement, Point handlePoint, Point anchorPoint,
			HandleType handleType, Cursor cursor, Color handleColor, Rect boundsInDots, Guid resizeTool)
			: this(adornedElement, resizeTool)
		{
			this.Location = handlePoint;
			this.AnchorPoint = anchorPoint;
			this.Cursor = cursor;
			this.HandleColor = handleColor;
			this.Radius = 4;
			this.HandleType = handleType;
		}

		public override void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
		{
			AngleArrowShapePreview shape = (AngleArrowShapePreview)shapePreview;
			double radius;

			// The distance from the bottom edge of the unrotated arrow, read along the rotated axis.
			switch ((int)shapePreview.LabelEntity.Rotation)
			{
				case 90:
					radius = point.X - shape.Bounds.Left;
					break;
				case 180:
					radius = point.Y - shape.Bounds.Top;
					break;
				case 270:
					radius = shape.Bounds.Right - point.X;
					break;
				default:
					radius = shape.Bounds.Bottom - point.Y;
					break;
			}

			radius = Math.Min(Math.Max(radius.DotsToInches(), AngleArrowBuilder.MinAllowedCornerRadius), AngleArrowBuilder.MaxAllowedCornerRadius);
			shape.SetCornerRadius(radius);
			this.Location = new Point(point.X, point.Y);
		}
	}
}
