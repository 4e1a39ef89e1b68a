using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  /// <summary>
  /// Attempt to retrieve the status of a monitored device by querying its 
  /// collection of device records.  A device record captures the device
  /// information to protect the application from direct foreign out-of-proc
  /// communications and to help protect it from any major out-of-proc comms
  /// changes.
  /// </summary>
  [DataContract]
  public class QueryCollectedDeviceRecordsCommand : SerializedJsonObjectBase<QueryCollectedDeviceRecordsCommand>
  {
    /// <summary>
    /// Matched as plain strings by whoever dispatches commands. Keep them stable.
    /// </summary>
    public const string CommandId = "QueryCollectedDeviceRecordsCommand";
    public const string CommandArgumentsTypeId = "QueryCollectedDeviceRecordsCommandTypeId";

    /// <summary>
    /// The type id is unused. An instance built here gets its members from the JSON alone, not from
    /// the constructor.
    /// </summary>
    public static QueryCollectedDeviceRecordsCommand Create(string commandTypeId, byte[] commandInstanceAsJsonBytes)
    {
      return QueryCollectedDeviceRecordsCommand.DeserializeFromJson(commandInstanceAsJsonBytes);
    }

    /// <summary>
    /// Construct a new QueryCollectedDeviceRecordsCommand in which the connection ID is
    /// provided.
    /// </summary>
    public QueryCollectedDeviceRecordsCommand(ConnectionIdentifier connectionId)
    {
      // Version 1 applies only to instances built in code.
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
    /// Pairs with Create. The same DataMember names must exist on both ends.
    /// </summary>
    public byte[] Serialize()
    {
      return QueryCollectedDeviceRecordsCommand.SerializeToJson(this);
    }
  }
}
