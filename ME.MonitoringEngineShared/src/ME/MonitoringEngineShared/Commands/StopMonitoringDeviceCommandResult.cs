/*
 * Holds nothing but a version number and moves to and from bytes through the inherited
 * SerializeToJson and DeserializeFromJson helpers.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
[MonitoringEngineServiceResult]
public class StopMonitoringDeviceCommandResult : SerializedJsonObjectBase<StopMonitoringDeviceCommandResult>
{
    public const string CommandResultTypeId = "StopMonitoringDeviceCommandResultTypeId";

    public static StopMonitoringDeviceCommandResult Create(string commandResultTypeId, byte[] commandResultsAsJsonBytes)
    {
        return DeserializeFromJson(commandResultsAsJsonBytes);
    }

    /// <summary>
    /// The parameterless constructor stamps Version 1 as the only value.
    /// </summary>
    public StopMonitoringDeviceCommandResult()
    {
        Version = 1;
    }

    [DataMember]
    public int Version { get; private set; }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
