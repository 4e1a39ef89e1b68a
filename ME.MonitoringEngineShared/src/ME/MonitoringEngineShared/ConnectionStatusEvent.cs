/*
 * Defines the JSON-serialisable connection status event, carrying the affected connection and the
 * client app domain id, plus the id and type id strings that ApplicationNotificationManager
 * matches before decoding it.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared
{
    [DataContract]
    public class ConnectionStatusEvent : SerializedJsonObjectBase<ConnectionStatusEvent>
    {
        public const string EventIdentifier = "ConnectionStatusEvent";
        public const string EventIdentifierTypeId = "ConnectionStatusEventTypeId";

        public ConnectionStatusEvent(AppDomainClientIdentifier appDomainClientId, ConnectionIdentifier connectionId)
        {
            // Only constructed instances get version 1 here; deserialised ones take whatever
            // version the JSON holds.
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
        /// The type id argument is not used; the bytes are always read as this type.
        /// </summary>
        public static ConnectionStatusEvent Create(string eventTypeId, byte[] eventAsJsonBytes)
        {
            return SerializedJsonObjectBase<ConnectionStatusEvent>.DeserializeFromJson(eventAsJsonBytes);
        }

        public byte[] Serialize()
        {
            return SerializedJsonObjectBase<ConnectionStatusEvent>.SerializeToJson(this);
        }
    }
}
