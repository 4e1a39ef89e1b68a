/*
 * Builds a filled arrow as one polyline, with a triangular head at headPoint and a shaft running
 * to tailPoint. The shaft direction is reduced to absolute X and Y spans plus a sign per axis.
 * These place the head's base one headLength back from the tip, with two wing points at right
 * angles to the shaft. The result is wrapped in a one-polyline PolyPolyLineEntity whose fill,
 * stroke and thickness come from the arguments.
 */
using System;
using System.Windows;
using System.Windows.Media;
using PrintEngine.UDF;
using static System.Math;
using Point = System.Windows.Point;

namespace EquipmentVisuals.UDF
{
    public static class LineArrowBuilder
    {
        /// <summary>
        /// Ratio of head length to the wing offset: each wing sits headLength / 3 from the shaft,
        /// and the thickness check uses the same factor.
        /// </summary>
        private const int ArrowSharpness = 3;

        public static PolyPolyLineEntity BuildEntity(
            Point headPoint, Point tailPoint, double headLength, Color color, double lineThickness)
        {
            // Rejects a line whose thickness times 3 exceeds the head length. For example,
            // thickness 2 with headLength 5 (6 > 5) throws ArgumentException, while headLength 6
            // passes.
            if (ArrowSharpness * lineThickness > headLength)
            {
                throw new ArgumentException("Line thickness shouldn't be bigger then 3 head lengths");
            }

            var widthX = Abs(headPoint.X - tailPoint.X);
            var widthY = Abs(headPoint.Y - tailPoint.Y);
            // Length of the head-to-tail segment. If the two points coincide it is 0, and the
            // offsets below become NaN (0 / 0).
            var hypotenuse = Sqrt(Pow(widthY, 2) + Pow(widthX, 2));

            // Projects headLength onto each axis, giving how far the head's base lies from the
            // tip. Example: head (0,0), tail (30,40), headLength 10 gives spans 30 and 40,
            // hypotenuse 50, and offsets 6 and 8.
            var headOffsetXToPlace = headLength * widthX / hypotenuse;
            var headOffsetYToPlace = headLength * widthY / hypotenuse;

            // Swapping the X and Y parts gives a vector at right angles to the shaft, scaled by
            // 1/3. In the example that is 8/3 ≈ 2.667 in X and 6/3 = 2 in Y.
            var headOffsetX = headOffsetYToPlace / ArrowSharpness;
            var headOffsetY = headOffsetXToPlace / ArrowSharpness;

            var middlePoint = new Point();
            var leftPoint = new Point();
            var rightPoint = new Point();

            PolyLine arrow = new PolyLine();
            // Together the four quadrant tests accept every ordinary coordinate pair. The else
            // branch is reached only when every comparison is false, as with a NaN coordinate.
            if ((headPoint.X <= tailPoint.X && headPoint.Y <= tailPoint.Y) ||
                (headPoint.X > tailPoint.X && headPoint.Y <= tailPoint.Y) ||
                (headPoint.X >= tailPoint.X && headPoint.Y >= tailPoint.Y) ||
                (headPoint.X < tailPoint.X && headPoint.Y >= tailPoint.Y))
            {
                // The signs point from the head towards the tail on each axis. reverse is true
                // when the signs differ; it flips the wing offsets so they stay at right angles
                // for both rising and falling shafts.
                var xSign = headPoint.X <= tailPoint.X ? 1 : -1;
                var ySign = headPoint.Y <= tailPoint.Y ? 1 : -1;
                var reverse = xSign == -1 && ySign == 1 || xSign == 1 && ySign == -1;

                // Base of the head: the tip moved headLength along the shaft towards the tail,
                // which is (6, 8) in the example.
                middlePoint = new Point(headPoint.X + xSign * headOffsetXToPlace,
                    headPoint.Y + ySign * headOffsetYToPlace);
                // Wings on either side of the base. With both signs 1 and reverse false, the
                // example gives left (3.333, 10) and right (8.667, 6), each 3.333 from the base
                // and at right angles to the shaft.
                leftPoint = new Point(
                    middlePoint.X + xSign * headOffsetX * (reverse ? 1 : -1),
                    middlePoint.Y - ySign * headOffsetY * (reverse ? 1 : -1));
                rightPoint = new Point(
                    middlePoint.X - xSign * headOffsetX * (reverse ? 1 : -1),
                    middlePoint.Y + ySign * headOffsetY * (reverse ? 1 : -1));
            }
            else
            {
                throw new System.InvalidOperationException("Provided head and tail points are out of scope of available positions.");
            }

            // The point order draws base, left wing, tip, right wing, back to base, then the shaft
            // out to the tail. One open polyline therefore carries both the filled head and the
            // line.
            arrow.Points.Add(middlePoint);
            arrow.Points.Add(leftPoint);
            arrow.Points.Add(headPoint);
            arrow.Points.Add(rightPoint);
            arrow.Points.Add(middlePoint);
            arrow.Points.Add(tailPoint);
            arrow.Filled = true;
            arrow.Closed = false;
            arrow.FillColor = arrow.StrokeColor = color;
            arrow.Thickness = lineThickness;

            return new PolyPolyLineEntity { PolyLines = { arrow } };
        }
    }
}
