/*
 * Receives connection status and RunPiclQueryResponse events from the monitoring engine over
 * remoting, queues them, and lets a consumer pull them one at a time. HandleEvent decodes each
 * known event, drops it unless Run has started a session, and enqueues it under a shared lock. It
 * calls the matching processing delegate only when that queue was empty before. The consumer
 * drains a queue through the GetNext methods, which reset the caller's ManualResetEvent once the
 * queue is empty. Disposing the session returned by Run stops the manager, clearing both queues so
 * later events are dropped.
 */
using System;
using System.Threading;
using System.Runtime.Remoting;
using System.Collections.Generic;
using System.Security.Permissions;

using PrintEngine.Logging;
using ME.MonitoringEngineShared.Commands;

namespace ME.MonitoringEngineShared
{
    /// <summary>
    /// Ties a printer name and connection id to the delegate that stops monitoring that printer.
    /// </summary>
    public class MonitoringEngineServiceSession
    {
        private Func<bool> _stopMonitoringPrinter;

        public MonitoringEngineServiceSession(string printerName, ConnectionIdentifier connectionRequestId, Func<bool> stopMonitoringPrinter)
        {
            PrinterName = printerName;
            ConnectionRequestId = connectionRequestId;
            _stopMonitoringPrinter = stopMonitoringPrinter;
        }

        public ConnectionIdentifier ConnectionRequestId { get; private set; }

        public string PrinterName { get; private set; }

        /// <summary>
        /// Returns the delegate's result and clears the delegate afterwards, even if it throws, so
        /// the session no longer holds a reference to it.
        /// </summary>
        public bool Stop()
        {
            try
            {
                return _stopMonitoringPrinter();
            }
            finally
            {
                _stopMonitoringPrinter = null;
            }
        }
    }

    public class PiclQueryNotificationManagerSession : IDisposable
    {
        private bool disposedValue = false;

        /// <summary>
        /// Held weakly so the session does not keep the manager alive; if the manager has already
        /// been collected, Dispose only marks the session disposed.
        /// </summary>
        private WeakReference<PiclQueryNotificationManager> _piclQueryNotificationManager;

        internal PiclQueryNotificationManagerSession(PiclQueryNotificationManager piclQueryNotificationManager)
        {
            _piclQueryNotificationManager = new WeakReference<PiclQueryNotificationManager>(piclQueryNotificationManager);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Get the Monitoring Engine Query Notifier
                    PiclQueryNotificationManager piclQueryRunner = null;
                    if (_piclQueryNotificationManager.TryGetTarget(out piclQueryRunner))
                    {
                        piclQueryRunner.Stop();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    public class PiclQueryNotificationManager : MarshalByRefObject, IMonitoringEngineServiceCallback_1
    {
        private object _lockObject = new object();

        private Action _processConnectionStatusEvent;
        private Action _processRunPiclQueryResponseEvent;
        private Queue<ConnectionStatusEvent> _queuedConnectionStatusEvents = new Queue<ConnectionStatusEvent>();
        private Queue<RunPiclQueryResponseEvent> _queuedRunPiclQueryResponseEvents = new Queue<RunPiclQueryResponseEvent>();
        private bool _running = false;

        public PiclQueryNotificationManager(Action processConnectionStatusEvent, Action processRunPiclQueryResponseEvent)
        {
            _processConnectionStatusEvent = processConnectionStatusEvent;
            _processRunPiclQueryResponseEvent = processRunPiclQueryResponseEvent;
        }

        /// <summary>
        /// Clearing the queues and _running together under the lock means no event arriving after
        /// this call is queued or triggers a delegate until Run is called again.
        /// </summary>
        internal void Stop()
        {
            lock (_lockObject)
            {
                _queuedConnectionStatusEvents.Clear();
                _queuedRunPiclQueryResponseEvents.Clear();
                _running = false;
            }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // Never expire for remoting
            return null;
        }

        /// <summary>
        /// Both processing delegates must be present, and any events left from an earlier session
        /// are discarded before the new one starts.
        /// </summary>
        public PiclQueryNotificationManagerSession Run()
        {
            lock (_lockObject)
            {
                if (_processConnectionStatusEvent == null || _processRunPiclQueryResponseEvent == null)
                {
                    throw new InvalidOperationException("Invalid State");
                }
                _queuedConnectionStatusEvents.Clear();
                _queuedRunPiclQueryResponseEvents.Clear();
                _running = true;
                return new PiclQueryNotificationManagerSession(this);
            }
        }

        public ConnectionStatusEvent GetNextConnectionStatusEvent(ManualResetEvent manualResetEvent)
        {
            lock (_lockObject)
            {
                if (_queuedConnectionStatusEvents.Count > 0)
                {
                    return _queuedConnectionStatusEvents.Dequeue();
                }
                // The reset happens under the same lock HandleEvent uses to enqueue, so an event
                // queued after this point finds the queue empty and calls the processing delegate
                // again.
                manualResetEvent.Reset();
                return null;
            }
        }

        public RunPiclQueryResponseEvent GetNextRunPiclQueryResponseEvent(ManualResetEvent manualResetEvent)
        {
            lock (_lockObject)
            {
                if (_queuedRunPiclQueryResponseEvents.Count > 0)
                {
                    return _queuedRunPiclQueryResponseEvents.Dequeue();
                }
                manualResetEvent.Reset();
                return null;
            }
        }

        public void HandleEvent(string eventId, string eventTypeId, byte[] eventAsJsonBytes)
        {
            try
            {
                // Events with any other id, or with a matching id but an unmatched type id, are
                // ignored without error.
                if (eventId == ConnectionStatusEvent.EventIdentifier)
                {
                    if (eventTypeId == ConnectionStatusEvent.EventIdentifierTypeId)
                    {
                        var connectionStatusEvent = ConnectionStatusEvent.Create(eventTypeId, eventAsJsonBytes);
                        if (connectionStatusEvent == null)
                        {
                            return; // Handle the event, but if its an unknown/unsupported event we'll just ignore it
                        }

                        // Queue the event and if it was the first event, then call the delegate to process it
                        bool firstEvent;
                        lock (_lockObject)
                        {
                            if (!_running)
                            {
                                return;
                            }

                            // Only the event that turns an empty queue non-empty calls the
                            // delegate; for example three events arriving before any dequeue call
                            // the delegate once.
                            firstEvent = _queuedConnectionStatusEvents.Count == 0;
                            _queuedConnectionStatusEvents.Enqueue(connectionStatusEvent);
                        }

                        // The delegate runs outside the lock, so a slow handler does not hold up
                        // other threads enqueuing or dequeuing.
                        if (firstEvent)
                        {
                            _processConnectionStatusEvent();
                        }
                    }
                }
                else if (eventId == RunPiclQueryResponseEvent.EventIdentifier)
                {
                    if (eventTypeId == RunPiclQueryResponseEvent.EventIdentifierTypeId)
                    {
                        var connectionStatusEvent = RunPiclQueryResponseEvent.Create(eventTypeId, eventAsJsonBytes);

                        // Queue the event and if it was the first event, then call the delegate to process it
                        bool firstEvent;
                        lock (_lockObject)
                        {
                            if (!_running)
                            {
                                return;
                            }

                            firstEvent = _queuedRunPiclQueryResponseEvents.Count == 0;
                            _queuedRunPiclQueryResponseEvents.Enqueue(connectionStatusEvent);
                        }

                        if (firstEvent)
                        {
                            _processRunPiclQueryResponseEvent();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while decoding or dispatching is logged at debug level and
                // swallowed, so an exception does not travel back to the remoting caller.
                ProxyLogger.Instance.Debug(ex);
                return;
            }
        }
    }
}
