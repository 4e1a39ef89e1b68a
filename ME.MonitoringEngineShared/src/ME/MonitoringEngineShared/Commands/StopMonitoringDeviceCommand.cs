/*
 * Names a connection request identifier together with a version. It is serialized through the
 * inherited SerializeToJson and rebuilt by Create through DeserializeFromJson.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
public class StopMonitoringDeviceCommand : SerializedJsonObjectBase<StopMonitoringDeviceCommand>
{
    public const string CommandId = "StopMonitoringDeviceCommand";
    public const string CommandArgumentsTypeId = "StopMonitoringDeviceCommandTypeId";

    public static StopMonitoringDeviceCommand Create(string commandTypeId, byte[] commandAsJsonBytes)
    {
        return DeserializeFromJson(commandAsJsonBytes);
    }

    /// <summary>
    /// The identifier is stored as given, without a null check; Version is always 1 on
    /// construction.
    /// </summary>
    public StopMonitoringDeviceCommand(ConnectionIdentifier connectionRequestId)
    {
        Version = 1;
        ConnectionRequestId = connectionRequestId;
    }

    [DataMember]
    public ConnectionIdentifier ConnectionRequestId { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
