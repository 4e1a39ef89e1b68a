using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  /// <summary>
  /// Command to obtain the state of a currently monitoring device.
  /// </summary>
  [DataContract]
  public class QueryConnectionStatusCommand : SerializedJsonObjectBase<QueryConnectionStatusCommand>
  {
    /// <summary>
    /// Both ids are matched by string. Changing either one breaks peers that still use the old
    /// text.
    /// </summary>
    public const string CommandId = "QueryConnectionStatusCommand";
    public const string CommandArgumentsTypeId = "QueryConnectionStatusCommandTypeId";

    /// <summary>
    /// Construct a new QueryConnectionStatusCommand in which the connection ID is
    /// provided.
    /// </summary>
    public QueryConnectionStatusCommand(ConnectionIdentifier connectionId)
    {
      // A deserialized instance gets its Version from the JSON, not from this line.
      this.Version = 1;
      this.ConnectionId = connectionId;
    }

    [DataMember]
    public ConnectionIdentifier ConnectionId { get; private set; }

    /// <summary>
    /// Obtain the Version of the command.
    /// </summary>
    [DataMember]
    public int Version { get; private set; }

    /// <summary>
    /// The first argument is unused. The result comes from the byte payload only.
    /// </summary>
    public static QueryConnectionStatusCommand Create(string commandResultTypeId, byte[] commandResultAsJsonBytes)
    {
      return QueryConnectionStatusCommand.DeserializeFromJson(commandResultAsJsonBytes);
    }

    /// <summary>
    /// Round-trips through Create. ConnectionId must itself be serializable.
    /// </summary>
    public byte[] Serialize()
    {
      return QueryConnectionStatusCommand.SerializeToJson(this);
    }
  }
}
