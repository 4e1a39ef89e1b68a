using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterServices;
using Xunit;


namespace PrinterServices.Tests
{
    /// <summary>The printer the test PrinterData.xml names for driver TESTDRIVER.</summary>
    public class TestDriverPrinter : GenericPrinter
    {
    }

    /// <summary>A discovered network printer, as a direct-print discovery reports it.</summary>
    public class TestNetworkPrinter : PrinterNameWithContext, INetworkPrinterDiscoveryInfo
    {
        /// <summary>
        /// The one name serves as printer, user-defined and network-service name. The printer is
        /// always online and manual, never Bonjour or PICL Lite, and its location is the host.
        /// </summary>
        public TestNetworkPrinter(string name, string driverName, string hostName, PiclSupportType piclSupportType) : base(name, null)
        {
            Driver = driverName;
            HostName = hostName;
            PiclSupportType = piclSupportType;
        }

        public string Driver { get; }
        public string HostName { get; }
        public PiclSupportType PiclSupportType { get; }
        string INetworkPrinterDiscoveryInfo.PrinterName => PrinterName;
        string INetworkPrinterDiscoveryInfo.UserDefinedPrinterName => PrinterName;
        public string NetworkServicePortionOfPrinterName => PrinterName;
        string INetworkPrinterDiscoveryInfo.DriverName => Driver;
        public bool IsManual => true;
        public bool IsBonjour => false;
        public bool IsPiclLitePrinter => false;
        protected override string DriverNameForPrinter() => Driver;
        protected override bool IsPrinterOnline() => true;
        protected override string LocationForPrinter() => HostName;
        protected override string UserDefinedPrinterName() => PrinterName;
    }

    /// <summary>
    /// The DIRECT_PRINT discovery named in the test PrinterData.xml: reports the printers a test puts in
    /// <see cref="Printers"/> and their driver through PrinterInformation.
    /// </summary>
    public class TestDirectDiscovery : IPrintMethodDiscovery
    {
        /// <summary>
        /// Static and shared by every catalogue; Catalogue clears it on creation and on Dispose.
        /// </summary>
        public static List<PrinterNameWithContext> Known = new List<PrinterNameWithContext>();

        public PrinterListUpdated PrinterListUpdated { get; set; }

        /// <summary>
        /// Returns a copy, so a caller editing the list leaves Known unchanged.
        /// </summary>
        public List<PrinterNameWithContext> InstalledPrinters => new List<PrinterNameWithContext>(Known);

        /// <summary>
        /// Nothing to do: Known is always current.
        /// </summary>
        public void RefreshInstalledPrinters(PrinterConnections printerConnections, RefreshInstalledPrintersMode refreshMode, Dictionary<string, object> options)
        {
        }

        public string GetDefaultPrinterName() => null;

        public PrinterInformation CreatePrinterInformation(string printerName, string serialNumber)
        {
            var info = new PrinterInformation();
            // Null when no printer in Known has this name, compared ignoring case.
            return info.LoadPrinterInformation(printerName, serialNumber, new Information(Known)) ? info : null;
        }

        public IPrintMethodInteraction CreateIPrintMethodInteraction() => null;

        public void FreshenInstalledPrinters(string discoveryProviderName, Dictionary<string, object> discoveryOptions, List<PrinterNameWithContext> allKnownPrinters,
            out List<PrinterNameWithContext> existing, out List<PrinterNameWithContext> added, out List<PrinterNameWithContext> removed)
        {
            // Membership is decided by List.Contains, so a printer counts as existing only if
            // allKnownPrinters holds one equal to it.
            existing = Known.Where(allKnownPrinters.Contains).ToList();
            added = Known.Where(p => !allKnownPrinters.Contains(p)).ToList();
            removed = allKnownPrinters.Where(p => !Known.Contains(p)).ToList();
        }

        public void AddMetadataPrinter(string discoveryProviderName, PrinterNameWithContext printerNameWithContext)
        {
        }

        private class Information : IPrintMethodInformation
        {
            private readonly List<PrinterNameWithContext> _known;
            private PrinterNameWithContext _printer;

            public Information(List<PrinterNameWithContext> known)
            {
                // Holds the list itself rather than a copy, so printers added to Known later are
                // still found.
                _known = known;
            }

            public bool Initialize(string printerName, string serialNumber = "")
            {
                _printer = _known.FirstOrDefault(p => string.Equals(p.PrinterName, printerName, StringComparison.OrdinalIgnoreCase));
                return _printer != null;
            }

            public PrintMethodType PrintMethodType => PrintMethodType.DirectPrint;
            public Collection<Size> SupportedPageSizes => new Collection<Size>();
            /// <summary>
            /// These members read _printer, so they throw unless Initialize has found a printer.
            /// </summary>
            public string PrinterName => _printer.PrinterName;
            public string UserDefinedPrinterName => _printer.PrinterName;
            public PrinterStatus Status => PrinterStatus.NormalOtherMedia;
            public string Location => _printer.PrinterLocation;
            public string Comment => string.Empty;
            public string DriverName => _printer.DriverName;
            public Version DriverVersion => null;
            public bool SupportsColor => false;
            /// <summary>
            /// A printer counts as networked exactly when its discovered entry implements
            /// INetworkPrinterDiscoveryInfo.
            /// </summary>
            public bool IsNetworkPrinter => _printer is INetworkPrinterDiscoveryInfo;
            public string NetworkHost => (_printer as INetworkPrinterDiscoveryInfo)?.HostName;
            public int DeviceXUPI => 300;
            public int DeviceYUPI => 300;

            public void GetNetworkPrinterInfo(out string hostName, out int portNumber)
            {
                hostName = NetworkHost;
                portNumber = 0;
            }

            public void GetUsbPrinterInfo(out string devicePath, out string serialNumber, out string port, out uint vid, out uint pid, out bool isPiclLitePrinter, out bool isBcsUsbPrinter)
            {
                // Only network printers are ever reported here.
                throw new NotSupportedException();
            }
        }
    }
}
