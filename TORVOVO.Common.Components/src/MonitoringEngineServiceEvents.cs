// Written for the build: the static events through which the monitoring engine's client tells the
// open pages (print page, batch print job view) that its connection status changed or that new
// device records were collected. The client that connects to the engine and raises them
// (StartMonitoringEngine, called by the manage-parts, network-printers and data-pipeline apps) starts the
// engine, opens the default connection and raises them for each change the engine reports.
using System;
using ME.MonitoringEngineShared;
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

        private static ApplicationNotificationManager _notificationManager;

        /// <summary>
        /// Starts the monitoring engine from MonitoringEngine\ME.MonitoringEngine.&lt;N&gt; under the shared components
        /// path (the base folder the loader takes; logging to logsPath) and opens its default connection under the
        /// given names. Returns false, with the engine's message, when the engine or the connection cannot be started.
        /// </summary>
        public static bool StartMonitoringEngine(string sharedComponentsPath, string logsPath, string appName, string connectionName, out string message)
        {
            if (!MonitoringEngineServiceClientFactory.StartTheMonitoringEngineService(sharedComponentsPath, logsPath, out message))
            {
                return false;
            }

            if (_notificationManager == null)
            {
                _notificationManager = new ApplicationNotificationManager
                {
                    ConnectionStatusChangedHandler = RaisePendingConnectionStatuses,
                    DeviceRecordsAvailableHandler = RaisePendingDeviceRecords,
                };
            }

            return MonitoringEngineServiceClientFactory.CreateDefaultMonitoringEngineServiceConnection(appName, connectionName, _notificationManager);
        }

        private static void RaisePendingConnectionStatuses()
        {
            ConnectionIdentifier connectionId;
            while ((connectionId = _notificationManager.GetNextConnectionStatusChangedConnectionId(null)) != null)
            {
                var connection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceDefaultConnection;
                if (connection != null && connection.QueryConnectionStatus(connectionId, out var statuses) && statuses != null)
                {
                    foreach (var status in statuses)
                    {
                        RaiseConnectionStatusChanged(status);
                    }
                }
            }
        }

        private static void RaisePendingDeviceRecords()
        {
            ConnectionIdentifier connectionId;
            while ((connectionId = _notificationManager.GetNextDeviceRecordsAvailableConnectionId(null)) != null)
            {
                var connection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceDefaultConnection;
                if (connection != null && connection.QueryCollectedDeviceRecords(connectionId, out _, out var records) && records != null)
                {
                    foreach (var record in records)
                    {
                        RaiseDeviceRecordsAvailable(record);
                    }
                }
            }
        }
    }
}
