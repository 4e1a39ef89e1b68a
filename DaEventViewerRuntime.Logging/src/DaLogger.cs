/*
 * Provides one process-wide logger that forwards Info and Error calls to a replaceable sink. The
 * instance is created lazily under a lock, and it is checked both before and inside the lock so
 * that only the first caller constructs it. Until SetupDaLogger installs another sink, calls go to
 * DefaultLoggerEventSink, which records nothing. Each call drops blank messages or null
 * exceptions, then holds the current lock object while calling the sink, so sink calls do not
 * overlap.
 */
using System;

namespace DaEventViewerRuntime.Logging
{
    public sealed class DaLogger
    {
        private static readonly object _instanceLockObject = new object();
        private static DaLogger _instance = null;
        public static DaLogger Instance
        {
            get
            {
                if (_instance != null) { return _instance; }

                lock (_instanceLockObject)
                {
                    if (_instance != null) { return _instance; }

                    return _instance = new DaLogger();
                }
            }
        }

        private static IDaLoggerEventSink _daLoggerEventSink = new DefaultLoggerEventSink();
        private object _logLockObjectDefault = new object();
        private object _logLockObject = null;

        private DaLogger()
        {
            _logLockObject = _logLockObjectDefault;
        }

        /// <summary>
        /// A null sink is ignored, keeping the current sink and lock. A lock object shared with
        /// other code serializes sink calls with that code, and null reverts to the private default
        /// lock.
        /// </summary>
        public void SetupDaLogger(IDaLoggerEventSink daLoggerEventSink, object lockObject = null)
        {
            if (daLoggerEventSink == null) { return; }

            _daLoggerEventSink = daLoggerEventSink;
            _logLockObject = lockObject ?? _logLockObjectDefault;
        }

        public void Info(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) { return; }

            lock (_logLockObject)
            {
                _daLoggerEventSink.Info(message);
            }
        }

        public void Info(Exception ex)
        {
            if (ex == null) { return; }

            lock (_logLockObject)
            {
                _daLoggerEventSink.Info(ex);
            }
        }

        /// <summary>
        /// Both parts are required: a blank message or a null exception logs nothing, with no
        /// fallback to the single-argument overloads.
        /// </summary>
        public void Info(string message, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(message)) { return; }
            if (ex == null) { return; }

            lock (_logLockObject)
            {
                _daLoggerEventSink.Info(message, ex);
            }
        }

        public void Error(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) { return; }
            lock (_logLockObject)
            {
                _daLoggerEventSink.Error(message);
            }
        }

        public void Error(Exception ex)
        {
            if (ex == null) { return; }

            lock (_logLockObject)
            {
                _daLoggerEventSink.Error(ex);
            }
        }

        public void Error(string message, Exception ex)
        {
            if (string.IsNullOrWhiteSpace(message)) { return; }
            if (ex == null) { return; }

            lock (_logLockObject)
            {                
                _daLoggerEventSink.Error(message, ex);
            }
        }
    }
}
