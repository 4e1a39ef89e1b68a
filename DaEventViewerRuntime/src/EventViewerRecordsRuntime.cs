/*
 * Reads Windows event log records of type T from a local or remote machine through
 * System.Diagnostics.Eventing.Reader. After connecting, ReadEvent first pulls existing records
 * newest-first through an EventLogReader. When those run out or a count cap is reached, it swaps
 * to an EventLogWatcher that starts from the bookmark of the newest record seen. The watcher's
 * callback runs on another thread and queues converted records into a locked linked list that
 * ReadEvent drains. A session GUID, replaced on each complete disconnect, tags every record and
 * error so that errors from an earlier session are ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Reflection;
using DaEventViewerRuntime.Logging;

using MethodInfo = System.Reflection.MethodInfo;


namespace DaEventViewerRuntime
{
    public class EventViewerRecordsRuntime<T> where T : class
    {
        /// <summary>
        /// Normal progression is NotStarted, then ReadingFirstExistingRecord after connecting, then
        /// ReadingOtherExistingRecords after the first record, then RetrievingNewRecords once the
        /// reader is exhausted. A complete disconnect returns to NotStarted.
        /// </summary>
        private enum EventViewerRuntimeState
        {
            NotStarted,
            ReadingFirstExistingRecord,
            ReadingOtherExistingRecords,
            RetrievingNewRecords
        }

        /// <summary>
        /// Used in milliseconds as the per-record read timeout when the caller passes no timeout.
        /// </summary>
        private const int DefaultReadExistingEventRecordTimeout = 5000;

        /// <summary>
        /// Built by the constructor from a static method on T. It stays null if T has no such
        /// method.
        /// </summary>
        private readonly Func<Guid, EventRecord, EventViewerResult<T>> _createEventViewerRecord;
        /// <summary>
        /// Upper bound on existing records. A caller's count can lower it but never raise it: a
        /// request for 5000 gives 1024, and a request for 50 gives 50.
        /// </summary>
        private const int ExistingEventRecordsToReadMax = 1024;
        private EventViewerRuntimeState _eventViewerRuntimeState = EventViewerRuntimeState.NotStarted;

        /// <summary>
        /// Filled by the watcher callback thread and drained by ReadEvent. The list itself is the
        /// lock object both sides use.
        /// </summary>
        private readonly System.Collections.Generic.LinkedList<T> _eventLogWatcherRecords =
            new System.Collections.Generic.LinkedList<T>();

        /// <summary>
        /// Keeps the exact delegate subscribed for each session. The handler is a lambda, so
        /// unsubscribing needs the stored instance.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Guid, System.EventHandler<EventRecordWrittenEventArgs>>
            _sessionGuidToEventHandlerMap =
                new System.Collections.Generic.Dictionary<Guid, System.EventHandler<EventRecordWrittenEventArgs>
                >();

        private EventLogSession _currentEventLogSession;
        private EventLogReader _currentEventLogReader;
        private EventLogWatcher _currentEventLogWatcher;
        private EventLogQuery _currentEventLogQuery;
        private int _numberOfExistingEventRecordsRead;
        /// <summary>
        /// The last watcher error. It persists until a complete disconnect and is reported only
        /// when the queue is empty and its GUID matches the current session.
        /// </summary>
        private EventViewerSessionedException _eventLogWatcherException;
        private int _numberOfExistingEventRecordsToRead;
        /// <summary>
        /// Replaced on every complete disconnect. Watcher handlers capture the value current when
        /// they subscribe.
        /// </summary>
        private Guid _sessionGuid = System.Guid.NewGuid();
        private string _eventLogName;
        private string _eventLogQuery;
        /// <summary>
        /// Bookmark of the first existing record read, which is the newest because the reader runs
        /// in reverse. It becomes the watcher's starting point.
        /// </summary>
        private EventBookmark _bookmarkToFirstExistingEventRecord;
        private string _eventLogHostNameOrIpAddress;
        private int _eventLogServerTimeout;

        /// <summary>
        /// Looks up a public method named CreateEventViewerRecordFromEventRecord on T and calls it
        /// with a null target, so the method must be static, take a Guid and an EventRecord, and
        /// return EventViewerResult&lt;T&gt;. If it is missing, only an error is logged, and the
        /// null delegate later raises an exception that the read paths' catch blocks return as
        /// exception results.
        /// </summary>
        public EventViewerRecordsRuntime()
        {
            var type = typeof(T);
            var createEventViewerRecordFromEventRecordMethod = type.GetMethod("CreateEventViewerRecordFromEventRecord");

            if (createEventViewerRecordFromEventRecordMethod != null)
            {
                this._createEventViewerRecord =
                    (sessionGuid, eventRecord) =>
                    {
                        var result =
                            createEventViewerRecordFromEventRecordMethod.Invoke(null,
                                new object[] { sessionGuid, eventRecord }) as
                                EventViewerResult<T>;

                        // A null result means the method returned null or a value of another type.
                        // It is logged and passed on as null.
                        if (result == null)
                        {
                            DaLogger.Instance.Error(
                                new InvalidOperationException(
                                    "null eventViewerResult"));
                        }

                        return result;
                    };

                return;
            }


            DaLogger.Instance.Error(
                "EventViewerRecordsRuntime - createEventViewerRecordFromEventRecordMethod is null");
        }


        public Guid SessionGuid => _sessionGuid;

        /// <summary>
        /// True from the first successful connection until a complete disconnect resets the state.
        /// </summary>
        public bool QueryStarted
        {
            get
            {
                return _eventViewerRuntimeState != EventViewerRuntimeState.NotStarted;
            }
        }

        private EventViewerResult<T> CreateEventViewerRecordFromEventRecord(Guid sessionGuid, EventRecord eventRecord)
        {
            return _createEventViewerRecord(sessionGuid, eventRecord);
        }

        private static EventViewerSessionedException CreateEventLogWatcherException(Guid sessionGuid, Exception exception)
        {
            return new EventViewerSessionedException(sessionGuid, exception);
        }

        /// <summary>
        /// Runs on the watcher's callback thread under the same lock as the reader side. The
        /// incoming EventRecord is disposed in the finally block once converted, so T must copy
        /// anything it needs from it during conversion.
        /// </summary>
        private void EventLogWatcherProcessEvent(System.Guid sessionGuid, EventRecordWrittenEventArgs args)
        {
            lock (_eventLogWatcherRecords)
            {
                try
                {
                    if (args.EventException != null)
                    {
                        // Stored rather than thrown; the reading side reports it once the queue is
                        // empty.
                        _eventLogWatcherException = CreateEventLogWatcherException(sessionGuid, args.EventException);
                    }

                    if (args.EventRecord != null)
                    {
                        var result = CreateEventViewerRecordFromEventRecord(sessionGuid, args.EventRecord);
                        result.Log();
                        var eventViewerRecord = result.Result;
                        // Records whose conversion yields null are dropped silently apart from the
                        // logging in result.Log().
                        if (eventViewerRecord != null)
                        {
                            _eventLogWatcherRecords.AddLast(eventViewerRecord);
                        }
                    }
                }
                catch (Exception exception)
                {
                    DaLogger.Instance.Error(exception);
                    // The exception is kept so the reader still sees it after it has been
                    // logged.
                    _eventLogWatcherException = CreateEventLogWatcherException(sessionGuid, exception);
                }
                finally
                {
                    if (args.EventRecord != null)
                    {
                        args.EventRecord.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// A partial disconnect tears down reader, watcher and query but keeps the session, state,
        /// bookmark, counters and queued records. A complete disconnect also disposes the session
        /// and resets all of these. The first error from the reader or the watcher is kept, but an
        /// error from the query or session step replaces it.
        /// </summary>
        private EventViewerResult DisconnectFromEventRecordsServer(EventViewerDisconnectMode disconnectMode)
        {
            Exception tmpException = null;
            var isCompleteDisconnect = disconnectMode == EventViewerDisconnectMode.CompleteDisconnect;

            if (_currentEventLogReader != null)
            {
                try
                {
                    _currentEventLogReader.CancelReading();
                }
                catch (Exception exception)
                {
                    if (tmpException == null)
                    {
                        tmpException = exception;
                    }
                }
            }

            if (_currentEventLogWatcher != null)
            {
                try
                {
                    System.EventHandler<EventRecordWrittenEventArgs> eventHandler;
                    // Only the handler stored for the current session GUID is removed, using the
                    // delegate instance saved at subscription.
                    if (_sessionGuidToEventHandlerMap.TryGetValue(_sessionGuid, out eventHandler))
                    {
                        _currentEventLogWatcher.EventRecordWritten -= eventHandler;
                        _sessionGuidToEventHandlerMap.Remove(_sessionGuid);
                    }

                    _currentEventLogWatcher.Enabled = false;
                    _currentEventLogWatcher.Dispose();
                }
                catch (Exception exception)
                {
                    if (tmpException == null)
                    {
                        tmpException = exception;
                    }
                }
            }

            if (_currentEventLogQuery != null)
            {
                try
                {
                    // This is a work around because the EventLogQuery object implements a finalizer but does not implement IDispose
                    // It will cancel the event read when it gets disposed...:

                    _currentEventLogQuery.Session = null;
                }
                catch (Exception exception)
                {
                    tmpException = exception;
                }
            }

            if (_currentEventLogSession != null)
            {
                if (isCompleteDisconnect)
                {
                    try
                    {
                        _currentEventLogSession.Dispose();
                    }
                    catch (Exception exception)
                    {
                        tmpException = exception;
                    }
                }
                else
                {
                    // In a partial disconnect the session stays open for the next query, and only
                    // its pending operations are cancelled.
                    _currentEventLogSession.CancelCurrentOperations();
                }
            }

            _currentEventLogWatcher = null;
            _currentEventLogReader = null;
            _currentEventLogQuery = null;

            if (isCompleteDisconnect)
            {
                _currentEventLogSession = null;
            }

            // A fresh GUID makes any stored or late watcher error from the old session fail the
            // GUID check in ReadEventViewerRecordFromEventLogWatcher.
            if (isCompleteDisconnect)
            {
                _sessionGuid = System.Guid.NewGuid();
                _eventViewerRuntimeState = EventViewerRuntimeState.NotStarted;
                _bookmarkToFirstExistingEventRecord = null;
                _numberOfExistingEventRecordsRead = 0;
                _eventLogWatcherException = null;
                _eventLogWatcherRecords.Clear();
            }

            if (tmpException != null)
            {
                // The error is tagged with SessionGuid, which after a complete disconnect is
                // already the new GUID.
                return EventViewerResult.Exception(
                    new EventViewerSessionedException(this.SessionGuid, tmpException));
            }

            return EventViewerResult.Success();
        }

        /// <summary>
        /// Tears down the current objects, builds a fresh query and creates either a reader or a
        /// watcher, depending on the target state. Any exception during setup leaves
        /// _eventViewerRuntimeState unchanged and comes back as an exception result.
        /// </summary>
        private EventViewerResult SetupQueryAndConnectToEventRecordsServer(
            EventViewerRuntimeState nextEventViewerRuntimeState,
            EventViewerDisconnectMode disconnectMode)
        {
            var tmpExecuteCompleteDisconnect = disconnectMode == EventViewerDisconnectMode.CompleteDisconnect;

            // Without a session there is nothing to keep, so the teardown is forced to be complete
            // and a new session is created.
            if (_currentEventLogSession == null)
            {
                tmpExecuteCompleteDisconnect = true;
                disconnectMode = EventViewerDisconnectMode.CompleteDisconnect;
            }

            try
            {
                // The teardown's result is not inspected, so errors from closing old objects do
                // not stop the new setup.
                DisconnectFromEventRecordsServer(disconnectMode);


                if (tmpExecuteCompleteDisconnect)
                {
                    _currentEventLogSession = new EventLogSession(_eventLogHostNameOrIpAddress);
                }

                _currentEventLogQuery = new EventLogQuery(_eventLogName, PathType.LogName, _eventLogQuery);
                _currentEventLogQuery.Session = _currentEventLogSession;
                // Existing records are read in reverse, newest first. For a log holding records 1
                // to 100, the reader yields 100, 99, 98 and so on, and record 100 supplies the
                // bookmark.
                _currentEventLogQuery.ReverseDirection = !(nextEventViewerRuntimeState ==
                                                           EventViewerRuntimeState.RetrievingNewRecords);

                switch (nextEventViewerRuntimeState)
                {
                    case EventViewerRuntimeState.ReadingFirstExistingRecord:
                        // Now create Event reader
                        _currentEventLogReader = new EventLogReader(_currentEventLogQuery);
                        break;
                    case EventViewerRuntimeState.RetrievingNewRecords:
                        // With a bookmark, the watcher starts from the newest record already
                        // returned by the reader. Without one, for example when the cap was 0, it
                        // is created from the query alone.
                        if (_bookmarkToFirstExistingEventRecord != null)
                        {
                            _currentEventLogWatcher =
                                new EventLogWatcher(_currentEventLogQuery, _bookmarkToFirstExistingEventRecord);
                        }
                        else
                        {
                            _currentEventLogWatcher = new EventLogWatcher(_currentEventLogQuery);
                        }

                        _currentEventLogQuery.ReverseDirection = false;

                        // Captures the GUID current at subscription, so events raised by this
                        // watcher stay tagged with it even after _sessionGuid is replaced.
                        var sessionGuid = _sessionGuid; //  make clojure friendly
                        EventHandler<EventRecordWrittenEventArgs> eventHandler =
                            (send, args) => EventLogWatcherProcessEvent(sessionGuid, args);

                        _sessionGuidToEventHandlerMap[_sessionGuid] = eventHandler;

                        _currentEventLogWatcher.EventRecordWritten += eventHandler;
                        _currentEventLogWatcher.Enabled = true;
                        break;
                }

                // Reached only when setup succeeded.
                _eventViewerRuntimeState = nextEventViewerRuntimeState;
                return EventViewerResult.Success();
            }
            catch (Exception exception)
            {
                return EventViewerResult.Exception(new EventViewerSessionedException(SessionGuid, exception));
            }
        }

        /// <summary>
        /// Removes one queued record in arrival order. If the queue is empty, it returns the stored
        /// error when that error belongs to the current session, and otherwise Timeout(null), which
        /// means "nothing yet".
        /// </summary>
        private EventViewerResult ReadEventViewerRecordFromEventLogWatcher(out T eventViewerRecord)
        {
            eventViewerRecord = null;

            lock (_eventLogWatcherRecords)
            {
                if (_eventLogWatcherRecords.Count > 0)
                {
                    eventViewerRecord = _eventLogWatcherRecords.First.Value;
                    _eventLogWatcherRecords.RemoveFirst();
                }
                else if (_eventLogWatcherException != null && _eventLogWatcherException.SessionGuid == _sessionGuid)
                {
                    return EventViewerResult.Exception(new EventViewerSessionedException(SessionGuid,
                        _eventLogWatcherException.Exception));
                }
            }

            if (eventViewerRecord != null)
            {
                return EventViewerResult.Success();
            }

            return EventViewerResult.Timeout(null);
        }

        /// <summary>
        /// Reads one existing record with the per-record timeout. When the cap is reached, or the
        /// read yields no record, it swaps to the watcher.
        /// </summary>
        private EventViewerResult ReadEventViewerRecordtUsingEventRecordReader(out T eventViewerRecord)
        {
            eventViewerRecord = null;

            // With a cap of 50, reads 0 to 49 go to the reader; on the 51st call the count is 50,
            // so no read happens and the swap occurs. With a cap of 0, the very first call swaps,
            // and no bookmark has been taken.
            var existingEventRecordReadExceeded = _numberOfExistingEventRecordsRead >= _numberOfExistingEventRecordsToRead;

            try
            {
                if (!existingEventRecordReadExceeded)
                {
                    using (var currentEventRecord =
                        this._currentEventLogReader.ReadEvent(new TimeSpan(0, 0, 0, 0, _eventLogServerTimeout)))
                    {
                        if (currentEventRecord != null)
                        {
                            var result = CreateEventViewerRecordFromEventRecord(SessionGuid, currentEventRecord);
                            result.Log();
                            eventViewerRecord = result.Result;

                            // Only the first successfully read record sets the bookmark, because
                            // the state changes right after.
                            if (_eventViewerRuntimeState == EventViewerRuntimeState.ReadingFirstExistingRecord)
                            {
                                _bookmarkToFirstExistingEventRecord = currentEventRecord.Bookmark;
                                _eventViewerRuntimeState = EventViewerRuntimeState.ReadingOtherExistingRecords;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                return EventViewerResult.Exception(new EventViewerSessionedException(SessionGuid, exception));
            }

            // A null record here covers an exhausted reader, a timeout and a conversion that
            // returned null. A successful swap is reported as TimeOut, so this call delivers no
            // record and the next ReadEvent goes to the watcher.
            if (eventViewerRecord == null || existingEventRecordReadExceeded)
            {
                var result = SetupQueryAndConnectToEventRecordsServer(EventViewerRuntimeState.RetrievingNewRecords,
                    EventViewerDisconnectMode.PartialDisconnect);

                var status = result.EventViewerStatus;
                var sessionedException = result.SessionedException;

                if (status == EventViewerStatus.Success)
                {
                    status = EventViewerStatus.TimeOut;
                }

                return EventViewerResult.Create(status, sessionedException);
            }

            // Counted only when a record is delivered, so the swap path never increments the
            // count.
            _numberOfExistingEventRecordsRead++;
            return EventViewerResult.Success();
        }

        /// <summary>
        /// Stores the connection settings, caps the existing-record count and performs a complete
        /// disconnect followed by a fresh session and reader. A null timeout becomes 5000 ms, and a
        /// null count keeps the 1024 cap.
        /// </summary>
        public EventViewerResult ConnectToEventRecordsServer(string eventLogHostNameOrIpAddress,
            string eventLogName, string eventLogQuery, int? numberOfExistingEventRecordsToRead,
            int? eventLogServerTimeout)
        {
            this._eventLogHostNameOrIpAddress = eventLogHostNameOrIpAddress;

            if (eventLogServerTimeout.HasValue)
            {
                this._eventLogServerTimeout = (int)eventLogServerTimeout;
            }
            else
            {
                _eventLogServerTimeout = DefaultReadExistingEventRecordTimeout;
            }

            _eventLogName = eventLogName;
            _eventLogQuery = eventLogQuery;

            _numberOfExistingEventRecordsToRead = ExistingEventRecordsToReadMax;
            if (numberOfExistingEventRecordsToRead.HasValue)
            {
                _numberOfExistingEventRecordsToRead =
                    Math.Min(_numberOfExistingEventRecordsToRead, (int)numberOfExistingEventRecordsToRead);
            }

            return SetupQueryAndConnectToEventRecordsServer(EventViewerRuntimeState.ReadingFirstExistingRecord,
                EventViewerDisconnectMode.CompleteDisconnect);
        }

        /// <summary>
        /// True while the reader is still supplying existing records, before the swap to the
        /// watcher.
        /// </summary>
        public bool CurrentlyReadingExistingRecords
        {
            get
            {
                var readingFirstExistingRecords = _eventViewerRuntimeState ==
                                                  EventViewerRuntimeState.ReadingFirstExistingRecord;
                var readingOtherExistingRecords = _eventViewerRuntimeState ==
                                                  EventViewerRuntimeState.ReadingOtherExistingRecords;

                return readingFirstExistingRecords || readingOtherExistingRecords;
            }
        }

        public EventViewerResult DisconnectFromEventRecordsServer()
        {
            return DisconnectFromEventRecordsServer(EventViewerDisconnectMode.CompleteDisconnect);
        }

        /// <summary>
        /// Routes to the reader or the watcher by state and marks each record as Existing or
        /// RecentlyAdded. Calling it before a successful connect throws InvalidOperationException
        /// instead of returning a result.
        /// </summary>
        public EventViewerResult ReadEvent(out  T eventViewerRecord,
            out EventViewerRecordType eventViewerRecordType)
        {
            eventViewerRecord = null;
            eventViewerRecordType = EventViewerRecordType.NotSet;

            // if we are currently trying to read existing records, do that first
            switch (this._eventViewerRuntimeState)
            {
                case EventViewerRuntimeState.ReadingFirstExistingRecord:
                case EventViewerRuntimeState.ReadingOtherExistingRecords:

                    eventViewerRecordType = EventViewerRecordType.Existing;
                    return ReadEventViewerRecordtUsingEventRecordReader(out eventViewerRecord);
                case EventViewerRuntimeState.RetrievingNewRecords:

                    eventViewerRecordType = EventViewerRecordType.RecentlyAdded;
                    return ReadEventViewerRecordFromEventLogWatcher(out eventViewerRecord);
                default:
                    throw new InvalidOperationException(
                        $"Invalid State [{_eventViewerRuntimeState.ToString()}]");
            }
        }


        /// <summary>
        /// Opens a separate, short-lived session to the host and asks for the log's information. It
        /// never touches the runtime's own session, state or queue.
        /// </summary>
        public EventViewerResult ExecuteServerConnectionTests(string serverHostNameOrIpAddress, string eventLogName)
        {
            if (string.IsNullOrWhiteSpace(serverHostNameOrIpAddress))
            {
                // A null, empty or whitespace host name is rejected before any connection attempt.
                return
                    EventViewerResult.Exception(
                        new ArgumentException(UI.Resources.DaEventViewerSharedResources
                            .DaEventViewer_Invalid_HostName));
            }

            using (var eventLogSession = new EventLogSession(serverHostNameOrIpAddress))
            {
                try
                {
                    eventLogSession.GetLogInformation(eventLogName, PathType.LogName);
                }
                catch (Exception exception)
                {
                    // Any failure of the lookup, such as an unreachable host or unknown log,
                    // becomes an exception result tagged with the current session GUID.
                    return EventViewerResult.Exception(new EventViewerSessionedException(_sessionGuid, exception));
                }
            }

            return EventViewerResult.Success();
        }
    }
}
