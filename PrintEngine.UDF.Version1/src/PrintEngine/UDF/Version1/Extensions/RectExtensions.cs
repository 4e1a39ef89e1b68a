using System.Windows;

namespace PrintEngine.UDF.Version1.Extensions
{
    /// <summary>
    /// Finds midpoints on the sides of a rectangle and the axis-aligned bounds of a rotated
    /// rectangle.
    /// </summary>
    public static class RectExtensions
    {
        /// <summary>
        /// Gets the middle left point for a Rect
        /// </summary>
        /// <returns></returns>
        public static Point GetMiddleLeft(this Rect thisRect)
        {
            Point middleLeft = thisRect.TopLeft;
            middleLeft.Y += thisRect.Height / 2;
            return middleLeft;
        }

        /// <summary>
        /// Gets the middle right point for a Rect
        /// </summary>
        /// <returns></returns>
        public static Point GetMiddleRight(this Rect thisRect)
        {
            Point middleRight = thisRect.TopRight;
            middleRight.Y += thisRect.Height / 2;
            return middleRight;
        }

        /// <summary>
        /// Gets the middle top point for a Rect
        /// </summary>
        /// <returns></returns>
        public static Point GetMiddleTop(this Rect thisRect)
        {
            Point middleTop = thisRect.TopLeft;
            middleTop.X += thisRect.Width / 2;
            return middleTop;
        }

        /// <summary>
        /// Gets the middle point the bottom side of the rectangle.
        /// </summary>
        /// <returns></returns>
        public static Point GetMiddleBottom(this Rect thisRect)
        {
            Point middleBottom = thisRect.BottomLeft;
            middleBottom.X += thisRect.Width / 2;
            return middleBottom;
        }

        /// <summary>
        /// Gets the middle point of the rectangle.
        /// </summary>
        /// <returns></returns>
        public static Point GetCenter(this Rect thisRect)
        {
            Point center = thisRect.TopLeft;
            center.X += thisRect.Width / 2;
            center.Y += thisRect.Height / 2;
            return center;
        }

        /// <summary>
        /// Gets the X position for the middlemost point in the rectangle.
        /// </summary>
        /// <returns></returns>
        public static double GetMiddleX(this Rect thisRect)
        {
            double x = thisRect.TopLeft.X;
            x += thisRect.Width / 2;
            return x;
        }

        /// <summary>
        /// Gets the Y position for the middlemost point in the rectangle.
        /// </summary>
        /// <returns></returns>
        public static double GetMiddleY(this Rect thisRect)
        {
            double y = thisRect.TopLeft.Y;
            y += thisRect.Height / 2;
            return y;
        }        

        /// <summary>
        /// Rotates a rectangle around a point and returns the rectangle that bounds the rotated corners.
        /// </summary>
        /// <param name="thisRect"></param>
        /// <param name="anchorPt"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public static Rect Rotate(this Rect thisRect, Point anchorPt, double rotation)
        {
            // figure where the extreme ranges of the updated rect is using the rotation
            Point[] points = new Point[4];

            // All four corners are rotated because any of them can become an extreme once the
            // shape is turned.
            points[0] = thisRect.TopLeft.Rotate(anchorPt, rotation);
            points[1] = thisRect.BottomRight.Rotate(anchorPt, rotation);
            points[2] = thisRect.TopRight.Rotate(anchorPt, rotation);
            points[3] = thisRect.BottomLeft.Rotate(anchorPt, rotation);

            // The extremes start from the first corner rather than from infinity, so they always
            // hold real coordinate values.
            double minX = points[0].X;
            double maxX = points[0].X;
            double minY = points[0].Y;
            double maxY = points[0].Y;
            foreach (Point p in points)
            {
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
    }
}
