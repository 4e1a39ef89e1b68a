using System;

namespace PrintEngine.UDF
{
    /// <summary>
    /// A rectangle over the entity's bounds: outlined with ForeColor at LineThickness, filled with
    /// BackColor when IsFilled.
    /// </summary>
    [Serializable]
    public class RectangleEntity : EntityWithDynamicProperties
    {
        public static readonly Guid RectangleTypeId = new Guid("2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6");

        private double m_lineThickness = 0.01;
        private bool m_isFilled;

        public RectangleEntity()
        {
            m_typeId = RectangleTypeId;
            m_shapeTypeId = RectangleTypeId;
        }

        /// <summary>Outline thickness in inches.</summary>
        public double LineThickness
        {
            get { return m_lineThickness; }
            set
            {
                if (m_lineThickness != value)
                {
                    m_lineThickness = value;
                    NotifyPropertyChanged("LineThickness");
                }
            }
        }

        public bool IsFilled
        {
            get { return m_isFilled; }
            set
            {
                if (m_isFilled != value)
                {
                    m_isFilled = value;
                    NotifyPropertyChanged("IsFilled");
                }
            }
        }

        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                var clone = new RectangleEntity();
                CopyFields(clone);
                return clone;
            }
        }

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);
            var rectangle = destination as RectangleEntity;
            if (rectangle != null)
            {
                rectangle.m_lineThickness = m_lineThickness;
                rectangle.m_isFilled = m_isFilled;
            }
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            m_lineThickness = reader.ReadDouble();
            m_isFilled = reader.ReadBoolean();
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            writer.Write(m_lineThickness);
            writer.Write(m_isFilled);
        }
    }
}
