/*
 * Converts WPF points between printer dots and inches or millimetres, and rotates points about a
 * centre. Each conversion comes in three overloads that chain downward: no dpi uses
 * UnitConvert.DefaultDpi, a single dpi is applied to both axes, and the two-dpi form does the work
 * by applying the matching DoubleExtensions scalar conversion to X with the horizontal dpi and Y
 * with the vertical dpi. Point is a struct, so every method returns a new value and leaves its
 * input unchanged.
 */
using System;
using System.Windows;

namespace PrintEngine.Common.Framework.Extensions
{
    public static class PointExtensions
    {
        /// <summary>
        /// Math.Round uses round-half-to-even by default, so a coordinate of 2.5 rounded to 0
        /// decimals becomes 2, not 3.
        /// </summary>
        public static Point Round(this Point point, int decimals)
        {
            return new Point(
                Math.Round(point.X, decimals),
                Math.Round(point.Y, decimals));
        }

        public static Point DotsToInches(this Point pt)
        {
            return pt.DotsToInches(UnitConvert.DefaultDpi);
        }

        public static Point DotsToInches(this Point pt, double dpi)
        {
            return pt.DotsToInches(dpi, dpi);
        }

        /// <summary>
        /// Example: dots (300, 600) with horizontal 300 and vertical 600 dpi gives (1, 1) inch.
        /// </summary>
        public static Point DotsToInches(this Point pt, double horizontalDpi, double verticalDpi)
        {
            Point ret = new Point();
            ret.Y = pt.Y.DotsToInches(verticalDpi);
            ret.X = pt.X.DotsToInches(horizontalDpi);

            return ret;
        }

        public static Point DotsToMM(this Point pt)
        {
            return pt.DotsToMM(UnitConvert.DefaultDpi);
        }

        public static Point DotsToMM(this Point pt, double dpi)
        {
            return pt.DotsToMM(dpi, dpi);
        }

        /// <summary>
        /// Each axis is divided by its dpi and then multiplied by 25.4, so 600 dots at 300 dpi
        /// gives 50.8 mm.
        /// </summary>
        public static Point DotsToMM(this Point pt, double horizontalDpi, double verticalDpi)
        {
            Point ret = new Point();
            ret.Y = pt.Y.DotsToMM(verticalDpi);
            ret.X = pt.X.DotsToMM(horizontalDpi);

            return ret;
        }

        public static Point InchesToDots(this Point pt)
        {
            return pt.InchesToDots(UnitConvert.DefaultDpi);
        }

        public static Point InchesToDots(this Point pt, double dpi)
        {
            return pt.InchesToDots(dpi, dpi);
        }

        public static Point InchesToDots(this Point pt, double horizontalDpi, double verticalDpi)
        {
            Point ret = new Point();
            ret.Y = pt.Y.InchesToDots(verticalDpi);
            ret.X = pt.X.InchesToDots(horizontalDpi);

            return ret;
        }

        public static Point MMToDots(this Point pt)
        {
            return pt.MMToDots(UnitConvert.DefaultDpi);
        }

        public static Point MMToDots(this Point pt, double dpi)
        {
            return pt.MMToDots(dpi, dpi);
        }

        /// <summary>
        /// Each axis is divided by 25.4 and then multiplied by its dpi, so 25.4 mm at 300 dpi gives
        /// 300 dots.
        /// </summary>
        public static Point MMToDots(this Point pt, double horizontalDpi, double verticalDpi)
        {
            Point ret = new Point();
            ret.Y = pt.Y.MMToDots(verticalDpi);
            ret.X = pt.X.MMToDots(horizontalDpi);

            return ret;
        }

        /// <summary>
        /// Applies the standard 2D rotation matrix to the offset from centerPoint and adds the
        /// centre back. In WPF's y-down coordinates a positive angle turns clockwise on screen.
        /// Example: rotating (1, 0) about (0, 0) by 90 degrees gives about (0, 1); X comes out as a
        /// tiny value near 6e-17 rather than exactly 0, because cos(pi/2) is not exact in floating
        /// point.
        /// </summary>
        public static Point RotatePoint(this Point pointToRotate, Point centerPoint, double angleInDegrees)
        {
            double angleInRadians = angleInDegrees * (Math.PI / 180);
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);

            return new Point
            {
                X =
                (cosTheta * (pointToRotate.X - centerPoint.X) -
                sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                Y =
                (sinTheta * (pointToRotate.X - centerPoint.X) +
                cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
            };
        }
    }
}
