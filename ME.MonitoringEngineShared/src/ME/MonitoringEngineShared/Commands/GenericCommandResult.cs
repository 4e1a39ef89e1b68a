/*
 * Carries an outcome report made of an error list, a warning, an info text and a version, and is
 * tagged with MonitoringEngineServiceResult. Serialize hands the instance to the inherited
 * SerializeToJson, and Create rebuilds one from bytes through DeserializeFromJson; only members
 * marked DataMember take part.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
[MonitoringEngineServiceResult]
public class GenericCommandResult : SerializedJsonObjectBase<GenericCommandResult>
{
    public const string CommandResultTypeId = "GenericCommandResultTypeId";
        
    /// <summary>
    /// With all defaults, Errors and Warning stay null while Info is an empty string, and Version
    /// is always stamped 1.
    /// </summary>
    public GenericCommandResult(string[] errors = null, string warning = null, string info = "")
    {
        Version = 1;
        Errors = errors;
        Warning = warning;
        Info = info;
    }

    [DataMember]
    public string[] Errors { get;private set; }

    [DataMember]
    public string Warning { get;private set; }

    [DataMember]
    public string Info { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    public static GenericCommandResult Create(string commandResultTypeId, byte[] commandResultAsJsonBytes)
    {
        return DeserializeFromJson(commandResultAsJsonBytes);
    }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
