/*
 * Requests disconnection of one client, named by the same AppDomainClientIdentifier type that
 * ConnectToMonitoringEngineServiceCommandResult carries. Serialize writes it as JSON bytes and
 * Create reads it back through the base class helpers.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  [DataContract]
  public class DisconnectFromMonitoringServiceCommand : SerializedJsonObjectBase<DisconnectFromMonitoringServiceCommand>
  {
    public const string CommandId = "DisconnectFromMonitoringServiceCommand";
    public const string CommandArgumentsTypeId = "DisconnectFromMonitoringServiceCommandTypeId";

    public static DisconnectFromMonitoringServiceCommand Create(string commandTypeId, byte[] commandAsJsonBytes)
    {
      return DisconnectFromMonitoringServiceCommand.DeserializeFromJson(commandAsJsonBytes);
    }

    public DisconnectFromMonitoringServiceCommand(AppDomainClientIdentifier appDomainClientIdentifier)
    {
      this.Version = 1;
      this.AppDomainClientIdentifier = appDomainClientIdentifier;
    }

    [DataMember] public int Version { get; private set; }

    /// <summary>
    /// The private setter keeps the value fixed for callers, while DataMember still lets the
    /// serializer fill it.
    /// </summary>
    [DataMember] public AppDomainClientIdentifier AppDomainClientIdentifier { get; private set; }

    public byte[] Serialize()
    {
      return DisconnectFromMonitoringServiceCommand.SerializeToJson(this);
    }
  }
}
