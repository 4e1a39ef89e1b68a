using PrintEngine.PrinterServices;

namespace TELRALOR.Common
{
    /// <summary>
    /// Calls that this assembly makes in a longer form than the contract of
    /// PrintEngine.PrinterServices declares.
    /// </summary>
    public static class ContractAdapters
    {
        /// <summary>
        /// The USB details with one more flag, as UsbPiclClient reads them; the last flag is the
        /// BCS USB one again.
        /// </summary>
        public static void GetUsbPrinterInfo(this IPrintMethodInformation info, out string devicePath, out string serialNumber,
            out string port, out uint vid, out uint pid, out bool isPiclLitePrinter, out bool isBcsUsbPrinter, out bool isUsbPrinter)
        {
            info.GetUsbPrinterInfo(out devicePath, out serialNumber, out port, out vid, out pid, out isPiclLitePrinter, out isBcsUsbPrinter);
            isUsbPrinter = !string.IsNullOrEmpty(devicePath);
        }
    }
}
