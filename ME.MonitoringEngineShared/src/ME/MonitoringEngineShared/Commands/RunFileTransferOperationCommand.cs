/*
 * Packs a connection identifier, a connection request identifier and raw query bytes with a
 * version for transport. Serialize hands the instance to the inherited SerializeToJson, and Create
 * rebuilds one from bytes through DeserializeFromJson.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
public class RunFileTransferOperationCommand : SerializedJsonObjectBase<RunFileTransferOperationCommand>
{
    public const string CommandId = "RunFileTransferOperationCommand";
    public const string CommandArgumentsTypeId = "RunFileTransferOperationCommandTypeId";

    public static RunFileTransferOperationCommand Create(string commandTypeId, byte[] commandAsJsonBytes)
    {
        return DeserializeFromJson(commandAsJsonBytes);
    }

    /// <summary>
    /// Stores the arguments as given with no null checks and stamps Version 1; the byte array is
    /// kept by reference, so later changes by the caller show through.
    /// </summary>
    public RunFileTransferOperationCommand(ConnectionIdentifier connectionId, ConnectionIdentifier connectionRequestId, byte[] piclQueryAsBytes)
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
