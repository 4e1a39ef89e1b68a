/*
 * Declares the six calls DaLogger forwards, Info and Error, each taking a message, an exception,
 * or both.
 */
using System;

namespace DaEventViewerRuntime.Logging
{
    public interface IDaLoggerEventSink
    {
        void Info(string message);
        void Info(Exception ex);
        void Info(string message, Exception ex);

        void Error(string message);
        void Error(Exception ex);
        void Error(string message, Exception ex);
    }
}
