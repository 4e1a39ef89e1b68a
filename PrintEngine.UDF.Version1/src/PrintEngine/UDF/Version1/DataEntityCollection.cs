using System.Collections.Generic;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// The data entities (data items, table providers) held by a version-1 data entity. Each is written
    /// through ReferenceSerializer, so an entity held in several collections is written once.
    /// </summary>
    [System.Serializable]
    public class DataEntityCollection : List<IDataEntity>
    {
        /// <summary>A new collection holding the same entities.</summary>
        public DataEntityCollection Clone()
        {
            var clone = new DataEntityCollection();
            clone.AddRange(this);
            return clone;
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Count);
            var serializer = new ReferenceSerializer<IDataEntity>();
            foreach (var entity in this)
                serializer.Serialize(writer, context, entity);
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Clear();
            int count = reader.ReadInt32();
            var serializer = new ReferenceSerializer<IDataEntity>();
            for (int i = 0; i < count; i++)
            {
                IDataEntity entity = null;
                serializer.Deserialize(reader, context, ref entity);
                Add(entity);
            }
        }
    }
}
