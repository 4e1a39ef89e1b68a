// Stand-in for WinUSBNet's USBInterface: one interface of an open device with its in and out
// pipes. No device opens here, so no interface is ever made.
namespace WinUSBNet
{
    public class USBInterface
    {
        internal USBInterface(USBDevice device, USBPipe inPipe, USBPipe outPipe)
        {
            Device = device;
            InPipe = inPipe;
            OutPipe = outPipe;
        }

        public USBDevice Device { get; private set; }
        public USBPipe InPipe { get; private set; }
        public USBPipe OutPipe { get; private set; }
    }
}
