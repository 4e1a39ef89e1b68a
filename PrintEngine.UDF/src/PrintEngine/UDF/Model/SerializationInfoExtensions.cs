using System;
using System.IO;
using System.Runtime.Serialization;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Stores an entity in a SerializationInfo (undo history) as its type ID and its UDF bytes.
    /// </summary>
    public static class SerializationInfoExtensions
    {
        public static void AddEntityBase(this SerializationInfo info, string name, EntityBase entity)
        {
            using (var stream = new MemoryStream())
            using (var writer = new UdfBinaryWriter(stream))
            {
                entity.Serialize(writer, new UdfSerializationContext());
                writer.Flush();
                info.AddValue(name + "_TypeId", entity.TypeId);
                info.AddValue(name, stream.ToArray());
            }
        }

        public static EntityBase GetEntityBase(this SerializationInfo info, string name)
        {
            Guid typeId;
            byte[] bytes;
            try
            {
                typeId = (Guid)info.GetValue(name + "_TypeId", typeof(Guid));
                bytes = (byte[])info.GetValue(name, typeof(byte[]));
            }
            catch (SerializationException)
            {
                // Nothing was stored under the name (the entity was null).
                return null;
            }
            var entity = EntityFactory.GetLabelObject(typeId);
            entity.Initialize();
            using (var reader = new UdfBinaryReader(new MemoryStream(bytes)))
            {
                var context = new UdfSerializationContext { UdfSchemaVersion = Design.CurrentUdfSchemaVersion };
                entity.Deserialize(reader, context);
            }
            return entity;
        }
    }
}
