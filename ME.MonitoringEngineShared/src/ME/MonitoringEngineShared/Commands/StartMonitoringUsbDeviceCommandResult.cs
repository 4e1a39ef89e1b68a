using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  /// <summary>
  /// Attempt to start monitoring a USB device.  Once this command is processed
  /// the PICL component subscriptions for the specified device have been
  /// started.  
  /// </summary>
  [DataContract]
  [MonitoringEngineServiceResult]
  public class StartMonitoringUsbDeviceCommandResult : SerializedJsonObjectBase<StartMonitoringUsbDeviceCommandResult>
  {
    /// <summary>
    /// Result type id that lets a reader pick this class before deserializing. It must not collide
    /// with other result ids.
    /// </summary>
    public const string CommandResultTypeId = "StartMonitoringUsbDeviceCommandResultTypeId";


    /// <summary>
    /// Version is fixed at 1 here. An incoming message keeps whatever Version it carried.
    /// </summary>
    public StartMonitoringUsbDeviceCommandResult(ConnectionIdentifier connectionRequestId)
    {
      this.Version = 1;
      this.ConnectionRequestId = connectionRequestId;
    }

    /// <summary>
    /// Obtain the Request Identifier which will be used to reference this 
    /// connection request in any further commands
    /// </summary>
    [DataMember]
    public ConnectionIdentifier ConnectionRequestId { get; private set; }

    /// <summary>
    /// Obtain the Version of the result.
    /// </summary>
    [DataMember]
    public int Version { get; private set; }

    /// <summary>
    /// Only the JSON bytes are used. The type id is accepted so all Create methods share one
    /// signature.
    /// </summary>
    public static StartMonitoringUsbDeviceCommandResult Create(string commandResultTypeId, byte[] commandResultAsJsonBytes)
    {
      return StartMonitoringUsbDeviceCommandResult.DeserializeFromJson(commandResultAsJsonBytes);
    }

    /// <summary>
    /// Produces the JSON form that Create reads back. Member names must match on both sides.
    /// </summary>
    public byte[] Serialize()
    {
      return StartMonitoringUsbDeviceCommandResult.SerializeToJson(this);
    }
  }
}
