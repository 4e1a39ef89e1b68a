/*
 * Keeps several PolyLine objects as one shape under a single bounding box made of m_position,
 * m_width and m_height. AddPolyLine grows that box to cover each new polyline. When the box's
 * origin moves left or up, it shifts the polylines already stored, then passes the new polyline to
 * AdjustPosition with the negated origin. Style values (closed, filled, rounded line, thickness
 * and colors) live on the entity, and each setter pushes its value down to every stored polyline.
 * Fill is only kept while the shape is closed. Serialize and Deserialize write and read the same
 * fields in the same order after the base data.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Media;

#endregion

namespace PrintEngine.UDF
{
	[Serializable]
	public class PolyPolyLineEntity : EntityWithDynamicProperties, ISupportPolyline
	{
		#region Member Variables

		protected bool m_Filled;
		protected bool m_Closed;
		protected bool m_IsLineRounded;
		protected double m_LineThickness;

		/// <summary>
		/// Entries are passed to AdjustPosition with the negated entity origin when added, and are
		/// shifted again whenever the origin later moves left or up.
		/// </summary>
		private List<PolyLine> m_polyLines = new List<PolyLine>();

		#endregion

		#region Constructor

		public PolyPolyLineEntity()
		{
			// The type id and the shape type id get the same fixed value.
			m_typeId = new Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");
			m_shapeTypeId = new Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");
			m_Filled = false;
			m_Closed = false;
			m_IsLineRounded = false;
			// Default stroke thickness used until LineThickness is set.
			m_LineThickness = 0.01;
        }

        #endregion

        #region Common Operations

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Puts back the fixed type id after formatter deserialization, which does not run the
            // constructor.
            m_typeId = new Guid("3ED3AD31-8011-4d20-B127-51BC56A0BED3");
        }

        /// <summary>
        /// Represents the collection of polylines that build this poly-polyline
        /// </summary>
        public List<PolyLine> PolyLines
        {
            get
            {
                // Returns the live list, not a copy. The lock covers only fetching the reference,
                // so callers enumerate it outside the lock.
                lock (m_lockObj)
                {
                    return m_polyLines;
                }
            }
        }

        /// <summary>
        /// Adds a PolyLine object to this poly-polyline.
        /// </summary>
        public void AddPolyLine(PolyLine newPolyLine)
        {
            lock (m_lockObj)
            {
                // Example: the entity is at (10,10) and 5x5, and the new polyline's top-left is
                // (4,12) with size 3x20. Then moveToRight is 6 and the origin becomes (4,10).
                // Existing polylines are shifted by (6,0), and the width grows to 11. The bottom
                // edge moves from 15 to 32, so the height grows to 22. The new polyline is then
                // adjusted by (-4,-10).
                Point polylineTopLeft = newPolyLine.GetTopLeftPosition();
                double moveToRight = 0;
                double moveToBottom = 0;
                double polylineWidth = newPolyLine.Width;
                double polylineHeight = newPolyLine.Height;

                if (m_polyLines.Count() == 0)
                {
                    // The first polyline defines the box and hands its closed, filled and
                    // fill-color state to the entity.
                    m_position = polylineTopLeft;
                    m_height = polylineHeight;
                    m_width = polylineWidth;
                    // Closed must be set before Filled, because SetFilled forces fill off while
                    // the entity is open.
                    this.IsClosed = newPolyLine.Closed;
                    this.IsFilled = newPolyLine.Filled;
                    this.BackColor = newPolyLine.FillColor;
                }
                else
                {
                    // First change the size of myself if needed
                    if (polylineTopLeft.X < m_position.X)
                    {
                        moveToRight = m_position.X - polylineTopLeft.X;
                        m_position.X = polylineTopLeft.X;
                    }
                    if (polylineTopLeft.Y < m_position.Y)
                    {
                        moveToBottom = m_position.Y - polylineTopLeft.Y;
                        m_position.Y = polylineTopLeft.Y;
                    }
                    // Shifting the stored polylines keeps their absolute placement unchanged after
                    // the origin moves.
                    if ((moveToRight != 0) || (moveToBottom != 0))
                    {
                        // Update all polylines positions
                        foreach (PolyLine polyline in m_polyLines)
                        {
                            polyline.AdjustPosition(moveToRight, moveToBottom);
                        }
                    }
                    // Growing by the shift keeps the old right and bottom edges where they were
                    // before the edge checks below.
                    m_width += moveToRight;
                    m_height += moveToBottom;

                    double myRightPosition = m_position.X + m_width;
                    double polylineRightPosition = polylineTopLeft.X + polylineWidth;
                    if (polylineRightPosition > myRightPosition) m_width += polylineRightPosition - myRightPosition;
                    double myBottomPosition = m_position.Y + m_height;
                    double polylineBottomPosition = polylineTopLeft.Y + polylineHeight;
                    if (polylineBottomPosition > myBottomPosition) m_height += polylineBottomPosition - myBottomPosition;
                }

                // Ensure not getting width or height as 0
                if (m_width <= 0) m_width = 0.00001;
                // For example, a single horizontal line has height 0 and ends up with 0.00001.
                if (m_height <= 0) m_height = 0.00001;

                // Finally, adust the new polyline's position and add to collection
                newPolyLine.AdjustPosition(-m_position.X, -m_position.Y);
                m_polyLines.Add(newPolyLine);
            }
        }

        /// <summary>
        /// Use this method instead of the AddPolyLine method if you're adding PolyLines with specific coordinates
        /// </summary>
        /// <param name="points">The Point objects representing the new polyline</param>
        public void AddPolyLineByPoints(List<Point> points)
        {
            // The points are absolute coordinates, and AddPolyLine converts them. A null list
            // fails on Count before this check can raise its own message.
            if (points.Count < 2) throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", "points");
            PolyLine newPolyLine = new PolyLine();

            for (int count = 0; count < points.Count; count++)
            {
                newPolyLine.Points.Add(points[count]);
            }
            // The new polyline takes the entity's current style, so set IsClosed, IsFilled,
            // LineThickness and colors before calling if they should apply.
            newPolyLine.Closed = this.IsClosed;
            newPolyLine.Filled = this.IsFilled;
            newPolyLine.Thickness = this.LineThickness;
            newPolyLine.FillColor = this.BackColor;
            newPolyLine.StrokeColor = this.ForeColor;

            AddPolyLine(newPolyLine);
        }

        #endregion

        #region Overriden Methods

        // Overriden methods to support the object polylines collection
        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            lock (m_lockObj)
            {
                // Each polyline is scaled by the same factors before the base class resizes the
                // entity itself.
                foreach (PolyLine polyline in m_polyLines)
                    polyline.Resize(horizontalFactor, verticalFactor);
            }
            base.Resize(horizontalFactor, verticalFactor);
        }

        /// <summary>
        /// Not pushed to the polylines. It is stored as an Int32 by Serialize.
        /// </summary>
        public FillRule FillRule { get; set; }

        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                // The clone's list starts empty, and CopyFields fills it with copies made by
                // PolyLine.Clone.
                PolyPolyLineEntity clone = new PolyPolyLineEntity();
                this.CopyFields(clone);
                return clone;
            }
        }

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);
            PolyPolyLineEntity entity = destination as PolyPolyLineEntity;

            if (null != entity)
            {
                // Polylines are cloned before the style setters below, so those setters reach the
                // copies whenever a value differs from the clone's defaults.
                foreach (PolyLine polyline in m_polyLines)
                    entity.m_polyLines.Add(polyline.Clone());

                entity.FillRule = this.FillRule;
                // IsClosed is set ahead of IsFilled so a filled source does not have its fill
                // dropped on the open new clone.
                entity.IsClosed = this.IsClosed;
                entity.IsFilled = this.IsFilled;
                entity.LineThickness = this.LineThickness;
                entity.IsLineRounded = this.IsLineRounded;
            }
        }

        public virtual bool IsFilled
        {
            get
            {
                return m_Filled;
            }
            set
            {
                SetFilled(value);
            }
        }

        public virtual bool IsLineRounded
        {
            get
            {
                return m_IsLineRounded;
            }
            set
            {
                SetIsLineRounded(value);
            }
        }

        public virtual bool IsClosed
        {
            get
            {
                return m_Closed;
            }
            set
            {
                SetClosed(value);
            }
        }

        public virtual double LineThickness
        {
            get
            {
                return m_LineThickness;
            }
            set
            {
                SetLineThickness(value);
            }
        }

        public override Color ForeColor
        {
            get
            {
                // With polylines present, the first one's stroke color is reported, whatever
                // base.ForeColor holds.
                if (this.PolyLines.Count > 0)
                {
                    return this.PolyLines[0].StrokeColor;
                }
                else
                    return m_foreColor;
            }
            set
            {
                base.ForeColor = value;

                // The setter stores the value on the base and on every polyline, so the getter and
                // the stored field agree again.
                foreach (PolyLine polyLine in this.PolyLines)
                {
                    polyLine.StrokeColor = value;
                }
            }
        }

        public override Color BackColor
        {
            get
            {
                // Same rule as ForeColor, using the first polyline's fill color.
                if (this.PolyLines.Count > 0)
                {
                    return this.PolyLines[0].FillColor;
                }
                else
                    return m_backColor;
            }
            set
            {
                base.BackColor = value;

                foreach (PolyLine polyLine in this.PolyLines)
                {
                    polyLine.FillColor = value;
                }
            }
        }

        #endregion

        #region Setters

        private void SetClosed(bool closed)
        {
            lock (m_lockObj)
            {
                // Setting the current value does nothing and raises no notification.
                if (m_Closed != closed)
                {
                    m_Closed = closed;
                    foreach (PolyLine polyLine in m_polyLines)
                    {
                        polyLine.Closed = m_Closed;
                    }
                    NotifyPropertyChanged("Closed");
                    // Opening the shape also turns fill off through SetFilled. Closing it assigns
                    // IsFilled to itself, which changes nothing. The nested lock is taken on the
                    // same thread, so it re-enters.
                    this.IsFilled = m_Closed ? this.IsFilled : false;
                }
            }
        }

        private void SetFilled(bool filled)
        {
            lock (m_lockObj)
            {
                // For example, IsFilled = true on an open entity leaves m_Filled false and raises
                // nothing.
                filled = m_Closed ? filled : false;
                if (m_Filled != filled)
                {
                    m_Filled = filled;
                    foreach (PolyLine polyLine in m_polyLines)
                    {
                        polyLine.Filled = m_Filled;
                    }
                    NotifyPropertyChanged("Filled");
                }
            }
        }

        private void SetIsLineRounded(bool isLineRounded)
        {
            lock (m_lockObj)
            {
                if (m_IsLineRounded != isLineRounded)
                {
                    m_IsLineRounded = isLineRounded;
                    foreach (PolyLine polyLine in m_polyLines)
                    {
                        polyLine.IsLineRounded = m_IsLineRounded;
                    }
                    NotifyPropertyChanged("IsLineRounded");
                }
            }
        }

        private void SetLineThickness(double lineThickness)
        {
            lock (m_lockObj)
            {
                // An exact double comparison decides whether the value changed and is sent to the
                // polylines.
                if (m_LineThickness != lineThickness)
                {
                    m_LineThickness = lineThickness;
                    foreach (PolyLine polyLine in m_polyLines)
                    {
                        polyLine.Thickness = m_LineThickness;
                    }
                    NotifyPropertyChanged("LineThickness");
                }
            }
        }

        #endregion

        #region I/O

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);

            // The read order mirrors Serialize: count, polylines, FillRule as Int32, filled,
            // closed, rounded, thickness.
            Int32 polylinesCount = reader.ReadInt32();
            for (int count = 0; count < polylinesCount; ++count)
            {
                PolyLine polyline = new PolyLine();
                polyline.Deserialize(reader, fileContext);
                m_polyLines.Add(polyline);
            }

            FillRule = (FillRule)reader.ReadInt32();
            // Fields are assigned directly, bypassing the setters, so no notifications fire and
            // the polylines keep their own deserialized style.
            m_Filled = reader.ReadBoolean();
            m_Closed = reader.ReadBoolean();
            m_IsLineRounded = reader.ReadBoolean();
            m_LineThickness = reader.ReadDouble();
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);

            // List.Count is written as an Int32, matching ReadInt32 in Deserialize.
            writer.Write(m_polyLines.Count);
            foreach (PolyLine polyline in m_polyLines)
            {
                polyline.Serialize(writer, fileContext);
            }
            writer.Write((Int32)FillRule);
            writer.Write(m_Filled);
            writer.Write(m_Closed);
            writer.Write(m_IsLineRounded);
            writer.Write(m_LineThickness);
        }

        #endregion
    }
}
