/*
 * Carries the service's reply to a connect request: the AppDomainClientIdentifier given to the
 * client, plus a contract Version. Serialize turns an instance into JSON bytes and Create rebuilds
 * one from such bytes, both through the static helpers of SerializedJsonObjectBase.
 */
using System;
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  /// <summary>
  /// The Connect of to the Monitoring Engine Service Result.  This pairs the
  /// client application with the Monitoring Engine service AppDomain.
  /// </summary>
  [DataContract]
  [MonitoringEngineServiceResult]
  public class ConnectToMonitoringEngineServiceCommandResult : SerializedJsonObjectBase<ConnectToMonitoringEngineServiceCommandResult>
  {
    public const string CommandResultTypeId = "ConnectToMonitoringEngineServiceCommandResultTypeId";

    public ConnectToMonitoringEngineServiceCommandResult(AppDomainClientIdentifier appDomainClientId)
    {
      // Version starts at 1 for constructed instances; a deserialized instance takes the Version
      // found in its payload.
      this.Version = 1;
      this.AppDomainClientId = appDomainClientId;
    }

    [DataMember]
    public AppDomainClientIdentifier AppDomainClientId { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    public static ConnectToMonitoringEngineServiceCommandResult Create(string commandResultTypeId, byte[] commandResultAsJsonBytes)
    {
      return ConnectToMonitoringEngineServiceCommandResult.DeserializeFromJson(commandResultAsJsonBytes);
    }

    public byte[] Serialize()
    {
      return ConnectToMonitoringEngineServiceCommandResult.SerializeToJson(this);
    }
  }
}
