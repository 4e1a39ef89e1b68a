using System.Collections.Generic;
using System.Net;

using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace Communication
{
    /// <summary>
    /// This Interface will contain all the connection related methods -
    /// StartCollaboration, EndCollaboration and setting
    /// </summary>
    internal interface IDeviceConnector
    {
        /// <summary>
        /// Gets or sets the selected device.
        /// </summary>
        /// <value>
        /// The selected device.
        /// </value>
        object SelectedDevice { get; set; }
        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>
        /// The type of the device.
        /// </value>
        ComConnector.PrinterType DeviceType { get; set; }

        /// <summary>
        /// Disconnects to device.
        /// </summary>
        /// <param name="currentDevice">The current device.</param>
        /// <param name="timeOutValue">The time out value.</param>
        /// <returns>True - If the device discconet is successfull
        /// False - If the disconnect is not successfull</returns>
        bool DisconnectToDevice(object currentDevice, int timeOutValue);
        /// <summary>
        /// Connects to device.
        /// </summary>
        /// <param name="timeOutValue">TimeOut Value</param>
        /// <param name="deviceIPAddress">The device IP address</param>
        /// <param name="portNumber">The port number</param>
        /// <returns>True - If the connection is successfull
        /// False - If the connection is not successfull</returns>
        bool ConnectToDevice(int timeOutValue, IPAddress deviceIPAddress, int portNumber, string devicePath, ComConnector.PrinterType printerType, List<PrinterCommunicationError> printerCommunicationErrors);
    }
}
