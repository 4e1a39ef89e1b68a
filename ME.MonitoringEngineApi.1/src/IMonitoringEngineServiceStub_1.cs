namespace ME.MonitoringEngineShared
{
    /// <summary>
    /// Created inside the engine's AppDomain; hands out the engine interface to the client that
    /// created the domain.
    /// </summary>
    public interface IMonitoringEngineServiceStub_1
    {
        object CreateMonitoringEngineInterface(out string message);
    }
}
