using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF.Extensions
{
    /// <summary>
    /// Rect helpers for edge midpoints, centers and rotated bounds.
    /// </summary>
    public static class RectExtensions
    {
        /// <summary>
        /// Returns the middle point of this Rect's left edge.
        /// </summary>
        public static Point GetMiddleLeft(this Rect thisRect)
        {
            // Point is a struct, so changing this copy leaves the rect unchanged.
            Point point = thisRect.TopLeft;
            point.Y += thisRect.Height / 2;
            return point;
        }

        /// <summary>
        /// Returns the middle point of this Rect's right edge.
        /// </summary>
        public static Point GetMiddleRight(this Rect thisRect)
        {
            Point point = thisRect.TopRight;
            point.Y += thisRect.Height / 2;
            return point;
        }

        /// <summary>
        /// Returns the middle point of this Rect's top edge.
        /// </summary>
        public static Point GetMiddleTop(this Rect thisRect)
        {
            Point point = thisRect.TopLeft;
            point.X += thisRect.Width / 2;
            return point;
        }

        /// <summary>
        /// Returns the middle point of this Rect's bottom edge.
        /// </summary>
        public static Point GetMiddleBottom(this Rect thisRect)
        {
            Point point = thisRect.BottomLeft;
            point.X += thisRect.Width / 2;
            return point;
        }

        /// <summary>
        /// Returns the center of this Rect.
        /// </summary>
        public static Point GetCenter(this Rect thisRect)
        {
            Point point = thisRect.TopLeft;
            point.X += thisRect.Width / 2;
            point.Y += thisRect.Height / 2;
            return point;
        }

        /// <summary>
        /// Returns the middle X point of this Rect.
        /// </summary>
        public static double GetMiddleX(this Rect thisRect)
        {
            double x = thisRect.TopLeft.X;
            x += thisRect.Width / 2;
            return x;
        }

        /// <summary>
        /// Returns the middle Y point of this Rect.
        /// </summary>
        public static double GetMiddleY(this Rect thisRect)
        {
            double y = thisRect.TopLeft.Y;
            y += thisRect.Height / 2;
            return y;
        }

        /// <summary>
        /// Returns the middle point of the smaller edge
        /// </summary>
        /// <param name="thisRect">This Rect.</param>
        public static double GetMiddleMin(this Rect thisRect)
        {
           
            // This compares the X and Y of the center, which are coordinates and not edge lengths.
            // For example, the rect (10,0,4,100) gives min(12,50) = 12.
            return Math.Min(thisRect.GetMiddleX(), thisRect.GetMiddleY());

        }

        /// <summary>
        /// Rotates this rectangle around its center.
        /// </summary>
        /// <param name="thisRect">This Rectangle.</param>
        /// <param name="rotation">The rotation value in degrees with a range between 0-360 degrees</param>
        /// <returns>The rotated rect.</returns>
        public static Rect Rotate(this Rect thisRect, double rotation)
        {
            // The center is the default anchor, so the box grows evenly around the middle.
            return thisRect.Rotate(thisRect.GetCenter(), rotation);
        }

        /// <summary>
        /// Rotates this rectangle aroung the anchor point.
        /// </summary>
        /// <param name="thisRect">This Rectangle.</param>
        /// <param name="anchorPt">The point to rotate around.</param>
        /// <param name="rotation">The rotation value in degrees with a range between 0-360 degrees</param>
        /// <returns>The rotated rect.</returns>
        public static Rect Rotate(this Rect thisRect, Point anchorPt, double rotation)
        {
            // All four corners are rotated, because after rotation any of them can be the extreme
            // on an axis.
            Point[] points = new Point[4];
            points[0] = thisRect.TopLeft.Rotate(anchorPt, rotation);
            points[1] = thisRect.BottomRight.Rotate(anchorPt, rotation);
            points[2] = thisRect.TopRight.Rotate(anchorPt, rotation);
            points[3] = thisRect.BottomLeft.Rotate(anchorPt, rotation);

            double xMin = points[0].X;
            double xMax = points[0].X;
            double yMin = points[0].Y;
            double yMax = points[0].Y;

            foreach (Point p in points)
            {
                if (p.X < xMin) xMin = p.X;
                if (p.X > xMax) xMax = p.X;
                if (p.Y < yMin) yMin = p.Y;
                if (p.Y > yMax) yMax = p.Y;
            }

            // The result is the axis-aligned box around the rotated corners. For example, a 2x1
            // rect at the origin rotated 90 degrees about (0,0) gives (-1,0,1,2). For angles that
            // are not multiples of 90 the box is larger than the original.
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        /// <summary>
        /// Rotate anchor point
        /// </summary>
        /// <param name="rotationAnchor">Anchor point for rotation.</param>
        /// <returns>Rotation anchor point</returns>
        public static Point GetRotationAncorPoint(this Rect bounds, PositionPoint rotationAnchor)
        {
            // Get anchor point based on settings.
            return rotationAnchor != PositionPoint.TopLeft ? bounds.GetCenter() : bounds.TopLeft;
        }

        /// <summary>
        /// Gets the bounds of the object relative to the zone container.
        /// </summary>
        /// <param name="entity">The entity to find the rotated bounds of</param>
        /// <returns>The rotated bounds of the entity relative to the zone container.</returns>
        public static Rect GetRotatedBounds(this EntityBase entity)
        {
            // entity is dereferenced here, before the null check below, so that check never guards
            // this line.
            Rect bounds = new Rect(entity.Position, new Size(entity.Width, entity.Height));

            if (entity != null && entity.Parent is ZoneContainerEntity)
            {
                // Only a ZoneContainerEntity parent reaches here, so the cast is never null.
                ZoneContainerEntity zoneContainer = entity.Parent as ZoneContainerEntity;
                double zoneContainerRotation = zoneContainer.Rotation;
                Point center = zoneContainer.ZoneBounds.GetCenter();

                // The zone's rotation is applied first, around the center of the zone bounds, so
                // the entity's own rotation then acts on bounds that are already in container
                // space.
                RotateTransform transform = new RotateTransform(zoneContainerRotation, center.X, center.Y);
                bounds = transform.TransformBounds(bounds);
            }

            // Get anchor point based on settings.
            Point anchor = bounds.GetCenter();

            // Only TopLeft moves the anchor; every other anchor value keeps the center, matching
            // GetRotationAncorPoint.
            if (entity != null && entity.RotationAnchor == PositionPoint.TopLeft)
                anchor = bounds.TopLeft;

            // Rotate bounds about anchor.
            RotateTransform rbTransform = new RotateTransform(entity.Rotation, anchor.X, anchor.Y);
            // TransformBounds returns an axis-aligned box, so the zone rotation followed by this
            // one can enlarge the bounds twice.
            bounds = rbTransform.TransformBounds(bounds);

            return bounds;
        }
    }
}
