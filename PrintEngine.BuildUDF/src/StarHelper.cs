/*
 * Builds a star outline as a polyline whose points alternate between an outer ellipse filling the
 * bounds and a smaller centred inner ellipse. The inner points sit half an angle step after the
 * outer ones, which forms the rays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.BuildUDF
{
	internal static class StarHelper
	{
		public static PolyLine GetStarLine(Rect bounds, int raysCount, double raysLengthRatio, double startAngle)
		{
			var outerEllipsePoints = GetPointOnEllipse(bounds, raysCount, startAngle, angleOffset: 0).ToList();
			// Inset per side: for a bounds width of 100 and a ratio of 0.4, the inner ellipse
			// starts 20 in and is 60 wide.
			var width = bounds.Width / 2 * raysLengthRatio;
			var height = bounds.Height / 2 * raysLengthRatio;
			var innerEllipsePoints = GetPointOnEllipse(new Rect(bounds.X + width, bounds.Y + height, bounds.Width * (1 - raysLengthRatio), bounds.Height * (1 - raysLengthRatio)), raysCount, startAngle, angleOffset: 0.5).ToList();
			var starLine = new PolyLine();
			// For five rays this gives ten points, outer then inner, in turn.
			for (var i = 0; i < outerEllipsePoints.Count; i++)
			{
				starLine.Points.Add(outerEllipsePoints[i]);
				starLine.Points.Add(innerEllipsePoints[i]);
			}

			starLine.Filled = false;
			starLine.ScaleToFit(bounds);

			// Zero-size bounds make GetRadius divide zero by zero. The result then falls back to a
			// single point at the bounds' top-left.
			if (starLine.Points.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y)))
			{
				return new PolyLine { Points = { bounds.Location } };
			}

			return starLine;
		}

		private static IEnumerable<Point> GetPointOnEllipse(Rect bounds, int raysCount, double startAngle, double angleOffset)
		{
			var isHorizontalOriented = bounds.Width > bounds.Height;
			var semiMajorAxis = Math.Max(bounds.Width, bounds.Height) / 2;
			var semiMinorAxis = Math.Min(bounds.Width, bounds.Height) / 2;
			// Angles are in radians; startAngle is added unconverted, so it must be in radians
			// too.
			var angleStep = 360.0 / raysCount * Math.PI / 180.0;
			var startPoint = new Point(bounds.X + (bounds.Width / 2), bounds.Y + (bounds.Height / 2));
			for (var i = 0; i < raysCount; i++)
			{
				// An offset of 0.5 puts inner points midway between rays, e.g. 36 degrees apart
				// from the outer ones for five rays.
				var currentAngle = ((i + angleOffset) * angleStep) + startAngle;
				var radius = GetRadius(semiMajorAxis, semiMinorAxis, currentAngle);
				yield return GetPoint(currentAngle, radius, startPoint, isHorizontalOriented);
			}
		}

		private static Point GetPoint(double currentAngle, double radius, Point startPoint, bool isHorizontalOriented)
		{
			var x = radius * Math.Cos(currentAngle);
			var y = radius * Math.Sin(currentAngle);
			// Point is a struct, so Offset moves this copy and leaves startPoint unchanged.
			var result = startPoint;
			if (isHorizontalOriented)
			{
				result.Offset(x, y);
			}
			else
			{
				// When the shape is taller than wide, x and y are swapped so the major axis runs
				// vertically.
				result.Offset(y, x);
			}

			return result;
		}

		private static double GetRadius(double semiMajorAxis, double semiMinorAxis, double angle)
		{
			// Polar radius of an ellipse measured from its centre: angle 0 gives the semi-major
			// axis, and a right angle gives the semi-minor axis.
			return semiMajorAxis * semiMinorAxis / Math.Sqrt(Math.Pow(semiMinorAxis * Math.Cos(angle), 2) + Math.Pow(semiMajorAxis * Math.Sin(angle), 2));
		}
	}
}
