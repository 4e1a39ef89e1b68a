/*
 * Opens a printer device path for overlapped Win32 I/O and performs timed reads and writes on a
 * handle the caller passes in. DoReadData and DoSendData follow the same sequence: create an
 * event, pack an Overlapped around it, pin the buffer and issue the call. If the call is pending,
 * they wait on the event with the timeout, cancel on any other wait outcome, and collect the byte
 * count with GetOverlappedResult. Expected failures are appended to the caller's error list and
 * return false, while exceptions are recorded and rethrown. Dispose closes the handle opened by
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Common.Framework.Properties;
using PrintEngine.Logging;

namespace Communication
{
    /// <summary>
    /// PrintPrinters read-write implementation through USB communication
    /// </summary>
    internal class USBPrintPrintersCommunicator
    {
        /// <summary>
        /// Requests both read and write access, since this one handle serves both directions.
        /// </summary>
        private const uint GenericDesiredAccess = 0xC0000000;
        private const uint OpenExisting = 3;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint ErrorIoPending = 997;
        /// <summary>
        /// WaitForSingleObject returns this value when the timeout elapses; any other nonzero
        /// result is handled as an unknown failure.
        /// </summary>
        private const int WaitTimeoutErrorNumber = 258;

        private readonly string _devicePath = null;
        public USBPrintPrintersCommunicator(string devicePath = null)
        {
            this._devicePath = devicePath;
            // Share mode 0 asks for exclusive access to the device. The returned handle is stored
            // without a check here, so the read and write paths validate the handle they receive.
            this.USBDevice = NativeWin32.CreateFile(this._devicePath,
                                  GenericDesiredAccess,
                                  0,
                                  IntPtr.Zero,
                                  OpenExisting,
                                  FILE_FLAG_OVERLAPPED,
                                  IntPtr.Zero);
        }
        public IntPtr USBDevice { get; set; }
        /// <summary>
        /// Closes USBDevice only when it passes the validity check, then sets it to the -1 handle
        /// value regardless.
        /// </summary>
        internal void Dispose(object currentDevice)
        {
            if (currentDevice != null)
            {
                currentDevice = IntPtr.Zero;
            }

            if (NativeWin32.IsThisHandleValid(USBDevice))
            {
                NativeWin32.CloseHandle(USBDevice);
            }

            USBDevice = IntPtr.Add(IntPtr.Zero, -1);
        }
        /// <summary>
        /// Works on the handle passed in, not on USBDevice.
        /// </summary>
        internal bool ReadData(IntPtr printPrinterDevice,
                               ref byte[] dataToRead,
                               int timeOutValue,
                               out int bytesRead,
                               List<PrinterCommunicationError> printerCommunicationErrors)
        {
            return DoReadData(printPrinterDevice, ref dataToRead, timeOutValue, out bytesRead, printerCommunicationErrors);
        }
        internal static unsafe bool DoReadData(IntPtr printPrinterDevice,
                                               ref byte[] dataToRead,
                                               int timeOutValue,
                                               out int bytesRead,
                                               List<PrinterCommunicationError> printerCommunicationErrors)
        {
            // Zeroed first so that every early exit, including the throw, leaves a defined count.
            bytesRead = 0;

            // An unopened device is a caller error, so it throws instead of adding to the error
            // list.
            if (!NativeWin32.IsThisHandleValid(printPrinterDevice))
            {
                throw new InvalidOperationException("USB Device Not Open");
            }

            NativeOverlapped* pOverlapped = null;

            IntPtr readOverlappedEvent = IntPtr.Zero;

            try
            {
                // A manual-reset event that starts non-signaled and becomes signaled when the
                // overlapped read completes.
                readOverlappedEvent = NativeWin32.CreateEvent(IntPtr.Zero, true, false, null);

                Overlapped readOverlappedStructure = new Overlapped(0, 0, readOverlappedEvent, null);

                // Pack produces a pinned native structure that must be released with
                // Overlapped.Free, which the finally block does.
                pOverlapped = readOverlappedStructure.Pack(null, null);

                bool isSuccess;

                // Every path that queues I/O calls GetOverlappedResult with wait set to true
                // inside this block, so the buffer stays pinned until the driver, even after a
                // cancel, has finished with it.
                fixed (byte* buf = dataToRead)
                {
                    // Asks for the whole buffer. The count pointer is null because an overlapped
                    // call reports its count through GetOverlappedResult.
                    int lastTry = NativeWin32.ReadFile(printPrinterDevice, buf, dataToRead.Length, IntPtr.Zero, pOverlapped);
                    // Captured immediately, before any other call can overwrite the thread's last
                    // error.
                    int lastErrorNumber = Marshal.GetLastWin32Error();
                    isSuccess = (lastTry != 0);

                    if (isSuccess)
                    {
                        // On synchronous success the count is taken from the driver, since it may
                        // return fewer bytes than the buffer holds.
                        uint syncBytesRead = 0;
                        NativeWin32.GetOverlappedResult(printPrinterDevice, pOverlapped, &syncBytesRead, true);
                        bytesRead = (int)syncBytesRead;
                        return true;
                    }
                    else if (lastErrorNumber != ErrorIoPending)
                    {
                        //Added to ensure the user gets some user feedback 
                        string errorString = string.Format(Resources.PrintEngineReadWriteErrorReasonGetLastError, lastErrorNumber);
                        // Failed immediately with an error other than pending. No I/O is queued,
                        // so returning without waiting is safe.
                        printerCommunicationErrors.AddReadError(errorString);
                        return false;
                    }
                    else
                    {
                        bool timedOut = false;
                        bool unknownError = false;

                        // For example, with timeOutValue 5000 and a silent printer, this returns
                        // 258 after five seconds, the read is cancelled, the count comes back as 0
                        // and the method returns false with a timed-out error.
                        var waitResult = NativeWin32.WaitForSingleObject(readOverlappedEvent, timeOutValue);
                        if (waitResult != 0) // certainly not WAIT_OBJECT_0
                        {
                            // Cancels only this overlapped operation on the handle, not other I/O
                            // in flight.
                            NativeWin32.CancelIoEx(printPrinterDevice, pOverlapped);

                            if (waitResult == WaitTimeoutErrorNumber)
                            {
                                timedOut = true;
                            }
                            else
                            {
                                unknownError = true;
                            }
                        }

                        uint overlappedBytesRead = 0;
                        // Waits until the operation is finished or cancelled, so the count below
                        // is final.
                        isSuccess = (NativeWin32.GetOverlappedResult(printPrinterDevice, pOverlapped, &overlappedBytesRead, true) != 0);
                        // A partial count is still reported when the method then returns false for
                        // a timeout or unknown error.
                        bytesRead = (int)overlappedBytesRead;

                        // A timeout wins over the GetOverlappedResult outcome, so data that
                        // arrived during the cancel still yields false.
                        if (timedOut)
                        {
                            string errorString = Resources.PrintEngineReadWriteErrorReasonTimedOut;
                            printerCommunicationErrors.AddReadError(errorString);
                            return false;
                        }
                        else if (unknownError)
                        {
                            string errorString = Resources.PrintEngineReadWriteErrorReasonUnknown;
                            printerCommunicationErrors.AddReadError(errorString);
                            return false;
                        }
                    }

                    // Reached only when the wait was signaled, so the result reflects the
                    // completed read.
                    return isSuccess;
                }
            }
            catch (Exception ex)
            {
                string errorString = Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddReadError(errorString, ex);
                // The error is recorded for the caller and the exception still propagates.
                throw;
            }
            finally
            {
                // Pack may not have run if CreateEvent or the Overlapped constructor threw, so the
                // pointer is checked before freeing.
                if (pOverlapped != (NativeOverlapped*)0)
                {
                    Overlapped.Free(pOverlapped);
                }

                if (NativeWin32.IsThisHandleValid(readOverlappedEvent))
                {
                    NativeWin32.CloseHandle(readOverlappedEvent);
                }
            }

        }
        internal bool SendData(IntPtr printPrinterDevice,
                               byte[] dataToWrite,
                               int timeOutValue,
                               out int bytesWritten,
                               List<PrinterCommunicationError> printerCommunicationErrors)
        {
            // Sends the entire array from offset 0. A null array throws here before DoSendData
            // runs.
            return DoSendData(printPrinterDevice, dataToWrite, 0, dataToWrite.Length, timeOutValue, out bytesWritten, printerCommunicationErrors);
        }

        internal bool SendData(IntPtr printPrinterDevice,
                               byte[] dataToWrite, int offset, int bytesToWrite,
                               int timeOutValue,
                               out int bytesWritten,
                               List<PrinterCommunicationError> printerCommunicationErrors)
        {
            return DoSendData(printPrinterDevice, dataToWrite, offset, bytesToWrite, timeOutValue, out bytesWritten, printerCommunicationErrors);
        }

        /// <summary>
        /// Mirrors DoReadData, with extra logging. On synchronous success, it reports the requested
        /// count instead of asking the driver.
        /// </summary>
        internal static unsafe bool DoSendData(IntPtr printPrinterDevice,
                                               byte[] dataToWrite,
                                               int offset,
                                               int bytesToWrite,
                                               int timeOutValue,
                                               out int bytesWritten,
                                               List<PrinterCommunicationError> printerCommunicationErrors)
        {
            bytesWritten = 0;

            if (!NativeWin32.IsThisHandleValid(printPrinterDevice))
            {
                throw new InvalidOperationException("USB Device Not Open");
            }

            NativeOverlapped* pOverlapped = (NativeOverlapped*)0;

            IntPtr writeOverlappedEvent = IntPtr.Zero;
            try
            {
                writeOverlappedEvent = NativeWin32.CreateEvent(IntPtr.Zero, true, false, null);

                Overlapped writeOverlappedStructure = new Overlapped(0, 0, writeOverlappedEvent, null);

                pOverlapped = writeOverlappedStructure.Pack(null, null);

                bool isSuccess;

                fixed (byte* buf = dataToWrite)
                {
                    // Pointer arithmetic has no bounds check, so offset plus bytesToWrite must
                    // stay within the array. For example, offset 100 with bytesToWrite 50 on a
                    // 200-byte array sends bytes 100 to 149.
                    int lastTry = NativeWin32.WriteFile(printPrinterDevice, buf + offset, bytesToWrite, IntPtr.Zero, pOverlapped);
                    isSuccess = (lastTry != 0);

                    if (isSuccess)
                    {
                        bytesWritten = bytesToWrite;
                        return true;
                    }

                    //Check if the send status to return true or false.
                    int lastErrorNumber = Marshal.GetLastWin32Error();
                    // Logging runs after the last error has been captured, so it cannot change the
                    // value tested below. bytesWritten is still 0 at this point.
                    ProxyLogger.Instance.Info($"DoSendData dataToWrite.Length: {dataToWrite.Length}, offset: {offset}, bytesToWrite: {bytesToWrite}, bytesWritten: {bytesWritten}");
                    ProxyLogger.Instance.Info($"DoSendData lastErrorNumber: {lastErrorNumber}");

                    if (lastErrorNumber != ErrorIoPending)
                    {
                        var winErrorNumber = lastErrorNumber.ToString();
                        string errorString = string.Format(Resources.PrintEngineReadWriteErrorReasonGetLastError, winErrorNumber);
                        printerCommunicationErrors.AddWriteError(errorString);
                        return false;
                    }
                    else
                    {
                        bool timedOut = false;
                        bool unknownError = false;
                        ProxyLogger.Instance.Info($"DoSendData timeOutValue: {timeOutValue}");
                        // Same wait as the read path: a result of 0 means completion, 258 means
                        // timeout.
                        var waitResult = NativeWin32.WaitForSingleObject(writeOverlappedEvent, timeOutValue);
                        ProxyLogger.Instance.Info($"DoSendData index: {waitResult}");

                        if (waitResult != 0) // certainly not WAIT_OBJECT_0
                        {
                            // After the cancel, GetOverlappedResult below still blocks until the
                            // driver releases the pinned buffer.
                            NativeWin32.CancelIoEx(printPrinterDevice, pOverlapped);

                            if (waitResult == WaitTimeoutErrorNumber)
                            {
                                timedOut = true;
                            }
                            else
                            {
                                unknownError = true;
                            }
                        }

                        uint overlappedBytesWritten = 0;
                        var overLappedResult = NativeWin32.GetOverlappedResult(printPrinterDevice, pOverlapped, &overlappedBytesWritten, true);
                        ProxyLogger.Instance.Info($"DoSendData overLappedResult: {overLappedResult}");
                        isSuccess = (overLappedResult != 0);
                        // May hold a partial count after a cancel, and the caller receives it even
                        // when false is returned.
                        bytesWritten = (int)overlappedBytesWritten;
                        ProxyLogger.Instance.Info($"DoSendData bytesWritten: {bytesWritten}");

                        // A timeout is reported as failure even if some bytes were written before
                        // the cancel took effect.
                        if (timedOut)
                        {
                            string errorString = Resources.PrintEngineReadWriteErrorReasonTimedOut;
                            printerCommunicationErrors.AddWriteError(errorString);
                            return false;
                        }
                        else if (unknownError)
                        {
                            string errorString = Resources.PrintEngineReadWriteErrorReasonUnknown;
                            printerCommunicationErrors.AddWriteError(errorString);
                            return false;
                        }
                    }

                    // Only the signaled-wait path reaches here with a pending result, returning
                    // whether the overlapped write succeeded.
                    return isSuccess;
                }
            }
            catch (Exception ex)
            {
                string errorString = Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddWriteError(errorString, ex);
                // Rethrown after recording so the caller sees both the list entry and the
                // exception.
                throw;
            }
            finally
            {
                if (pOverlapped != (NativeOverlapped*)0)
                {
                    Overlapped.Free(pOverlapped);
                }

                // The event is closed only if it was created, since CreateEvent may have failed or
                // never run.
                if (NativeWin32.IsThisHandleValid(writeOverlappedEvent))
                {
                    NativeWin32.CloseHandle(writeOverlappedEvent);
                }
            }
        }
    }
}
