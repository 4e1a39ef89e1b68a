namespace ME.MonitoringEngineShared
{
    /// <summary>
    /// Implemented by a client's MarshalByRefObject; the engine calls it back with type-tagged
    /// JSON events.
    /// </summary>
    public interface IMonitoringEngineServiceCallback_1
    {
        void HandleEvent(string eventId, string eventTypeId, byte[] eventAsJsonBytes);
    }
}
