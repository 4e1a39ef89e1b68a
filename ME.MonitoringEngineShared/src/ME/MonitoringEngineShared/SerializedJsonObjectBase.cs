/*
 * Gives each derived type static JSON serialisation and deserialisation through one
 * DataContractJsonSerializer per closed type T, built when the type is initialised and reused by
 * every call.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ME.MonitoringEngineShared
{
    [DataContract]
    public class SerializedJsonObjectBase<T>
    {
        [IgnoreDataMember]
        static readonly DataContractJsonSerializer _dataContractJsonSerializer = new DataContractJsonSerializer(typeof(T));

        /// <summary>
        /// The knownTypes argument is not used; this always returns the shared serializer for T.
        /// </summary>
        private static DataContractJsonSerializer GetJsonDataContractSerializer(System.Type[] knownTypes = null)
        {
            return _dataContractJsonSerializer;
        }

        protected static T DeserializeFromJson(byte[] instanceAsUtf8Json)
        {
            using (var ms = new MemoryStream(instanceAsUtf8Json))
            {
                // The cast throws if the JSON does not describe a T.
                return (T)GetJsonDataContractSerializer().ReadObject(ms);
            }
        }

        public static byte[] SerializeToJson(T instance)
        {
            using (var ms = new MemoryStream())
            {
                GetJsonDataContractSerializer().WriteObject(ms, instance);
                ms.Flush();
                // ToArray returns every byte written, whatever the stream's position.
                return ms.ToArray();
            }
        }
    }
}
