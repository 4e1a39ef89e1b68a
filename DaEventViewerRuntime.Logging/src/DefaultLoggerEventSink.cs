/*
 * Discards every Info and Error call: each method only checks its arguments and returns, so
 * DaLogger records nothing until another sink is set up.
 */
using System;

namespace DaEventViewerRuntime.Logging
{
    /// <summary>
    /// Passing a new instance to SetupDaLogger silences logging again after another sink was
    /// installed.
    /// </summary>
    public class DefaultLoggerEventSink : IDaLoggerEventSink
    {
        public void Info(string message)
        {
            if (string.IsNullOrEmpty(message)) { return; }
        }

        public void Info(Exception ex)
        {
            if (ex == null) { return; }
        }

        public void Info(string message, Exception ex)
        {
            if (string.IsNullOrEmpty(message)) { return; }
            if (ex == null) { return; }
        }

        public void Error(string message)
        {
            if (string.IsNullOrEmpty(message)) { return; }
        }

        public void Error(Exception ex)
        {
            if (ex == null) { return; }
        }

        public void Error(string message, Exception ex)
        {
            if (string.IsNullOrEmpty(message)) { return; }
            if (ex == null) { return; }
        }
    }
}
