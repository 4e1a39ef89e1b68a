using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  /// <summary>
  /// Connection status provides details concerning a current connection state
  /// in which it is informing the caller to its current state. 
  /// </summary>
  [DataContract]
  public class ConnectionStatus
  {
    /// <summary>
    /// All instance creation must be through a designated constructor.
    /// </summary>
    public ConnectionStatus(ConnectionIdentifier connectionRequestId, bool isConnected, bool isConnecting, bool isSlowConnection, string[] errors)
    {
      this.Version = 1;
      this.ConnectionRequestId = connectionRequestId;
      this.IsConnected = isConnected;
      this.IsConnecting = isConnecting;
      this.IsSlowConnection = isSlowConnection;
      // Stored as given. Null is kept, and callers must handle both a null and an empty Errors
      // array.
      this.Errors = errors;
    }

    /// <summary>
    /// Obtain the Request Identifier 
    /// </summary>
    [DataMember]
    public ConnectionIdentifier ConnectionRequestId { get; private set; }

    /// <summary>
    /// IsConnected, IsConnecting and IsSlowConnection are independent flags. Nothing here stops
    /// more than one being true.
    /// </summary>
    [DataMember]
    public bool IsConnected { get; private set; }

    [DataMember]
    public bool IsConnecting { get; private set; }

    [DataMember]
    public bool IsSlowConnection { get; private set; }

    /// <summary>
    /// An array of errors, if any
    /// </summary>
    [DataMember]
    public string[] Errors { get; private set; }

    /// <summary>
    /// Version of the connection state
    /// </summary>
    [DataMember]
    public int Version { get; private set; }
  }

  /// <summary>
  /// Provides the same information to the ConnectionStatusCommand response
  /// including a collection of failures that occurred while starting monitoring
  /// (if any).  The command caller may query the connection by its connection
  /// identifier.
  /// </summary>
  [DataContract]
  [MonitoringEngineServiceResult]
  public class QueryConnectionStatusCommandDefaultResult : SerializedJsonObjectBase<QueryConnectionStatusCommandDefaultResult>
  {
    /// <summary>
    /// Type id that identifies this result on the wire. It must stay distinct from the other result
    /// ids.
    /// </summary>
    public const string CommandResultTypeId = "QueryConnectionStatusCommandDefaultResultTypeId";

    /// <summary>
    /// Takes an array because one query may report several connections. The array is stored as
    /// given, with no copy and no null check.
    /// </summary>
    public QueryConnectionStatusCommandDefaultResult(ConnectionStatus[] connectionStatusArray)
    {
      this.Version = 1;
      this.ConnectionStatusArray = connectionStatusArray;
    }

    [DataMember]
    public ConnectionStatus[] ConnectionStatusArray { get; private set; }

    /// <summary>
    /// Obtain the Version of the result.
    /// </summary>
    [DataMember]
    public int Version { get; private set; }

    /// <summary>
    /// The type id is ignored. Deserialization uses only the bytes.
    /// </summary>
    public static QueryConnectionStatusCommandDefaultResult Create(string commandResultTypeId, byte[] commandResultAsJsonBytes)
    {
      return QueryConnectionStatusCommandDefaultResult.DeserializeFromJson(commandResultAsJsonBytes);
    }

    /// <summary>
    /// The output includes every ConnectionStatus element. A null element is written as JSON null.
    /// </summary>
    public byte[] Serialize()
    {
      return QueryConnectionStatusCommandDefaultResult.SerializeToJson(this);
    }
  }
}
