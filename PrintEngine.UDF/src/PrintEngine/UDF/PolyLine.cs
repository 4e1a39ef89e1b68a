using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF
{
    //Represents polygonal shape
    [Serializable]
    public class PolyLine : ICloneable, IUdfSerializable
    {
        protected Color m_strokeColor = Colors.Black;
        protected Color m_fillColor = Colors.Transparent;

        List<Point> m_points = new List<Point>();
        double m_thickness;
        bool m_isLineRounded = false;
        bool m_closed = true;
        bool m_filled = true;

        public PolyLine()
        {
            //default polyline thickness
            m_thickness = 0.01;
        }

        //Points of the polyline
        public List<Point> Points
        {
            get { return m_points; }
            set { m_points = value; }
        }

        //The thickness of the polyline which will be converted into a closed polygon
        public double Thickness
        {
            get { return m_thickness; }
            set { m_thickness = value; }
        }

        //Determines if joints are rounded
        public bool IsLineRounded
        {
            get { return m_isLineRounded; }
            set { m_isLineRounded = value; }
        }

        //True will close the loop of the polyline
        public bool Closed
        {
            get { return m_closed; }
            set { m_closed = value; }
        }

        //True will fill in the polyline shape
        public bool Filled
        {
            get { return m_filled; }
            set { m_filled = value; }
        }

        /// <summary>
        /// colors the border of the polyline shape
        /// </summary>
        public Color StrokeColor
        {
            get { return m_strokeColor; }
            set { m_strokeColor = value; }
        }

        /// <summary>
        /// colors the insides of the shape
        /// </summary>
        public Color FillColor
        {
            get { return m_fillColor; }
            set { m_fillColor = value; }
        }

        //Height of the polyline
        public double Height
        {
            get
            {
                // With no points the extent is zero rather than the sentinel gap between the
                // starting min and max.
                if (m_points.Count == 0)
                    return 0.0;
                else
                {
                    // The starting bounds act as sentinels, so coordinates beyond plus or minus
                    // one million are not measured correctly.
                    double minY = 1000000, maxY = -1000000;
                    foreach (Point pt in m_points)
                    {
                        if (pt.Y < minY)
                            minY = pt.Y;
                        if (pt.Y > maxY)
                            maxY = pt.Y;
                    }
                    return maxY - minY;
                }
            }
        }

        //Width of the polyline
        public double Width
        {
            get
            {
                if (m_points.Count == 0)
                    return 0.0;
                else
                {
                    // Same sentinel bounds as Height; a single point gives a width of zero.
                    double minX = 1000000, maxX = -1000000;
                    foreach (Point pt in m_points)
                    {
                        if (pt.X < minX)
                            minX = pt.X;
                        if (pt.X > maxX)
                            maxX = pt.X;
                    }
                    return maxX - minX;
                }
            }
        }

        /// <summary>
        /// Builds a new list instead of editing in place, so a list obtained earlier from Points
        /// keeps the old coordinates.
        /// </summary>
        public void AdjustPosition(double xOffset, double yOffset)
        {
            //PLEASE NOTE -THIS ADJUSTS TO OUR DEFAULT COORDINATE SYSTEM (WITH AXIS DIRECTED FROM UP-TO-DOWN)
            List<Point> points = new List<Point>();
            foreach (Point point in m_points)
            {
                Point newPoint = new Point(point.X + xOffset, point.Y + yOffset);
                points.Add(newPoint);
            }
            m_points = points;
        }
        //resize the shape
        public void Resize(double horizontalFactor, double verticalFactor)
        {
            //make a new list of points where all the points are scaled by the factor entered
            List<Point> points = new List<Point>();
            foreach (Point point in m_points)
            {
                // Scaling is about the origin, not the shape's own corner, so a shape away from
                // the origin also moves; for example factor 2 takes (3,4) to (6,8).
                Point newPoint = new Point(point.X * horizontalFactor, point.Y * verticalFactor);
                points.Add(newPoint);
            }
            m_points = points;
        }

        /// <summary>
        /// Requires at least one point, since Max and Min throw on an empty list. A zero width or
        /// height divides by zero and gives infinite or NaN coordinates.
        /// </summary>
        public void ScaleToFit(Rect bounds)
        {
            // scales a polygon to the size of the bounds
            var maxX = Points.Max(point => point.X);
            var minX = Points.Min(point => point.X);
            var maxY = Points.Max(point => point.Y);
            var minY = Points.Min(point => point.Y);

            var scaleX = bounds.Width / (maxX - minX);
            var scaleY = bounds.Height / (maxY - minY);

            var newPoints = new List<Point>();
            foreach (var point in m_points)
            {
                // Each point is scaled from the shape's minimum and placed from the top left of bounds; with bounds at (0,0), width
                // 10, and points spanning x 0 to 5, x 5 maps to 10.
                newPoints.Add(new Point(bounds.X + (point.X - minX) * scaleX, bounds.Y + (point.Y - minY) * scaleY));
            }
            m_points = newPoints;
        }

        /// <summary>
        /// With no points this returns (double.MaxValue, double.MaxValue) rather than a real
        /// position.
        /// </summary>
        public Point GetTopLeftPosition()
        {
            //returns the top left xy coord
            //PLEASE NOTE -THIS IS BASED ON OUR DEFAULT COORDINATE SYSTEM (WITH AXIS DIRECTED FROM UP-TO-DOWN)
            Point topLeft = new Point(double.MaxValue, double.MaxValue);
            foreach (Point point in m_points)
            {
                if (point.X < topLeft.X)
                    topLeft.X = point.X;
                if (point.Y < topLeft.Y)//for up-to-down system, lowest point on Y is the top
                    topLeft.Y = point.Y;
            }
            return topLeft;
        }


        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        public PolyLine Clone()
        {
            // Points are copied one by one so the clone never shares the list with this shape.
            PolyLine shape = new PolyLine();
            foreach (Point point in m_points)
                shape.m_points.Add(new Point(point.X, point.Y));
            shape.m_thickness = m_thickness;
            shape.m_closed = m_closed;
            shape.m_filled = m_filled;
            shape.m_fillColor = m_fillColor;
            shape.m_strokeColor = m_strokeColor;
            shape.m_isLineRounded = m_isLineRounded;
            return shape;
        }


        /// <summary>
        /// Field order must match Serialize exactly: thickness, closed, filled, stroke, fill,
        /// rounded, then the counted points.
        /// </summary>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            m_thickness = reader.ReadDouble();

            m_closed = reader.ReadBoolean();
            m_filled = reader.ReadBoolean();

            m_strokeColor = reader.ReadColor();
            m_fillColor = reader.ReadColor();

            m_isLineRounded = reader.ReadBoolean();

            //Read number of points
            int numberPoints = reader.ReadInt32();
            // Existing points are dropped so reading into a reused instance does not append to old
            // data.
            m_points.Clear();
            //Read each point
            for (int counter = 0; counter < numberPoints; counter++)
            {
                Point pnt = reader.ReadPoint();
                m_points.Add(pnt);
            }
        }

        /// <summary>
        /// Any change to this order or to the field types breaks reading files written before the
        /// change.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            writer.Write(m_thickness);
            writer.Write(m_closed);
            writer.Write(m_filled);
            writer.Write(m_strokeColor);
            writer.Write(m_fillColor);
            writer.Write(m_isLineRounded);
            writer.Write(m_points.Count);
            foreach (Point pnt in m_points)
            {
                writer.Write(pnt);
            }
        }
        #endregion

    }
}
