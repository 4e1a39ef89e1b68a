using System;
using System.Windows;

namespace PrintEngine.UDF
{
    /// <summary>
    /// A straight line from Point1 to Point2 (label coordinates, inches). Its bounds are the box
    /// the two points span: moving or sizing the bounds moves or stretches the points with it.
    /// </summary>
    [Serializable]
    public class LineEntity : EntityWithDynamicProperties
    {
        /// <summary>
        /// This ID is saved in files and serves as both the type ID and the shape type ID.
        /// </summary>
        public static readonly Guid LineTypeId = new Guid("013E87E5-604E-4E45-A7A4-F12DCC08DCA3");

        private Point m_point1;
        private Point m_point2;
        private double m_lineThickness = 0.01;

        public LineEntity()
        {
            m_typeId = LineTypeId;
            m_shapeTypeId = LineTypeId;
        }

        public Point Point1
        {
            get { return m_point1; }
            set
            {
                m_point1 = value;
                // The bounds are the box the points span. For example, Point1 (2,1) and Point2
                // (1,3) give Position (1,1), Width 1 and Height 2.
                UpdateBounds();
                NotifyPropertyChanged("Point1");
            }
        }

        public Point Point2
        {
            get { return m_point2; }
            set
            {
                m_point2 = value;
                UpdateBounds();
                NotifyPropertyChanged("Point2");
            }
        }

        /// <summary>Line thickness in inches.</summary>
        public double LineThickness
        {
            get { return m_lineThickness; }
            set
            {
                // An unchanged value raises no change notification.
                if (m_lineThickness != value)
                {
                    m_lineThickness = value;
                    NotifyPropertyChanged("LineThickness");
                }
            }
        }

        /// <summary>Top-left of the bounds; setting it moves both points.</summary>
        public override Point Position
        {
            get { return base.Position; }
            set
            {
                // Both points shift by the same vector, so the box keeps its size. Moving from
                // (1,1) to (2,3) gives a delta of (1,2).
                var delta = value - base.Position;
                // The fields are set directly, so no point notifications are raised and
                // UpdateBounds does not run in the middle of the move.
                m_point1 += delta;
                m_point2 += delta;
                base.Position = value;
            }
        }

        /// <summary>Setting the width moves the right-hand point (Point2 when both are level).</summary>
        public override double Width
        {
            get { return base.Width; }
            set
            {
                // The left-hand point stays put. With Point1.X 1, Point2.X 3 and a width of 4,
                // Point2.X becomes 5.
                if (m_point2.X >= m_point1.X)
                    m_point2.X = m_point1.X + value;
                else
                    m_point1.X = m_point2.X + value;
                base.Width = value;
            }
        }

        /// <summary>Setting the height moves the lower point (Point2 when both are level).</summary>
        public override double Height
        {
            get { return base.Height; }
            set
            {
                if (m_point2.Y >= m_point1.Y)
                    m_point2.Y = m_point1.Y + value;
                else
                    m_point1.Y = m_point2.Y + value;
                base.Height = value;
            }
        }

        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            // Absolute coordinates are scaled, so both points scale about the label origin.
            m_point1 = new Point(m_point1.X * horizontalFactor, m_point1.Y * verticalFactor);
            m_point2 = new Point(m_point2.X * horizontalFactor, m_point2.Y * verticalFactor);
            base.Resize(horizontalFactor, verticalFactor);
        }

        private void UpdateBounds()
        {
            base.Position = new Point(Math.Min(m_point1.X, m_point2.X), Math.Min(m_point1.Y, m_point2.Y));
            base.Width = Math.Abs(m_point2.X - m_point1.X);
            base.Height = Math.Abs(m_point2.Y - m_point1.Y);
        }

        public override EntityBase Clone()
        {
            // Copying under m_lockObj keeps the points and thickness from changing partway through
            // the copy.
            lock (m_lockObj)
            {
                var clone = new LineEntity();
                CopyFields(clone);
                return clone;
            }
        }

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);
            var line = destination as LineEntity;
            if (line != null)
            {
                line.m_point1 = m_point1;
                line.m_point2 = m_point2;
                line.m_lineThickness = m_lineThickness;
            }
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            // These are read in the order Serialize writes them. The fields are set directly, so
            // the bounds come from the base data and are not recomputed.
            m_point1 = reader.ReadPoint();
            m_point2 = reader.ReadPoint();
            m_lineThickness = reader.ReadDouble();
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            writer.Write(m_point1);
            writer.Write(m_point2);
            writer.Write(m_lineThickness);
        }
    }
}
