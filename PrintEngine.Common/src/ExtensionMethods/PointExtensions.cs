namespace PrintEngine.Common.ExtensionMethods
{
    using System;
    using System.Drawing;

    using PrintEngine.Common.Utilities;

    /// <summary>
    /// Extension methods for PointF
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static class PointExtensions
    {
        #region Methods
        public static PointF Round(this PointF point, int decimals)
        {
            // The rounding is done in double and the result is cast back to float, so the stored
            // value can still show binary artefacts such as 0.1 becoming 0.100000001.
            return new PointF((float)Math.Round(point.X, decimals), (float)Math.Round(point.Y, decimals));
        }

        /// <summary>
        /// Converts dots to inches
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static PointF DotsToInches(this PointF pt)
        {
            return DotsToInches(pt, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Convert dots to inches
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static PointF DotsToInches(this PointF pt, double dpi)
        {
            return DotsToInches(pt, dpi, dpi);
        }

        /// <summary>
        /// Converts dots to inches
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static PointF DotsToInches(this PointF pt, double horizontalDpi, double verticalDpi)
        {
            // X and Y can use different dpi values for printers whose horizontal and vertical
            // resolutions differ.
            return new PointF
            {
                Y = pt.Y.DotsToInches(verticalDpi),
                X = pt.X.DotsToInches(horizontalDpi)
            };

        }

        /// <summary>
        /// Converts dots to mm
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static PointF DotsToMM(this PointF pt)
        {
            return DotsToMM(pt, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Convert dots to mm
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static PointF DotsToMM(this PointF pt, double dpi)
        {
            return DotsToMM(pt, dpi, dpi);
        }

        /// <summary>
        /// Converts dots to mm
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static PointF DotsToMM(this PointF pt, double horizontalDpi, double verticalDpi)
        {
            return new PointF
            {
                Y = pt.Y.DotsToMM(verticalDpi),
                X = pt.X.DotsToMM(horizontalDpi)
            };

        }

        /// <summary>
        /// Converts inches to dots
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static PointF InchesToDots(this PointF pt)
        {
            return InchesToDots(pt, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts inches to dots
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static PointF InchesToDots(this PointF pt, double dpi)
        {
            return InchesToDots(pt, dpi, dpi);
        }

        /// <summary>
        /// Converts inches to dots
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static PointF InchesToDots(this PointF pt, double horizontalDpi, double verticalDpi)
        {
            return new PointF
            {
                Y = pt.Y.InchesToDots(verticalDpi),
                X = pt.X.InchesToDots(horizontalDpi)
            };

        }

        /// <summary>
        /// Converts mm to dots
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static PointF MMToDots(this PointF pt)
        {
            return MMToDots(pt, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts mm to dots
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static PointF MMToDots(this PointF pt, double dpi)
        {
            return MMToDots(pt, dpi, dpi);
        }

        /// <summary>
        /// Converts mm to dots
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static PointF MMToDots(this PointF pt, double horizontalDpi, double verticalDpi)
        {
            return new PointF
            {
                Y = pt.Y.MMToDots(verticalDpi),
                X = pt.X.MMToDots(horizontalDpi)
            };
        }

        /// <summary>
        /// Rotates a PointF degrees about Anchor
        /// </summary>
        /// <param name="thisPoint"></param>
        /// <param name="anchor"></param>
        /// <param name="rotation"></param>
        public static PointF Rotate(this PointF thisPoint, PointF anchor, double rotation)
        {
            PointF rotatedPoint;

            rotatedPoint = default(PointF);
            // Rotation is in degrees. In y-down screen coordinates a positive angle turns the
            // point clockwise about the anchor.
            double r = rotation / 180 * Math.PI;

            // This is the standard 2D rotation applied to the offset from the anchor: x' = ax +
            // cos·dx - sin·dy. Rotating (1,0) about (0,0) by 90 degrees gives about (0,1).
            rotatedPoint.X = (float) (anchor.X + Math.Cos(r) * (thisPoint.X - anchor.X) - Math.Sin(r) * (thisPoint.Y - anchor.Y));
            rotatedPoint.Y = (float) (anchor.Y + Math.Sin(r) * (thisPoint.X - anchor.X) + Math.Cos(r) * (thisPoint.Y - anchor.Y));
            return rotatedPoint;
        }

        /// <summary>
        /// Returns the PointF with the smallest coordinates of all points in the set.
        /// </summary>
        /// <param name="thisPoint"></param>
        /// <param name="externalPoint"></param>
        /// <returns></returns>
        public static PointF Min(this PointF thisPoint, PointF externalPoint) {
            // The X and Y minima are chosen separately, so the result may be neither input, e.g.
            // (1,5) and (3,2) give (1,2).
            PointF minPoint;
            minPoint = default(PointF);

            if (externalPoint.X < thisPoint.X) {
                minPoint.X = externalPoint.X;
            } else {
                minPoint.X = thisPoint.X;
            }

            if (externalPoint.Y < thisPoint.Y) {
                minPoint.Y = externalPoint.Y;
            } else {
                minPoint.Y = thisPoint.Y;
            }

            return minPoint;
        }

        /// <summary>
        /// Returns the PointF with the largest coordinates of all points in the set.
        /// </summary>
        /// <param name="thisPoint"></param>
        /// <param name="externalPoint"></param>
        public static PointF Max(this PointF thisPoint, PointF externalPoint) {
            // The X and Y maxima are chosen separately, so (1,5) and (3,2) give (3,5).
            PointF maxPoint;
            maxPoint = default(PointF);

            if (externalPoint.X > thisPoint.X) {
                maxPoint.X = externalPoint.X;
            } else {
                maxPoint.X = thisPoint.X;
            }

            if (externalPoint.Y > thisPoint.Y) {
                maxPoint.Y = externalPoint.Y;
            } else {
                maxPoint.Y = thisPoint.Y;
            }

            return maxPoint;
        }

        /// <summary>
        /// Returns a new point with physical location moved (offsetx,offsety) relative to the first.
        /// </summary>
        /// <param name="thisPoint"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <returns></returns>
        public static PointF Offset(this PointF thisPoint, double offsetX, double offsetY) {
            // The offsets are narrowed to float before adding.
            return Offset(thisPoint, (float)offsetX, (float)offsetY);
        }

        /// <summary>
        /// Returns a new point with physical location moved (offsetx,offsety) relative to the first.
        /// </summary>
        /// <param name="thisPoint"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <returns></returns>
        public static PointF Offset(this PointF thisPoint, float offsetX, float offsetY) {
            // PointF is a struct, so only the local copy changes and the caller's point is left
            // unchanged.
            thisPoint.X = thisPoint.X + offsetX;
            thisPoint.Y = thisPoint.Y + offsetY;

            return thisPoint;
        }
        #endregion
    }
}
