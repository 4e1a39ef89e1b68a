// Written for the build: the communication errors that the printer connections, the printer services, direct printing
// and TORVOVO.NetworkPrinters.App collect and report.
using System;
using System.Collections.Generic;

namespace PrintEngine.Common.Framework.DiscoveryAndCommunication
{
    /// <summary>The step of the printer communication that failed.</summary>
    public enum PrinterCommunicationErrorType
    {
        Connect,
        Write,
        Read,
        BidiData
    }

    /// <summary>One error met while talking to a printer: what failed, why, and the exception if any.</summary>
    public class PrinterCommunicationError
    {
        public PrinterCommunicationError(PrinterCommunicationErrorType errorType, string message, Exception exception = null)
        {
            ErrorType = errorType;
            Message = message;
            Exception = exception;
        }

        public PrinterCommunicationErrorType ErrorType { get; }

        public string Message { get; }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Adds errors to the list a caller handed in; callers that pass no list (null) collect nothing.
    /// </summary>
    public static class PrinterCommunicationErrorExtensions
    {
        public static void AddConnectError(this List<PrinterCommunicationError> errors, string message, Exception exception = null)
        {
            Add(errors, PrinterCommunicationErrorType.Connect, message, exception);
        }

        public static void AddWriteError(this List<PrinterCommunicationError> errors, string message, Exception exception = null)
        {
            Add(errors, PrinterCommunicationErrorType.Write, message, exception);
        }

        public static void AddReadError(this List<PrinterCommunicationError> errors, string message, Exception exception = null)
        {
            Add(errors, PrinterCommunicationErrorType.Read, message, exception);
        }

        public static void AddBidiDataError(this List<PrinterCommunicationError> errors, string message, Exception exception = null)
        {
            Add(errors, PrinterCommunicationErrorType.BidiData, message, exception);
        }

        private static void Add(List<PrinterCommunicationError> errors, PrinterCommunicationErrorType errorType, string message, Exception exception)
        {
            errors?.Add(new PrinterCommunicationError(errorType, message, exception));
        }
    }
}
