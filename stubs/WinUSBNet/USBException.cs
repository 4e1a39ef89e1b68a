// Stand-in for WinUSBNet's USBException: the error a USB device or pipe operation raises.
using System;

namespace WinUSBNet
{
    public class USBException : Exception
    {
        public USBException(string message) : base(message)
        {
        }

        public USBException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
