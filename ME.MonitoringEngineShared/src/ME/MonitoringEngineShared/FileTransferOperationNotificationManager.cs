/*
 * Delivers file-transfer events from the engine to one consumer. HandleEvent, which the engine
 * calls through remoting, decodes connection status and file transfer response events and queues
 * them only while a session is running; it calls the matching constructor callback only when that
 * queue goes from empty to non-empty. The consumer calls Run to clear both queues and start
 * accepting events, then drains each queue with its GetNext method until it returns null, which
 * also resets the supplied ManualResetEvent so the consumer can wait. Disposing the session
 * returned by Run calls Stop, which clears the queues and stops accepting events. Both queues and
 * the running flag are only touched under one shared lock.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Threading;

namespace ME.MonitoringEngineShared
{
    /// <summary>
    /// Holds the manager weakly; disposing stops the manager only if it is still alive, and a
    /// second Dispose does nothing.
    /// </summary>
    public class FileTransferOperationNotificationManagerSession : IDisposable
    {
        /// <summary>
        /// A weak reference, so the session by itself does not keep the manager reachable; if the
        /// manager has been collected, Dispose only marks the session as disposed.
        /// </summary>
        System.WeakReference<FileTransferOperationNotificationManager> _fileQueryNotificationManager;

        internal FileTransferOperationNotificationManagerSession(FileTransferOperationNotificationManager fileQueryNotificationManager)
        {
            _fileQueryNotificationManager = new System.WeakReference<FileTransferOperationNotificationManager>(fileQueryNotificationManager);
        }

        /// <summary>
        /// Set after the first Dispose whether or not the manager was still alive, so later calls
        /// skip Stop.
        /// </summary>
        bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    FileTransferOperationNotificationManager fileQueryNotificationManager = null;
                    // TryGetTarget returns false once the manager has been collected, and then
                    // Stop is not needed.
                    if (_fileQueryNotificationManager.TryGetTarget(out fileQueryNotificationManager))
                    {
                        fileQueryNotificationManager.Stop();
                    }
                }

                disposedValue = true;
            }
        }
        /// <summary>
        /// Public entry point; always takes the disposing path, so Stop runs on the first call if
        /// the manager is still alive.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// Per-operation callback that queues whole event objects, unlike
    /// ApplicationNotificationManager which queues only ids; events arriving outside a Run session
    /// are discarded.
    /// </summary>
    public class FileTransferOperationNotificationManager : MarshalByRefObject, IMonitoringEngineServiceCallback_1
    {
        Action _processConnectionStatusEvent;
        Action _processRunPiclQueryResponseEvent;
        Action _processRunFileTransferOperationResponseEvent;
        object _lockObject = new object();
        Queue<ConnectionStatusEvent> _queuedConnectionStatusEvents = new Queue<ConnectionStatusEvent>();
        Queue<RunFileTransferOperationResponseEvent> _queuedRunFileTransferOperationResponseEvents = new Queue<RunFileTransferOperationResponseEvent>();
        /// <summary>
        /// False from construction until Run and again after Stop; HandleEvent drops every event
        /// while it is false. It is read and written only under _lockObject.
        /// </summary>
        private bool _running;

        /// <summary>
        /// Either callback may be null here, but Run then throws, so no event is ever queued with a
        /// missing callback.
        /// </summary>
        public FileTransferOperationNotificationManager(Action processConnectionStatusEvent, Action processRunFileTransferOperationResponseEvent)
        {
            _processConnectionStatusEvent = processConnectionStatusEvent;
            _processRunFileTransferOperationResponseEvent = processRunFileTransferOperationResponseEvent;
        }

        /// <summary>
        /// Clearing under the lock means late events already decoded are dropped by the _running
        /// check in HandleEvent.
        /// </summary>
        internal void Stop()
        {
            lock (_lockObject)
            {
                _queuedConnectionStatusEvents.Clear();
                _queuedRunFileTransferOperationResponseEvents.Clear();
                _running = false;
            }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Both callbacks are required because HandleEvent invokes them without a null check;
        /// queues are cleared so a new session never sees a previous session's events.
        /// </summary>
        public FileTransferOperationNotificationManagerSession Run()
        {
            lock (_lockObject)
            {
                // Checked under the lock, so the session cannot start with a callback that
                // HandleEvent would later invoke as null.
                if (_processConnectionStatusEvent == null || _processRunFileTransferOperationResponseEvent == null)
                {
                    throw new InvalidOperationException("Invalid State");
                }

                _queuedConnectionStatusEvents.Clear();
                _queuedRunFileTransferOperationResponseEvents.Clear();
                _running = true;
                // Each Run returns a new session but all sessions share the one running flag, so
                // disposing an older session after a second Run also stops the newer one.
                return new FileTransferOperationNotificationManagerSession(this);
            }
        }

        /// <summary>
        /// manualResetEvent must not be null here, unlike in ApplicationNotificationManager.
        /// </summary>
        public ConnectionStatusEvent GetNextConnectionStatusEvent(ManualResetEvent manualResetEvent)
        {
            lock (_lockObject)
            {
                if (_queuedConnectionStatusEvents.Count > 0)
                {
                    return _queuedConnectionStatusEvents.Dequeue();
                }

                // The reset happens under the lock, so the next enqueue finds the queue empty and
                // calls the callback again after the consumer has decided to wait.
                manualResetEvent.Reset();
                return null;
            }
        }

        /// <summary>
        /// Same contract for file transfer responses: drain until null, and the event is reset only
        /// when the queue is empty.
        /// </summary>
        public RunFileTransferOperationResponseEvent GetNextRunFileTransferOperationResponseEvent(ManualResetEvent manualResetEvent)
        {
            lock (_lockObject)
            {
                if (_queuedRunFileTransferOperationResponseEvents.Count > 0)
                {
                    return _queuedRunFileTransferOperationResponseEvents.Dequeue();
                }

                manualResetEvent.Reset();
                return null;
            }
        }

        public void HandleEvent(string eventId, string eventTypeId, byte[] eventAsJsonBytes)
        {
            if (eventId == ConnectionStatusEvent.EventIdentifier)
            {
                if (eventTypeId == ConnectionStatusEvent.EventIdentifierTypeId)
                {
                    try
                    {
                        // Any exception from decoding, queuing or the callback is caught below and
                        // only logged, so it never propagates back to the engine.
                        var connectionStatusEvent = ConnectionStatusEvent.Create(eventTypeId, eventAsJsonBytes);
                        // A null deserialisation result is ignored rather than queued.
                        if (connectionStatusEvent == null)
                        {
                            return;
                        }

                        bool isEmpty = false;
                        lock (_lockObject)
                        {
                            // Returning here releases the lock and skips the callback, so events
                            // that arrive before Run or after Stop leave no trace.
                            if (!_running)
                            {
                                return;
                            }

                            // Example: with 0 queued, isEmpty is true and the callback runs; a
                            // second event before the drain finds 1 queued and adds itself
                            // silently.
                            isEmpty = _queuedConnectionStatusEvents.Count == 0;
                            _queuedConnectionStatusEvents.Enqueue(connectionStatusEvent);
                        }

                        // Notify only on the empty-to-non-empty transition; the consumer drains
                        // the rest.
                        if (isEmpty)
                        {
                            // Called outside the lock, so the callback may call
                            // GetNextConnectionStatusEvent without deadlocking.
                            _processConnectionStatusEvent();
                        }
                    }
                    catch (Exception ex)
                    {
                        PrintEngine.Logging.ProxyLogger.Instance.Debug(ex);
                    }
                }
            }
            else if (eventId == RunFileTransferOperationResponseEvent.EventIdentifier)
            {
                if (eventTypeId == RunFileTransferOperationResponseEvent.EventIdentifierTypeId)
                {
                    try
                    {
                        var runFileTransferOperationResponseEvent = RunFileTransferOperationResponseEvent.Create(eventTypeId, eventAsJsonBytes);

                        bool isEmpty = false;
                        lock (_lockObject)
                        {
                            if (!_running)
                            {
                                return;
                            }

                            // Emptiness is taken before the enqueue for the same reason as in the
                            // status branch; taken after it, the count would never be zero.
                            isEmpty = _queuedRunFileTransferOperationResponseEvents.Count == 0;
                            _queuedRunFileTransferOperationResponseEvents.Enqueue(runFileTransferOperationResponseEvent);
                        }

                        if (isEmpty)
                        {
                            _processRunFileTransferOperationResponseEvent();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged at debug level only; the engine's call still returns normally.
                        PrintEngine.Logging.ProxyLogger.Instance.Debug(ex);
                    }
                }
            }
        }
    }
}
