/*
 * Wraps one typed block of application data in a UDF file: an ID, a type string and a
 * length-prefixed payload. A static registry maps IDs to factories, so CreateInstance can build
 * the subclass that understands a given payload. Deserialize then fills that instance and hands
 * the payload to InitializeFromStream, and Serialize obtains it again through SaveToStream. For an
 * ID with no factory, the plain class keeps the payload it read and writes it back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PrintEngine.UDF
{
    [Serializable]
    public class ApplicationData : IUdfSerializable
    {
        /// <summary>
        /// Shared across threads; both the register and create methods lock on it.
        /// </summary>
        private static IDictionary<Guid, ApplicationDataFactory> factories = new Dictionary<Guid, ApplicationDataFactory>();
        protected ApplicationData(Guid id)
        {
            ID = id;
        }

        public Guid ID { get; private set; }

        public string TypeInformation { get; set; }

        private MemoryStream DataStream { get; set; }

        public static void RegisterApplicationDataFactory(ApplicationDataFactory factory)
        {
            lock (factories)
            {
                // Registering a second factory for the same DataId replaces the first.
                if (factories.ContainsKey(factory.DataId))
                {
                    factories[factory.DataId] = factory;
                }
                else
                {
                    factories.Add(factory.DataId, factory);
                }
            }
        }

        public static ApplicationData CreateInstance(Guid applicationDataId)
        {
            lock (factories)
            {
                ApplicationDataFactory factory;

                if (factories.TryGetValue(applicationDataId, out factory))
                {
                    return factory.Create();
                }
                else
                {
                    return new ApplicationData(applicationDataId);
                }
            }
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Overwrites the ID passed to the constructor with the stored one.
            ID = reader.ReadGuid();
            TypeInformation = reader.ReadString();

            long length = reader.ReadInt64();

            if (DataStream != null)
                DataStream.Dispose();

            DataStream = null;

            // A length of 0 means nothing more is read, InitializeFromStream is not called, and
            // DataStream stays null.
            if (length > 0)
            {
                DataStream = reader.ReadMemoryStream();
                DataStream.Seek(0, SeekOrigin.Begin);

                this.InitializeFromStream(DataStream, context);
            }
        }

        public  void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(ID);
            writer.Write(TypeInformation);

            if (DataStream == null)
            {
                DataStream = new MemoryStream();
            }

            // The stream is reused and rewound; when SaveToStream is overridden the stream is cut to what
            // it wrote, otherwise the payload read earlier is kept as it is.
            DataStream.Seek(0, SeekOrigin.Begin);
            this.SaveToStream(DataStream, context);

            // Looks up which class declared the SaveToStream that the runtime type uses. Example:
            // a 100-byte payload was read and an override writes 40 bytes, so Position is 40 and
            // the length is cut to 40, dropping 60 stale bytes. The base method writes nothing, so
            // in that case all 100 bytes are kept.
            if (GetType().GetMethod("SaveToStream", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Stream), typeof(UdfSerializationContext) }, null).DeclaringType != typeof(ApplicationData))
                DataStream.SetLength(DataStream.Position);

            long length = DataStream.Length;

            writer.Write(length);

            if (length > 0)
            {
                DataStream.Seek(0, SeekOrigin.Begin);
                writer.Write(DataStream);
            }
        }

        protected virtual void InitializeFromStream(Stream stream, UdfSerializationContext context) { }

        protected virtual void SaveToStream(Stream stream, UdfSerializationContext context) { }
    }
}
