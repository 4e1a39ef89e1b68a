using System;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Набор логики для работы с треугольниками и шкалами
    /// </summary>
    public static class Trigonometry
    {
        /// <summary>
        /// Построить линию по точке и углу
        /// </summary>
        /// <param name="point">Точка (x;y)</param>
        /// <param name="angle">Угол (град)</param>
        public static LineEquation BuildLine(Point point, double angle)
        {
            // Slope is the tangent of the angle converted from degrees, so 45 degrees gives K = 1;
            // at 90 or 270 degrees the line is vertical and K becomes a huge finite value rather
            // than infinity.
            var line = new LineEquation { K = Math.Tan((angle*Math.PI)/180.0) };
            // Intercept makes the line pass through the given point: for point (2;5) and K = 1, B
            // = -2 + 5 = 3.
            line.B = -line.K*point.X + point.Y;
            return line;
        }

        /// <summary>
        /// Law of cosines helpers; angles are taken and returned in radians.
        /// </summary>
        public static class Triangle
        {
            /// <summary>
            /// Returns the angle between the two adjoining sides, opposite the third side. Sides 3,
            /// 4, 5 give acos(0) = pi/2.
            /// </summary>
            public static double AngleFromThreeSides(double firstAdjoiningSide, double secondAdjoiningSide, double subtendingSide)
            {
                var topRow = firstAdjoiningSide.Square() + secondAdjoiningSide.Square() - subtendingSide.Square();
                var bottomRow = 2.0 * firstAdjoiningSide * secondAdjoiningSide;
                // If the sides cannot form a triangle the ratio leaves [-1;1] and Acos returns
                // NaN; zero-length adjoining sides divide by zero.
                var angleInRadian = Math.Acos(topRow / bottomRow);
                return angleInRadian;
            }

            /// <summary>
            /// Inverse of AngleFromThreeSides: sides 3 and 4 with angle pi/2 give 5.
            /// </summary>
            public static double SideFromTwoSidesAndOppositeAngle(double firstSide, double secondSide, double subtendingAngle)
            {
                var sideSquare = firstSide.Square() + secondSide.Square() - 2 * firstSide * secondSide * Math.Cos(subtendingAngle);
                var side = Math.Sqrt(sideSquare);
                return side;
            }
        }

        /// <summary>
        /// Both methods work on the isosceles triangle of two radii and the chord, so the angle is
        /// the central angle in radians.
        /// </summary>
        public static class CircleChord
        {
            /// <summary>
            /// Узнать величину угла в половину которого входит хорда в круг с заданным диаметром
            /// </summary>
            /// <param name="chordLength">Длина хорды</param>
            /// <param name="circleDiameter">Диаметр круга</param>
            public static double AngleFromChord(double chordLength, double circleDiameter)
            {
                var circleRadius = circleDiameter/2.0;
                // A chord equal to the diameter gives pi; a chord longer than the diameter gives
                // NaN.
                var angleInRadian = Triangle.AngleFromThreeSides(circleRadius, circleRadius, chordLength);
                return angleInRadian;
            }

            /// <summary>
            /// Расчет величины хорды в зависимости от центрального угла
            /// </summary>
            /// <param name="angle">Угол (радианы)</param>
            /// <param name="circleDiameter">Диаметр круга</param>
            public static double ChordFromAngle(double angle, double circleDiameter)
            {
                var circleRadius = circleDiameter / 2.0;
                // Diameter 2 and angle pi/3 give a chord of 1, since the triangle is equilateral.
                var chordLength = Triangle.SideFromTwoSidesAndOppositeAngle(circleRadius, circleRadius, angle);
                return chordLength;
            }
        }
    }
}
