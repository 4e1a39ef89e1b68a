/*
 * Pairs an Exception with the session GUID in effect when it happened, so readers can tell errors
 * of the current session from stale ones. It is a plain holder and does not derive from Exception.
 * The one-argument constructor uses Guid.Empty.
 */
using System;
using DaEventViewerRuntime.Logging;

namespace DaEventViewerRuntime
{
    public class EventViewerSessionedException
    {
        public EventViewerSessionedException(Guid sessionGuid, Exception exception)
        {
            SessionGuid = sessionGuid;
            Exception = exception;
        }

        public EventViewerSessionedException(Exception exception)
        {
            SessionGuid = Guid.Empty;
            Exception = exception;
        }

        public Guid SessionGuid { get; private set; }

        public Exception Exception { get; private set; }


        /// <summary>
        /// Always returns null; it names the absence of an exception at call sites.
        /// </summary>
        public static EventViewerSessionedException Null
        {
            get { return null; }
        }
    }
}
