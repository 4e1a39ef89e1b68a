/*
 * Runs event-log reading on a private dispatcher thread and hands batches of records to an
 * application callback. The owning thread calls StartEventViewerRecordsService first, then
 * ConnectToEventRecordsServer and StartReadingEventViewerRecords. Most public calls check they are
 * on the owning thread and marshal their work onto the service dispatcher, so the record lists and
 * both timers are used only on that thread. One timer pulls a single record per tick from the
 * runtime and sorts it into the existing or new list; the other offers the accumulated lists to
 * the callback until it accepts them.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DaEventViewerRuntime.Logging;
using DaEventViewerRuntime.UI.Resources;

#endregion

namespace DaEventViewerRuntime
{
    /// <summary>
    /// Must be driven from the thread that created it, since VerifyAccess in the public methods
    /// throws on any other thread.
    /// </summary>
    public class EventViewerRecordsService<T> : DispatcherObject where T : class
    {
        private readonly EventViewerRecordsRuntime<T> _eventViewerRecordsRuntime;
        /// <summary>
        /// Records reported as Existing and as RecentlyAdded respectively, held until the callback
        /// accepts a delivery; both lists are read and written only on the service thread.
        /// </summary>
        private readonly List<T> _existingRecords = new List<T>();
        private readonly List<T> _newRecords = new List<T>();
        /// <summary>
        /// Set on the owning thread at start-up and read by work running on the service thread,
        /// hence volatile; null until StartEventViewerRecordsService has run.
        /// </summary>
        private volatile Dispatcher _eventViewerServiceDispatcher;
        /// <summary>
        /// Read and written only on the owning thread; starts as NotStarted.
        /// </summary>
        private EventViewerServiceState _eventViewerServiceState;
        /// <summary>
        /// Delivery timer: started after each successfully read record and stopped once a delivery
        /// is accepted, so it keeps ticking while undelivered records wait.
        /// </summary>
        private DispatcherTimer _checkIfEventViewerRecordsExistForTheApplicationTimer;
        /// <summary>
        /// Read timer: restarted after every read with a 0 ms or 100 ms interval, pulling one
        /// record per tick.
        /// </summary>
        private DispatcherTimer _readEventViewerRecordsFromRuntimeTimer;
        /// <summary>
        /// Set by ConnectToEventRecordsServer and cleared by DisconnectFromEventRecordsServer;
        /// while null, delivery ticks do nothing.
        /// </summary>
        private Func<EventViewerServiceNewRecordsAvailableEventArgs<T>, object> _applicationEventViewerRecordsConsumerDelegate;

        public EventViewerRecordsService()
        {
            _eventViewerRecordsRuntime = new EventViewerRecordsRuntime<T>();
        }

        /// <summary>
        /// Runs on each delivery-timer tick. A delivery is accepted when the callback returns any
        /// non-null value, or returns null after setting Handled on the args; an accepted delivery
        /// clears both lists and stops the timer. Otherwise Canceled is set, the lists are kept and
        /// the timer keeps running, so the next tick offers the same records again together with
        /// any read since.
        /// </summary>
        private void CheckIfEventViewerRecordsExistForTheApplicationAndDeliverThem(object sender, EventArgs args)
        {
            if (_existingRecords.Count > 0 || _newRecords.Count > 0)
            {
                try
                {
                    if (_applicationEventViewerRecordsConsumerDelegate != null)
                    {
                        // Only records whose SessionGuid matches the runtime's current session are
                        // offered; each record is cast to ISessionGuid, so T has to implement it.
                        // Filtered-out records are still dropped when the lists are cleared below.
                        List<T> newRecords = new List<T>(_newRecords.Where(@record =>
                            (@record as ISessionGuid).SessionGuid == _eventViewerRecordsRuntime.SessionGuid));
                        List<T> existingRecords = new List<T>(_existingRecords.Where(@record =>
                            (@record as ISessionGuid).SessionGuid == _eventViewerRecordsRuntime.SessionGuid));

                        // The callback receives new lists, so changing them does not alter the
                        // service's own lists.
                        EventViewerServiceNewRecordsAvailableEventArgs<T> newEventViewerRecordsAvailable =
                            new EventViewerServiceNewRecordsAvailableEventArgs<T>(newRecords, existingRecords, EventViewerSessionedException.Null);

                        object applicationReturnValue =
                            _applicationEventViewerRecordsConsumerDelegate.Invoke(newEventViewerRecordsAvailable);

                        bool resetRecords = false;

                        if (applicationReturnValue == null)
                        {
                            lock (newEventViewerRecordsAvailable.LockObject)
                            {
                                if (newEventViewerRecordsAvailable.Handled)
                                {
                                    resetRecords = true;
                                }
                                else
                                {
                                    newEventViewerRecordsAvailable.Canceled = true;
                                }
                            }
                        }
                        else
                        {
                            resetRecords = true;
                        }

                        if (resetRecords)
                        {
                            _newRecords.Clear();
                            _existingRecords.Clear();
                            _checkIfEventViewerRecordsExistForTheApplicationTimer.Stop();
                        }
                    }
                }
                catch (Exception exception)
                {
                    // When the callback throws, the error is logged and the lists and timer stay
                    // as they were, so the same delivery is retried on the next tick.
                    DaLogger.Instance.Error(exception);
                }
            }
        }

        #region START/SHUTDOWN THE SERVICE RUN CODE

        /// <summary>
        /// Dispatcher.Run creates this thread's dispatcher and processes its queue until Kill
        /// requests shutdown.
        /// </summary>
        private void EventViewerRecordsServiceThread(object manualResetEventObject)
        {
            Dispatcher.Run();
        }

        /// <summary>
        /// Throws rather than returning an Exception result; inside the async public methods this
        /// surfaces as a faulted task for the caller to observe.
        /// </summary>
        private void VerifyEventViewerRecordsServiceIsRunning()
        {
            if (_eventViewerServiceState != EventViewerServiceState.Started)
            {
                throw new InvalidOperationException(DaEventViewerSharedResources.DaEventViewer_Service_Not_Running);
            }
        }

        private void ReadNextExistingEventViewerRecordFromRuntime(object sender, EventArgs args)
        {
            // Don't care about sender and the EventArgs. Since the timer will fire instantaneously while there are records to be
            // delivered, we want to minimize the blocking really caused by an awakening of the dispatcher attempting to deliver
            // every piece of data in the queue as a response to a single dispatcher awakening.
            ReadNextExistingEventViewerRecordFromRuntime();
        }

        /// <summary>
        /// Every outcome reschedules the read timer: with 0 ms after a success, and with 100 ms for
        /// Exception or any other status, so an idle or failing source is polled ten times a second
        /// instead of continuously.
        /// </summary>
        private void ReadNextExistingEventViewerRecordFromRuntime()
        {
            T eventViewerRecord;
            EventViewerRecordType eventViewerRecordType;

            EventViewerResult result = _eventViewerRecordsRuntime.ReadEvent(out eventViewerRecord, out eventViewerRecordType);

            result.Log();

            EventViewerStatus getStatus = result.EventViewerStatus;
            EventViewerSessionedException getException = result.SessionedException;

            int numberOfMillisecondsToDelayTheReadAttempt = 100;

            switch (getStatus)
            {
                case EventViewerStatus.Exception:
                    // The exception has already been logged; the next read attempt is delayed
                    break;
                case EventViewerStatus.Success:
                    // A record of any other type lands in neither list but still counts as a
                    // success, so reading goes on without delay.
                    if (eventViewerRecordType == EventViewerRecordType.Existing)
                    {
                        _existingRecords.Add(eventViewerRecord);
                    }

                    if (eventViewerRecordType == EventViewerRecordType.RecentlyAdded)
                    {
                        _newRecords.Add(eventViewerRecord);
                    }

                    // Arms delivery; because both timers tick on this dispatcher at Normal
                    // priority, delivering and reading take turns.
                    _checkIfEventViewerRecordsExistForTheApplicationTimer.Start();
                    numberOfMillisecondsToDelayTheReadAttempt = 0;
                    break;
            }


            // Stopping first makes the new interval count from now.
            _readEventViewerRecordsFromRuntimeTimer.Stop();
            _readEventViewerRecordsFromRuntimeTimer.Interval = new TimeSpan(0, 0, 0, 0, numberOfMillisecondsToDelayTheReadAttempt);
            _readEventViewerRecordsFromRuntimeTimer.Start();
        }

        private void BeginInvokeActionOnServiceDispatcher(Action action)
        {
            _eventViewerServiceDispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Queues the function on the service dispatcher and completes with its return value; an
        /// exception thrown by the function is rethrown to the awaiting caller.
        /// </summary>
        private async Task<T_OUT> RunFunctionOnServiceDispatcherAsync<T_OUT>(Func<T_OUT> function)
        {
            return await _eventViewerServiceDispatcher.InvokeAsync(function);
        }

        #endregion

        private enum EventViewerServiceState
        {
            NotStarted,
            Starting,
            Started
        }

        /// <summary>
        /// Returns success at once if already started. From NotStarted it creates the service
        /// thread, waits until that thread's dispatcher exists, records it and marks the service
        /// Started. The method has no await, so all of this blocks the calling thread before the
        /// returned task completes.
        /// </summary>
        public async Task<EventViewerResult> StartEventViewerRecordsService()
        {
            VerifyAccess();
            if (_eventViewerServiceState == EventViewerServiceState.Started)
            {
                return EventViewerResult.Success();
            }

            // Reached only in the Starting state, and reported as an Exception result rather than
            // thrown.
            if (_eventViewerServiceState != EventViewerServiceState.NotStarted)
            {
                InvalidOperationException invalidOperationException =
                    new InvalidOperationException(string.Format(DaEventViewerSharedResources.DaEventViewer_Cannot_Start_Service,
                        _eventViewerServiceState));
                return EventViewerResult.Exception(new EventViewerSessionedException(_eventViewerRecordsRuntime.SessionGuid,
                    invalidOperationException));
            }

            _eventViewerServiceState = EventViewerServiceState.Starting;

            Thread thread = new Thread(EventViewerRecordsServiceThread);
            // A background thread does not keep the process alive after the foreground threads
            // end.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // Dispatcher.FromThread stays null until Dispatcher.Run on the new thread has created
            // its dispatcher, so this loop waits in 1 ms sleeps for that moment.
            while (true)
            {
                if (Dispatcher.FromThread(thread) != null)
                {
                    break;
                }

                Thread.Sleep(1);
            }

            Thread.Sleep(25);
            _eventViewerServiceDispatcher = Dispatcher.FromThread(thread);

            _eventViewerServiceState = EventViewerServiceState.Started;

            return EventViewerResult.Success();
        }

        private void OnUnhandledDispatcherException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            if (args.Exception != null)
            {
                DaLogger.Instance.Error("Unhandled Dispatcher Exception", args.Exception);
            }
        }

        /// <summary>
        /// Needs neither the owning thread nor a started service. Succeeds when DNS resolves the
        /// name or address; a blank input or any lookup failure comes back as an Exception result
        /// instead of a thrown exception.
        /// </summary>
        public async Task<EventViewerResult> CheckHostOrIpAddress(string serverHostNameOrIpAddress)
        {
            if (string.IsNullOrWhiteSpace(serverHostNameOrIpAddress))
            {
                return EventViewerResult.Exception(new ArgumentException(DaEventViewerSharedResources.DaEventViewer_Invalid_HostName));
            }

            try
            {
                await Dns.GetHostEntryAsync(serverHostNameOrIpAddress);
            }
            catch (Exception exception)
            {
                return EventViewerResult.Exception(exception);
            }

            return EventViewerResult.Success();
        }

        #region CONNECTION TO SERVER/DISCONNECTION

        /// <summary>
        /// Throws when called off the owning thread or before the service has started. On the
        /// service thread the callback is stored just before the runtime connects, and
        /// maxHistoricalRecords and timeout are passed on unchanged. Records are not read until
        /// StartReadingEventViewerRecords is called.
        /// </summary>
        public async Task<EventViewerResult> ConnectToEventRecordsServer(string serverHostOrIpAddress, string eventLogName,
            string eventLogQuery, Func<EventViewerServiceNewRecordsAvailableEventArgs<T>, object> applicationEventViewerRecordsConsumerDelegate,
            int? maxHistoricalRecords, int? timeout = null)
        {
            VerifyAccess();
            VerifyEventViewerRecordsServiceIsRunning();

            Func<EventViewerResult> function = () =>
            {
                _applicationEventViewerRecordsConsumerDelegate = applicationEventViewerRecordsConsumerDelegate;
                return _eventViewerRecordsRuntime.ConnectToEventRecordsServer(serverHostOrIpAddress, eventLogName, eventLogQuery,
                    maxHistoricalRecords, timeout);
            };

            return await RunFunctionOnServiceDispatcherAsync(function);
        }

        public async Task<EventViewerResult> DisconnectFromEventRecordsServer()
        {
            VerifyAccess();
            VerifyEventViewerRecordsServiceIsRunning();

            // Clears the callback first, so a delivery tick already queued on the service
            // dispatcher finds it null and delivers nothing, then stops whichever timers exist.
            // The record lists are left as they are.
            Func<EventViewerResult> function = () =>
            {
                _applicationEventViewerRecordsConsumerDelegate = null;

                if (_checkIfEventViewerRecordsExistForTheApplicationTimer != null)
                {
                    _checkIfEventViewerRecordsExistForTheApplicationTimer.IsEnabled = false;
                    _checkIfEventViewerRecordsExistForTheApplicationTimer.Stop();
                }

                if (_readEventViewerRecordsFromRuntimeTimer != null)
                {
                    _readEventViewerRecordsFromRuntimeTimer.IsEnabled = false;
                    _readEventViewerRecordsFromRuntimeTimer.Stop();
                }

                return _eventViewerRecordsRuntime.DisconnectFromEventRecordsServer();
            };
            return await RunFunctionOnServiceDispatcherAsync(function);
        }

        /// <summary>
        /// Returns an Exception result when the runtime reports no started query. The timers are
        /// created on the first call and reused afterwards.
        /// </summary>
        public async Task<EventViewerResult> StartReadingEventViewerRecords()
        {
            VerifyAccess();
            VerifyEventViewerRecordsServiceIsRunning();

            Func<EventViewerResult> function = () =>
            {
                if (!_eventViewerRecordsRuntime.QueryStarted)
                {
                    return EventViewerResult.Exception(new EventViewerSessionedException(_eventViewerRecordsRuntime.SessionGuid,
                        new InvalidOperationException("Query Not Started")));
                }

                if (_checkIfEventViewerRecordsExistForTheApplicationTimer == null)
                {
                    // Created without a dispatcher argument, so it binds to
                    // Dispatcher.CurrentDispatcher, which is the service dispatcher because this
                    // function runs there.
                    _checkIfEventViewerRecordsExistForTheApplicationTimer = new DispatcherTimer(DispatcherPriority.Normal);
                    _checkIfEventViewerRecordsExistForTheApplicationTimer.Tick +=
                        CheckIfEventViewerRecordsExistForTheApplicationAndDeliverThem;
                }

                if (_readEventViewerRecordsFromRuntimeTimer == null)
                {
                    _readEventViewerRecordsFromRuntimeTimer = new DispatcherTimer(DispatcherPriority.Normal, _eventViewerServiceDispatcher);
                    _readEventViewerRecordsFromRuntimeTimer.Interval = new TimeSpan(0, 0, 0, 0, 0);
                    _readEventViewerRecordsFromRuntimeTimer.Tick += ReadNextExistingEventViewerRecordFromRuntime;
                }

                // Resetting here makes a repeated call start reading at once instead of waiting
                // out a pending 100 ms delay.
                _readEventViewerRecordsFromRuntimeTimer.IsEnabled = false;
                _readEventViewerRecordsFromRuntimeTimer.Stop();
                _readEventViewerRecordsFromRuntimeTimer.Interval = new TimeSpan(0, 0, 0, 0, 0);
                _readEventViewerRecordsFromRuntimeTimer.Start();

                return EventViewerResult.Success();
            };

            return await RunFunctionOnServiceDispatcherAsync(function);
        }

        #endregion

        #region TEST SERVER CONNECTION SUBROUTINE

        /// <summary>
        /// A blank host name is rejected on the calling thread with an Exception result; otherwise
        /// the runtime's tests run on the service thread and their result is returned as is.
        /// </summary>
        public async Task<EventViewerResult> ExecuteServerConnectionTests(string serverHostNameOrIpAddress, string eventLogName)
        {
            VerifyAccess();
            VerifyEventViewerRecordsServiceIsRunning();

            if (string.IsNullOrWhiteSpace(serverHostNameOrIpAddress))
            {
                Exception invalidOperationException =
                    new InvalidOperationException(string.Format(DaEventViewerSharedResources.DaEventViewer_Invalid_HostName_With_Format,
                        serverHostNameOrIpAddress));
                return EventViewerResult.Exception(new EventViewerSessionedException(_eventViewerRecordsRuntime.SessionGuid,
                    invalidOperationException));
            }

            Func<EventViewerResult> function = () =>
            {
                return _eventViewerRecordsRuntime.ExecuteServerConnectionTests(serverHostNameOrIpAddress, eventLogName);
            };

            return await RunFunctionOnServiceDispatcherAsync(function);
        }

        #endregion

        #region SHUTDOWN THE SERVICE

        /// <summary>
        /// Posts shutdown at Send priority, which the dispatcher handles ahead of queued
        /// Normal-priority ticks and calls; Dispatcher.Run then returns and the service thread
        /// ends. Does nothing if the service was never started.
        /// </summary>
        public void Kill()
        {
            VerifyAccess();

            if (_eventViewerServiceDispatcher != null)
            {
                _eventViewerServiceDispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
            }
        }


        #endregion
    }
}
