using System;
using System.Drawing;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// An EMF polygon.
    /// </summary>
    public class Polygon : EmfMetaRecord
    {

        /// <summary>
        /// Bounds and points are fixed at construction and only exposed through read-only
        /// properties.
        /// </summary>
        private Rectangle _bound;
        private Point[] _points;

        /// <summary>
        /// Initializes a new instance of the Polygon class.
        /// </summary>
        /// <param name="record">A polygon record.</param>
        internal Polygon(EMRPOLYLINE16 record)
        {
            // FromLTRB keeps the record's edges as given; a right below left gives a negative
            // width rather than an exception.
            this._bound = Rectangle.FromLTRB(record.rclBounds.left, record.rclBounds.top, record.rclBounds.right, record.rclBounds.bottom);

            // The declared count is capped by the array actually read, so a record claiming more
            // points than it carries yields only the points present; a zero count gives an empty
            // array.
            int pointCount = (int)Math.Min((long)record.cpts, (long)record.apts.Length);
            this._points = new Point[pointCount];

            for (int i = 0; i < pointCount; i++)
            {
                // Each 16-bit coordinate widens to int without change, so negative values stay
                // negative.
                this._points[i] = new Point(
                    (int)record.apts[i].x,
                    (int)record.apts[i].y);
            }
        }

        /// <summary>
        /// Gets a rectancle that specifies the left, right, top, and bottom bounds in logical units.
        /// </summary>
        public Rectangle Bound
        {
            get { return this._bound; }
        }

        /// <summary>
        /// Gets a value indicating whether the record can be converted into an XAML primitive.
        /// </summary>
        public override bool IsConvertible
        {
            get { return true; }
        }

        /// <summary>
        /// Gets an array of POINTL structures in logical units. These points are translated by using the 
        /// current point as the offset.
        /// </summary>
        public Point[] Points
        {
            get { return this._points; }
        }
    }

    /// <summary>
    /// An EMF polygon.
    /// </summary>
    public class PolyPolygon : EmfMetaRecord
    {

        private Rectangle _bound;
        private Point[] _points;
        private int[] _pointsNumber;

        /// <summary>
        /// Initializes a new instance of the PolyPolygon class.
        /// </summary>
        /// <param name="record">A polygon record.</param>
        internal PolyPolygon(EMRPOLYPOLYLINE16 record)
        {
            this._bound = Rectangle.FromLTRB(record.rclBounds.left, record.rclBounds.top, record.rclBounds.right, record.rclBounds.bottom);

            // Both counts are capped independently, so the per-polygon counts need not add up to
            // the number of points kept; consumers must not assume they do.
            int pointCount = (int)Math.Min((long)record.cpts, (long)record.apts.Length);
            int polyCount = (int)Math.Min((long)record.nPolys, (long)record.aPolyCounts.Length);
            this._points = new Point[pointCount];
            this._pointsNumber = new int[polyCount];

            for (int i = 0; i < pointCount; i++)
            {
                // Points form one flat array; PointsNumber says how many consecutive points belong
                // to each polygon, e.g. counts 3 and 4 over 7 points.
                this._points[i] = new Point(
                    (int)record.apts[i].x,
                    (int)record.apts[i].y);
            }
            for (int i = 0; i < polyCount; i++)
            {
                // Convert.ToInt32 throws OverflowException for a count above int.MaxValue instead
                // of wrapping to a negative number.
                this._pointsNumber[i] = Convert.ToInt32(record.aPolyCounts[i]);
            }
        }

        /// <summary>
        /// Gets a rectancle that specifies the left, right, top, and bottom bounds in logical units.
        /// </summary>
        public Rectangle Bound
        {
            get { return this._bound; }
        }

        /// <summary>
        /// Gets a value indicating whether the record can be converted into an XAML primitive.
        /// </summary>
        public override bool IsConvertible
        {
            get { return true; }
        }

        /// <summary>
        /// Gets an array of POINTL structures in logical units. These points are translated by using the 
        /// current point as the offset.
        /// </summary>
        public Point[] Points
        {
            get { return this._points; }
        }

        /// <summary>
        /// Gets the number of points of each polygon.
        /// </summary>
        public int[] PointsNumber
        {
            get { return this._pointsNumber; }
        }
    }
}
