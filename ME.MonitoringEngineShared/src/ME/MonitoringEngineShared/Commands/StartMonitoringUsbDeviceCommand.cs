/*
 * Asks the service to start monitoring one USB device, described by serial number, port, VID and
 * PID, a ConnectionBehavior, a driver name, two printer-kind flags and two property-fetch flags.
 * Serialize writes the command as JSON bytes and Create rebuilds it; during that rebuild,
 * OnDeserializing seeds defaults for the two property flags.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  [DataContract]
  public class StartMonitoringUsbDeviceCommand : SerializedJsonObjectBase<StartMonitoringUsbDeviceCommand>
  {
    public const string CommandId = "StartMonitoringUsbDeviceCommand";
    public const string CommandArgumentsTypeId = "StartMonitoringUsbDeviceCommandTypeId";

    public StartMonitoringUsbDeviceCommand(string serialNumber, string port, uint vid, uint pid, ConnectionBehavior connectionBehavior, string driverName, bool isPiclLitePrinter, bool isBcsUsbPrinter, bool subscribeAllProperties, bool getAllProperties)
    {
      this.Version = 1;
      this.SerialNumber = serialNumber;
      this.Port = port;
      this.VID = vid;
      this.PID = pid;
      this.ConnectionBehavior = connectionBehavior;
      this.DriverName = driverName;
      this.IsPiclLitePrinter = isPiclLitePrinter;
      this.IsBcsUsbPrinter = isBcsUsbPrinter;
      this.SubscribeAllProperties = subscribeAllProperties;
      this.GetAllProperties = getAllProperties;
    }

    /// <summary>
    /// A serializer that honours this callback calls it before filling members, so a payload
    /// lacking SubscribeAllProperties or GetAllProperties yields true and false for them; a payload
    /// that has them overwrites these defaults.
    /// </summary>
    [OnDeserializing]
    void OnDeserializing(StreamingContext context)
    {
      this.SubscribeAllProperties = true;
      this.GetAllProperties = false;
    }

    [DataMember]
    public string SerialNumber { get; private set; }

    [DataMember]
    public string Port { get; private set; }

    /// <summary>
    /// VID and PID are uint, so they cannot hold negative values.
    /// </summary>
    [DataMember]
    public uint VID { get; private set; }

    [DataMember]
    public uint PID { get; private set; }

    [DataMember]
    public ConnectionBehavior ConnectionBehavior { get; private set; }

    [DataMember]
    public string DriverName { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    [DataMember]
    public bool IsPiclLitePrinter { get; private set; }

    [DataMember]
    public bool IsBcsUsbPrinter { get; private set; }

    [DataMember]
    public bool SubscribeAllProperties { get; private set; }

    [DataMember]
    public bool GetAllProperties { get; private set; }

    public static StartMonitoringUsbDeviceCommand Create(string commandTypeId, byte[] commandAsJsonBytes)
    {
      return StartMonitoringUsbDeviceCommand.DeserializeFromJson(commandAsJsonBytes);
    }

    public byte[] Serialize()
    {
      return StartMonitoringUsbDeviceCommand.SerializeToJson(this);
    }
  }
}
