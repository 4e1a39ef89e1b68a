// Written for the build: what the Windows-driver discovery (WINDOWS_DRIVER in PrinterData.xml) keeps for a
// printer, the printer's information read through the spooler, and its interaction (printed through the WPF
// print processor). Windows only: elsewhere the lookup finds nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.UDF;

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

        /// <summary>Offline, Error or NotAvailable, from the spooler's status and attributes.</summary>
        public PrinterStatus Status { get; set; }

        public string SerialNumber { get; set; }
    }

    /// <summary>Reads a Windows printer's driver through the spooler.</summary>
    public class WindowsDriverMethodInformation : IPrintMethodInformation
    {
        /// <summary>False when the spooler does not know the printer.</summary>
        public bool Initialize(string printerName, string serialNumber = "")
        {
            PrinterName = printerName;
            DriverName = GetDriverName(printerName);
            return DriverName.Length > 0;
        }

        public PrintMethodType PrintMethodType => PrintMethodType.WindowsDriver;

        public Collection<Size> SupportedPageSizes { get; } = new Collection<Size>();

        public string PrinterName { get; private set; }

        public string UserDefinedPrinterName => string.Empty;

        /// <summary>The status the discovery read for the printer; NotAvailable unless it gives one.</summary>
        public PrinterStatus Status { get; set; }

        public string Location => string.Empty;

        public string Comment => string.Empty;

        public string DriverName { get; private set; }

        public Version DriverVersion => null;

        public bool SupportsColor => false;

        public bool IsNetworkPrinter => false;

        public string NetworkHost => string.Empty;

        public int DeviceXUPI => 0;

        public int DeviceYUPI => 0;

        public void GetNetworkPrinterInfo(out string hostName, out int portNumber) => throw new NotSupportedException();

        public void GetUsbPrinterInfo(out string devicePath, out string serialNumber, out string port, out uint vid, out uint pid, out bool isPiclLitePrinter, out bool isBcsUsbPrinter) => throw new NotSupportedException();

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

    /// <summary>The Windows-driver print method's interaction: its printers print through the WPF print processor.</summary>
    public class WindowsDriverMethodInteraction : IPrintMethodInteraction, IPrintProcessorSelector
    {
        public void InitPrinterQueryForBidiVglData(IPrinter printer)
        {
        }

        public void TerminatePrinterQueryForBidiVglData(IPrinter printer)
        {
        }

        public void QueryPrinterForBidiVglData(IPrinter printer, out byte[] buffer, List<PrinterCommunicationError> printerCommunicationErrors) => throw new NotSupportedException();

        public void QueryPrinterForBidiDataBasedOnPrinterType<T>(IPrinter printer, out T bidiData, List<PrinterCommunicationError> printerCommunicationErrors)
            where T : class => throw new NotSupportedException();

        public IPrintProcessorSelector GetPrintProcessorSelector() => this;

        public Guid GetPrintProcessorID(Region printRegion, IPrinter printer) => Constants.WpfPrintProcessorID;
    }
}
