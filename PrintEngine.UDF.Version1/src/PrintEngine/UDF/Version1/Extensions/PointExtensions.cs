/*
 * Rotates a point about an anchor and takes the component-wise minimum or maximum of two points.
 */
using System;
using System.Windows;

namespace PrintEngine.UDF.Version1.Extensions
{
    public static class PointExtensions
    {
        /// <summary>
        /// Rotation is in degrees. A positive angle turns counterclockwise in y-up axes, which
        /// appears clockwise in WPF's y-down coordinates. Example: (1,0) rotated 90 about (0,0)
        /// gives about (0,1), within floating-point error.
        /// </summary>
        public static Point Rotate(this Point thisPoint, Point anchor, double rotation)
        {
            Point newPoint = new Point();

            // convert the rotation to radians
            double rR = rotation / 180.0 * Math.PI;

            newPoint.X = anchor.X + Math.Cos(rR) * (thisPoint.X - anchor.X) - Math.Sin(rR) * (thisPoint.Y - anchor.Y);
            newPoint.Y = anchor.Y + Math.Sin(rR) * (thisPoint.X - anchor.X) + Math.Cos(rR) * (thisPoint.Y - anchor.Y);

            return newPoint;
        }

        /// <summary>
        /// Each axis is compared separately, so the result may match neither input: Min of (1,5)
        /// and (3,2) is (1,2).
        /// </summary>
        public static Point Min(this Point thisPoint, Point externalPoint)
        {
            Point newPoint = new Point();

            // compare x
            if (externalPoint.X < thisPoint.X) newPoint.X = externalPoint.X;
            else newPoint.X = thisPoint.X;

            // compare y
            if (externalPoint.Y < thisPoint.Y) newPoint.Y = externalPoint.Y;
            else newPoint.Y = thisPoint.Y;

            return newPoint;
        }

        /// <summary>
        /// Each axis is compared separately: Max of (1,5) and (3,2) is (3,5).
        /// </summary>
        public static Point Max(this Point thisPoint, Point externalPoint)
        {
            Point newPoint = new Point();

            // compare x
            if (externalPoint.X > thisPoint.X) newPoint.X = externalPoint.X;
            else newPoint.X = thisPoint.X;

            // compare y
            if (externalPoint.Y > thisPoint.Y) newPoint.Y = externalPoint.Y;
            else newPoint.Y = thisPoint.Y;

            return newPoint;
        }
    }
}
