using System;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// The data of an entity on one label of a version-1 design (such as its bound values), keyed by
    /// label number. Derived classes write their own data after the label number.
    /// </summary>
    [Serializable]
    public abstract class LabelEntityData : IUdfSerializable
    {
        protected readonly object m_lockObj = new object();
        protected int m_labelNumber;

        public int LabelNumber
        {
            get { return m_labelNumber; }
        }

        /// <summary>Replaces the data bound to the property; false when none is.</summary>
        public abstract bool ReplaceBoundData(string propertyName, object data);

        public abstract LabelEntityData Clone();

        protected void CopyFields(LabelEntityData destination)
        {
            destination.m_labelNumber = m_labelNumber;
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(m_labelNumber);
        }

        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            m_labelNumber = reader.ReadInt32();
        }
    }
}
