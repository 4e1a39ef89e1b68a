/*
 * Its only data member is a version number, and it moves to and from bytes through the inherited
 * SerializeToJson and DeserializeFromJson helpers.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
[MonitoringEngineServiceResult]
public class RunFileTransferOperationCommandResult : SerializedJsonObjectBase<RunFileTransferOperationCommandResult>
{
    public const string CommandResultTypeId = "RunFileTransferOperationCommandResultTypeId";

    public static RunFileTransferOperationCommandResult Create(string commandResultTypeId, byte[] commandResultsAsJsonBytes)
    {
        return DeserializeFromJson(commandResultsAsJsonBytes);
    }

    /// <summary>
    /// The parameterless constructor sets Version to 1, the only value this result carries.
    /// </summary>
    public RunFileTransferOperationCommandResult()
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
