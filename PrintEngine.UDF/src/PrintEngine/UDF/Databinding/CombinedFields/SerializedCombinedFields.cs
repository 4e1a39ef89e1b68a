/*
 * Ordered collection of combined fields that can be deep-copied and written to or read from the
 * binary stream as a count followed by each field in order.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PrintEngine.UDF.Databinding.CombinedFields
{
    [Serializable]
    public class SerializedCombinedFields : Collection<SerializedCombinedField>, ICloneable, IUdfSerializable
    {
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public virtual SerializedCombinedFields Clone()
        {
            var serializedCollection = new SerializedCombinedFields();
            // Each field is cloned, so editing the copy's fields leaves the originals unchanged.
            foreach (var field in this)
                serializedCollection.Add(field.Clone());
            return serializedCollection;
        }

        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Clearing first makes reading replace existing contents instead of appending to them.
            this.Clear();
            // Count prefix written by Serialize; a zero count leaves the collection empty.
            var dataCount = reader.ReadInt32();
            for (var i = 0; i < dataCount; i++)
            {
                var field = new SerializedCombinedField();
                field.Deserialize(reader, context);
                this.Add(field);
            }

        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(this.Count);

            foreach (SerializedCombinedField item in this)
            {
                item.Serialize(writer, context);
            }
        }

    }
}
