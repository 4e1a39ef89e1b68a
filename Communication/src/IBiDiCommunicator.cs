/*
 * Declares the byte-level contract for talking to a printer: two write overloads and one read,
 * each with a timeout, an untyped device object and a printer type. Each reports a byte count
 * through an out parameter and appends failures to a list the caller supplies.
 */
using System.Collections.Generic;

using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace Communication
{
    /// <summary>
    /// This Interface containes all the mehtods to do write and read from the printer device.
    /// </summary>
    internal interface IBiDiCommunicator
    {
        bool SendData(byte[] dataToWrite,
                      int timeOutValue,
                      object currentUSBDevice,
                      ComConnector.PrinterType usbPrinterType,
                      out int bytesWritten,
                      List<PrinterCommunicationError> printerCommunicationErrors);
        /// <summary>
        /// Writes only the slice of bytesToWrite bytes that starts at offset, not the whole array.
        /// </summary>
        bool SendData(byte[] dataToWrite, int offset, int bytesToWrite,
                      int timeOutValue,
                      object currentDevice,
                      ComConnector.PrinterType usbPrinterType,
                      out int bytesWritten,
                      List<PrinterCommunicationError> printerCommunicationErrors);
        /// <summary>
        /// The buffer is passed by ref, so an implementation may replace the caller's array.
        /// </summary>
        bool ReadData(ref byte[] dataToRead,
                      int timeOutValue,
                      object currentUSBDevice,
                      ComConnector.PrinterType usbPrinterType,
                      out int bytesRead,
                      List<PrinterCommunicationError> printerCommunicationErrors,
                      bool isNewWifiChipPrinter = false);
    }
}
