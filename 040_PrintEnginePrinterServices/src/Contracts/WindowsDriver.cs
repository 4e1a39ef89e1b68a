// Written for the build: what the Windows-driver discovery (WINDOWS_DRIVER in PrinterData.xml) keeps for a
// printer, and the driver-name lookup through the spooler. Windows only: elsewhere the lookup finds nothing.
using System;
using System.Runtime.InteropServices;

namespace PrintEngine.PrinterServices
{
    /// <summary>The spooler's facts about one Windows printer; the context of a PrinterNameWithDriverContext.</summary>
    public class DriverPrinterData
    {
        public string PrinterName { get; set; }

        public string DriverName { get; set; }

        /// <summary>The printer's port, e.g. USB001 or IP_10.0.0.5.</summary>
        public string Location { get; set; }

        public bool IsOnline { get; set; }

        public string SerialNumber { get; set; }
    }

    /// <summary>Reads a Windows printer's driver through the spooler.</summary>
    public class WindowsDriverMethodInformation
    {
        /// <summary>The driver of the named printer, or an empty string when the spooler does not know it.</summary>
        public string GetDriverName(string printerName)
        {
            IntPtr hPrinter;
            try
            {
                if (!NativeMethods.OpenPrinter(printerName, out hPrinter, IntPtr.Zero) || hPrinter == IntPtr.Zero)
                {
                    return string.Empty;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return string.Empty;
            }

            try
            {
                uint cbNeeded;
                NativeMethods.GetPrinterDriver(hPrinter, null, 6, IntPtr.Zero, 0, out cbNeeded);
                if (cbNeeded == 0)
                {
                    return string.Empty;
                }

                IntPtr buffer = Marshal.AllocHGlobal((int)cbNeeded);
                try
                {
                    if (NativeMethods.GetPrinterDriver(hPrinter, null, 6, buffer, cbNeeded, out cbNeeded) == 0)
                    {
                        return string.Empty;
                    }

                    NativeMethods.DRIVER_INFO_6 info = (NativeMethods.DRIVER_INFO_6)Marshal.PtrToStructure(buffer, typeof(NativeMethods.DRIVER_INFO_6));
                    return info.pName ?? string.Empty;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                NativeMethods.ClosePrinter(hPrinter);
            }
        }
    }
}
