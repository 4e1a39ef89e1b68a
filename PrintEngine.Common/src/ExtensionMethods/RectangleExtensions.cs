using System;
using System.Drawing;
using System.Linq;

namespace PrintEngine.Common.ExtensionMethods
{
    /// <summary>
    /// Static methods for RectangleF
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static class RectangleExtensions
    {
        /// <summary>
        /// Creates a RectangleF from two points
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static RectangleF CreateFromPoints(PointF point1, PointF point2)
        {
            // Either point may be the top-left corner; taking the minimum per axis normalises the
            // order, so (5,8) and (2,3) give X 2, Y 3, width 3, height 5.
            float left = Math.Min(point1.X, point2.X);
            float top = Math.Min(point1.Y, point2.Y);
            // The Max with 0 only keeps the width and height from going negative; with left and
            // top taken as minimums the differences are already at least zero unless an input is
            // NaN.
            return new RectangleF(left, top, Math.Max(Math.Max(point1.X, point2.X) - left, 0), Math.Max(Math.Max(point1.Y, point2.Y) - top, 0));
        }


        /// <summary>
        /// Creates a RectangleF from a size
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static RectangleF CreateFromSize(SizeF size)
        {
            // SizeF.IsEmpty holds only when both width and height are zero; a size with one zero
            // side still becomes a rectangle at the origin.
            if (size.IsEmpty)
            {
                return RectangleF.Empty;
            }

            return new RectangleF(0, 0, size.Width, size.Height);
        }

        /// <summary>
        /// Round sides of the RectangleF using the decimals number  
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static RectangleF Round(this RectangleF rect, int decimals)
        {
            // Width and height are rounded on their own, so Right and Bottom of the result can
            // differ from the rounded original edges by up to one unit in the last decimal on each
            // side.
            return new RectangleF((float)Math.Round(rect.Left, decimals),
                                   (float)Math.Round(rect.Top, decimals),
                                   (float)Math.Round(rect.Width, decimals),
                                   (float)Math.Round(rect.Height, decimals));
        }

        /// <summary>
        /// Round sides and check if the outside RectangleF contains the inside rectangle or not. Rounding deprecates the IsEmtpy method. 
        /// </summary>
        /// <param name="rect1"></param>
        /// <param name="rect2"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static bool ContainsWithRound(this RectangleF rect1, RectangleF rect2, int decimals = 3)
        {
            // Each edge is rounded before comparing, so float noise such as 1.0000001 against 1.0
            // still counts as contained; with 3 decimals, differences below 0.0005 are treated as
            // equal.
            return rect1.Left.Round(decimals) <= rect2.Left.Round(decimals) &&
                   rect1.Top.Round(decimals) <= rect2.Top.Round(decimals) &&
                   rect1.Right.Round(decimals) >= rect2.Right.Round(decimals) &&
                   rect1.Bottom.Round(decimals) >= rect2.Bottom.Round(decimals);
        }

        /// <summary>
        /// Round sides and check if PointF it contains the inside rectangle or not. Rounding deprecates the IsEmtpy method. 
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="point"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static bool ContainsWithRound(this RectangleF rect, PointF point, int decimals = 3)
        {
            // The test is inclusive on all four edges, so a point lying exactly on the rounded
            // border counts as inside.
            return rect.Left.Round(decimals) <= point.X.Round(decimals) &&
                   rect.Top.Round(decimals) <= point.Y.Round(decimals) &&
                   rect.Right.Round(decimals) >= point.X.Round(decimals) &&
                   rect.Bottom.Round(decimals) >= point.Y.Round(decimals);
        }

        /// <summary>
        /// Expands the rectangle in all directions with the specified size
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static RectangleF ExpandCentered(this RectangleF rect, double size)
        {
            // The margin is subtracted from the location and added twice to each side, so the
            // centre stays fixed; a 10x10 rectangle at (0,0) grown by 2 becomes 14x14 at (-2,-2).
            // A negative size shrinks it and can leave a negative width or height.
            RectangleF result = new RectangleF();
            result.X = (float)(rect.X - size);
            result.Y = (float)(rect.Y - size);
            result.Width = (float)(rect.Width + size + size);
            result.Height = (float)(rect.Height + size + size);
            return result;
        }

        /// <summary>
        /// Converts a rectangle defined in dots with the default DPI to a rectangle defined in inches.
        /// </summary>
        /// <param name="rc"></param>
        /// <returns></returns>
        public static RectangleF DotsToInches(this RectangleF rc)
        {
            return DotsToInches(rc, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts a rectangle defined in dots with the given DPI value to a rectangle defined in inches.
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static RectangleF DotsToInches(this RectangleF rc, double dpi)
        {
            return DotsToInches(rc, dpi, dpi);
        }

        /// <summary>
        /// Converts a rectangle defined in dots with the given DPI value to a rectangle defined in inches.
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static RectangleF DotsToInches(this RectangleF rc, double horizontalDpi, double verticalDpi)
        {
            RectangleF result = new RectangleF();
            // Y and height use the vertical DPI and X and width the horizontal DPI; swapping the
            // two would skew the result on printers with different DPI per axis.
            result.Y = rc.Y.DotsToInches(verticalDpi);
            result.X = rc.X.DotsToInches(horizontalDpi);
            result.Height = rc.Height.DotsToInches(verticalDpi);
            result.Width = rc.Width.DotsToInches(horizontalDpi);
            return result;
        }

        /// <summary>
        /// Converts a rectangle defined in dots with the default DPI to a rectangle defined in millimeters.
        /// </summary>
        /// <param name="rc"></param>
        /// <returns></returns>
        public static RectangleF DotsToMM(this RectangleF rc)
        {
            return DotsToMM(rc, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts a rectangle defined in dots with the given DPI value to a rectangle defined in millimeters.
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static RectangleF DotsToMM(this RectangleF rc, double dpi)
        {
            return DotsToMM(rc, dpi, dpi);
        }

        /// <summary>
        /// Converts a rectangle defined in dots with the given DPI value to a rectangle defined in millimeters.
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static RectangleF DotsToMM(this RectangleF rc, double horizontalDpi, double verticalDpi)
        {
            RectangleF result = new RectangleF();
            // Vertical values go with the vertical DPI and horizontal values with the horizontal
            // DPI, as in the inch conversion.
            result.Y = rc.Y.DotsToMM(verticalDpi);
            result.X = rc.X.DotsToMM(horizontalDpi);
            result.Height = rc.Height.DotsToMM(verticalDpi);
            result.Width = rc.Width.DotsToMM(horizontalDpi);
            return result;
        }

        /// <summary>
        /// Converts a rectangle defined in inches to a rectangle defined in dots with the default DPI.
        /// </summary>
        /// <param name="rc"></param>
        /// <returns></returns>
        public static RectangleF InchesToDots(this RectangleF rc)
        {
            return InchesToDots(rc, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts a rectangle defined in inches to a rectangle defined in dots with the given DPI value.
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static RectangleF InchesToDots(this RectangleF rc, double dpi)
        {
            return InchesToDots(rc, dpi, dpi);
        }

        /// <summary>
        /// Converts a rectangle defined in inches to a rectangle defined in dots with the given DPI value.
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static RectangleF InchesToDots(this RectangleF rc, double horizontalDpi, double verticalDpi)
        {
            RectangleF result = new RectangleF();
            // Each axis is scaled by its own DPI; with a horizontal DPI of 300 and a vertical DPI
            // of 200, a 1x1 inch rectangle becomes 300 dots wide and 200 high.
            result.Y = rc.Y.InchesToDots(verticalDpi);
            result.X = rc.X.InchesToDots(horizontalDpi);
            result.Height = rc.Height.InchesToDots(verticalDpi);
            result.Width = rc.Width.InchesToDots(horizontalDpi);
            return result;
        }

        /// <summary>
        /// Converts a rectangle defined in millimeters to a rectangle defined in dots with the default DPI.
        /// </summary>
        /// <param name="rc"></param>
        /// <returns></returns>
        public static RectangleF MMToDots(this RectangleF rc)
        {
            return MMToDots(rc, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts a rectangle defined in millimeters to a rectangle defined in dots with the given DPI value.
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static RectangleF MMToDots(this RectangleF rc, double dpi)
        {
            return MMToDots(rc, dpi, dpi);
        }

        /// <summary>
        /// Converts a rectangle defined in millimeters to a rectangle defined in dots with the given DPI value.
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static RectangleF MMToDots(this RectangleF rc, double horizontalDpi, double verticalDpi)
        {
            RectangleF result = new RectangleF();
            // Each axis is converted with its own DPI, so the same millimetre value can give a
            // different number of dots horizontally and vertically.
            result.Y = rc.Y.MMToDots(verticalDpi);
            result.X = rc.X.MMToDots(horizontalDpi);
            result.Height = rc.Height.MMToDots(verticalDpi);
            result.Width = rc.Width.MMToDots(horizontalDpi);
            return result;
        }

        /// <summary>
        /// Converts a rectangle defined in inches to a rectangle defined in logical units.<br />
        /// WARNING: The convertion uses a fixed value of 1000 logical units per inch!
        /// </summary>
        /// <param name="rc">rectangle defined in inches</param>
        /// <returns>rectangle defined in logical units</returns>
        public static RectangleF InchesToLogicalUnits(this RectangleF rc)
        {
            // All four values use the same fixed conversion with no DPI, so this ignores any
            // device resolution.
            RectangleF result = new RectangleF();
            result.Y = rc.Y.InchesToLogicalUnits();
            result.X = rc.X.InchesToLogicalUnits();
            result.Height = rc.Height.InchesToLogicalUnits();
            result.Width = rc.Width.InchesToLogicalUnits();
            return result;
        }
        
        public static bool IsNaN(this RectangleF rect)
        {
            // A single NaN component is enough, because any NaN spreads into Right, Bottom and
            // every geometry result built from it.
            return float.IsNaN(rect.Left) || float.IsNaN(rect.Top) || float.IsNaN(rect.Width) || float.IsNaN(rect.Height);
        }

        /// <summary>
        /// Returns true if the rectangle is left of the reference rect on the horizontal axis.
        /// </summary>
        /// <param name="rect">this rectangle</param>
        /// <param name="rect2">the rectangle to compare with</param>
        /// <returns></returns>
        public static bool IsLeft(this RectangleF rect, RectangleF rect2)
        {
            // Only the left edges are compared; the rectangles may still overlap.
            return rect.Left < rect2.Left;
        }

        /// <summary>
        /// Returns true if the rectangle is above the reference rect on the vertical axis.
        /// </summary>
        /// <param name="rect2">the rectangle to compare with</param>
        /// <returns></returns>
        public static bool IsAbove(this RectangleF rect, RectangleF rect2)
        {
            // Only the top edges are compared; the rectangles may still overlap.
            return rect.Top < rect2.Top;
        }

        #region MiddleY

        /// <summary>
        /// Gets the Y value of the middle of this object.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static double MiddleY(this RectangleF rect)
        {
            // The result is widened to double, but the arithmetic is still done in float.
            return rect.Height / 2 + rect.Top;
        }

        #endregion MiddleY

        #region MiddleX

        /// <summary>
        /// Gets the X value of the middle of this object.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static double MiddleX(this RectangleF rect)
        {
            return rect.Width / 2 + rect.Left;
        }

        #endregion MiddleX

        #region MiddleLeft

        /// <summary>
        /// Gets the middle left point.
        /// </summary>
        /// <param name="thisRect">this rectangle</param>
        /// <returns></returns>
        public static PointF MiddleLeft(this RectangleF thisRect)
        {
            PointF result = thisRect.Location;
            // A rectangle with a negative height gives a point above Top.
            result.Y += thisRect.Height / 2;
            return result;
        }

        #endregion MiddleLeft

        #region MiddleRight

        /// <summary>
        /// Gets the middle right point.
        /// </summary>
        /// <param name="thisRect">this rectangle</param>
        /// <returns></returns>
        public static PointF MiddleRight(this RectangleF thisRect)
        {
            PointF result = new PointF(thisRect.Right, thisRect.Top);
            result.Y += thisRect.Height / 2;
            return result;
        }

        #endregion MiddleRight

        #region MiddleTop

        /// <summary>
        /// Gets the middle top point.
        /// </summary>
        /// <param name="thisRect">this rectangle</param>
        /// <returns></returns>
        public static PointF MiddleTop(this RectangleF thisRect)
        {
            PointF result = thisRect.Location;
            result.X += thisRect.Width / 2;
            return result;
        }

        #endregion MiddleTop

        #region MiddleBottom

        /// <summary>
        /// Gets the middle bottom point.
        /// </summary>
        /// <param name="thisRect">this rectangle</param>
        /// <returns></returns>
        public static PointF MiddleBottom(this RectangleF thisRect)
        {
            PointF result = new PointF(thisRect.Left, thisRect.Bottom);
            result.X += thisRect.Width / 2;
            return result;
        }

        #endregion MiddleBottom
        #region TopRight

        /// <summary>
        /// Gets the top right point.
        /// </summary>
        /// <param name="thisRect">this rectangle</param>
        /// <returns></returns>
        public static PointF TopRight(this RectangleF thisRect)
        {
            return new PointF(thisRect.Right, thisRect.Top);
        }

        #endregion
        #region BottomLeft

        /// <summary>
        /// Gets the bottom left point.
        /// </summary>
        /// <param name="thisRect">this rectangle</param>
        /// <returns></returns>
        public static PointF BottomLeft(this RectangleF thisRect)
        {
            return new PointF(thisRect.Left, thisRect.Bottom);
        }

        #endregion
        #region BottomRight

        /// <summary>
        /// Gets the bottom right point.
        /// </summary>
        /// <param name="thisRect">this rectangle</param>
        /// <returns></returns>
        public static PointF BottomRight(this RectangleF thisRect)
        {
            return new PointF(thisRect.Right, thisRect.Bottom);
        }

        #endregion

        #region GetMiddleX

        /// <summary>
        /// Gets the x value of the middle of this object.
        /// </summary>
        /// <returns></returns>
        public static double GetMiddleX(this RectangleF thisRect)
        {
            // Width is cast to double before halving, so this is computed in double precision;
            // MiddleX does the same sum in float.
            return thisRect.Location.X + ((double)thisRect.Width / 2);
        }

        #endregion GetMiddleX

        #region GetMiddleY

        /// <summary>
        /// Gets the y value of the middle of this object.
        /// </summary>
        /// <returns></returns>
        public static double GetMiddleY(this RectangleF thisRect)
        {
            return thisRect.Location.Y + ((double)thisRect.Height / 2);
        }

        #endregion GetMiddleY

        #region GetMiddleMin

        /// <summary>
        /// Gets the minimum of the middle x and middle y
        /// </summary>
        /// <returns></returns>
        public static double GetMiddleMin(this RectangleF thisRect)
        {
            // This compares an X coordinate with a Y coordinate, so the result depends on where
            // the rectangle sits and not only on its size.
            return Math.Min(thisRect.GetMiddleX(), thisRect.GetMiddleY());
        }

        #endregion GetMiddleMin

        #region GetCenter

        /// <summary>
        /// Gets the center
        /// </summary>
        /// <returns></returns>
        public static PointF GetCenter(this RectangleF thisRect)
        {
            return new PointF(thisRect.X + thisRect.Width / 2, thisRect.Y + thisRect.Height / 2);
        }

       #endregion GetCenter

        #region Rotate

        /// <summary>
        /// Rotates the RectangleF around a reference point.
        /// </summary>
        /// <param name="anchorPt">Reference point</param>
        /// <param name="rotation">Angle in degrees</param>
        /// <returns></returns>
        public static RectangleF Rotate(this RectangleF thisRect, PointF anchorPt, double rotation)
        {
            // All four corners are rotated because after rotation any of them can be the extreme
            // one; the result is the axis-aligned bounding box of the rotated rectangle. At 45
            // degrees a square comes back about 1.414 times as wide, not the same size.
            PointF[] points = new PointF[]
                {
                    thisRect.Location.Rotate(anchorPt, rotation),
                    thisRect.BottomRight().Rotate(anchorPt, rotation),
                    thisRect.TopRight().Rotate(anchorPt, rotation),
                    thisRect.BottomLeft().Rotate(anchorPt, rotation)
                };

            double minX, minY, maxX, maxY;
            minX = points[0].X;
            maxX = points[0].X;
            minY = points[0].Y;
            maxY = points[0].Y;

            // Points[0] is visited again here; that is harmless because it already seeded the min
            // and max values.
            foreach (var point in points)
            {
                if (point.X < minX)
                    minX = point.X;
                if (point.X > maxX)
                    maxX = point.X;
                if (point.Y < minY)
                    minY = point.Y;
                if (point.Y > maxY)
                    maxY = point.Y;
            }
            return new RectangleF((float)minX, (float)minY, (float)(maxX - minX), (float)(maxY - minY));
        }
        #endregion

        /// <summary>
        /// Checks if two objects are equal
        /// </summary>
        /// <param name="rect1"></param>
        /// <param name="rect2"></param>
        /// <param name="precision"></param>
        /// <returns></returns>
        public static bool AreEqual(this RectangleF rect1, RectangleF rect2, int precision)
        {
           // The fields are compared in order and the check stops at the first one that differs at
           // the given precision.
           if (rect1.X.CompareTo(rect2.X, precision) != 0)
                return false;

           if (rect1.Y.CompareTo(rect2.Y, precision) != 0)
                return false;

           if (rect1.Width.CompareTo(rect2.Width, precision) != 0)
                return false;

           if (rect1.Height.CompareTo(rect2.Height, precision) != 0)
                return false;

           return true;
        }

        /// <summary>
        /// Scales <paramref name="thisRect"/> by a factor in both axis.
        /// </summary>
        public static RectangleF Scale(this RectangleF thisRect, double scaleX, double scaleY)
        {
            //An empty rectangle shouldn't be scaled!!
            if (thisRect.IsEmpty)
                return thisRect;

            // The location is scaled as well as the size, so the rectangle scales about the
            // origin, not about its own corner; (10,10,5,5) scaled by 2 becomes (20,20,10,10).
            thisRect.X *= (float)scaleX;
            thisRect.Y *= (float)scaleY;
            thisRect.Width *= (float)scaleX;
            thisRect.Height *= (float)scaleY;

            // A negative factor mirrors the rectangle and leaves a negative width; moving X by
            // that width and flipping the sign restores a positive width on the same span. Scaled
            // by -1, (10,0,5,5) first becomes X -10, width -5, then X -15, width 5.
            if (scaleX < 0)
            {
                thisRect.X += thisRect.Width;
                thisRect.Width *= -1;
            }

            if (scaleY < 0)
            {
                thisRect.Y += thisRect.Height;
                thisRect.Height *= -1;
            }

            return thisRect;
        }
    }

}
