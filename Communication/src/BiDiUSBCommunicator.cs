using System;
using System.Collections.Generic;
using System.Linq;
using WinUSBNet;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Common.Framework.Properties;
using PrintEngine.Logging;
using System.Threading;

namespace Communication
{
    /// <summary>
    /// USB communicator for two printer kinds: WinUSB interfaces and USB print devices given as a
    /// native handle. One shared event links the async callbacks to the waiting thread, so an
    /// instance must not run overlapping calls.
    /// </summary>
    class BiDiUSBCommunicator : IBiDiCommunicator
    {
        private ManualResetEvent _manualTimeTo;
        private WinUSBNet.USBInterface _currentUSBDevice;
        private IntPtr _printPrinterDevice;
        private readonly USBPrintPrintersCommunicator _usbPrintPrintersCommunicator = new USBPrintPrintersCommunicator(null);
        private IAsyncResult _result;
        private bool _dataReadSuccessfully;
        private bool _dataWrittenSuccessfully;

        /// <summary>
        /// Writes the whole buffer. On WinUSB, buffers over 8000 bytes go out in 8000-byte chunks,
        /// and each chunk must finish within the timeout before the next one starts.
        /// </summary>
        public bool SendData(byte[] dataToWrite, int timeOutValue, object currentDevice, ComConnector.PrinterType usbPrinterType, out int bytesWritten, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            bytesWritten = 0;
            try
            {
                _manualTimeTo = new ManualResetEvent(false);

                switch (usbPrinterType)
                {
                    case ComConnector.PrinterType.WinUSBPrinter:
                        _currentUSBDevice = currentDevice as USBInterface;
                        if (_currentUSBDevice != null)
                        {
                            // The per-transfer pipe timeout is fixed at 5000 ms here and is
                            // independent of timeOutValue, which only bounds the wait below.
                            _currentUSBDevice.OutPipe.Policy.PipeTransferTimeout = 5000;
                            if (dataToWrite.Length > 8000)
                            {
                                // Chunk index runs 0..Length/8000. For example, 20000 bytes give
                                // chunks of 8000, 8000 and 4000.
                                for (int i = 0; i <= dataToWrite.Length/8000; i++)
                                {
                                    byte[] data = dataToWrite.Skip(i*8000).Take(8000).ToArray();
                                    // A fresh, unsignalled event per chunk stops an earlier
                                    // chunk's completion from releasing this wait.
                                    _manualTimeTo = new ManualResetEvent(false);
                                    IAsyncResult writeResult = _currentUSBDevice.OutPipe.BeginWrite(data, 0, data.Length, WrittenSuccessfully, null);
                                    _dataWrittenSuccessfully = WaitForExecution(timeOutValue) && EndWrite(writeResult);
                                    if (!_dataWrittenSuccessfully)
                                    {
                                        string reason = Resources.PrintEngineReadWriteErrorReasonUnknown;
                                        printerCommunicationErrors.AddWriteError(reason);

                                        // Counts only the chunks finished before the failed one. A
                                        // failure at i = 1 reports 8000 bytes.
                                        bytesWritten = 8000 * i;
                                        break;
                                    }
                                }
                                if (_dataWrittenSuccessfully)
                                {
                                    bytesWritten = dataToWrite.Length;
                                }
                            }
                            else
                            {
                                _manualTimeTo = new ManualResetEvent(false);
                                IAsyncResult writeResult = _currentUSBDevice.OutPipe.BeginWrite(dataToWrite, 0, dataToWrite.Length, WrittenSuccessfully, null);
                                _dataWrittenSuccessfully = WaitForExecution(timeOutValue) && EndWrite(writeResult);
                                if (!_dataWrittenSuccessfully)
                                {
                                    string reason = Resources.PrintEngineReadWriteErrorReasonUnknown;
                                    printerCommunicationErrors.AddWriteError(reason);

                                }
                                // WinUSB single write is all-or-nothing: the byte count is either
                                // the full length or zero.
                                bytesWritten = (_dataWrittenSuccessfully) ? dataToWrite.Length : 0;
                                    
                            }

                        }
                        else
                        {
                            string reason = Resources.PrintEngineReadWriteErrorReasonNoDevice;
                            printerCommunicationErrors.AddWriteError(reason);
                        }

                        return _dataWrittenSuccessfully;
                    case ComConnector.PrinterType.USBPrintPrinter:
                        // For this printer type the device object must be a boxed IntPtr handle;
                        // any other type throws and is caught below.
                        _printPrinterDevice = (IntPtr)(currentDevice);
                        if (_printPrinterDevice != IntPtr.Zero)
                        {
                            _dataWrittenSuccessfully = _usbPrintPrintersCommunicator.SendData(_printPrinterDevice, dataToWrite, timeOutValue, out bytesWritten, printerCommunicationErrors);
                            // The count returned by the inner call is replaced by all-or-nothing:
                            // full length on success, otherwise zero.
                            bytesWritten = (_dataWrittenSuccessfully) ? dataToWrite.Length : 0;
                        }
                        else
                        {
                            string reason = Resources.PrintEngineReadWriteErrorReasonNoDevice;
                            printerCommunicationErrors.AddWriteError(reason);
                        }

                        return _dataWrittenSuccessfully;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                string reason = Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddWriteError(reason, ex);
                ProxyLogger.Instance.Error(ex);
                return false;
            }

        }

        /// <summary>
        /// Offset-based write. It writes synchronously with the pipe timeout set to timeOutValue
        /// and reports the count the driver returns. Exceptions here are only logged and add
        /// nothing to the error list.
        /// </summary>
        public bool SendData(byte[] dataToWrite, int offset, int bytesToWrite, int timeOutValue, object currentDevice, ComConnector.PrinterType usbPrinterType, out int bytesWritten, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            bytesWritten = 0;
            _dataWrittenSuccessfully = false;

            try
            {
                switch (usbPrinterType)
                {
                    case ComConnector.PrinterType.WinUSBPrinter:
                        _currentUSBDevice = currentDevice as USBInterface;
                        if (_currentUSBDevice != null)
                        {
                            _currentUSBDevice.OutPipe.Policy.PipeTransferTimeout = timeOutValue;
                            uint bw;
                            _dataWrittenSuccessfully = _currentUSBDevice.OutPipe.Write(dataToWrite, offset, bytesToWrite, out bw);
                            if (!_dataWrittenSuccessfully)
                            {
                                string reason = Resources.PrintEngineReadWriteErrorReasonUnknown;
                                printerCommunicationErrors.AddWriteError(reason);
                            }
                            bytesWritten = (int)bw;
                        }
                        else
                        {
                            string reason = Resources.PrintEngineReadWriteErrorReasonNoDevice;
                            printerCommunicationErrors.AddWriteError(reason);
                        }

                        return _dataWrittenSuccessfully;
                    case ComConnector.PrinterType.USBPrintPrinter:
                        _printPrinterDevice = (IntPtr)(currentDevice);
                        if (_printPrinterDevice != IntPtr.Zero)
                        {
                            ProxyLogger.Instance.Info($"SendData dataToWrite.Length: {dataToWrite.Length}, offset: {offset}, bytesToWrite: {bytesToWrite}");
                            int bw;
                            _dataWrittenSuccessfully = _usbPrintPrintersCommunicator.SendData(_printPrinterDevice, dataToWrite, offset, bytesToWrite, timeOutValue, out bw, printerCommunicationErrors);
                            bytesWritten = bw;
                            ProxyLogger.Instance.Info($"SendData bytesWritten: {bytesWritten}");
                        }
                        else
                        {
                            string reason = Resources.PrintEngineReadWriteErrorReasonNoDevice;
                            printerCommunicationErrors.AddWriteError(reason);
                        }

                        return _dataWrittenSuccessfully;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads one transfer into dataToRead. isMultiSegmentRead is accepted but not used in this
        /// method.
        /// </summary>
        public bool ReadData(ref byte[] dataToRead, int timeOutValue, object currentDevice, ComConnector.PrinterType usbPrinterType, out int bytesRead, List<PrinterCommunicationError> printerCommunicationErrors, bool isMultiSegmentRead = false)
        {
            bytesRead = 0;
            try
            {
                switch (usbPrinterType)
                {
                    case ComConnector.PrinterType.WinUSBPrinter:
                        _dataReadSuccessfully = false;
                        _currentUSBDevice = currentDevice as USBInterface;
                        // The event must be reset before BeginRead, because the callback may fire
                        // before WaitForExecution runs.
                        _manualTimeTo = new ManualResetEvent(false);
                        if (_currentUSBDevice != null)
                        {
                            _currentUSBDevice.InPipe.Policy.PipeTransferTimeout = timeOutValue;
                            _result = _currentUSBDevice.InPipe.BeginRead(dataToRead, 0, dataToRead.Length, ReadSuccessfully, null);

                        }
                        else
                        {
                            string reason = Resources.PrintEngineReadWriteErrorReasonNoDevice;
                            printerCommunicationErrors.AddReadError(reason);
                            return _dataReadSuccessfully;
                        }
                        _dataReadSuccessfully = WaitForExecution(timeOutValue);
                        if (!_dataReadSuccessfully)
                        {
                            string reason = Resources.PrintEngineReadWriteErrorReasonUnknown;
                            printerCommunicationErrors.AddReadError(reason);
                        }

                        if (_currentUSBDevice != null)
                        {
                            // EndRead is called even after a timed-out wait, so this call can
                            // block until the transfer itself ends.
                            bytesRead = _currentUSBDevice.InPipe.EndRead(_result);
                        }
                        return _dataReadSuccessfully;
                    case ComConnector.PrinterType.USBPrintPrinter:
                        _printPrinterDevice = (IntPtr)(currentDevice);
                        if (_printPrinterDevice != IntPtr.Zero)
                        {
                            _dataReadSuccessfully = _usbPrintPrintersCommunicator.ReadData(_printPrinterDevice, ref dataToRead, timeOutValue, out bytesRead, printerCommunicationErrors);
                        }
                        else
                        {
                            string reason = Resources.PrintEngineReadWriteErrorReasonNoDevice;
                            printerCommunicationErrors.AddReadError(reason);
                        }

                        return _dataReadSuccessfully;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                string reason = Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddReadError(reason, ex);
                ProxyLogger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>Ends a write that signalled; a failed transfer is logged and reported as not written.</summary>
        private bool EndWrite(IAsyncResult writeResult)
        {
            try
            {
                _currentUSBDevice.OutPipe.EndWrite(writeResult);
                return true;
            }
            catch (USBException ex)
            {
                ProxyLogger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Waits 500 ms less than the caller's timeout; for example, 3000 gives a 2500 ms wait.
        /// Returns false if no completion callback signals in time.
        /// </summary>
        private bool WaitForExecution(int time)
        {
            return _manualTimeTo.WaitOne(time - 500);
        }

        /// <summary>
        /// Completion callbacks only signal the event. Success means the transfer finished, not
        /// that it moved every byte.
        /// </summary>
        private void WrittenSuccessfully(IAsyncResult result)
        {
            _manualTimeTo.Set();
        }

        private void ReadSuccessfully(IAsyncResult result)
        {
            _manualTimeTo.Set();
        }
    }
}
