/*
 * Holds one filter condition: field name, field type, operator, value and a FilterCriteriaBoolean.
 * It can be cloned, and Serialize and Deserialize move it through the UDF binary stream in one
 * fixed field order.
 */
using System;

namespace PrintEngine.UDF
{
    [Serializable]
    public class FilterCriteria : ICloneable, IUdfSerializable
    {
        public string Field { get; set; }
        public Type FieldType { get; set; }
        public FilterOperator Operator { get; set; }
        public string Value { get; set; }
        public FilterCriteriaBoolean AndOr { get; set; }
        public FilterCriteria()
        {
        }

        #region ICloneable Members
        object ICloneable.Clone()
        {
            return Clone();
        }
        public FilterCriteria Clone()
        {
            FilterCriteria clone = new FilterCriteria();
            if (Field != null) clone.Field = (string)Field.Clone();
            clone.FieldType = FieldType;
            clone.Operator = Operator;
            if (Value != null) clone.Value = (string)Value.Clone();
            clone.AndOr = AndOr;
            return clone;
        }

        #endregion

        #region IUdfSerializable Members

        /// <summary>
        /// Reads in Serialize's order: field string, type name string, operator byte, value string,
        /// AndOr byte. The type name is the unqualified Type.ToString() text, so Type.GetType
        /// resolves it only for types in the calling assembly or core library and returns null
        /// otherwise.
        /// </summary>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Field = reader.ReadString();
            string type = reader.ReadString();
            FieldType = Type.GetType(type);
            Operator = (FilterOperator)reader.ReadByte();
            Value = reader.ReadString();
            AndOr = (FilterCriteriaBoolean)reader.ReadByte();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Field);
            writer.Write(FieldType.ToString());
            writer.Write((byte)Operator);
            writer.Write(Value);
            writer.Write((byte)AndOr);
        }

        #endregion
    }
}
