/*
 * Carries one event for delivery to a client app domain: the client's identifier, the callback to
 * deliver it through, and the event's id, type id and JSON bytes. Every value is set in the
 * constructor and has a private setter, and the byte array is stored as the same reference passed
 * in.
 */
using ME.MonitoringEngineShared;

namespace ME.MonitoringEngine
{
    public class NotificationRequest
    {
        public NotificationRequest(AppDomainClientIdentifier appDomainClientId, IMonitoringEngineServiceCallback_1 appDomainCallback,
            string eventId, string eventTypeId, byte[] eventAsJsonBytes)
        {
            AppDomainClientId = appDomainClientId;
            EventId = eventId;
            EventAsJsonBytes = eventAsJsonBytes;
            EventTypeId = eventTypeId;
            AppDomainCallback = appDomainCallback;
        }

        public AppDomainClientIdentifier AppDomainClientId { get; private set; }
        public IMonitoringEngineServiceCallback_1 AppDomainCallback { get; private set; }
        public byte[] EventAsJsonBytes { get; private set; }
        public string EventTypeId { get; private set; }
        public string EventId { get; private set; }
    }
}
