/*
 * Result objects pairing a status, an optional session-tagged exception and an optional value. The
 * generic class carries a value of type T. The non-generic EventViewerResult fixes T to
 * EventViewerResultNone for operations that return only a status, and its factories cover success,
 * exception, timeout and arbitrary status.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using DaEventViewerRuntime.Logging;

namespace DaEventViewerRuntime
{
    /// <summary>
    /// No instance can be created because the only constructor is private, so the Result of a
    /// non-generic EventViewerResult is always null.
    /// </summary>
    public class EventViewerResultNone
    {
        private EventViewerResultNone()
        {
        }
    }

    public class EventViewerResult<T>
    {
        private readonly EventViewerStatus _eventViewerStatus;
        private readonly EventViewerSessionedException _eventViewerSessionedException;
        private readonly T _result;

        protected EventViewerResult(T result)
        {
            _eventViewerStatus = EventViewerStatus.Success;
            _result = result;
        }

        protected EventViewerResult(EventViewerSessionedException sessionedException)
        {
            _eventViewerSessionedException = sessionedException;
            _eventViewerStatus = EventViewerStatus.Exception;
            _result = default(T);
        }

        /// <summary>
        /// Status is Exception even though a value is also carried, so callers can return partial
        /// data with an error.
        /// </summary>
        protected EventViewerResult(T result, EventViewerSessionedException sessionedException)
        {
            _eventViewerSessionedException = sessionedException;
            _eventViewerStatus = EventViewerStatus.Exception;
            _result = result;
        }

        /// <summary>
        /// The only constructor that accepts an arbitrary status. Timeout and Create use it.
        /// </summary>
        protected EventViewerResult(EventViewerStatus eventViewerStatus, EventViewerSessionedException sessionedException)
        {
            _eventViewerStatus = eventViewerStatus;
            _eventViewerSessionedException = sessionedException;
            _result = default(T);
        }


        public EventViewerStatus EventViewerStatus
        {
            get { return _eventViewerStatus; }
        }

        public EventViewerSessionedException SessionedException
        {
            get { return _eventViewerSessionedException; }
        }


        /// <summary>
        /// Depends only on the type argument, not on whether _result is null: a successful
        /// EventViewerResult&lt;T&gt; holding null still reports true.
        /// </summary>
        public bool HasResult
        {
            get { return typeof(T) != typeof(EventViewerResultNone); }
        }

        public T Result
        {
            get
            {
                return _result;
            }
        }

        public static EventViewerResult<T> Exception(EventViewerSessionedException sessionedException)
        {
            return new EventViewerResult<T>(sessionedException);
        }

        public static EventViewerResult<T> Exception(T result, Exception exception)
        {
            return new EventViewerResult<T>(result, new EventViewerSessionedException(exception));
        }

        public static EventViewerResult<T> Exception(T result, EventViewerSessionedException sessionedException)
        {
            return new EventViewerResult<T>(result, sessionedException);
        }

        public static EventViewerResult<T> Success(T result)
        {
            return new EventViewerResult<T>(result);
        }

        /// <summary>
        /// Logs only when an exception is present, whatever the status, so Timeout(null) logs
        /// nothing.
        /// </summary>
        public void Log()
        {
            if (SessionedException != null && SessionedException.Exception != null)
            {
                DaLogger.Instance.Error(SessionedException.Exception);
            }
        }
    }

    public class EventViewerResult : EventViewerResult<EventViewerResultNone>
    {
        /// <summary>
        /// One shared instance serves every Success() call; its fields are readonly, so callers
        /// cannot alter it.
        /// </summary>
        private static EventViewerResult _success = new EventViewerResult();

        private EventViewerResult(EventViewerSessionedException sessionedException) : base(sessionedException)
        {
        }

        private EventViewerResult(EventViewerStatus eventViewerStatus,
            EventViewerSessionedException sessionedException) : base(eventViewerStatus, sessionedException)
        {
        }

        /// <summary>
        /// The cast selects the T constructor, because a bare null would match both it and the
        /// EventViewerSessionedException constructor.
        /// </summary>
        private EventViewerResult() : base((EventViewerResultNone)null)
        {
        }

        /// <summary>
        /// The wrapped exception gets Guid.Empty because no session is known here.
        /// </summary>
        public static EventViewerResult Exception(Exception exception)
        {
            return Exception(new EventViewerSessionedException(exception));
        }

        public static EventViewerResult Exception(EventViewerSessionedException sessionedException)
        {
            return new EventViewerResult(sessionedException);
        }

        public static EventViewerResult Create(EventViewerStatus eventViewerStatus,
            EventViewerSessionedException sessionedException)
        {
            return new EventViewerResult(eventViewerStatus, sessionedException);
        }

        public static EventViewerResult Success()
        {
            return _success;
        }

        public static EventViewerResult Timeout(EventViewerSessionedException sessionedException)
        {
            return new EventViewerResult(EventViewerStatus.TimeOut, sessionedException);
        }
    }
}
