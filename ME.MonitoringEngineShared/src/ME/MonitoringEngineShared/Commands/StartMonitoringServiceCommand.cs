using System;
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  /// <summary>
  /// Attempt to start the monitoring service.  This will create and start
  /// initializing the AppDomain on the other side and obtain the other side
  /// version.  The Command Result reports the monitoring engine version.  
  /// </summary>
  [DataContract]
  public class StartMonitoringServiceCommand : SerializedJsonObjectBase<StartMonitoringServiceCommand>
  {
    /// <summary>
    /// The dispatch key for this command, compared as text.
    /// </summary>
    public const string CommandId = "StartMonitoringServiceCommand";
    public const string CommandArgumentsTypeId = "StartMonitoringServiceCommandTypeId";

    /// <summary>
    /// ClientAppDomainsVersion is the sender's version. Version is the message format and is always
    /// 1 here.
    /// </summary>
    public StartMonitoringServiceCommand(int clientAppDomainsVersion, string logsPath)
    {
      this.ClientAppDomainsVersion = clientAppDomainsVersion;
      this.Version = 1;
      this.LogsPath = logsPath;
    }

    /// <summary>
    /// Contains the client application's (the one sending this command) 
    /// AppDomain version.
    /// </summary>
    [DataMember]
    public int ClientAppDomainsVersion { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    /// <summary>
    /// Passed as text, unchecked. Null or empty is stored as is.
    /// </summary>
    [DataMember]
    public string LogsPath { get; private set; }

    /// <summary>
    /// The arguments type id is ignored. Only the bytes matter.
    /// </summary>
    public static StartMonitoringServiceCommand Create(string commandArgumentsTypeId, byte[] commandArgumentsAsJsonBytes)
    {
      return StartMonitoringServiceCommand.DeserializeFromJson(commandArgumentsAsJsonBytes);
    }

    public byte[] Serialize()
    {
      return StartMonitoringServiceCommand.SerializeToJson(this);
    }
  }
}
