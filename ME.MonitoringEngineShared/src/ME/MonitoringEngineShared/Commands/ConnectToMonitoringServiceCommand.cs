/*
 * Carries a request to connect to the monitoring service, naming the application and the
 * connection, with Version 1 when constructed. Serialize writes it as JSON bytes and Create
 * rebuilds it from them through the base class. CommandId and CommandArgumentsTypeId are const, so
 * their text is compiled into every assembly that uses them.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  [DataContract]
  public class ConnectToMonitoringServiceCommand : SerializedJsonObjectBase<ConnectToMonitoringServiceCommand>
  {
    public const string CommandId = "ConnectToMonitoringServiceCommand";
    public const string CommandArgumentsTypeId = "ConnectToMonitoringServiceCommandTypeId";

    public static ConnectToMonitoringServiceCommand Create(string commandTypeId, byte[] commandAsJsonBytes)
    {
      return ConnectToMonitoringServiceCommand.DeserializeFromJson(commandAsJsonBytes);
    }

    public ConnectToMonitoringServiceCommand(string appName, string connectionName)
    {
      this.Version = 1;
      this.AppName = appName;
      this.ConnectionName = connectionName;
    }

    [DataMember] public int Version { get; private set; }

    [DataMember] public string AppName { get; private set; }

    [DataMember] public string ConnectionName { get; private set; }

    public byte[] Serialize()
    {
      return ConnectToMonitoringServiceCommand.SerializeToJson(this);
    }
  }
}
