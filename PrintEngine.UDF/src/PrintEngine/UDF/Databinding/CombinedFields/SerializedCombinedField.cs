/*
 * Holds one piece of a combined field: either fixed text or a reference to a data scheme, column
 * and label entity whose value is pulled in. MultiSchemeAdapter reads SchemeId, SchemeIndex and
 * ColumnIndex to find the value for each row and, for schemes other than advanced import, writes
 * the fetched text back into Value. Serialize and Deserialize handle a fixed sequence of
 * properties that must stay aligned, and Clone copies every property into a new instance.
 */
using System;

namespace PrintEngine.UDF.Databinding.CombinedFields
{
    [Serializable]
    public class SerializedCombinedField : ICloneable, IUdfSerializable
    {
        /// <summary>
        /// A field content to show
        /// </summary>
        public string Value { get; set; }

        public CombinedFieldObjectType Type { get; set; }

        public string Description { get; set; }

        public bool IsReadOnly { get; set; }

        public string EditorId { get; set; }

        /// <summary>
        /// Position in the owning adapter's scheme list; MultiSchemeAdapter uses it instead of
        /// SchemeId when more than one scheme shares that id.
        /// </summary>
        public int SchemeIndex { get; set; } = 0;

        //this tells the scheme Id that the current field should be using
        public Guid SchemeId { get; set; }

        //this id tells the LabelEntity Id the current field should be using
        public Guid LabelEntityId { get; set; }

        public bool IsUnique { get; set; }

        public string UniqueValue { get; set; }

        public int LabelNumber { get; set; }

        /// <summary>
        /// When nonzero, MultiSchemeAdapter takes this column from multi-column rows; 0 makes it
        /// look the column up by the scheme's first column name instead.
        /// </summary>
        public int ColumnIndex { get; set; } = 0;

        /// <summary>
        /// The explicit interface member forwards to the virtual typed Clone, so a subclass
        /// override is used whichever way the copy is requested.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public virtual SerializedCombinedField Clone()
        {
            var serializedCombinedField = new SerializedCombinedField();
            serializedCombinedField.Value = this.Value;
            serializedCombinedField.Type = this.Type;
            serializedCombinedField.IsReadOnly = this.IsReadOnly;
            serializedCombinedField.Description = this.Description;
            serializedCombinedField.LabelEntityId = this.LabelEntityId;
            serializedCombinedField.SchemeIndex = this.SchemeIndex;
            serializedCombinedField.EditorId = this.EditorId;
            serializedCombinedField.SchemeId = this.SchemeId;
            serializedCombinedField.IsUnique = IsUnique;
            serializedCombinedField.UniqueValue = UniqueValue;
            serializedCombinedField.LabelNumber = LabelNumber;
            serializedCombinedField.ColumnIndex = ColumnIndex;

            return serializedCombinedField;
    }

        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Reads in exactly the order Serialize writes: Value, Type, IsReadOnly, Description,
            // SchemeId, EditorId, SchemeIndex, LabelEntityId; any change must be made on both
            // sides or later fields and following records are misread.
            this.Value = reader.ReadString();
            this.Type = (CombinedFieldObjectType)reader.ReadInt32();
            this.IsReadOnly = reader.ReadBoolean();
            this.Description = reader.ReadString();
            this.SchemeId = reader.ReadGuid();
            this.EditorId = reader.ReadString();
            this.SchemeIndex = reader.ReadInt32();
            this.LabelEntityId = reader.ReadGuid();
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(this.Value);
            // Type is stored as its integer value and cast back on read.
            writer.Write((int)this.Type);
            writer.Write(this.IsReadOnly);
            // A null Description is written as an empty string, so after a round trip it comes
            // back empty rather than null.
            writer.Write(this.Description ?? string.Empty);
            writer.Write(this.SchemeId);
            writer.Write(this.EditorId);
            writer.Write(this.SchemeIndex);
            writer.Write(LabelEntityId);
        }
    }
}
