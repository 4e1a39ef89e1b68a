/*
 * Provides helpers for WPF Rect values: rounding, containment tests made after rounding, growing
 * by a Thickness, unit conversion between dots, inches, millimetres and 96-per-inch logical units,
 * and simple position queries. The conversion overloads chain like the point helpers: default dpi,
 * then one dpi for both axes, then a per-axis form that converts X and Width with the horizontal
 * dpi and Y and Height with the vertical dpi. Rect is a struct, so each method builds and returns
 * a new value. Rect's Width and Height setters reject negative values, which matters wherever
 * sizes are computed.
 */
using System;
using System.Windows;

namespace PrintEngine.Common.Framework.Extensions
{
    public static class RectExtensions
    {
        /// <summary>
        /// Only Left, Top, Width and Height are rounded, while Right and Bottom are derived from
        /// them. For example, Left 0.4 and Width 0.4 rounded to 0 decimals give Left 0 and Width 0,
        /// so Right becomes 0 rather than round(0.8) = 1.
        /// </summary>
        public static Rect Round(this Rect rect, int decimals)
        {
            return new Rect(
                Math.Round(rect.Left, decimals),
                Math.Round(rect.Top, decimals),
                Math.Round(rect.Width, decimals),
                Math.Round(rect.Height, decimals));
        }

        /// <summary>
        /// rect.Contains works like that Contains(point) and Contains(point - 1). This extension works like that Contains(point) && Contains(point - 0.001)
        /// </summary>
        public static bool ContainsWithRound(this Rect rect1, Rect rect2, int decimals = 3)
        {
            // Every edge is rounded before the comparison, and all four tests are inclusive. Edges
            // that differ only beyond the given number of decimals therefore count as contained:
            // with 3 decimals, a rect2.Left of 1.0001 is treated as inside a rect1.Left of 1.0003,
            // because both round to 1.000.
            return rect1.Left.Round(decimals) <= rect2.Left.Round(decimals) &&
                rect1.Top.Round(decimals) <= rect2.Top.Round(decimals) &&
                rect1.Right.Round(decimals) >= rect2.Right.Round(decimals) &&
                rect1.Bottom.Round(decimals) >= rect2.Bottom.Round(decimals);
        }

        /// <summary>
        /// This overload uses the same inclusive, rounded comparisons for a single point, so points
        /// on any edge count as inside; unlike the Rect overload, decimals has no default here.
        /// </summary>
        public static bool ContainsWithRound(this Rect rect, Point point, int decimals)
        {
            return rect.Left.Round(decimals) <= point.X.Round(decimals) &&
                rect.Top.Round(decimals) <= point.Y.Round(decimals) &&
                rect.Right.Round(decimals) >= point.X.Round(decimals) &&
                rect.Bottom.Round(decimals) >= point.Y.Round(decimals);
        }

        /// <summary>
        /// X and Y stay fixed, and all four thickness sides are added to the size, so the rectangle
        /// grows only to the right and downward. Example: (10, 10, 100, 50) with Thickness(5) gives
        /// (10, 10, 110, 60).
        /// </summary>
        public static Rect Expand(this Rect rect, Thickness size)
        {
            var ret = rect;
            return new Rect { X = rect.X, Y = rect.Y, Width = ret.Width + size.Left + size.Right, Height = ret.Height + size.Top + size.Bottom };
        }

        public static Rect ExpandCentered(this Rect rect, Thickness size)
        {
            // The origin moves up and left by Left and Top, and the size grows by both opposite
            // sides. Example: (10, 10, 100, 50) with Thickness(5) gives (5, 5, 110, 60). The
            // original centre is kept only when Left equals Right and Top equals Bottom.
            return new Rect() { X = rect.X - size.Left, Y = rect.Y - size.Top, Width = rect.Width + size.Right + size.Left, Height = rect.Height + size.Bottom + size.Top };
        }

        public static Rect ExpandCentered(this Rect rect, double size)
        {
            return ExpandCentered(rect, new Thickness(size));
        }

        public static Rect DotsToInches(this Rect rc)
        {

            return rc.DotsToInches(UnitConvert.DefaultDpi);
        }

        public static Rect DotsToInches(this Rect rc, double dpi)
        {
            return rc.DotsToInches(dpi, dpi);
        }

        /// <summary>
        /// Position and size are divided by the dpi of their own axis, so (300, 600, 150, 300) at
        /// horizontal 300 and vertical 600 dpi gives (1, 1, 0.5, 0.5) inches.
        /// </summary>
        public static Rect DotsToInches(this Rect rc, double horizontalDpi, double verticalDpi)
        {
            Rect ret = new Rect();

            ret.Y = rc.Y.DotsToInches(verticalDpi);
            ret.X = rc.X.DotsToInches(horizontalDpi);
            ret.Height = rc.Height.DotsToInches(verticalDpi);
            ret.Width = rc.Width.DotsToInches(horizontalDpi);

            return ret;
        }

        public static Rect DotsToMM(this Rect rc)
        {
            return rc.DotsToMM(UnitConvert.DefaultDpi);
        }

        public static Rect DotsToMM(this Rect rc, double dpi)
        {
            return rc.DotsToMM(dpi, dpi);
        }

        /// <summary>
        /// Each component is converted as (dots / dpi) * 25.4, so a Width of 300 dots at 300 dpi
        /// becomes 25.4 mm.
        /// </summary>
        public static Rect DotsToMM(this Rect rc, double horizontalDpi, double verticalDpi)
        {
            var ret = new Rect
            {
                Y = rc.Y.DotsToMM(verticalDpi),
                X = rc.X.DotsToMM(horizontalDpi),
                Height = rc.Height.DotsToMM(verticalDpi),
                Width = rc.Width.DotsToMM(horizontalDpi)
            };

            return ret;
        }

        public static Rect InchesToDots(this Rect rc)
        {
            return rc.InchesToDots(UnitConvert.DefaultDpi);
        }

        public static Rect InchesToDots(this Rect rc, double dpi)
        {
            return rc.InchesToDots(dpi, dpi);
        }

        public static Rect InchesToDots(this Rect rc, double horizontalDpi, double verticalDpi)
        {
            // Fix Rect to be valid
            var realRc = rc;
            // Rect.Empty stores infinite position and negative-infinite size, and the Width and
            // Height setters would reject the size that results from scaling it. It is therefore
            // replaced by a zero rect at the origin first.
            if (rc == Rect.Empty)
            {
                realRc = new Rect(0, 0, 0, 0);
            }

            // Math.Max clamps the size at zero so that a negative scaled Width or Height cannot
            // reach the setters, which reject negative values.
            var ret = new Rect
            {
                Y = realRc.Y.InchesToDots(verticalDpi),
                X = realRc.X.InchesToDots(horizontalDpi),
                Height = Math.Max(0, realRc.Height.InchesToDots(verticalDpi)),
                Width = Math.Max(0, realRc.Width.InchesToDots(horizontalDpi))
            };

            return ret;
        }

        public static Rect MMToDots(this Rect rc)
        {
            return rc.MMToDots(UnitConvert.DefaultDpi);
        }

        public static Rect MMToDots(this Rect rc, double dpi)
        {
            return rc.MMToDots(dpi, dpi);
        }

        /// <summary>
        /// Each component is converted as (mm / 25.4) * dpi, so 25.4 mm at 300 dpi becomes 300
        /// dots.
        /// </summary>
        public static Rect MMToDots(this Rect rc, double horizontalDpi, double verticalDpi)
        {
            var ret = new Rect
            {
                Y = rc.Y.MMToDots(verticalDpi),
                X = rc.X.MMToDots(horizontalDpi),
                Height = rc.Height.MMToDots(verticalDpi),
                Width = rc.Width.MMToDots(horizontalDpi)
            };

            return ret;
        }

        /// <summary>
        /// Every component is multiplied by 96 WPF logical units per inch, and no printer dpi is
        /// involved; for example, a 0.5 inch Width becomes 48.
        /// </summary>
        public static Rect InchesToLogicalUnits(this Rect rc)
        {
            return new Rect()
            {
                Y = rc.Y.InchesToLogicalUnits(),
                X = rc.X.InchesToLogicalUnits(),
                Height = rc.Height.InchesToLogicalUnits(),
                Width = rc.Width.InchesToLogicalUnits()
            };
        }

        /// <summary>
        /// Only the four stored components are checked. Right and Bottom are derived from them, so
        /// they need no separate test.
        /// </summary>
        public static bool IsNaN(this Rect rect)
        {
            return double.IsNaN(rect.Left) || double.IsNaN(rect.Top) || double.IsNaN(rect.Width) ||
                   double.IsNaN(rect.Height);
        }

        /// <summary>
        /// Only the left edges are compared, strictly, with no regard to overlap; equal left edges
        /// return false.
        /// </summary>
        public static bool IsLeft(this Rect rect, Rect rect2)
        {
            bool retVal = false;

            if (rect.Left < rect2.Left) retVal = true;

            return retVal;
        }

        /// <summary>
        /// Only the top edges are compared, strictly. Because WPF's y axis grows downward, the
        /// smaller Top is the higher rectangle, and equal tops return false.
        /// </summary>
        public static bool IsAbove(this Rect rect, Rect rect2)
        {
            bool retVal = false;

            if (rect.Top < rect2.Top) retVal = true;

            return retVal;
        }

        /// <summary>
        /// Example: Top 10 and Height 50 give a vertical centre of 35.
        /// </summary>
        public static double MiddleY(this Rect rect)
        {
            return (rect.Height / 2) + rect.Top;
        }

        public static double MiddleX(this Rect rect)
        {
            return (rect.Width / 2) + rect.Left;
        }
    }
}
