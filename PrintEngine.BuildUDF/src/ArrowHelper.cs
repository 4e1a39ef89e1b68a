/*
 * Builds an arrow outline as a polyline inside a rectangle, with a stem on the left half and a
 * five-point head at the right edge. GetArrowLine sizes both parts from the bounds and joins stem
 * points then head points, using RotateHead to bend the head when the angle is nonzero.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.BuildUDF
{
    /// <summary>
    /// Class with functions for building arrow form
    /// </summary>
    internal static class ArrowHelper
    {
        #region Public Methods

        public static PolyLine GetArrowLine(Rect bounds, double angle)
        {

            // The stem is inset a quarter of the height at top and bottom, and the head is 40% of
            // the width long. For bounds 0,0,100,40 this gives inset 10, head length 40 and a
            // 20-unit band.
            double tailWidth = bounds.Height * 0.25;
            double headWidth = bounds.Width * 0.4;

            var headHeight = bounds.Height - (2 * tailWidth);
            var stemPoints = ArrowHelper.BuildStem(bounds, tailWidth);
            var headPoints = ArrowHelper.BuildHead(bounds, tailWidth, headWidth);

            if (angle != 0)
                ArrowHelper.RotateHead(angle, stemPoints, headPoints, headHeight);

            var line = new PolyLine();
            line.Points.AddRange(stemPoints);
            line.Points.AddRange(headPoints);
            line.ScaleToFit(bounds);

            // Any NaN coordinate replaces the whole shape with a single point rather than keeping
            // a partial outline.
            if (line.Points.Any(point => double.IsNaN(point.X) || double.IsNaN(point.Y)))
                line.Points = new List<Point> { bounds.Location };

            return line;
        }

        /// <summary>
        /// The angle is in degrees, and width is the tangent of half of it times the band height;
        /// 90 degrees with band 20 gives 20. A positive angle pivots the head on the stem's top
        /// inner corner and appends a point shifted right from the bottom inner corner, while a
        /// negative angle mirrors this and puts the point first.
        /// </summary>
        public static void RotateHead(double angle, List<Point> stem, List<Point> head, double stemWidth)
        {
            var center = angle > 0 ? stem.Last() : stem.First();
            var width = System.Math.Tan(angle * System.Math.PI / 360) * stemWidth;

            for (int i = 0; i < head.Count; i++)
                head[i] = head[i].Rotate(center, -angle);

            if (angle > 0)
                head.Add(new Point(stem.First().X + width, stem.First().Y));
            else
                head.Insert(0, new Point(stem.Last().X - width, stem.Last().Y));
        }

        public static List<Point> BuildHead(Rect bounds, double headWidth, double headLength)
        {
            return new List<Point>
            {
                new Point((bounds.Right - headLength), (bounds.Top + headWidth)),
                new Point((bounds.Right - headLength), bounds.Top),
                new Point(bounds.Right, bounds.Top + bounds.Height / 2),
                new Point((bounds.Right - headLength), bounds.Bottom),
                new Point((bounds.Right - headLength), (bounds.Bottom - headWidth))
            };
        }

        /// <summary>
        /// The stem runs from the bottom inner corner round to the top inner corner, so its first
        /// and last points are the pivots RotateHead uses.
        /// </summary>
        public static List<Point> BuildStem(Rect bounds, double headWidth)
        {
            return new List<Point>
            {
                new Point(bounds.Left + bounds.Width / 2, bounds.Bottom - headWidth),
                new Point(bounds.Left, bounds.Bottom - headWidth),
                new Point(bounds.Left, bounds.Top + headWidth),
                new Point(bounds.Left + bounds.Width / 2, bounds.Top + headWidth),
            };
        }
        #endregion
    }
}
