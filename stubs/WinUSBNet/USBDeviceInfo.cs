// Stand-in for WinUSBNet's USBDeviceInfo: what GetDevices reports of one attached device.
namespace WinUSBNet
{
    public class USBDeviceInfo
    {
        public int VID { get; internal set; }
        public int PID { get; internal set; }
        public string SerialNumber { get; internal set; }
        public string Port { get; internal set; }
        public string DevicePath { get; internal set; }
        public string DeviceDescription { get; internal set; }
    }
}
