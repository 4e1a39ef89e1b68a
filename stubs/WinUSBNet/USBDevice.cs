// Stand-in for WinUSBNet's USBDevice: the WinUSB driver is Windows-only and no USB printer is
// rebuilt, so GetDevices finds none and opening a device path fails.
using System;
using System.IO;

namespace WinUSBNet
{
    public class USBDevice : IDisposable
    {
        public USBDevice(string devicePathName, bool readOnly)
        {
            throw new IOException("WinUSB device cannot be opened: " + devicePathName);
        }

        public USBPipe[] Pipes { get; private set; }

        public USBInterface[] Interfaces { get; private set; }

        public static USBDeviceInfo[] GetDevices(string guidString)
        {
            return GetDevices(new Guid(guidString));
        }

        public static USBDeviceInfo[] GetDevices(Guid guid)
        {
            return new USBDeviceInfo[0];
        }

        public void ControlOut(byte requestType, byte request, int value, int index)
        {
            throw new IOException("WinUSB device is not open");
        }

        public void Dispose()
        {
        }
    }
}
