/*
 * Wraps one printer connection behind a single object. The constructors pick a USB or Ethernet
 * device connector and a matching BiDi communicator. Open connects through the connector, and the
 * write and read methods pass data through the communicator to the connector's SelectedDevice. For
 * network printers with the port lock enabled, AcquireLock opens a BiDi connection, sends the lock
 * request, checks the reply and closes again, recording the time. Later writes are then refused
 * once ten seconds have passed since that time. State shared across calls is the connected flag,
 * the command type set by the Open that connected, and the lock timestamp, and callers pass a list
 * that collects connection, read and write errors.
 */
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

namespace Communication
{
    public class ComConnector
    {
        /// <summary>
        /// Chooses the connector. In the first constructor, NetworkPrinter selects the Ethernet
        /// connector and the other types the USB connector. In both constructors, any type other
        /// than NetworkPrinter turns the port-lock check off.
        /// </summary>
        public enum PrinterType
        {
            WinUSBPrinter,
            USBPrintPrinter,
            NetworkPrinter
        }

        /// <summary>
        /// BiDi connects to the bidirectional port (9101 by default) and UniDi to the plain one
        /// (9100 by default). Once connected, Open rejects the other type until Close.
        /// </summary>
        public enum CommandType
        {
            BiDi,
            UniDi,
        }

        /// <summary>
        /// In this class, Timeout is reported whenever the connector or communicator returns false,
        /// while LockReleased comes only from the write lock checks and DeviceBusy and
        /// ResolutionFailed only from AcquireLock.
        /// </summary>
        public enum ErrorMessage
        {
            Success,
            ResolutionFailed,
            ConnectionFailed,
            LockFailed,
            WriteFailed,
            ReadFailed,
            DeviceBusy,
            ExchangingWithoutLock,
            ExchangingFailed,
            LockReleased,
            Timeout
        }

        #region Fields

        /// <summary>
        /// Set by each Open that connects, from the command type and the two Ethernet ports below.
        /// </summary>
        private int _portNumber;
        private IPAddress _deviceIPAddress;
        private readonly IBiDiCommunicator _iBiBiCommunicator;
        private readonly IDeviceConnector _iDeviceConnector;
        private readonly string _hostName;
        private readonly string _devicePath;
        private readonly string _deviceName;
        private PrinterType _printerType;
        private CommandType _commandType;
        /// <summary>
        /// True only while AcquireLock runs, so its own lock write skips the ten-second lock check
        /// in WriteDataToPrinter.
        /// </summary>
        private bool _isFromLock;
        /// <summary>
        /// Time the printer last granted the lock. It starts at DateTime.MinValue, so a checked
        /// network write before any granted lock fails with LockReleased.
        /// </summary>
        private DateTime _lockedTime;
        private bool _isDeviceConnected;
        /// <summary>
        /// Open uses 9100 for UniDi and 9101 for BiDi unless SetNetworkControlValues replaces them.
        /// </summary>
        private int _ethernetPortNumber = 9100;
        private int _ethernetBidiPortNumber = 9101;
        /// <summary>
        /// Enables the ten-second lock window on writes; both constructors clear it for every type
        /// other than NetworkPrinter.
        /// </summary>
        private bool _ethernetPortLockUsed = true;

        #endregion

        #region Constructor

        /// <summary>
        /// For a network printer, the address string is used directly if it parses as an IP
        /// literal, otherwise it is resolved through DNS, which may leave the address null. The
        /// device path is kept for the USB connector.
        /// </summary>
        public ComConnector(PrinterType printerType, string domainaddress, string devicePath, string deviceName = null)
        {
            this._printerType = printerType;
            this._hostName = domainaddress;
            if (printerType == PrinterType.NetworkPrinter)
            {
                if (!IPAddress.TryParse(domainaddress, out this._deviceIPAddress))
                {
                    this.FindIPFromDomainName(domainaddress);
                }
            }
            else
            {
                this._ethernetPortLockUsed = false;
            }

            this._devicePath = devicePath;
            this._deviceName = deviceName;
            // Connector and communicator follow the same type test, so USB connectors are paired
            // with USB communicators and Ethernet with Ethernet.
            this._iDeviceConnector = (printerType != PrinterType.NetworkPrinter) ? new USBDeviceConnector() : new EthernetDeviceConnector();
            this._iBiBiCommunicator = (printerType != PrinterType.NetworkPrinter) ? new BiDiUSBCommunicator() : new BiDiEthernetCommunicator();
        }

        /// <summary>
        /// Builds an Ethernet connector and communicator whatever the printer type, so this
        /// constructor talks over TCP to the given address. The printer type here only decides
        /// whether the lock check applies, and host name and device path stay empty.
        /// </summary>
        public ComConnector(PrinterType printerType, IPAddress iPAddress, string deviceName = null)
        {
            this._printerType = printerType;
            this._hostName = string.Empty;
            this._devicePath = string.Empty;
            this._deviceName = deviceName;
            this._deviceIPAddress = iPAddress;
            if (printerType != PrinterType.NetworkPrinter)
            {
                this._ethernetPortLockUsed = false;
            }

            this._iDeviceConnector = new EthernetDeviceConnector();
            this._iBiBiCommunicator = new BiDiEthernetCommunicator();
        }

        #endregion

        #region Properties

        public IPAddress DeviceIPAddress { get => _deviceIPAddress; set => _deviceIPAddress = value; }

        /// <summary>
        /// Keeps the first IPv4 address DNS returns. If there is none, FirstOrDefault yields null,
        /// and a lookup failure is logged and also leaves null, which AcquireLock then reports as
        /// ResolutionFailed.
        /// </summary>
        private void FindIPFromDomainName(string domainName)
        {
            try
            {
                _deviceIPAddress = Dns.GetHostEntry(domainName).AddressList.
                    FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
                _deviceIPAddress = null;
            }
        }

        /// <summary>
        /// The ports take effect at the next Open that actually connects, since an Open while
        /// already connected returns early.
        /// </summary>
        public void SetNetworkControlValues(int ethernetPortNumber, int ethernetBidiPortNumber, bool ethernetPortLockUsed)
        {
            _ethernetPortNumber = ethernetPortNumber;
            _ethernetBidiPortNumber = ethernetBidiPortNumber;
            _ethernetPortLockUsed = ethernetPortLockUsed;
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Method to open connection to the usb device
        /// </summary>
        /// <returns></returns>
        public bool Open(CommandType commandType, int timeOut, out ErrorMessage errorCause, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            // A second Open while connected succeeds without reconnecting only for the same
            // command type. A different type throws, so callers must Close before switching
            // between BiDi and UniDi.
            if (_isDeviceConnected)
            {
                if (commandType == this._commandType)
                {
                    errorCause = ErrorMessage.Success;
                    return true;
                }
                else
                {
                    throw new InvalidOperationException("Incompatible Command Type");
                }
            }
            errorCause = ErrorMessage.ConnectionFailed;
            _commandType = commandType;
            // With default values, BiDi connects to port 9101 and UniDi to 9100; the USB connector
            // receives the port but does not use it.
            _portNumber = this._commandType == CommandType.BiDi ? _ethernetBidiPortNumber : _ethernetPortNumber;
            if (_iDeviceConnector.ConnectToDevice(timeOut, DeviceIPAddress, this._portNumber, _devicePath, _printerType, printerCommunicationErrors))
            {
                errorCause = ErrorMessage.Success;
                _isDeviceConnected = true;
            }
            else
            {
                // A failed connect is followed by a disconnect of whatever the connector selected,
                // with exceptions only logged. The failure is then reported as Timeout.
                try
                {
                    _iDeviceConnector.DisconnectToDevice(_iDeviceConnector.SelectedDevice, timeOut);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
                errorCause = ErrorMessage.Timeout;
            }
            return _isDeviceConnected;
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
        }

        public PrinterType CurrentPrinterType { get => _printerType; }

        public bool DeviceIsConnected { get => _isDeviceConnected;}

        /// <summary>
        /// Asks the printer for the lock over a short-lived BiDi connection, allowing 5000 ms each
        /// for connect, write and read. The connection is closed in every case, so the lock is not
        /// a held session but a timestamp that opens a ten-second window for later writes.
        /// </summary>
        public bool AcquireLock(out ErrorMessage errorMessage, List<PrinterCommunicationError> printerCommunicationErrors, bool isNewWifiChipPrinter)
        {
            errorMessage = ErrorMessage.Success;
            // Without a resolved address no connection is tried, and the host name goes into the
            // error text.
            if (DeviceIPAddress == null)
            {
                errorMessage = ErrorMessage.ResolutionFailed;
                var error = string.Format(PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonHostName, _hostName);
                printerCommunicationErrors.AddConnectError(error);
                return false;
            }
            _isFromLock = true;
            bool lockAcquired = false;
            int noOfBytes = 0;
            try
            {
                if (Open(CommandType.BiDi, 5000, out errorMessage, printerCommunicationErrors))
                {
                    
                    var isWritten = WriteDataToPrinter(Constants.LockCommand, 5000, out noOfBytes, out errorMessage, printerCommunicationErrors);
                    if (isWritten)
                    {
                        // The reply is read into a ten-byte buffer, and the lock state is taken
                        // from the byte at index 8.
                        var dataToRead = new byte[10];
                        if (ReadDataFromPrinter(ref dataToRead, 5000, out noOfBytes, out errorMessage, printerCommunicationErrors, isNewWifiChipPrinter))
                        {
                            // Convert.ToBoolean on a byte is true for any nonzero value. So a zero
                            // at index 8 means the lock was granted and records the time, while 1
                            // reports DeviceBusy. If the write or read fails, the result stays
                            // false and errorMessage keeps what the failing call set.
                            if (!Convert.ToBoolean(dataToRead.Skip(8).Take(2).ToArray()[0]))
                            {
                                _lockedTime = DateTime.Now;
                                lockAcquired = true;
                            }
                            else
                            {
                                var error = PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonNoLock;
                                printerCommunicationErrors.AddConnectError(error);
                                errorMessage = ErrorMessage.DeviceBusy;
                                lockAcquired = false;
                            }

                        }
                    }
                   
                }

            }
            catch (Exception ex)
            {
                // Exceptions add a host-name error to the list and are rethrown after the finally
                // block clears _isFromLock and closes the connection.
                var error = string.Format(PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonHostName, _hostName);
                printerCommunicationErrors.AddConnectError(error, ex);
                throw;
            }
            finally
            {
                _isFromLock = false;
                this.Close(5000);
            }
            return lockAcquired;
        }

        /// <summary>
        /// Returns true without contacting the printer; this class tracks the lock only through the
        /// ten-second window checked by the write methods.
        /// </summary>
        public bool ReleaseLock()
        {
            return true;
        }

        /// <summary>
        /// Method to close connection to the usb device
        /// </summary>
        /// <returns></returns>
        public bool Close(int timeOutValue)
        {
            // The connected flag is cleared in finally even when the connector throws, so the next
            // Open tries a fresh connection. The exception itself is rethrown unchanged.
            bool isDisconnected = false;
            try
            {
                isDisconnected = _iDeviceConnector.DisconnectToDevice(_iDeviceConnector.SelectedDevice, timeOutValue);
            }
            catch
            {
                throw;
            }
            finally
            {
                _isDeviceConnected = false;
            }
            return isDisconnected;
        }

        /// <summary>
        /// Written data to printer by using communicator's SendData method
        /// </summary>
        /// <param name="dataToWrite"></param>
        /// <param name="timeOutValue"></param>
        /// <returns></returns>
        public bool WriteDataToPrinter(byte[] dataToWrite, int timeOutValue, out int noOfBytesWritten, out ErrorMessage errorMessage, List<PrinterCommunicationError> printerCommunicationErrors = null)
        {
            noOfBytesWritten = 0;
            bool writeSuccess = false;
            // Network writes outside AcquireLock with the port lock enabled are refused once ten
            // seconds have passed since the last granted lock. A lock granted at time t allows
            // writes until just under t plus 10 s; from then on the call returns false with
            // LockReleased without touching the device.
            if (!_isFromLock && this._printerType == PrinterType.NetworkPrinter && _ethernetPortLockUsed)
            {
                if ((DateTime.Now - this._lockedTime).TotalSeconds >= 10)
                {
                    var error = PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonNoLock;
                    printerCommunicationErrors.AddWriteError(error);
                    errorMessage = ErrorMessage.LockReleased;
                    return writeSuccess;   
                }
            }
                
            errorMessage = ErrorMessage.WriteFailed;
            try
            {
                // The communicator writes to the connector's current device. A false return is
                // reported as Timeout, while exceptions add an error to the list and propagate.
                if (_iBiBiCommunicator.SendData(dataToWrite, timeOutValue, _iDeviceConnector.SelectedDevice, _iDeviceConnector.DeviceType, out noOfBytesWritten, printerCommunicationErrors))
                {
                    errorMessage = ErrorMessage.Success;
                    writeSuccess = true;
                }
                else
                {
                    errorMessage = ErrorMessage.Timeout;
                }
            }
            catch (Exception ex)
            {
                var error = PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddWriteError(error, ex);
                throw;
            }

            return writeSuccess;
        }

        /// <summary>
        /// Same lock check and result mapping as the other overload, but sends only bytesToWrite
        /// bytes starting at offset, and logs the requested and written counts around the send.
        /// </summary>
        public bool WriteDataToPrinter(byte[] dataToWrite, int offset, int bytesToWrite, int timeOutValue, out int noOfBytesWritten,
            out ErrorMessage errorMessage, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            noOfBytesWritten = 0;
            bool writeSuccess = false;
            if (!_isFromLock && this._printerType == PrinterType.NetworkPrinter && _ethernetPortLockUsed)
            {
                if ((DateTime.Now - this._lockedTime).TotalSeconds >= 10)
                {
                    var error = PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonNoLock;
                    printerCommunicationErrors.AddWriteError(error);
                    errorMessage = ErrorMessage.LockReleased;
                    return writeSuccess;
                }
            }
            errorMessage = ErrorMessage.WriteFailed;

            try
            {
                ProxyLogger.Instance.Info(string.Format("WriteDataToPrinter dataToWrite.Length: {0}, offset: {1}, bytesToWrite: {2}",
                dataToWrite.Length, offset, bytesToWrite));
                if (_iBiBiCommunicator.SendData(dataToWrite, offset, bytesToWrite, timeOutValue, _iDeviceConnector.SelectedDevice, _iDeviceConnector.DeviceType, out noOfBytesWritten, printerCommunicationErrors))
                {
                    errorMessage = ErrorMessage.Success;
                    writeSuccess = true;
                }
                else
                {
                    errorMessage = ErrorMessage.Timeout;
                }
                ProxyLogger.Instance.Info(string.Format("WriteDataToPrinter dataToWrite.Length: {0}, bytesToWrite: {1}, noOfBytesWritten: {2}",
                    dataToWrite.Length, bytesToWrite, noOfBytesWritten));
            }
            catch(Exception ex)
            {
                var error = PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddWriteError(error, ex);
                throw;
            }
            return writeSuccess;
        }

        /// <summary>
        /// Read data from printer using communicator's ReadData method
        /// </summary>
        /// <param name="dataToRead"></param>
        /// <param name="timeOutValue"></param>
        /// <returns></returns>
        public bool ReadDataFromPrinter(ref byte[] dataToRead, int timeOutValue, out int noOfBytesRead, out ErrorMessage errorCause,
            List<PrinterCommunicationError> printerCommunicationErrors, bool isNewWifiChipPrinter)
        {
            bool readSuccess = false;
            errorCause = ErrorMessage.ReadFailed;
            noOfBytesRead = 0;
            try
            {
                // The buffer is passed by ref, so the communicator may hand back a different
                // array, and it reports the byte count. The wifi-chip flag is only passed through.
                if (_iBiBiCommunicator.ReadData(ref dataToRead, timeOutValue, _iDeviceConnector.SelectedDevice, _iDeviceConnector.DeviceType, out noOfBytesRead, printerCommunicationErrors, isNewWifiChipPrinter))
                {
                    if (noOfBytesRead == 10 && (object)dataToRead.Take(10) == Constants.LockCommand)
                    {
                        readSuccess = true;
                        errorCause = ErrorMessage.ExchangingWithoutLock;
                    }
                    if (noOfBytesRead == 10 && (object)dataToRead.Take(10) == Constants.ESCICommand)
                    {
                        readSuccess = true;
                        errorCause = ErrorMessage.ExchangingFailed;
                    }
                    // A read the communicator accepts ends with true and Success.
                    readSuccess = true;
                    errorCause = ErrorMessage.Success;
                }
                else
                {
                    // A false return from the communicator counts as a timeout, and readSuccess
                    // stays false.
                    errorCause = ErrorMessage.Timeout;
                }
            }
            catch (Exception ex)
            {
                var error = PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddReadError(error, ex);
                throw;
            }
            return readSuccess;
        }

        #endregion
    }
}
