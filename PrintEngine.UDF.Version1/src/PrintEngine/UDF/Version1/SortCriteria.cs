using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.Version1 {
    /// <summary>
    /// Defines the structure of a column sort.
    /// </summary>
    [Serializable]
    public class SortCriteria : ICloneable, IUdfSerializable {
        /// <summary>
        /// Column name to sort by
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// Sort order to use for the column
        /// </summary>
        public FieldSortOrder SortOrder { get; set; }

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public SortCriteria() {
            Field = string.Empty;
            SortOrder = FieldSortOrder.Ascending;
        }

        /// <summary>
        /// clones the object.
        /// </summary>
        /// <returns>Cloned instance of the item</returns>
        public object Clone() {
            SortCriteria sortCriteriaCopy = new SortCriteria();
            // A null Field leaves the constructor's string.Empty in the copy.
            if (Field != null)
                sortCriteriaCopy.Field = (string)Field.Clone();
            sortCriteriaCopy.SortOrder = SortOrder;
            return sortCriteriaCopy;
        }
    
        #region  IUdfSerializable implementation

        /// <summary>
        /// Deserialize the item.
        /// </summary>
        /// <param name="reader">Serialization store reader.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context) {
            // Both context-based overloads stack the item on the context before touching any
            // field, which keeps the read and write sides paired.
            context.Stack(this);
            Field = reader.ReadString();
            SortOrder = (FieldSortOrder)reader.ReadInt32();
        }

        /// <summary>
        /// Serialize the item
        /// </summary>
        /// <param name="writer">Serialization store writer.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context) {
            context.Stack(this);
            // A null Field is written as an empty string, so a round trip gives string.Empty and
            // never null.
            if (Field == null) {
                writer.Write(string.Empty);
            } else {
                writer.Write(Field);
            }
            writer.Write((int)SortOrder);
        }

        /// <summary>
        /// Serialize entity to store.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="context">Context</param>
        public void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext context) {
            if (Field == null) {
                writer.Write(string.Empty);
            }
            else {
                writer.Write(Field);
            }
            // The store format writes SortOrder as a single byte, while the context format writes
            // an Int32. The two layouts are therefore not interchangeable, and enum values must
            // fit in a byte here.
            writer.Write((byte)SortOrder);
        }
        #endregion

    }
}
