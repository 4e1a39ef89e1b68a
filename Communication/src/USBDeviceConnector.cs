/*
 * Connects to USB printers in one of two ways, chosen by the printer type. WinUSB devices go
 * through the WinUSBNet library, with the first interface exposed as SelectedDevice. USB
 * print-class devices go through USBPrintPrintersCommunicator, with its device handle exposed.
 * DeviceType is set on each connect and decides which teardown DisconnectToDevice performs. The IP
 * address and port arguments are not used, and failures are logged and added to the caller's error
 * list rather than thrown.
 */
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using System;
using System.Net;

namespace Communication
{
    class USBDeviceConnector : IDeviceConnector
    {
        #region Fields

        /// <summary>
        /// The opened WinUSB device and the path it was opened with decide whether the next connect
        /// can reuse it.
        /// </summary>
        private WinUSBNet.USBDevice _winUSBDevice = null;
        private WinUSBNet.USBInterface _currentUSBDevice = null;
        private USBPrintPrintersCommunicator _usbPrintDevice = null;
        private string _devicePath;

        #endregion

        #region Interface methods
        public object SelectedDevice { get; set; }
        /// <summary>
        /// Starts as WinUSBPrinter, the first enum value, so a disconnect before any connect takes
        /// the WinUSB branch.
        /// </summary>
        public ComConnector.PrinterType DeviceType { get; set; }
        /// <summary>
        /// Method to connect to the selected device
        /// </summary>
        /// <param name="timeOutValue"></param>
        /// <returns></returns>
        public bool ConnectToDevice(int timeOutValue, IPAddress deviceIPAddress, int portNumber, string devicePath, 
            ComConnector.PrinterType printerType, 
            System.Collections.Generic.List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError> printerCommunicationErrors) 
        {
            try
            {
                DeviceType = printerType;
                switch (DeviceType)
                {
                    case ComConnector.PrinterType.WinUSBPrinter:
                        // A new WinUSB device is opened when the path changed or nothing is
                        // selected, releasing any previous device; otherwise the existing interface
                        // is reused and true is still returned.
                        if (this._devicePath != devicePath || SelectedDevice == null)
                        {
                            if (_winUSBDevice != null)
                            {
                                _winUSBDevice.Dispose();
                                _winUSBDevice = null;
                            }
                            SelectedDevice = null;
                            this._devicePath = devicePath;
                            _winUSBDevice = new WinUSBNet.USBDevice(devicePath, true);
                            // Only the first interface of the device is used for transfers.
                            SelectedDevice = _winUSBDevice.Interfaces[0];
                        }
                        return true;
                    case ComConnector.PrinterType.USBPrintPrinter:
                        // A new communicator is created on every connect. The device counts as
                        // connected when its handle differs from the -1 invalid handle.
                        _usbPrintDevice = new USBPrintPrintersCommunicator(devicePath);
                        SelectedDevice = _usbPrintDevice.USBDevice;
                        var deviceConnected = (_usbPrintDevice.USBDevice != System.IntPtr.Add(System.IntPtr.Zero, NativeWin32.InvalidHandleValue));
                        if (!deviceConnected)
                        {
                            var error = string.Format(PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonDeviceOpen, devicePath);
                            printerCommunicationErrors.AddConnectError(error);
                        }
                        return deviceConnected;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failing WinUSB open, is logged, added to the list and
                // reported as false.
                var error = string.Format(PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonExceptionEx, _devicePath);
                printerCommunicationErrors.AddConnectError(error, ex);
                ProxyLogger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Method to disconnect the selected/connected device
        /// </summary>
        /// <param name="currentDevice"></param>
        /// <returns></returns>
        public bool DisconnectToDevice(object currentDevice, int timeOutValue)
        {
            try
            {
                // Teardown follows the type of the last connect, not the object passed in.
                switch (DeviceType)
                {
                    case ComConnector.PrinterType.WinUSBPrinter:
                        _currentUSBDevice = currentDevice as WinUSBNet.USBInterface;
                        // Only the currently selected interface is torn down, compared by
                        // reference; any other object returns false and leaves the device open.
                        // When both are null, any open device is still disposed and true returned.
                        if (SelectedDevice == _currentUSBDevice)
                        {
                            if (_currentUSBDevice != null)
                            {
                                // The input pipe is flushed before the device is disposed.
                                _currentUSBDevice.InPipe.Flush();
                                _currentUSBDevice.Device.Dispose();
                            }
                            
                            if (_winUSBDevice != null)
                            {
                                _winUSBDevice.Dispose();
                            }
                            
                            SelectedDevice = null;
                            _winUSBDevice = null;
                            // Clearing the path makes the next WinUSB connect open the device
                            // again.
                            _devicePath = string.Empty;
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    case ComConnector.PrinterType.USBPrintPrinter:
                        // Hands the given handle to the communicator's Dispose and reports success
                        // whenever that returns.
                        _usbPrintDevice.Dispose(currentDevice);
                        return true;
                    default:
                        // NetworkPrinter has no USB teardown, so it falls through to the final
                        // false.
                        break;
                }
                
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
                return false;
            }
            return false;
        }
        #endregion
    }
}
