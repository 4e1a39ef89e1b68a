// Written for the build: the WINDOWS_DRIVER print method of PrinterData.xml, the printers of the Windows
// spooler. Where there is no spooler (Mono), it lists none.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterSpecificInfo;

namespace PrintEngine.PrinterServices
{
    /// <summary>Discovery of the printers installed with a Windows driver.</summary>
    public class WindowsDriverMethodDiscovery : IPrintMethodDiscovery
    {
        private const uint PrinterEnumLocal = 2, PrinterEnumConnections = 4, PrinterAttributeWorkOffline = 0x400, PrinterStatusOffline = 0x80, PrinterStatusError = 0x2;

        public PrinterListUpdated PrinterListUpdated { get; set; }

        public List<PrinterNameWithContext> InstalledPrinters { get; private set; } = new List<PrinterNameWithContext>();

        /// <summary>
        /// Lists the spooler's printers. With the IgnoreDriversWithDirectPrintSupport option Yes or
        /// NoDirectPrintCapable, it leaves out those whose driver also prints directly.
        /// </summary>
        public void RefreshInstalledPrinters(PrinterConnections printerConnections, RefreshInstalledPrintersMode refreshMode, Dictionary<string, object> options)
        {
            object ignore = null;
            options?.TryGetValue(Constants.DriverDiscovery_IgnoreDriversWithDirectPrintSupport, out ignore);
            bool ignoreDirect = ignore is IgnoreDriversWithDirectPrintSupport value
                && (value == IgnoreDriversWithDirectPrintSupport.Yes || value == IgnoreDriversWithDirectPrintSupport.NoDirectPrintCapable);

            var printers = new List<PrinterNameWithContext>();
            foreach (NativeMethods.PRINTER_INFO_2 info in EnumPrinters())
            {
                if (ignoreDirect && PrinterSpecificInfoDataBase.Instance.DirectPrintIsSupported(info.pDriverName))
                {
                    continue;
                }

                bool online = (info.Attributes & PrinterAttributeWorkOffline) == 0 && (info.Status & PrinterStatusOffline) == 0;
                PrinterStatus status = !online ? PrinterStatus.Offline : (info.Status & PrinterStatusError) != 0 ? PrinterStatus.Error : PrinterStatus.NotAvailable;
                printers.Add(new PrinterNameWithDriverContext(info.pPrinterName,
                    new DriverPrinterData { PrinterName = info.pPrinterName, DriverName = info.pDriverName, Location = info.pPortName, IsOnline = online, Status = status }));
            }

            InstalledPrinters = printers;
        }

        /// <summary>The spooler's default printer, or null when there is none.</summary>
        public string GetDefaultPrinterName()
        {
            try
            {
                int size = 0;
                NativeMethods.GetDefaultPrinter(null, ref size);
                var name = new StringBuilder(size);
                return size > 0 && NativeMethods.GetDefaultPrinter(name, ref size) ? name.ToString() : null;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// A printer the spooler no longer knows gives an information with no driver name, which
        /// Printers.GetDirectPrinterWithContext reads as disconnected. The status is the one the last refresh read.
        /// </summary>
        public PrinterInformation CreatePrinterInformation(string printerName, string serialNumber)
        {
            PrinterInformation printerInformation = new PrinterInformation();
            var data = InstalledPrinters.Find(PrinterNameWithContext.CreatePrinterNameWithContextForSearch(printerName).Equals)?.Context as DriverPrinterData;
            printerInformation.LoadPrinterInformation(printerName, serialNumber, new WindowsDriverMethodInformation { Status = data?.Status ?? PrinterStatus.NotAvailable });
            return printerInformation;
        }

        public IPrintMethodInteraction CreateIPrintMethodInteraction()
        {
            return new WindowsDriverMethodInteraction();
        }

        /// <summary>Printers freshens only the DIRECT_PRINT method.</summary>
        public void FreshenInstalledPrinters(string discoveryProviderName, Dictionary<string, object> discoveryOptions, List<PrinterNameWithContext> allKnownPrinters,
            out List<PrinterNameWithContext> existing, out List<PrinterNameWithContext> added, out List<PrinterNameWithContext> removed)
        {
            throw new NotSupportedException();
        }

        /// <summary>Metadata printers are DIRECT_PRINT printers.</summary>
        public void AddMetadataPrinter(string discoveryProviderName, PrinterNameWithContext printerNameWithContext)
        {
            throw new NotSupportedException();
        }

        private static List<NativeMethods.PRINTER_INFO_2> EnumPrinters()
        {
            var printers = new List<NativeMethods.PRINTER_INFO_2>();
            try
            {
                NativeMethods.EnumPrinters(PrinterEnumLocal | PrinterEnumConnections, null, 2, IntPtr.Zero, 0, out uint needed, out uint returned);
                if (needed == 0)
                {
                    return printers;
                }

                IntPtr buffer = Marshal.AllocHGlobal((int)needed);
                try
                {
                    if (NativeMethods.EnumPrinters(PrinterEnumLocal | PrinterEnumConnections, null, 2, buffer, needed, out needed, out returned))
                    {
                        int size = Marshal.SizeOf(typeof(NativeMethods.PRINTER_INFO_2));
                        for (int i = 0; i < returned; i++)
                        {
                            printers.Add((NativeMethods.PRINTER_INFO_2)Marshal.PtrToStructure(IntPtr.Add(buffer, i * size), typeof(NativeMethods.PRINTER_INFO_2)));
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }

            return printers;
        }
    }
}
