/*
 * Describes a request to start watching a network device: a host name or address, an optional
 * port, a connection behavior, a private flag, a driver name, two property switches and a version.
 * The inherited SerializeToJson and DeserializeFromJson move it to and from bytes. An
 * OnDeserializing hook supplies defaults for the two switches before member values are read.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
public class StartMonitoringNetworkDeviceCommand : SerializedJsonObjectBase<StartMonitoringNetworkDeviceCommand>
{
    public const string CommandId = "StartMonitoringNetworkDeviceCommand";
    public const string CommandArgumentsTypeId = "StartMonitoringNetworkDeviceCommandTypeId";

    /// <summary>
    /// portNumber may be null to leave the port unset; every value is stored unchecked and Version
    /// is fixed at 1.
    /// </summary>
    public StartMonitoringNetworkDeviceCommand(
        string hostNameOrIpAddress, 
        int? portNumber, 
        ConnectionBehavior connectionBehavior, 
        bool privateConnection, 
        string driverName,
        bool subscribeAllProperties,
        bool getAllProperties
        )
    {
        Version = 1;
        HostnameOrIpAddress = hostNameOrIpAddress;
        PortNumber = portNumber;
        PrivateConnection = privateConnection;
        DriverName = driverName;
        this.ConnectionBehavior = connectionBehavior;
        SubscribeAllProperties = subscribeAllProperties;
        GetAllProperties = getAllProperties;
    }

    /// <summary>
    /// Runs before members are filled in, so a payload lacking SubscribeAllProperties and
    /// GetAllProperties yields true and false for them, while a payload that includes them
    /// overrides these defaults.
    /// </summary>
    [OnDeserializing]
    void OnDeserializing(StreamingContext context)
    {
        SubscribeAllProperties = true;
        GetAllProperties = false; 
    }


    [DataMember]
    public string HostnameOrIpAddress { get; private set; }

    [DataMember]
    public int? PortNumber { get; private set; }

    [DataMember]
    public bool PrivateConnection { get; private set; }

    [DataMember]
    public ConnectionBehavior ConnectionBehavior { get; private set; }

    [DataMember]
    public string DriverName { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    [DataMember]
    public bool SubscribeAllProperties { get; private set; }

    [DataMember]
    public bool GetAllProperties { get; private set; }

    public static StartMonitoringNetworkDeviceCommand Create(string commandTypeId, byte[] commandAsJsonBytes)
    {
        return DeserializeFromJson(commandAsJsonBytes);
    }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
