/*
 * Every ILog call here funnels into the private WriteEntry, which builds the message text and
 * passes it to one TraceSource named after the executing assembly. The Format overloads run
 * string.Format before that call, and the exception overloads add the exception's ToLogString text
 * after a blank line. Each entry is flushed as soon as it is written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SimpleChannels.Utilities
{
    /// <summary>
    /// An <see cref="ILog"/> that uses <see cref="TraceSource"/>
    /// </summary>
    public class TraceLog : ILog
    {
        private readonly TraceSource _logSource;

        public TraceLog(IEnumerable<TraceListener> listeners)
        {
            // Setting the switch to All means the source passes every event type on, so any
            // filtering is left to the listeners.
            _logSource = new TraceSource(Assembly.GetExecutingAssembly().GetName().Name)
            {
                Switch = {Level = SourceLevels.All}
            };
            // The listener sequence is read once here, so later changes to the caller's collection
            // do not reach the source.
            _logSource.Listeners.AddRange(listeners.ToArray());
        }

        public void Info(int eventId, object message)
        {
            WriteEntry(TraceEventType.Information, eventId, message);
        }

        public void Info(int eventId, object message, Exception exception)
        {
            WriteEntry(TraceEventType.Information, eventId, message, exception);
        }

        public void InfoFormat(int eventId, string format, params object[] args)
        {
            // string.Format throws a FormatException if the format names a missing index, for
            // example "{1}" with a single argument.
            var msg = string.Format(format, args);
            WriteEntry(TraceEventType.Information, eventId, msg);
        }

        public void InfoFormat(int eventId, string format, Exception exception, params object[] args)
        {
            var msg = string.Format(format, args);
            WriteEntry(TraceEventType.Information, eventId, msg, exception);
        }

        public void Error(int eventId, object message)
        {
            WriteEntry(TraceEventType.Error, eventId, message);
        }

        public void Error(int eventId, object message, Exception exception)
        {
            WriteEntry(TraceEventType.Error, eventId, message, exception);
        }

        public void ErrorFormat(int eventId, string format, params object[] args)
        {
            var msg = string.Format(format, args);
            WriteEntry(TraceEventType.Error, eventId, msg);
        }

        public void ErrorFormat(int eventId, string format, Exception exception, params object[] args)
        {
            var msg = string.Format(format, args);
            WriteEntry(TraceEventType.Error, eventId, msg, exception);
        }

        private void WriteEntry(TraceEventType eventType, int eventId, object message, Exception exception = null)
        {
            var messageToLog = new StringBuilder();
            messageToLog.Append(message);

            if (exception != null)
            {
                // Two line breaks leave a blank line between the message and the exception text.
                messageToLog.Append(Environment.NewLine + Environment.NewLine);
                messageToLog.Append(exception.ToLogString());
            }

            _logSource.TraceData(eventType, eventId, messageToLog);
            // Flushing after each entry makes buffered listeners write it out at once.
            _logSource.Flush();
        }
    }
}
