/*
 * Receives JSON-encoded events through HandleEvent, keeps only the two kinds it recognises
 * (connection status changes and device records available), and puts each event's connection
 * identifier on one of two queues guarded by a single lock. A parameterless handler is called only
 * when an event arrives while its queue is empty, so the consumer is expected to drain the queue
 * with the matching GetNext method until it returns null. When a queue runs dry, GetNext resets
 * the caller's ManualResetEvent under the same lock. Being a MarshalByRefObject with no lease, it
 * can be called from another app domain for as long as that domain lives.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Threading;

namespace ME.MonitoringEngineShared
{
    public class ApplicationNotificationManager : MarshalByRefObject, IMonitoringEngineServiceCallback_1
    {
        /// <summary>
        /// Guards both queues and the handler setters; the private getters read the handler fields
        /// without taking it.
        /// </summary>
        object _lockObject = new object();
        Queue<ConnectionIdentifier> _pendingConnectionStatusChangedEvents = new Queue<ConnectionIdentifier>();
        Queue<ConnectionIdentifier> _pendingDeviceRecordsAvailableEvents = new Queue<ConnectionIdentifier>();
        Action _connectionStatusChangedHandler;
        Action _deviceRecordsAvailableHandler;

        public Action ConnectionStatusChangedHandler
        {
            private get
            {
                return _connectionStatusChangedHandler;
            }
            set
            {
                lock (_lockObject)
                {
                    _connectionStatusChangedHandler = value;
                }
            }
        }

        public Action DeviceRecordsAvailableHandler
        {
            private get
            {
                return _deviceRecordsAvailableHandler;
            }
            set
            {
                lock (_lockObject)
                {
                    _deviceRecordsAvailableHandler = value;
                }
            }
        }

        /// <summary>
        /// Returns the oldest queued identifier, or null when none is left. The reset of the wait
        /// handle happens while the lock is held, so it is ordered against HandleEvent's enqueue
        /// and cannot happen between an enqueue and that enqueue's own notification.
        /// </summary>
        public ConnectionIdentifier GetNextConnectionStatusChangedConnectionId(ManualResetEvent manualResetEvent)
        {
            lock (_lockObject)
            {
                if (_pendingConnectionStatusChangedEvents.Count > 0)
                {
                    return _pendingConnectionStatusChangedEvents.Dequeue();
                }

                if (manualResetEvent != null)
                {
                    manualResetEvent.Reset();
                }

                return null;
            }
        }

        /// <summary>
        /// Works like GetNextConnectionStatusChangedConnectionId, but over the device-records
        /// queue.
        /// </summary>
        public ConnectionIdentifier GetNextDeviceRecordsAvailableConnectionId(ManualResetEvent manualResetEvent)
        {
            lock (_lockObject)
            {
                if (_pendingDeviceRecordsAvailableEvents.Count > 0)
                {
                    return _pendingDeviceRecordsAvailableEvents.Dequeue();
                }

                if (manualResetEvent != null)
                {
                    manualResetEvent.Reset();
                }

                return null;
            }
        }

        /// <summary>
        /// Returning null gives the remoting object an infinite lease, so proxies in other app
        /// domains are not disconnected when a default lease expires.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void HandleEvent(string eventId, string eventTypeId, byte[] eventAsJsonBytes)
        {
            // Events whose id or type id match neither known kind are ignored without any log.
            if (eventId == ConnectionStatusEvent.EventIdentifier)
            {
                if (eventTypeId == ConnectionStatusEvent.EventIdentifierTypeId)
                {
                    var connectionStatusEvent = ConnectionStatusEvent.Create(eventTypeId, eventAsJsonBytes);

                    bool isEmpty = false;
                    lock (_lockObject)
                    {
                        // Emptiness is sampled before the enqueue, so the handler fires once per
                        // batch: three events arriving before any dequeue give one handler call
                        // and three queued identifiers.
                        isEmpty = _pendingConnectionStatusChangedEvents.Count == 0;
                        // When IsActive is false the identifier is dropped, yet the handler can
                        // still be called if the queue was empty.
                        if (IsActive())
                        {
                            _pendingConnectionStatusChangedEvents.Enqueue(connectionStatusEvent.ConnectionId);
                        }
                    }

                    if (isEmpty)
                    {
                        try
                        {
                            // Called outside the lock so a slow handler does not block other
                            // threads using the manager; a null handler throws
                            // NullReferenceException, which is caught and logged at debug level
                            // like any handler failure.
                            ConnectionStatusChangedHandler.Invoke();
                        }
                        catch (Exception ex)
                        {
                            PrintEngine.Logging.ProxyLogger.Instance.Debug(ex);
                        }
                    }
                }
            }
            else if (eventId == DeviceRecordsAvailableEvent.EventIdentifier)
            {
                if (eventTypeId == DeviceRecordsAvailableEvent.EventIdentifierTypeId)
                {
                    var deviceRecordsAvailableEvent = DeviceRecordsAvailableEvent.Create(eventTypeId, eventAsJsonBytes);

                    bool isEmpty = false;
                    lock (_lockObject)
                    {
                        isEmpty = _pendingDeviceRecordsAvailableEvents.Count == 0;
                        if (IsActive())
                        {
                            _pendingDeviceRecordsAvailableEvents.Enqueue(deviceRecordsAvailableEvent.ConnectionId);
                        }
                    }

                    if (isEmpty)
                    {
                        try
                        {
                            DeviceRecordsAvailableHandler.Invoke();
                        }
                        catch (Exception ex)
                        {
                            PrintEngine.Logging.ProxyLogger.Instance.Debug(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Override point that decides whether incoming identifiers are queued; the base class
        /// always queues them.
        /// </summary>
        protected virtual bool IsActive()
        {
            return true;
        }
    }
}
