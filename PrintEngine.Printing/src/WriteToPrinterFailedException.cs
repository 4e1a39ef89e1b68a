// Written for the build: thrown by a print processor when the job could not be written to the printer.
using System;

namespace PrintEngine.Printing
{
    [Serializable]
    public class WriteToPrinterFailedException : Exception
    {
        public WriteToPrinterFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
