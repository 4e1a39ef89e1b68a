using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Builds a rotational (arc) arrow into its group entity: a band ArrowStemWidth wide along a
    /// circle inside the arrow's box, running clockwise from StartDegree to EndDegree (degrees from
    /// straight up), with a head ArrowHeadWidth wide and ArrowHeadLength long (along the arc) at the
    /// end and, when included, at the start. Points are in inches, relative to the arrow's position.
    /// </summary>
    public static class RotationalArrowBuilder
    {
        /// <summary>The smallest hole the arc may leave in its middle (inches).</summary>
        public static readonly double MinAllowedEmptyCircleRadius = 0.05;
        public static readonly double MinAllowedArrowStemWidth = 0.01;
        public static readonly double MinAllowedArrowHeadLength = 0.01;

        /// <summary>Degrees between two points of an arc's outline.</summary>
        private const double ArcStep = 2;

        /// <summary>
        /// Keeps the arrow buildable: the stem at least MinAllowedArrowStemWidth and no wider than
        /// the head, the head within the circle around the middle hole, the degrees in 0..360.
        /// </summary>
        public static void NormalizeProperties(RotationalArrowPropertyAdapter adapter)
        {
            double maxHeadWidth = Math.Max(adapter.Radius - MinAllowedEmptyCircleRadius, MinAllowedArrowStemWidth);
            adapter.ArrowHeadWidth = Math.Min(Math.Max(adapter.ArrowHeadWidth, MinAllowedArrowStemWidth), maxHeadWidth);
            adapter.ArrowStemWidth = Math.Min(Math.Max(adapter.ArrowStemWidth, MinAllowedArrowStemWidth), adapter.ArrowHeadWidth);
            adapter.ArrowHeadLength = Math.Max(adapter.ArrowHeadLength, MinAllowedArrowHeadLength);
            adapter.StartDegree = Normalize(adapter.StartDegree);
            adapter.EndDegree = Normalize(adapter.EndDegree);
        }

        public static void BuildEntity(RotationalArrowPropertyAdapter adapter)
        {
            NormalizeProperties(adapter);
            BuildEntityWithoutNormalization(adapter);
        }

        public static void BuildEntityWithoutNormalization(RotationalArrowPropertyAdapter adapter)
        {
            BuildEntityWithoutNormalization(adapter, false);
        }

        /// <summary>
        /// Built for printing, a cut arrow's printed band and heads are widened by the cut overlap
        /// on each side, so the print bleeds past the cut line.
        /// </summary>
        public static void BuildEntityWithoutNormalization(RotationalArrowPropertyAdapter adapter, bool buildForPrinting)
        {
            double bleed = adapter.CanCut && buildForPrinting ? BuilderHelper.CutOverlap : 0;
            adapter.ClearEntities();
            PolyPolyLineEntity entity = BuilderHelper.CreateSlavePolyLine(adapter, false);
            adapter.AddEntityAsLocal(entity);

            List<Point> outline = CreateArrow(adapter, bleed);
            entity.PolyLines.Clear();
            entity.FillRule = FillRule.Nonzero;
            entity.IsClosed = true;
            entity.PolyLines.Add(new PolyLine
            {
                Points = outline,
                Filled = adapter.IsFilled,
                Closed = true,
                Thickness = adapter.LineThickness,
                FillColor = adapter.ForeColor,
                StrokeColor = adapter.ForeColor,
                IsLineRounded = true
            });

            if (adapter.CanCut && adapter.Width > 0 && adapter.Height > 0)
            {
                PolyPolyLineEntity cutEntity = BuilderHelper.CreateSlavePolyLine(adapter, true);
                cutEntity.AddPolyLine(new PolyLine { Points = CreateArrow(adapter, 0), Closed = true, Filled = false });
                adapter.AddEntityAsLocal(cutEntity);
            }
        }

        /// <summary>
        /// The arrow's closed outline: outer edge of the stem from start to end, the end head, the
        /// inner edge back, and the start head. <paramref name="bleed"/> widens the band and the
        /// heads on each side.
        /// </summary>
        public static List<Point> CreateArrow(RotationalArrowPropertyAdapter adapter, double bleed)
        {
            var center = new Point(adapter.Width / 2, adapter.Height / 2);
            double middle = adapter.Radius - adapter.ArrowHeadWidth / 2;
            double stemHalf = adapter.ArrowStemWidth / 2 + bleed;
            double headHalf = adapter.ArrowHeadWidth / 2 + bleed;
            // A head's length along the arc, as degrees at the middle of the band.
            double headDegrees = middle > 0 ? adapter.ArrowHeadLength / middle * 180 / Math.PI : 0;

            double start = adapter.StartDegree;
            double sweep = Normalize(adapter.EndDegree - start);
            if (sweep == 0)
            {
                sweep = 360;
            }
            double endHead = adapter.IncludeRightArrowHead ? Math.Min(headDegrees, sweep) : 0;
            double startHead = adapter.IncludeLeftArrowHead ? Math.Min(headDegrees, sweep - endHead) : 0;
            double stemFrom = start + startHead;
            double stemTo = start + sweep - endHead;

            var points = new List<Point>();
            points.AddRange(Arc(center, middle + stemHalf, stemFrom, stemTo));
            if (endHead > 0)
            {
                points.Add(OnCircle(center, middle + headHalf, stemTo));
                points.Add(OnCircle(center, middle, start + sweep));
                points.Add(OnCircle(center, middle - headHalf, stemTo));
            }
            points.AddRange(Arc(center, middle - stemHalf, stemTo, stemFrom));
            if (startHead > 0)
            {
                points.Add(OnCircle(center, middle - headHalf, stemFrom));
                points.Add(OnCircle(center, middle, start));
                points.Add(OnCircle(center, middle + headHalf, stemFrom));
            }
            return points;
        }

        /// <summary>Points of an arc from one degree to another (either direction), ends included.</summary>
        private static IEnumerable<Point> Arc(Point center, double radius, double from, double to)
        {
            int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(to - from) / ArcStep));
            for (int i = 0; i <= steps; i++)
            {
                yield return OnCircle(center, radius, from + (to - from) * i / steps);
            }
        }

        /// <summary>The point at a bearing (degrees clockwise from straight up) on a circle.</summary>
        private static Point OnCircle(Point center, double radius, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            return new Point(center.X + radius * Math.Sin(radians), center.Y - radius * Math.Cos(radians));
        }

        private static double Normalize(double degrees)
        {
            degrees %= 360;
            return degrees < 0 ? degrees + 360 : degrees;
        }
    }
}
