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
  [MonitoringEngineServiceResult]
  public class QueryCollectedDeviceRecordsCommandResult : SerializedJsonObjectBase<QueryCollectedDeviceRecordsCommandResult>
  {
    /// <summary>
    /// Result type id that readers switch on. It must not match any other CommandResultTypeId.
    /// </summary>
    public const string CommandResultTypeId = "QueryCollectedDeviceRecordsCommandResultTypeId";

    /// <summary>
    /// SerialNumber and DriverName describe the device. Each CollectedDeviceRecords entry carries
    /// its own connection id.
    /// </summary>
    public QueryCollectedDeviceRecordsCommandResult(string serialNumber, string driverName, CollectedDeviceRecords[] collectedDeviceRecordsArray)
    {
      this.Version = 1;
      this.SerialNumber = serialNumber;
      this.DriverName = driverName;
      this.CollectedDeviceRecordsArray = collectedDeviceRecordsArray;
    }

    /// <summary>
    /// Contains the Collected Device Records that were retrieved from the 
    /// monitored device.
    /// </summary>
    [DataMember]
    public CollectedDeviceRecords[] CollectedDeviceRecordsArray { get; private set; }

    /// <summary>
    /// Contains the serial number of the monitored device.
    /// </summary>
    [DataMember]
    public string SerialNumber { get; private set; }

    /// <summary>
    /// Contains the name of the Driver for the monitored device.
    /// </summary>
    [DataMember]
    public string DriverName { get; private set; }

    /// <summary>
    /// Obtain the Version of the result.
    /// </summary>
    [DataMember]
    public int Version { get; private set; }

    /// <summary>
    /// The type id is ignored. A deserialized result keeps the Version from its JSON.
    /// </summary>
    public static QueryCollectedDeviceRecordsCommandResult Create(string commandResultTypeId, byte[] commandResultAsJsonBytes)
    {
      return QueryCollectedDeviceRecordsCommandResult.DeserializeFromJson(commandResultAsJsonBytes);
    }

    /// <summary>
    /// Nested records serialize through their own DataMember attributes. A member added without the
    /// attribute is silently dropped.
    /// </summary>
    public byte[] Serialize()
    {
      return QueryCollectedDeviceRecordsCommandResult.SerializeToJson(this);
    }
  }
}
