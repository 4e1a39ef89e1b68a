/*
 * Connects to a network printer over TCP and tears the socket down again, exposing the live socket
 * as SelectedDevice for the Ethernet communicator. ConnectToDevice waits for the connect up to the
 * given timeout. On any failure it calls DisconnectToDevice, which disposes the socket and clears
 * both references. Its result is whether a socket is still held afterwards, so a cleared socket
 * means false.
 */
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Communication
{
    class EthernetDeviceConnector : IDeviceConnector
    {
        #region Field(s)

        /// <summary>
        /// Socket of the current connection. The same object is stored in SelectedDevice, and both
        /// are cleared together on disconnect.
        /// </summary>
        private Socket _currentEthernetDevice;
        private ManualResetEvent _manualTimeTo;
        #endregion

        #region IDeviceConnector interface impl
        public object SelectedDevice { get; set; }
        public ComConnector.PrinterType DeviceType { get; set; }

        /// <summary>
        /// Connect to the selected ethernet printer
        /// </summary>
        /// <param name="timeOutValue"></param>
        /// <returns> true if the device is successfully connected </returns>
        public bool ConnectToDevice(int timeOutValue, IPAddress deviceIPAddress, int portNumber, 
            string devicePath, ComConnector.PrinterType printerType, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            try
            {
                ProxyLogger.Instance.Debug("socket connection ConnectToDevice");
                // A fresh socket is created on every call and replaces the stored reference.
                SelectedDevice = _currentEthernetDevice = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                       System.Net.Sockets.ProtocolType.Tcp);
                // Send and receive timeouts are fixed at 5000 ms, whatever connect timeout is
                // passed in.
                _currentEthernetDevice.SendTimeout = 5000;
                _currentEthernetDevice.ReceiveTimeout = 5000;
                // https://github.com/dotnet/runtime/issues/24203
                _currentEthernetDevice.SendBufferSize = 0;
                IPEndPoint remoteEP = new IPEndPoint(deviceIPAddress, portNumber);
                try
                {
                    // The connect is started asynchronously and awaited for timeOutValue ms. If
                    // the wait expires, EndConnect is skipped and the socket stays unconnected for
                    // the check below.
                    IAsyncResult connectResult = _currentEthernetDevice.BeginConnect(remoteEP, null, null);
                    if (connectResult.AsyncWaitHandle.WaitOne(timeOutValue))
                    {
                        _currentEthernetDevice.EndConnect(connectResult);
                    }

                }
                catch (Exception ex)
                {
                    // A refused or failed connect surfaces from EndConnect here; the socket is
                    // torn down and false is returned at once.
                    var error = PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonException;
                    printerCommunicationErrors.AddConnectError(error, ex);
                    ProxyLogger.Instance.Error("socket couldn't connect", ex);
                    DisconnectToDevice(SelectedDevice, timeOutValue);
                    return false;
                }
                // After DisconnectToDevice the field is null, so the final return yields false for
                // a timed-out connect.
                if (!_currentEthernetDevice.Connected)
                {
                    var error = PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonNotConnected;
                    printerCommunicationErrors.AddConnectError(error);
                    ProxyLogger.Instance.Debug("socket connection not connected");
                    try
                    {
                        DisconnectToDevice(SelectedDevice, timeOutValue);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(ex);
                    }
                }                    
            }
            catch (Exception ex)
            {
                // Errors outside the connect itself, such as building the endpoint, are logged and
                // also end in a disconnect, which normally leaves the field null and the result
                // false.
                var error = PrintEngine.Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddConnectError(error, ex);
                ProxyLogger.Instance.Error("socket connection exception", ex);
                try
                {
                    DisconnectToDevice(SelectedDevice, timeOutValue);
                }
                catch (Exception ex2)
                {
                    ProxyLogger.Instance.Error(ex2);
                }
            }
            return !(_currentEthernetDevice == null);
        }

        /// <summary>
        /// Works on the socket passed in, not on the stored one, and returns false at once for null
        /// or a non-socket object.
        /// </summary>
        public bool DisconnectToDevice(object currentDevice, int timeOutValue)
        {
            _currentEthernetDevice = currentDevice as Socket;
            if (_currentEthernetDevice == null)
            {
                return false;
            }

            try
            {
                _currentEthernetDevice.Shutdown(SocketShutdown.Both);
                _currentEthernetDevice.Disconnect(false);
                ProxyLogger.Instance.Debug("socket connection was disconnected");
                return true;
            }
            catch (Exception ex)
            {
                // If shutdown or disconnect throws, Close(1) is tried with a one-second timeout,
                // its own errors are logged, and the call returns false.
                ProxyLogger.Instance.Error("socket threw exception disconnecting", ex);
                try
                {
                    _currentEthernetDevice.Close(1); 
                }
                catch(Exception exe)
                {
                    ProxyLogger.Instance.Error(exe);
                }
                return false;
            }
            finally
            {
                // The finally block runs on both paths, so after any call given a socket, that
                // socket is disposed and neither reference keeps it.
                try
                {
                    _currentEthernetDevice.Dispose();
                }
                catch(Exception e)
                {
                    ProxyLogger.Instance.Error(e);
                }
                _currentEthernetDevice = null;
                SelectedDevice = null;
            }
        }

        #endregion
    }
}
