/*
 * Adapts the sink calls to a log4net ILog, forwarding to the matching Info or Error method after
 * dropping null or empty messages and null exceptions.
 */
using System;
using log4net;

namespace DaEventViewerRuntime.Logging
{
    public class Log4NetLoggerEventSink : IDaLoggerEventSink
    {
        private readonly ILog _log;

        public Log4NetLoggerEventSink(ILog log)
        {
            // A null log is rejected here, so every later call can use _log without checking.
            if (log == null) { throw new ArgumentNullException(); }            
            _log = log;
        }

        public void Error(Exception ex)
        {
            if (ex == null) { return; }

            // With no message given, the exception's Message text becomes the log message, and the
            // exception is attached for its details.
            _log.Error(ex.Message, ex);
        }

        public void Error(string message)
        {
            // A whitespace-only message such as "  " passes this check, though DaLogger drops it
            // earlier.
            if (string.IsNullOrEmpty(message)) { return; }

            _log.Error(message);
        }

        public void Error(string message, Exception ex)
        {
            if (string.IsNullOrEmpty(message)) { return; }
            if (ex == null) { return; }

            _log.Error(message, ex);
        }

        public void Info(Exception ex)
        {
            if (ex == null) { return; }

            _log.Info(ex.Message, ex);
        }

        public void Info(string message)
        {
            if (string.IsNullOrEmpty(message)) { return; }

            _log.Info(message);
        }

        public void Info(string message, Exception ex)
        {
            if (string.IsNullOrEmpty(message)) { return; }
            if (ex == null) { return; }

            _log.Info(message, ex);
        }
    }
}
