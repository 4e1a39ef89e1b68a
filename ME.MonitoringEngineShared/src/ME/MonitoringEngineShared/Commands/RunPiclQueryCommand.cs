/*
 * Bundles two connection identifiers and raw query bytes with a version. Serialize passes the
 * instance to the inherited SerializeToJson, and the static Create turns bytes back into an
 * instance through DeserializeFromJson.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
public class RunPiclQueryCommand : SerializedJsonObjectBase<RunPiclQueryCommand>
{
    public const string CommandId = "RunPiclQueryCommand";
    public const string CommandArgumentsTypeId = "RunPiclQueryCommandTypeId";

    public static RunPiclQueryCommand Create(string commandTypeId, byte[] commandAsJsonBytes)
    {
        return DeserializeFromJson(commandAsJsonBytes);
    }

    /// <summary>
    /// Nothing is validated: null identifiers or a null byte array are stored as is, and the array
    /// reference is shared with the caller.
    /// </summary>
    public RunPiclQueryCommand(ConnectionIdentifier connectionId, ConnectionIdentifier connectionRequestId, byte[] piclQueryAsBytes)
    {
        Version = 1;
        ConnectionId = connectionId;
        ConnectionRequestId = connectionRequestId;
        PiclQueryAsBytes = piclQueryAsBytes;
    }

    [DataMember]
    public ConnectionIdentifier ConnectionId { get; private set; }

    [DataMember]
    public ConnectionIdentifier ConnectionRequestId { get; private set; }

    [DataMember]
    public byte[] PiclQueryAsBytes { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
