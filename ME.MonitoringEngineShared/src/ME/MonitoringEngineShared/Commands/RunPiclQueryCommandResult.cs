/*
 * Carries only a version as data, tagged with MonitoringEngineServiceResult, and converts through
 * the inherited SerializeToJson and DeserializeFromJson.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
[MonitoringEngineServiceResult]
public class RunPiclQueryCommandResult : SerializedJsonObjectBase<RunPiclQueryCommandResult>
{
    public const string CommandResultTypeId = "RunPiclQueryCommandResultTypeId";

    public static RunPiclQueryCommandResult Create(string commandResultTypeId, byte[] commandResultsAsJsonBytes)
    {
        return DeserializeFromJson(commandResultsAsJsonBytes);
    }

    /// <summary>
    /// Constructed instances always start at Version 1.
    /// </summary>
    public RunPiclQueryCommandResult()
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
