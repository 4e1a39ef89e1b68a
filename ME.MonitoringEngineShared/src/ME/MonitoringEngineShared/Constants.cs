/*
 * Holds two query-name strings and two enums shared across the monitoring engine.
 * ConnectionBehavior numbers start at 1, so default(ConnectionBehavior) is 0, which names no
 * member.
 */
namespace ME.MonitoringEngineShared
{
  public static class MonitoringEngineConstants
  {
    public const string MonitoringEnginePiclQuery = "MonitoringEngine.PiclQuery";
    public const string MonitoringEngineFileTransferQuery = "MonitoringEngine.FileTransferQuery";
  }  // end of Monitoring Engine constants

  public enum ConnectionBehavior
  {
    NotSet = 1,
    Standard = 2,
    DirectQuery = 3,
    Once = 4,
    AlwaysOn = 5
  }

  public enum MatchMethodType
  {
    Standard,
    Group,
    Identifier
  }
}
