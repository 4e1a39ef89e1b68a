using System;
using System.Windows;

namespace PrintEngine.UDF.Extensions
{
    /// <summary>
    /// Point helpers for rotation and for building bounding boxes.
    /// </summary>
    public static class PointExtensions
    {
        /// <summary>
        /// Rotates this point about the anchor point.
        /// </summary>
        /// <param name="thisPoint">This point.</param>
        /// <param name="anchor">The rotation anchor point.</param>
        /// <param name="rotation">The rotation angle.</param>
        /// <returns>The rotated point.</returns>
        public static Point Rotate(this Point thisPoint, Point anchor, double rotation)
        {
            Point point;
            point = new Point();

            double rotationRadians;
            // The angle is in degrees. For example, 90 gives pi/2 radians.
            rotationRadians = (rotation / 180) * Math.PI;
            // This is the standard 2D rotation about the anchor, positive toward +Y. Rotating
            // (1,0) by 90 degrees about (0,0) gives (0,1), which on screen, where Y points down,
            // is a clockwise turn.
            point.X = anchor.X + Math.Cos(rotationRadians) * (thisPoint.X - anchor.X) - Math.Sin(rotationRadians) * (thisPoint.Y - anchor.Y);
            point.Y = anchor.Y + Math.Sin(rotationRadians) * (thisPoint.X - anchor.X) + Math.Cos(rotationRadians) * (thisPoint.Y - anchor.Y);
            return point;
        }

        /// <summary>
        /// Finds the point with the smallest coorinates in each axis.
        /// </summary>
        /// <param name="thisPoint">This point.</param>
        /// <param name="externalPoint">The external point.</param>
        /// <returns>Point contating the smallest coorinates in each axis.</returns>
        public static Point Min(this Point thisPoint, Point externalPoint)
        {
            Point point;
            point = new Point();

            // Each axis is chosen on its own, so the result may match neither input. For example,
            // Min((1,5),(3,2)) is (1,2).
            if (externalPoint.X < thisPoint.X) point.X = externalPoint.X; else point.X = thisPoint.X;
            if (externalPoint.Y < thisPoint.Y) point.Y = externalPoint.Y; else point.Y = thisPoint.Y;
            return point;
        }
        /// <summary>
        /// Finds the point with the biggest coorinates in each axis.
        /// </summary>
        /// <param name="thisPoint">This point.</param>
        /// <param name="externalPoint">The external point.</param>
        /// <returns>Point contating the largest coorinates in each axis.</returns>
        public static Point Max(this Point thisPoint, Point externalPoint)
        {
            Point point;
            point = new Point();

            // Each axis is chosen on its own. For example, Max((1,5),(3,2)) is (3,5).
            if (externalPoint.X > thisPoint.X) point.X = externalPoint.X; else point.X = thisPoint.X;
            if (externalPoint.Y > thisPoint.Y) point.Y = externalPoint.Y; else point.Y = thisPoint.Y;
            return point;
        }
    }
}
