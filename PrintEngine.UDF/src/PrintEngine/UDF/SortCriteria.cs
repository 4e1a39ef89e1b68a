/*
 * Holds one sort key, a field name and a FieldSortOrder that default to an empty field and
 * Ascending, and copies it or round-trips it through the UDF binary stream.
 */
using System;

namespace PrintEngine.UDF
{
    [Serializable]
    public class SortCriteria : ICloneable, IUdfSerializable
    {
        public string Field { get; set; }
        public FieldSortOrder SortOrder { get; set; }
        public SortCriteria()
        {
            Field = string.Empty;
            SortOrder = FieldSortOrder.Ascending;
        }

        #region IUdfSerializable Members

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Field = reader.ReadString();
            SortOrder = (FieldSortOrder)reader.ReadInt32();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Field);
            // The order is written as a four-byte Int32, so Deserialize must read the field string
            // and then an Int32 in this same order.
            writer.Write((int)SortOrder);
        }

        #endregion

        #region ICloneable Members
        object ICloneable.Clone()
        {
            return Clone();
        }
        public SortCriteria Clone()
        {
            SortCriteria clone = new SortCriteria();
            if (Field != null) clone.Field = (string)Field.Clone();
            clone.SortOrder = SortOrder;
            return clone;
        }
        #endregion
    }
}
