using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using System.Threading;
using PrintEngine.Common.Framework.Properties;

namespace Communication
{
    /// <summary>
    /// Socket-based communicator. Each call re-reads the device argument, so one instance can serve
    /// any socket passed in. Failures are returned as false and added to the caller's error list
    /// rather than thrown.
    /// </summary>
    class BiDiEthernetCommunicator : IBiDiCommunicator
    {
        private ManualResetEvent _manualTimeTo;
        private Socket _currentEthernetDevice;
        private bool _dataReadSuccessfully;
        private bool _dataWrittenSuccessfully;
        private int _numberOfBytesTransacted;

        /// <summary>
        /// Sends the whole buffer in one Send call. It succeeds only if the socket reports every
        /// byte sent; a short count is recorded as an unknown write error.
        /// </summary>
        public bool SendData(byte[] dataToWrite, int timeOutValue, object currentDevice, ComConnector.PrinterType usbPrinterType, out int bytesWritten, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            bytesWritten = 0;
            // The device must be a connected Socket. Anything else is reported as "no device"
            // before any I/O is tried.
            _currentEthernetDevice = currentDevice as Socket;
            if (_currentEthernetDevice == null)
            {
                string reason = Resources.PrintEngineReadWriteErrorReasonNoDevice;
                printerCommunicationErrors.AddWriteError(reason);
                return false;
            }
            if (!_currentEthernetDevice.Connected)
            {
                string reason = Resources.PrintEngineReadWriteErrorReasonNotConnected;
                printerCommunicationErrors.AddWriteError(reason);
                return false;
            }

            _dataWrittenSuccessfully = false;
            try
            {
                // SendTimeout is in milliseconds and stays set on the caller's socket after this
                // call.
                _currentEthernetDevice.SendTimeout = timeOutValue;
                ProxyLogger.Instance.DebugFormat("socket bytes to write = {0}", dataToWrite.Length);
                int data = _currentEthernetDevice.Send(dataToWrite, 0, dataToWrite.Length, SocketFlags.None);
                bytesWritten = data;
                if (data == dataToWrite.Length)
                {
                    _dataWrittenSuccessfully = true;
                }
                else
                {
                    string reason = Resources.PrintEngineReadWriteErrorReasonUnknown;
                    printerCommunicationErrors.AddWriteError(reason);
                }
                ProxyLogger.Instance.DebugFormat("socket bytes to sent = {0} [{1}]", data, dataToWrite.Length);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error("socket write exception", ex);
                string reason = Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddWriteError(reason, ex);
            }
            return _dataWrittenSuccessfully;
        }

        /// <summary>
        /// Sends bytesToWrite bytes starting at offset. When the count already equals the array
        /// length, offset is ignored and the whole array is sent.
        /// </summary>
        public bool SendData(byte[] dataToWrite, int offset, int bytesToWrite, int timeOutValue, object currentDevice, ComConnector.PrinterType usbPrinterType, out int bytesWritten, List<PrinterCommunicationError> printerCommunicationErrors)
        {
                if (dataToWrite.Length != bytesToWrite)
                {
                    // Copies the requested slice. For example, length 100, offset 10, count 50
                    // gives bytes 10..59. A range running past the end gives fewer bytes and
                    // throws below.
                    dataToWrite = dataToWrite.Skip(offset).Take(bytesToWrite).ToArray();
                    if (dataToWrite.Length != bytesToWrite)
                    {
                        throw new ArgumentException();
                    }
                }
                return SendData(dataToWrite, timeOutValue, currentDevice, usbPrinterType, out bytesWritten, printerCommunicationErrors);
        }

        /// <summary>
        /// Reads at most dataToRead.Length bytes in a single Receive. Returns true only if at least
        /// one byte arrived.
        /// </summary>
        public bool ReadData(ref byte[] dataToRead, int timeOutValue, object currentDevice, ComConnector.PrinterType usbPrinterType, out int bytesRead, List<PrinterCommunicationError> printerCommunicationErrors, bool isNewWifiChipPrinter)
        {
            bytesRead = 0;
            _currentEthernetDevice = currentDevice as Socket;
            if (_currentEthernetDevice == null)
            {
                string reason = Resources.PrintEngineReadWriteErrorReasonNoDevice;
                printerCommunicationErrors.AddReadError(reason);
                return false;
            }
            if (!_currentEthernetDevice.Connected)
            {
                string reason = Resources.PrintEngineReadWriteErrorReasonNotConnected;
                printerCommunicationErrors.AddReadError(reason);
                return false;
            }

            _dataReadSuccessfully = false;
            ProxyLogger.Instance.DebugFormat("socket bytes to read = {0}", dataToRead.Length);

            try
            {
                _currentEthernetDevice.ReceiveTimeout = timeOutValue;
                int newData = 0;
                // The receive flags depend on the printer's network chip, so the two branches must
                // stay separate.
                if (isNewWifiChipPrinter)
                {
                    newData = _currentEthernetDevice.Receive(dataToRead, 0, dataToRead.Length, SocketFlags.None);
                }
                else
                {
                    newData = _currentEthernetDevice.Receive(dataToRead, 0, dataToRead.Length, (SocketFlags)8);
                }
                // A return of zero counts as a failure here, although the socket may still report
                // itself connected.
                if (newData > 0)
                {
                    bytesRead = newData;
                    _dataReadSuccessfully = true;
                }
                else
                {
                    string reason = Resources.PrintEngineReadWriteErrorReasonUnknown;
                    printerCommunicationErrors.AddReadError(reason);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error("socket read exception", ex);
                string reason = Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddReadError(reason, ex);
            }
            return _dataReadSuccessfully;
        }
    }
}
