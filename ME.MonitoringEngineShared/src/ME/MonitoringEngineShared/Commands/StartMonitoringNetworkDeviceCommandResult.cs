/*
 * Carries a connection request identifier and a version as its data members, tagged with
 * MonitoringEngineServiceResult. It converts to bytes through the inherited SerializeToJson, and
 * Create rebuilds it through DeserializeFromJson.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
[MonitoringEngineServiceResult]
public class StartMonitoringNetworkDeviceCommandResult : SerializedJsonObjectBase<StartMonitoringNetworkDeviceCommandResult>
{
    public const string CommandResultId = "StartMonitoringNetworkDeviceCommandResult";
    public const string CommandResultTypeId = "StartMonitoringNetworkDeviceCommandResultTypeId";

    /// <summary>
    /// Stores the identifier without a null check and stamps Version 1.
    /// </summary>
    public StartMonitoringNetworkDeviceCommandResult(ConnectionIdentifier connectionRequestId)
    {
        Version = 1;
        ConnectionRequestId = connectionRequestId;
    }

    [DataMember]
    public ConnectionIdentifier ConnectionRequestId { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    public static StartMonitoringNetworkDeviceCommandResult Create(string commandResultTypeId, byte[] commandResultAsJsonBytes)
    {
        return DeserializeFromJson(commandResultAsJsonBytes);
    }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
