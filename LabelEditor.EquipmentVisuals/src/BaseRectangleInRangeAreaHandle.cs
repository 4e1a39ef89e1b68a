/*
 * Lets the user drag one end of a gauge's in-range area in the editor preview. While dragging,
 * Constrain clamps the proposed point along the gauge's long axis. The point is held between an
 * edge of the shape's rotated bounds and the opposite handle's point. HandleThePreview then
 * measures the move from the stored Location, turns it into an inch difference whose sign depends
 * on the rotation, and applies it to the in-range start and length through the gauge property
 * adapter. It then asks the preview to redraw the area. Location is shared state: each call
 * measures from it and then overwrites it.
 */
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
	public class BaseRectangleInRangeAreaHandle : HandleBase
	{
		/// <summary>
		/// OppositePoint is the other handle's position, used as one clamp limit by ConstrainX and
		/// ConstrainY. The handle radius is fixed at 4.
		/// </summary>
		public BaseRectangleInRangeAreaHandle(UIElement adornedElement, Point handlePoint, Point anchorPoint, Point oppositePoint, HandleType handleType, Color handleColor, System.Windows.Input.Cursor cursor)
			: this(adornedElement)
		{
			Location = handlePoint;
			AnchorPoint = anchorPoint;
			Cursor = cursor;
			HandleColor = handleColor;
			Radius = 4;
			HandleType = handleType;
			OppositePoint = oppositePoint;
		}

		public Point OppositePoint { get; private set; }

		private BaseRectangleInRangeAreaHandle(UIElement adornedElement)
			: base(adornedElement)
		{
		}

		private IShape Shape
		{
			get { return (IShape)AdornedElement; }
		}

		public override void HandleThePreview(Point point, IShapePreview shapePreview)
		{
			var adapter = new BaseRectangleGaugePropertyAdapter(shapePreview.LabelEntity as GroupEntity);

			// An entity taller than it is wide takes the first branch. The gauge length is then
			// read from the axis that the rotation maps it onto.
			bool isHorizontalGauge = shapePreview.LabelEntity.Height > shapePreview.LabelEntity.Width;
			// For a rotation other than 0, 90, 180 or 270 the difference stays 0, so the start and
			// length are left unchanged.
			double difference = 0;
			if (isHorizontalGauge)
			{
				//this is corespodanet to how the label handle is mirrod for links with the negetive being flipped
				if (Shape.Rotation == 0)
				{
					// Example: at rotation 0, dragging from Y 100 to Y 130 dots gives +30 dots,
					// converted to inches.
					difference = (point.Y - Location.Y).DotsToInches();
				}
				else if (Shape.Rotation == 180)
				{
					difference = (Location.Y - point.Y).DotsToInches();
				}
				else if (Shape.Rotation == 90)
				{
					difference = (Location.X - point.X).DotsToInches();
				}
				else if (Shape.Rotation == 270)
				{
					difference = (point.X - Location.X).DotsToInches();
				}

				Location = new Point(point.X, Location.Y);
			}
			else if (Shape.Rotation == 0 || Shape.Rotation == 180)
			{
				if (Shape.Rotation == 0)
				{
					difference = (point.X - Location.X).DotsToInches();
				}
				else if (Shape.Rotation == 180)
				{
					difference = (Location.X - point.X).DotsToInches();
				}
				Location = new Point(point.X, Location.Y);
			}
			else if (Shape.Rotation == 90 || Shape.Rotation == 270)
			{
				if (Shape.Rotation == 90)
				{
					difference = (point.Y - Location.Y).DotsToInches();
				}
				else if (Shape.Rotation == 270)
				{
					difference = (Location.Y - point.Y).DotsToInches();
				}
				Location = new Point(Location.X, point.Y);
			}

			// The left handle moves the start and shrinks the length by the same amount, so the
			// far end stays put. For example, start 1.0, length 2.0 and difference 0.25 give start
			// 1.25 and length 1.75. The length is floored at 0, but the start is not pulled back
			// when that happens. The right handle changes only the length.
			switch (HandleType)
			{
				case HandleType.RangeHandleLeft:
					adapter.InRangeAreaStart += difference;
					adapter.InRangeAreaLength -= difference;
					if (adapter.InRangeAreaLength < 0) { adapter.InRangeAreaLength = 0; }
					break;
				case HandleType.RangeHandleRight:
					adapter.InRangeAreaLength += difference;
					if (adapter.InRangeAreaLength < 0) { adapter.InRangeAreaLength = 0; }
					break;
				default:
					break;
			}

			// Only a BaseRectangleGaugeShapePreview redraws its in-range area here. Other previews
			// keep the adapter changes without a resize.
			var baseGaugeShapePreview = shapePreview as BaseRectangleGaugeShapePreview;
			if (baseGaugeShapePreview != null)
			{
				baseGaugeShapePreview.ResizeInRangeArea();
			}
		}

		public override void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
		{
			// After the main overload has updated one axis, Location is overwritten with both
			// coordinates of the point.
			HandleThePreview(point, shapePreview);
			Location = new Point(point.X, point.Y);
		}

		/// <summary>
		/// At rotation 0 or 180 a horizontal gauge is clamped in Y and any other gauge in X; at 90
		/// or 270 this is swapped. Any other rotation throws NotSupportedException.
		/// </summary>
		public override Point Constrain(bool isShapeRotated, Point point)
		{
			bool isHorizontalGauge = Shape.LabelEntity.Height > Shape.LabelEntity.Width;
			if (Shape.Rotation == 0 || Shape.Rotation == 180)
			{
				if (isHorizontalGauge)
				{
					return new Point(point.X, ConstrainY(point));
				}
				else
				{
					return new Point(ConstrainX(point), point.Y);
				}
			}
			else if (Shape.Rotation == 90 || Shape.Rotation == 270)
			{
				if (isHorizontalGauge)
				{
					return new Point(ConstrainX(point), point.Y);
				}
				else
				{
					return new Point(point.X, ConstrainY(point));
				}
			}
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Which side comes from the bounds and which from OppositePoint depends on the handle type
		/// and the rotation. Example: a left handle at rotation 0 with bounds left 50 and opposite
		/// X 200 turns a proposed X of 30 into 50 and 250 into 200. If leftMost exceeds rightMost,
		/// the first test wins.
		/// </summary>
		private double ConstrainX(Point newProposedPoint)
		{
			double leftMost = 0;
			double rightMost = 0;
			if (HandleType == HandleType.RangeHandleLeft)
			{
				if (Shape.Rotation == 0 || Shape.Rotation == 270)
				{
					leftMost = Shape.RotatedBoundsInDots.Left;
					rightMost = OppositePoint.X;
				}
				else if (Shape.Rotation == 180 || Shape.Rotation == 90)
				{
					rightMost = Shape.RotatedBoundsInDots.Right;
					leftMost = OppositePoint.X;
				}
			}
			else if (HandleType == HandleType.RangeHandleRight)
			{
				if (Shape.Rotation == 0 || Shape.Rotation == 270)
				{
					leftMost = OppositePoint.X;
					rightMost = Shape.RotatedBoundsInDots.Right;
				}
				else if (Shape.Rotation == 180 || Shape.Rotation == 90)
				{
					rightMost = OppositePoint.X;
					leftMost = Shape.RotatedBoundsInDots.Left;
				}
			}
			if (newProposedPoint.X <= leftMost) { newProposedPoint.X = leftMost; }
			else if (newProposedPoint.X >= rightMost) { newProposedPoint.X = rightMost; }
			return newProposedPoint.X;
		}

		private double ConstrainY(Point newProposedPoint)
		{
			double topMost = 0;
			double bottomMost = 0;
			if (HandleType == HandleType.RangeHandleLeft)
			{
				if (Shape.Rotation == 90 || Shape.Rotation == 0)
				{
					topMost = Shape.RotatedBoundsInDots.Top;
					bottomMost = OppositePoint.Y;
				}
				else if (Shape.Rotation == 270 || Shape.Rotation == 180)
				{
					topMost = Shape.RotatedBoundsInDots.Bottom;
					bottomMost = OppositePoint.Y;
				}
			}
			else if (HandleType == HandleType.RangeHandleRight)
			{
				if (Shape.Rotation == 90 || Shape.Rotation == 0)
				{
					topMost = OppositePoint.Y;
					bottomMost = Shape.RotatedBoundsInDots.Bottom;
				}
				else if (Shape.Rotation == 270 || Shape.Rotation == 180)
				{
					topMost = OppositePoint.Y;
					bottomMost = Shape.RotatedBoundsInDots.Top;
				}
			}
			// At 0 and 90 topMost is the lower numeric limit. At 180 and 270 the comparisons are
			// reversed, so topMost acts as the upper limit and bottomMost as the lower.
			if (Shape.Rotation == 90 || Shape.Rotation == 0)
			{
				if (newProposedPoint.Y <= topMost) { newProposedPoint.Y = topMost; }
				else if (newProposedPoint.Y >= bottomMost) { newProposedPoint.Y = bottomMost; }
			}
			else if (Shape.Rotation == 270 || Shape.Rotation == 180)
			{
				if (newProposedPoint.Y >= topMost) { newProposedPoint.Y = topMost; }
				else if (newProposedPoint.Y <= bottomMost) { newProposedPoint.Y = bottomMost; }
			}
			return newProposedPoint.Y;
		}
	}
}
