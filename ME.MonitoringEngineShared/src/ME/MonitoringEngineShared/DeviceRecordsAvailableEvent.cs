/*
 * Event payload naming an app-domain client and a connection, written to and read from JSON
 * through SerializedJsonObjectBase, with Version set to 1 by the constructor.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared
{
    [DataContract]
    public class DeviceRecordsAvailableEvent : SerializedJsonObjectBase<DeviceRecordsAvailableEvent>
    {
        public const string EventIdentifier = "DeviceRecordsAvailableEvent";

        public const string EventIdentifierTypeId = "DeviceRecordsAvailableEventTypeId";

        public DeviceRecordsAvailableEvent(AppDomainClientIdentifier appDomainClientId, ConnectionIdentifier connectionId)
        {
            Version = 1;
            AppDomainClientId = appDomainClientId;
            ConnectionId = connectionId;
        }

        [DataMember]
        public ConnectionIdentifier ConnectionId { get; private set; }

        [DataMember]
        public AppDomainClientIdentifier AppDomainClientId { get; private set; }

        [DataMember]
        public int Version { get; private set; }

        /// <summary>
        /// Takes the same type id and JSON bytes pair as the other Create methods here, but ignores
        /// the type id and only deserializes the bytes.
        /// </summary>
        public static DeviceRecordsAvailableEvent Create(string eventTypeId, byte[] eventAsJsonBytes)
        {
            return DeviceRecordsAvailableEvent.DeserializeFromJson(eventAsJsonBytes);
        }

        public byte[] Serialize()
        {
            return SerializeToJson(this);
        }
    }
}
