/*
 * Reports the monitoring engine's version back from a start request, together with any error
 * messages. It round-trips as JSON bytes through Serialize and Create.
 */
using System;
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  [DataContract]
  [MonitoringEngineServiceResult]
  public class StartMonitoringServiceCommandResult : SerializedJsonObjectBase<StartMonitoringServiceCommandResult>
  {
    public const string CommandResultTypeId = "StartMonitoringServiceCommandResultTypeId";

    public StartMonitoringServiceCommandResult(int monitoringEngineVersion, string[] errors = null) 
    {
      this.Version = 1;
      this.MonitoringEngineVersion = monitoringEngineVersion;

      // A null or omitted errors argument becomes an empty array, so new
      // StartMonitoringServiceCommandResult(3) has an Errors.Length of 0 rather than a null
      // Errors.
      if (errors == null)
      {
        this.Errors = new string[] { };
      }
      else
      {
        this.Errors = errors;
      }
    }

    /// <summary>
    /// Only the constructor replaces null with an empty array.
    /// </summary>
    [DataMember]
    public string[] Errors { get; private set; }

    [DataMember]
    public int MonitoringEngineVersion { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    public static StartMonitoringServiceCommandResult Create(string commandResultTypeId, byte[] commandResultAsJsonBytes)
    {
      return StartMonitoringServiceCommandResult.DeserializeFromJson(commandResultAsJsonBytes);
    }

    public byte[] Serialize()
    {
      return StartMonitoringServiceCommandResult.SerializeToJson(this);
    }
  }
}
