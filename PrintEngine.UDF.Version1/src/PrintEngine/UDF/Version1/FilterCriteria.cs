using System;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// One condition of a version-1 query (QueryDefinition): field, its type, operator, value and how it joins
    /// the next condition.
    /// </summary>
    [Serializable]
    public class FilterCriteria : ICloneable, IUdfSerializable
    {
        public string Field { get; set; }
        public Type FieldType { get; set; }
        public FilterOperator Operator { get; set; }
        public string Value { get; set; }
        public FilterCriteriaBoolean AndOr { get; set; }

        public object Clone()
        {
            return new FilterCriteria { Field = Field, FieldType = FieldType, Operator = Operator, Value = Value, AndOr = AndOr };
        }

        /// <summary>
        /// Reads what Serialize writes: field, type name, operator, value, and/or.
        /// </summary>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            context.Stack(this);
            Field = reader.ReadString();
            FieldType = Type.GetType(reader.ReadString());
            Operator = (FilterOperator)reader.ReadInt32();
            Value = reader.ReadString();
            AndOr = (FilterCriteriaBoolean)reader.ReadInt32();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            context.Stack(this);
            writer.Write(Field ?? string.Empty);
            writer.Write(FieldType == null ? string.Empty : FieldType.ToString());
            writer.Write((int)Operator);
            writer.Write(Value ?? string.Empty);
            writer.Write((int)AndOr);
        }

        /// <summary>
        /// The store layout, as the current FilterCriteria reads it: the enums as single bytes.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext context)
        {
            writer.Write(Field ?? string.Empty);
            writer.Write(FieldType == null ? string.Empty : FieldType.ToString());
            writer.Write((byte)Operator);
            writer.Write(Value ?? string.Empty);
            writer.Write((byte)AndOr);
        }
    }
}
