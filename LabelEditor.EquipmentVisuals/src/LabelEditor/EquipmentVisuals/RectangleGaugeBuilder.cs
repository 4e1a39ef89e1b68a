/*
 * Builds the drawable geometry of a rectangular gauge: up to five coloured zone polygons (two
 * out-of-range, two caution, one in-range), an outline, and an optional cut rectangle, all added
 * to the adapter as local entities. BuildEntity normalizes the properties and then calls
 * BuildEntityWithoutNormalization, which clears old entities, creates a polyline container and
 * asks CalculatePoints for each zone's vertices. CalculatePoints always lays zones out in
 * landscape: for a portrait gauge it swaps Width and Height, negates the angle, transposes the
 * resulting points, then restores the adapter. Each zone is a band at offset areaStart along the
 * width, areaLength wide, either straight or slanted by the in-range angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
	public static class RectangleGaugeBuilder
	{
		/// <summary>
		/// Tags the clockwise role of a zone vertex (Top, Right, Bottom, Left in build order), not
		/// the rectangle edge it lies on; rectangle corners added with the one-argument constructor
		/// get Angle.
		/// </summary>
		private enum PointPlacement { Left, Right, Top, Bottom, Angle };

		/// <summary>
		/// Immutable pair of a vertex and its clockwise role; only the Point is kept once
		/// CalculatePoints flattens the lists.
		/// </summary>
		private class PlacedPoint
		{
			public PlacedPoint(Point point)
				: this(point, PointPlacement.Angle)
			{
			}
			public PlacedPoint(double x, double y, PointPlacement placement)
				: this(new Point(x, y), placement)
			{
			}
			public PlacedPoint(Point point, PointPlacement placement)
			{
				Point = point;
				Placement = placement;
			}

			public Point Point { get; private set; }
			public PointPlacement Placement { get; private set; }
		}

		#region Build RangeArea polyline
		/// <summary>
		/// Traces a slanted band clockwise in four passes: the start line's top-side vertex, the
		/// end line's top-side vertex, the end line's bottom-side vertex, then the start line's
		/// bottom-side vertex. Each pass picks its vertex by whether the lines' crossings fall left
		/// of, inside or right of the bounds.
		/// </summary>
		private static List<PlacedPoint> BuildAreaRangeAngledPoints(Rect bounds, double yAreaPosition, double areaStart, double areaLength, double areaAngle, bool isOutArea)
		{
			List<PlacedPoint> points = new List<PlacedPoint>();

			// Both lines pass through the band's edges on the centre line yAreaPosition with the
			// same direction, 180 - (90 - angle) = 90 + angle, so they are parallel.
			LineEquation topLine = Trigonometry.BuildLine(new Point(bounds.Left + areaStart, yAreaPosition), 180 - (90 - areaAngle));
			LineEquation bottomLine = Trigonometry.BuildLine(new Point(bounds.Left + areaStart + areaLength, yAreaPosition), 180 - (90 - areaAngle));

			//top line
			double xLeft = topLine.GetX(bounds.Top);
			// xLeft and xLeft2 are where the start and end lines cross the top edge, and xRight
			// and xRight2 where they cross the bottom edge; yTop and yTop2 are crossings of the
			// left edge, and yBottom and yBottom2 of the right edge.
			double xRight = topLine.GetX(bounds.Bottom);
			double yTop = topLine.GetY(bounds.Left);
			double yBottom = topLine.GetY(bounds.Right);

			//bottom line
			double xLeft2 = bottomLine.GetX(bounds.Top);
			double xRight2 = bottomLine.GetX(bounds.Bottom);
			double yTop2 = bottomLine.GetY(bounds.Left);
			double yBottom2 = bottomLine.GetY(bounds.Right);

			//build polygon clockwise
			if ((xLeft < bounds.Left) && (xLeft2 < bounds.Left))
			{
				// An out zone with areaStart 0 is the leftmost band, so it drops its own slanted
				// start edge and takes the rectangle's left side and corners instead.
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Left, yTop, PointPlacement.Top));
				}
			}

			if ((xLeft < bounds.Left) && InRange(xLeft2, bounds.Left, bounds.Right))
			{
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Left, yTop, PointPlacement.Top));
				}
				points.Add(new PlacedPoint(bounds.TopLeft));
			}

			// Both top crossings inside the bounds: the vertex is (xLeft, Top), or the top-left
			// corner for a leftmost out zone.
			if (InRange(xLeft, bounds.Left, bounds.Right) && InRange(xLeft2, bounds.Left, bounds.Right))
			{
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(xLeft, bounds.Top, PointPlacement.Top));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Left, bounds.Top, PointPlacement.Top));
				}
			}

			if (InRange(xLeft, bounds.Left, bounds.Right) && (xLeft2 > bounds.Right))
			{
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(xLeft, bounds.Top, PointPlacement.Top));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Left, bounds.Top, PointPlacement.Top));
				}

				points.Add(new PlacedPoint(bounds.TopRight));
			}

			// Both top crossings lie beyond the right edge, so the start line enters through the
			// right side at yBottom; a leftmost out zone instead spans the whole top edge.
			if ((xLeft > bounds.Right) && (xLeft2 > bounds.Right))
			{
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Right, yBottom, PointPlacement.Top));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Left, bounds.Top, PointPlacement.Top));
					points.Add(new PlacedPoint(bounds.TopRight));
				}
			}

			// Second pass, for the end line's top side. Because CalculatePoints passes a rectangle
			// at the origin, areaStart + areaLength < bounds.Right tests whether the band ends
			// before the right edge; if it does not, an out zone runs to the right corners.
			if ((xLeft < bounds.Left) && (xLeft2 < bounds.Left))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Left, yTop2, PointPlacement.Right));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.TopLeft));
					points.Add(new PlacedPoint(bounds.Right, bounds.Top, PointPlacement.Right));
				}
			}

			if ((xLeft < bounds.Left) && InRange(xLeft2, bounds.Left, bounds.Right))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(xLeft2, bounds.Top, PointPlacement.Right));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Right, bounds.Top, PointPlacement.Right));
				}
			}

			if (InRange(xLeft, bounds.Left, bounds.Right) && InRange(xLeft2, bounds.Left, bounds.Right))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(xLeft2, bounds.Top, PointPlacement.Right));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Right, bounds.Top, PointPlacement.Right));
				}
			}

			if (InRange(xLeft, bounds.Left, bounds.Right) && (xLeft2 > bounds.Right))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Right, yBottom2, PointPlacement.Right));
				}
			}

			if ((xLeft > bounds.Right) && (xLeft2 > bounds.Right))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Right, yBottom2, PointPlacement.Right));
				}
			}

			// Third pass: the end line's crossings of the bottom edge decide the bottom-side
			// vertex, again snapping a rightmost out zone to the rectangle corners.
			if ((xRight < bounds.Left) && (xRight2 < bounds.Left))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Left, yTop2, PointPlacement.Bottom));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Right, bounds.Bottom, PointPlacement.Bottom));
					points.Add(new PlacedPoint(bounds.BottomLeft));
				}
			}

			if ((xRight < bounds.Left) && InRange(xRight2, bounds.Left, bounds.Right))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(xRight2, bounds.Bottom, PointPlacement.Bottom));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Right, bounds.Bottom, PointPlacement.Bottom));
				}
				points.Add(new PlacedPoint(bounds.BottomLeft));
			}

			if (InRange(xRight, bounds.Left, bounds.Right) && InRange(xRight2, bounds.Left, bounds.Right))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(xRight2, bounds.Bottom, PointPlacement.Bottom));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Right, bounds.Bottom, PointPlacement.Bottom));
				}
			}

			if (InRange(xRight, bounds.Left, bounds.Right) && (xRight2 > bounds.Right))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Right, yBottom2, PointPlacement.Bottom));
				}

				points.Add(new PlacedPoint(bounds.BottomRight));
			}

			if ((xRight > bounds.Right) && (xRight2 > bounds.Right))
			{
				if ((areaStart + areaLength < bounds.Right) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Right, yBottom2, PointPlacement.Bottom));
				}
			}

			// Fourth pass closes the polygon on the start line's bottom side, with the same
			// leftmost out-zone exception as the first pass.
			if ((xRight < bounds.Left) && (xRight2 < bounds.Left))
			{
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Left, yTop, PointPlacement.Left));
				}
			}

			if ((xRight < bounds.Left) && InRange(xRight2, bounds.Left, bounds.Right))
			{
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Left, yTop, PointPlacement.Left));
				}
			}

			if (InRange(xRight, bounds.Left, bounds.Right) && InRange(xRight2, bounds.Left, bounds.Right))
			{
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(xRight, bounds.Bottom, PointPlacement.Left));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Left, bounds.Bottom, PointPlacement.Left));
				}
			}

			if (InRange(xRight, bounds.Left, bounds.Right) && (xRight2 > bounds.Right))
			{
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(xRight, bounds.Bottom, PointPlacement.Left));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.Left, bounds.Bottom, PointPlacement.Left));
				}
			}

			if ((xRight > bounds.Right) && (xRight2 > bounds.Right))
			{
				if ((areaStart > 0) || (!isOutArea))
				{
					points.Add(new PlacedPoint(bounds.Right, yBottom, PointPlacement.Left));
				}
				else
				{
					points.Add(new PlacedPoint(bounds.BottomRight));
					points.Add(new PlacedPoint(bounds.Left, bounds.Bottom, PointPlacement.Left));
				}
			}

			return points;
		}

		/// <summary>
		/// A straight band is an axis-aligned rectangle of full height. Example: bounds 100×20,
		/// start 30, length 20 gives (30,0), (50,0), (50,20), (30,20).
		/// </summary>
		private static List<PlacedPoint> BuildAreaRangeWithoutAngledPoints(Rect bounds, double yAreaPosition, double areaStart, double areaLength)
		{
			List<PlacedPoint> points = new List<PlacedPoint>
			{
				new PlacedPoint(bounds.Left + areaStart, bounds.Top, PointPlacement.Top),
				new PlacedPoint(bounds.Left + areaStart + areaLength, bounds.Top, PointPlacement.Right),
				new PlacedPoint(bounds.Left + areaStart + areaLength, bounds.Bottom, PointPlacement.Bottom),
				new PlacedPoint(bounds.Left + areaStart, bounds.Bottom, PointPlacement.Left)
			};

			return points;
		}


		private static List<PlacedPoint> BuildAreaRangePoints(Rect bounds, double yAreaPosition, double areaStart, double areaLength, double areaAngle, bool isOutArea)
		{
			List<PlacedPoint> points = new List<PlacedPoint>();

			// A zero or negative length yields an empty list, which
			// BuildEntityWithoutNormalization skips through its Any() checks.
			if (areaLength <= 0)
			{
				return points;
			}

			// Only an angle of exactly 0 takes the straight-band path; any other value uses the
			// line-crossing builder.
			if (areaAngle != 0)
			{
				points = BuildAreaRangeAngledPoints(bounds, yAreaPosition, areaStart, areaLength, areaAngle, isOutArea);
			}
			else
			{
				points = BuildAreaRangeWithoutAngledPoints(bounds, yAreaPosition, areaStart, areaLength);
			}

			return points;
		}
		#endregion

		#region create polyline
		/// <summary>
		/// Stroke and fill share one colour, so a zone's outline never shows as a separate colour.
		/// </summary>
		private static PolyLine CreateRectanglePolyLine(IEnumerable<Point> bounds, Color fillColor, double thickness, bool filled, bool closed)
		{
			PolyLine pl = new PolyLine();
			pl.Points.AddRange(bounds);
			pl.Filled = filled;
			pl.Closed = closed;
			pl.FillColor = fillColor;
			pl.StrokeColor = fillColor;
			pl.Thickness = thickness;
			return pl;
		}

		private static PolyLine CreateRectanglePolyLine(IEnumerable<Point> bounds, Color foreColor)
		{
			// Filled, closed zone with a thin stroke of 0.3 dots converted to inches.
			return CreateRectanglePolyLine(bounds, foreColor, 0.3.DotsToInches(), true, true);
		}

		private static PolyLine CreateRectanglePolyLine(IEnumerable<Point> bounds, double thickness)
		{
			// Outline-only black polygon with caller-chosen thickness.
			return CreateRectanglePolyLine(bounds, Colors.Black, thickness, false, true);
		}
		#endregion

		/// <summary>
		/// Returns the rectangle corner lying between two consecutive vertices whose roles follow
		/// the clockwise order Left→Top→Right→Bottom→Left. It returns null when both roles match
		/// and throws for any other pair, including Angle.
		/// </summary>
		private static Point? GetMiddleInRangePoint(PlacedPoint firstPoint, PlacedPoint secondPoint, Rect border)
		{
			if (firstPoint.Placement == secondPoint.Placement)
			{
				return null;
			}
			if ((firstPoint.Placement == PointPlacement.Left) && (secondPoint.Placement == PointPlacement.Top))
			{
				return new Point(border.TopLeft.X, border.TopLeft.Y);
			}
			if ((firstPoint.Placement == PointPlacement.Top) && (secondPoint.Placement == PointPlacement.Right))
			{
				return new Point(border.TopRight.X, border.TopRight.Y);
			}
			if ((firstPoint.Placement == PointPlacement.Right) && (secondPoint.Placement == PointPlacement.Bottom))
			{
				return new Point(border.BottomRight.X, border.BottomRight.Y);
			}
			if ((firstPoint.Placement == PointPlacement.Bottom) && (secondPoint.Placement == PointPlacement.Left))
			{
				return new Point(border.BottomLeft.X, border.BottomLeft.Y);
			}
			throw new ArgumentOutOfRangeException();
		}

		/// <summary>
		/// Inclusive at both ends, so a crossing exactly on a rectangle edge counts as inside.
		/// </summary>
		private static bool InRange(double value, double left, double right)
		{
			return (left <= value) && (value <= right);
		}

		/// <summary>
		/// Temporarily mutates the adapter's Height, Width and InRangeAreaAngle for portrait gauges
		/// and restores them before returning, so callers see the adapter unchanged.
		/// </summary>
		private static void CalculatePoints(RectangleGaugePropertyAdapter adapter, out List<Point> leftOutZonePoints,
			out List<Point> leftCautionZonePoints, out List<Point> inZonePoints,
			out List<Point> rightCautionZonePoints, out List<Point> rightOutZonePoints)
		{
			double height = adapter.Height;
			double width = adapter.Width;
			double angle = adapter.InRangeAreaAngle;
			// Orientation comes from adapter.Bounds, not from the Height and Width values used for
			// layout.
			bool portrait = adapter.Bounds.Height > adapter.Bounds.Width;

			if (portrait)
			{
				// Swap Height and Width.
				adapter.Height = adapter.Width;
				adapter.Width = height;
				// Transposing the points afterwards mirrors them across the diagonal, which
				// reverses the slant's sense, so the angle is negated beforehand.
				adapter.InRangeAreaAngle *= -1;
			}

			// The layout rectangle sits at the origin, so zone offsets are measured from x = 0.
			Rect lamRect = new Rect(new Size(adapter.Width, adapter.Height));

			// Band edges are anchored on the horizontal centre line, and slanted edges pivot
			// around it.
			double lamInRangePosition = lamRect.Height / 2;
			// Only the two out zones pass isOutArea = true, letting the outermost one extend to
			// the rectangle corners.
			List<PlacedPoint> leftOutPlacedPointsList = BuildAreaRangePoints(lamRect, lamInRangePosition, adapter.OutRangeAreaOneStart, adapter.OutRangeAreaOneLength, adapter.InRangeAreaAngle, true);
			List<PlacedPoint> leftCautionPlacedPointsList = BuildAreaRangePoints(lamRect, lamInRangePosition, adapter.CautionRangeAreaOneStart, adapter.CautionRangeAreaOneLength, adapter.InRangeAreaAngle, false);
			List<PlacedPoint> inPlacedPointsList = BuildAreaRangePoints(lamRect, lamInRangePosition, adapter.InRangeAreaStart, adapter.InRangeAreaLength, adapter.InRangeAreaAngle, false);
			List<PlacedPoint> rightCautionPlacedPointsList = BuildAreaRangePoints(lamRect, lamInRangePosition, adapter.CautionRangeAreaTwoStart, adapter.CautionRangeAreaTwoLength, adapter.InRangeAreaAngle, false);
			List<PlacedPoint> rightOutPlacedPointsList = BuildAreaRangePoints(lamRect, lamInRangePosition, adapter.OutRangeAreaTwoStart, adapter.OutRangeAreaTwoLength, adapter.InRangeAreaAngle, true);

			leftOutZonePoints = leftOutPlacedPointsList.Select(lamItem => lamItem.Point).ToList();
			leftCautionZonePoints = leftCautionPlacedPointsList.Select(lamItem => lamItem.Point).ToList();
			inZonePoints = inPlacedPointsList.Select(lamItem => lamItem.Point).ToList();
			rightCautionZonePoints = rightCautionPlacedPointsList.Select(lamItem => lamItem.Point).ToList();
			rightOutZonePoints = rightOutPlacedPointsList.Select(lamItem => lamItem.Point).ToList();

			// Transposes every zone back into portrait, then restores the adapter values saved at
			// the start.
			if (portrait)
			{
				leftOutZonePoints = PortraitPoints(leftOutZonePoints);
				leftCautionZonePoints = PortraitPoints(leftCautionZonePoints);
				inZonePoints = PortraitPoints(inZonePoints);
				rightCautionZonePoints = PortraitPoints(rightCautionZonePoints);
				rightOutZonePoints = PortraitPoints(rightOutZonePoints);

				adapter.Height = height;
				adapter.Width = width;
				adapter.InRangeAreaAngle = angle;
			}
		}

		/// <summary>
		/// Swaps X and Y of each point, e.g. (3,7) becomes (7,3), returning a new list.
		/// </summary>
		private static List<Point> PortraitPoints(List<Point> points)
		{
			List<Point> swap = new List<Point>();

			foreach (Point point in points)
			{
				Point p = new Point(point.Y, point.X);
				swap.Add(p);
			}

			return swap;
		}

		/// <summary>
		/// Closed, filled polygon whose stroke and fill colours can differ; the given list is
		/// assigned directly as Points.
		/// </summary>
		private static PolyLine CreateClosedPolyline(List<Point> stripePoints, Color fillColor, Color strokeColor, double thickness)
		{
			return new PolyLine()
			{
				Points = stripePoints,
				Closed = true,
				Filled = true,
				Thickness = thickness,
				StrokeColor = strokeColor,
				FillColor = fillColor
			};
		}

		#region common entity building
		public static void BuildEntity(RectangleGaugePropertyAdapter labelEntity)
		{
			// Normalization runs first so the builder works on adjusted property values.
			RectangleGaugeValidator.NormalizeProperties(labelEntity);
			BuildEntityWithoutNormalization(labelEntity);
		}

		public static void BuildEntityWithoutNormalization(RectangleGaugePropertyAdapter adapter)
		{
			// Clearing first makes each call rebuild the entities from scratch rather than append
			// to earlier output.
			adapter.ClearEntities();
			// Zone and border polylines go into this container; the cut outline gets a separate
			// one created with true.
			var polyPolyLineEntity = BuilderHelper.CreateSlavePolyLine(adapter, false);
			adapter.AddEntityAsLocal(polyPolyLineEntity);

			List<Point> leftOutZonePoints, leftCautionZonePoints, inZonePoints, rightCautionZonePoints, rightOutZonePoints;
			CalculatePoints(adapter, out leftOutZonePoints, out leftCautionZonePoints, out inZonePoints, out rightCautionZonePoints, out rightOutZonePoints);

			// With IsFillObject, one full rectangle in the out-of-range colour replaces the two
			// out zones; the caution and in-range polygons are still added after it.
			if (adapter.IsFillObject)
			{
				Rect borderBounds = new Rect(new Size(adapter.Width, adapter.Height));
				List<Point> cornerPoints = new List<Point>
				{
					borderBounds.TopLeft,
					borderBounds.TopRight,
					borderBounds.BottomRight,
					borderBounds.BottomLeft
				};
				polyPolyLineEntity.PolyLines.Add(CreateRectanglePolyLine(cornerPoints, adapter.OutOfRangeAreaColor));
			}
			else
			{
				if (leftOutZonePoints.Any())
				{
					polyPolyLineEntity.PolyLines.Add(CreateRectanglePolyLine(leftOutZonePoints, adapter.OutOfRangeAreaColor));
				}
				if (rightOutZonePoints.Any())
				{
					polyPolyLineEntity.PolyLines.Add(CreateRectanglePolyLine(rightOutZonePoints, adapter.OutOfRangeAreaColor));
				}
			}
			if (leftCautionZonePoints.Any())
			{
				polyPolyLineEntity.PolyLines.Add(CreateRectanglePolyLine(leftCautionZonePoints, adapter.CautionAreaColor));
			}
			if (rightCautionZonePoints.Any())
			{
				polyPolyLineEntity.PolyLines.Add(CreateRectanglePolyLine(rightCautionZonePoints, adapter.CautionAreaColor));
			}
			if (inZonePoints.Any())
			{
				polyPolyLineEntity.PolyLines.Add(CreateRectanglePolyLine(inZonePoints, adapter.InRangeAreaColor));
			}

			// Отрисовка границ.
			Rect borderRect = new Rect(new Size(adapter.Width, adapter.Height));
			// The border is always added; when DrawBorder is false its stroke is transparent at
			// 0.01 thickness.
			polyPolyLineEntity.PolyLines.Add(CreateClosedPolyline(new List<Point>
				{
					borderRect.TopLeft,
					borderRect.TopRight,
					borderRect.BottomRight,
					borderRect.BottomLeft
				}, Colors.Transparent, adapter.DrawBorder? Colors.Black : Colors.Transparent, adapter.DrawBorder? adapter.BorderWidth.DotsToInches() : 0.01));

			// A cut outline is added only when cutting is enabled and the rectangle has positive
			// width and height.
			if (adapter.CanCut && borderRect.Width > 0 && borderRect.Height > 0)
			{
				var cutPolyLineEntity = BuilderHelper.CreateSlavePolyLine(adapter, true);
				adapter.AddEntityAsLocal(cutPolyLineEntity);
				cutPolyLineEntity.PolyLines.Add(BuilderHelper.CreateCutOutRectanglePolyline(borderRect));
			}
		}
		#endregion


	}
}
