// Written for the build: the contracts between Printers and a print method (the DIRECT_PRINT provider of PrintEngine.PrinterServices.DirectPrint,
// loaded by type name from PrinterData.xml), and the options they pass.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace PrintEngine.Common.Framework
{
    /// <summary>How a printer is reached: through its Windows driver or directly.</summary>
    public enum PrintMethodType
    {
        WindowsDriver,
        EnumComDirectPrint,
        DirectPrint = EnumComDirectPrint,
        Direct = EnumComDirectPrint
    }
}

namespace PrintEngine.Common.Framework.DiscoveryAndCommunication
{
    using PrintEngine.PrinterServices;

    /// <summary>Talks to a printer of one print method: bidi queries and the print processor to use.</summary>
    public interface IPrintMethodInteraction
    {
        void InitPrinterQueryForBidiVglData(IPrinter printer);

        void TerminatePrinterQueryForBidiVglData(IPrinter printer);

        void QueryPrinterForBidiVglData(IPrinter printer, out byte[] buffer, List<PrinterCommunicationError> printerCommunicationErrors);

        void QueryPrinterForBidiDataBasedOnPrinterType<T>(IPrinter printer, out T bidiData, List<PrinterCommunicationError> printerCommunicationErrors)
            where T : class;

        /// <summary>Picks the print processor for the regions printed on this print method's printers.</summary>
        IPrintProcessorSelector GetPrintProcessorSelector();
    }
}

namespace PrintEngine.PrinterServices
{
    /// <summary>Which printers a refresh looks for.</summary>
    public enum PrinterConnections
    {
        ANY,
        All = ANY,
        Connected,
        Direct,
        LocalConnection,
        Network,
        PC_DirectUsb,
        ShowConnectedAndNetworkedMetadataPrintersOnly
    }

    /// <summary>How much work a refresh does; EnumPrintersOnly only lists printers.</summary>
    public enum RefreshInstalledPrintersMode
    {
        ALL,
        Full = ALL,
        FullRefresh = ALL,
        EnumPrintersOnly,
        IncludeConnectedOnly,
        IncludeOnlyLocalName,
        Incremental,
        OnlyIfSettingsChanged,
        Refresh,
        RefreshFirmwareInfo,
        Revisit,
        Sync
    }

    /// <summary>Told when a print method's printer list changed.</summary>
    public delegate void PrinterListUpdated(string discoverySystemName, string discoveryProviderName);

    /// <summary>A way of finding printers (DIRECT_PRINT, WINDOWS_DRIVER), listed in PrinterData.xml.</summary>
    public interface IPrintMethodDiscovery
    {
        PrinterListUpdated PrinterListUpdated { get; set; }

        List<PrinterNameWithContext> InstalledPrinters { get; }

        void RefreshInstalledPrinters(PrinterConnections printerConnections, RefreshInstalledPrintersMode refreshMode, Dictionary<string, object> options);

        string GetDefaultPrinterName();

        PrinterInformation CreatePrinterInformation(string printerName, string serialNumber);

        IPrintMethodInteraction CreateIPrintMethodInteraction();

        void FreshenInstalledPrinters(string discoveryProviderName, Dictionary<string, object> discoveryOptions, List<PrinterNameWithContext> allKnownPrinters,
            out List<PrinterNameWithContext> existing, out List<PrinterNameWithContext> added, out List<PrinterNameWithContext> removed);

        void AddMetadataPrinter(string discoveryProviderName, PrinterNameWithContext printerNameWithContext);
    }

    /// <summary>What one print method knows about one printer; PrinterInformation copies it.</summary>
    public interface IPrintMethodInformation
    {
        bool Initialize(string printerName, string serialNumber = "");

        PrintMethodType PrintMethodType { get; }

        Collection<Size> SupportedPageSizes { get; }

        string PrinterName { get; }

        string UserDefinedPrinterName { get; }

        PrinterStatus Status { get; }

        string Location { get; }

        string Comment { get; }

        string DriverName { get; }

        Version DriverVersion { get; }

        bool SupportsColor { get; }

        bool IsNetworkPrinter { get; }

        string NetworkHost { get; }

        int DeviceXUPI { get; }

        int DeviceYUPI { get; }

        void GetNetworkPrinterInfo(out string hostName, out int portNumber);

        void GetUsbPrinterInfo(out string devicePath, out string serialNumber, out string port, out uint vid, out uint pid, out bool isPiclLitePrinter, out bool isBcsUsbPrinter);
    }
}
