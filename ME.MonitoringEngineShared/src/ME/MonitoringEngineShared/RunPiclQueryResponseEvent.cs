/*
 * Bundles response bytes, a connection request identifier and a version. Serialize uses the
 * inherited SerializeToJson, and the static Create rebuilds an instance through
 * DeserializeFromJson.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared;

[DataContract]
public class RunPiclQueryResponseEvent : SerializedJsonObjectBase<RunPiclQueryResponseEvent>
{
    public const string EventIdentifier = "RunPiclQueryResponseEvent";
    public const string EventIdentifierTypeId = "RunPiclQueryResponseEventTypeId";

    /// <summary>
    /// Nothing is validated: a null identifier or array is kept as is, and the array reference is
    /// shared with the caller; Version is always 1.
    /// </summary>
    public RunPiclQueryResponseEvent(ConnectionIdentifier connectionRequestId, byte[] piclResponseAsBytes)
    {
        Version = 1;
        PiclResponseAsBytes = piclResponseAsBytes;
        ConnectionRequestId = connectionRequestId;
    }

    [DataMember]
    public int Version { get; private set; }

    [DataMember]
    public byte[] PiclResponseAsBytes { get; private set; }

    [DataMember]
    public ConnectionIdentifier ConnectionRequestId { get; private set; }

    public static RunPiclQueryResponseEvent Create(string eventTypeId, byte[] eventAsJsonBytes)
    {
        return DeserializeFromJson(eventAsJsonBytes);
    }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
