/*
 * Pairs a connection request identifier with response bytes and a version. It converts to bytes
 * through the inherited SerializeToJson, and Create turns bytes back into an instance through
 * DeserializeFromJson.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared;

[DataContract]
public class RunFileTransferOperationResponseEvent : SerializedJsonObjectBase<RunFileTransferOperationResponseEvent>
{
    public const string EventIdentifier = "RunFileTransferOperationResponseEvent";
    public const string EventIdentifierTypeId = "RunFileTransferOperationResponseEventTypeId";

    /// <summary>
    /// Sets Version to 1 and stores both arguments unchecked; the byte array is held by reference,
    /// not copied, so later changes by the caller show through.
    /// </summary>
    public RunFileTransferOperationResponseEvent(ConnectionIdentifier connectionRequestId, byte[] piclResponseAsBytes)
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

    public static RunFileTransferOperationResponseEvent Create(string eventTypeId, byte[] eventAsJsonBytes)
    {
        return DeserializeFromJson(eventAsJsonBytes);
    }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
