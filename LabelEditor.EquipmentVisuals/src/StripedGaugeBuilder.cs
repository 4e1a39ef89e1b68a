using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Builds a striped gauge into its group entity: a bar in the caution colour with slanted
    /// stripes in the out-of-range colour on both sides of the in-range band, which is drawn plain
    /// in the in-range colour. A portrait bar is built as a landscape one and turned. Points are
    /// in inches, relative to the gauge's position.
    /// </summary>
    public static class StripedGaugeBuilder
    {
        public const double DefaultStripeWidth = 0.1;
        public const double MinStripeWidth = 0.01;
        public const double MaxAngle = 60;

        /// <summary>
        /// Keeps the settings buildable: a stripe at least MinStripeWidth wide (DefaultStripeWidth
        /// when unset), the slant within MaxAngle and the in-range band within the bar.
        /// </summary>
        public static void NormalizeProperties(StripedGaugePropertyAdapter adapter)
        {
            if (adapter.StripeWidth <= 0)
            {
                adapter.StripeWidth = DefaultStripeWidth;
            }
            adapter.StripeWidth = Math.Max(adapter.StripeWidth, MinStripeWidth);
            adapter.Angle = Math.Min(Math.Max(adapter.Angle, -MaxAngle), MaxAngle);
            double barLength = Math.Max(adapter.Width, adapter.Height);
            adapter.InRangeAreaStart = Math.Min(Math.Max(adapter.InRangeAreaStart, 0), barLength);
            adapter.InRangeAreaLength = Math.Min(Math.Max(adapter.InRangeAreaLength, 0), barLength - adapter.InRangeAreaStart);
        }

        public static void BuildEntity(StripedGaugePropertyAdapter adapter)
        {
            NormalizeProperties(adapter);

            adapter.ClearEntities();
            var polyPolyLineEntity = BuilderHelper.CreateSlavePolyLine(adapter, false);
            adapter.AddEntityAsLocal(polyPolyLineEntity);

            var border = new Rect(new Size(adapter.Width, adapter.Height));
            polyPolyLineEntity.PolyLines.Add(CreatePolyLine(Corners(border), adapter.CautionAreaColor));

            List<List<Point>> stripes;
            List<List<Point>> inRangeArea;
            CalculateStripes(adapter, out stripes, out inRangeArea);
            foreach (var stripe in stripes)
            {
                polyPolyLineEntity.PolyLines.Add(CreatePolyLine(stripe, adapter.OutOfRangeAreaColor));
            }
            foreach (var area in inRangeArea)
            {
                polyPolyLineEntity.PolyLines.Add(CreatePolyLine(area, adapter.InRangeAreaColor));
            }

            polyPolyLineEntity.PolyLines.Add(new PolyLine
            {
                Points = Corners(border),
                Closed = true,
                Filled = false,
                StrokeColor = adapter.DrawBorder ? Colors.Black : Colors.Transparent,
                FillColor = Colors.Transparent,
                Thickness = adapter.DrawBorder ? adapter.BorderWidth.DotsToInches() : 0.01
            });

            if (adapter.CanCut && border.Width > 0 && border.Height > 0)
            {
                var cutPolyLineEntity = BuilderHelper.CreateSlavePolyLine(adapter, true);
                adapter.AddEntityAsLocal(cutPolyLineEntity);
                cutPolyLineEntity.PolyLines.Add(BuilderHelper.CreateCutOutRectanglePolyline(border));
            }
        }

        /// <summary>
        /// The stripe polygons (each clipped to the bar outside the in-range band) and the in-range
        /// band's polygon, in inches relative to the gauge's position. Expects normalized settings.
        /// </summary>
        public static void CalculateStripes(StripedGaugePropertyAdapter adapter, out List<List<Point>> stripes, out List<List<Point>> inRangeArea)
        {
            stripes = new List<List<Point>>();
            inRangeArea = new List<List<Point>>();

            bool isPortrait = adapter.Height > adapter.Width;
            double length = isPortrait ? adapter.Height : adapter.Width;
            double thickness = isPortrait ? adapter.Width : adapter.Height;
            double stripeWidth = adapter.StripeWidth;
            if (length <= 0 || thickness <= 0 || stripeWidth <= 0)
            {
                return;
            }

            double inStart = adapter.InRangeAreaStart;
            double inEnd = inStart + adapter.InRangeAreaLength;
            // Horizontal shift of a stripe between the bar's bottom and top edges.
            double slant = thickness * Math.Tan(adapter.Angle * Math.PI / 180);

            var zones = new[] { new { From = 0.0, To = inStart }, new { From = inEnd, To = length } }
                .Where(z => z.To > z.From);
            // Stripes repeat every two widths (stripe, gap), starting left enough to cover the
            // bar's first corner whatever the slant.
            double first = Math.Min(0, -slant) - 2 * stripeWidth;
            double last = Math.Max(length, length - slant);
            for (double x = first; x < last; x += 2 * stripeWidth)
            {
                var stripe = new List<Point>
                {
                    new Point(x, thickness),
                    new Point(x + stripeWidth, thickness),
                    new Point(x + stripeWidth + slant, 0),
                    new Point(x + slant, 0)
                };
                foreach (var zone in zones)
                {
                    var clipped = ClipToVerticalBand(stripe, zone.From, zone.To);
                    if (clipped.Count >= 3)
                    {
                        stripes.Add(isPortrait ? ToPortrait(clipped) : clipped);
                    }
                }
            }

            if (inEnd > inStart)
            {
                var band = Corners(new Rect(inStart, 0, inEnd - inStart, thickness));
                inRangeArea.Add(isPortrait ? ToPortrait(band) : band);
            }
        }

        /// <summary>
        /// Clips a convex polygon to from &lt;= x &lt;= to (Sutherland-Hodgman, two half-planes).
        /// </summary>
        private static List<Point> ClipToVerticalBand(List<Point> polygon, double from, double to)
        {
            var result = ClipHalfPlane(polygon, p => p.X >= from, from);
            return ClipHalfPlane(result, p => p.X <= to, to);
        }

        private static List<Point> ClipHalfPlane(List<Point> polygon, Func<Point, bool> inside, double edgeX)
        {
            var output = new List<Point>();
            for (int i = 0; i < polygon.Count; i++)
            {
                Point current = polygon[i];
                Point previous = polygon[(i + polygon.Count - 1) % polygon.Count];
                bool currentIn = inside(current);
                bool previousIn = inside(previous);
                if (currentIn != previousIn)
                {
                    double t = (edgeX - previous.X) / (current.X - previous.X);
                    output.Add(new Point(edgeX, previous.Y + t * (current.Y - previous.Y)));
                }
                if (currentIn)
                {
                    output.Add(current);
                }
            }
            return output;
        }

        /// <summary>A landscape point (along, across) as the portrait bar's (across, along).</summary>
        private static List<Point> ToPortrait(IEnumerable<Point> points)
        {
            return points.Select(p => new Point(p.Y, p.X)).ToList();
        }

        private static List<Point> Corners(Rect rect)
        {
            return new List<Point> { rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft };
        }

        private static PolyLine CreatePolyLine(List<Point> points, Color color)
        {
            return new PolyLine
            {
                Points = points,
                Closed = true,
                Filled = true,
                FillColor = color,
                StrokeColor = color,
                Thickness = 0.3.DotsToInches()
            };
        }
    }
}
