// Written for the build: the static events through which the monitoring engine's client tells the
// open pages (print page, batch print job view) that its connection status changed or that new
// device records were collected. The client that connects to the engine and raises them
// (StartMonitoringEngine, called by the manage-parts and network-printers apps) is not in this part yet.
using System;
using ME.MonitoringEngineShared.Commands;

namespace TORVOVO.Common.Components
{
    public static class MonitoringEngineServiceEvents
    {
        public static event Action<ConnectionStatus> MonitoringEngineServiceConnectionStatusChangedEvent;

        public static event Action<CollectedDeviceRecords> MonitoringEngineServiceDeviceRecordsAvailableEvent;

        public static void RaiseConnectionStatusChanged(ConnectionStatus connectionStatus)
        {
            MonitoringEngineServiceConnectionStatusChangedEvent?.Invoke(connectionStatus);
        }

        public static void RaiseDeviceRecordsAvailable(CollectedDeviceRecords collectedDeviceRecords)
        {
            MonitoringEngineServiceDeviceRecordsAvailableEvent?.Invoke(collectedDeviceRecords);
        }
    }
}
