// Written for the build: what each discovery method tells about a printer it found (implemented in PrintersDiscovery and PrintEngine.PrinterServices).
using System.Collections.Generic;

namespace PrintEngine.Common.Framework.DiscoveryAndCommunication
{
    /// <summary>How a printer can be monitored through PICL.</summary>
    public enum PiclSupportType
    {
        NONE,
        DIRECT,
        POST_DRIVER_INSTALLATION,
        None = NONE
    }

    /// <summary>A printer found on the network (Bonjour or entered by hand).</summary>
    public interface INetworkPrinterDiscoveryInfo
    {
        string PrinterName { get; }
        string UserDefinedPrinterName { get; }
        string NetworkServicePortionOfPrinterName { get; }
        string DriverName { get; }
        bool IsManual { get; }
        bool IsBonjour { get; }
        string HostName { get; }
        PiclSupportType PiclSupportType { get; }
        bool IsPiclLitePrinter { get; }
    }

    /// <summary>A printer found on USB.</summary>
    public interface IUSBPrinterDiscoveryInfo
    {
        string VID { get; }
        string PID { get; }
        string USBPort { get; }
        string SerialNumber { get; }
        PiclSupportType PiclSupportType { get; }
        bool IsPiclLitePrinter { get; }
        bool IsBcsUsbPrinter { get; }
        bool GetBidiectionalData { get; }
        string DevicePath { get; }
        string DriverName { get; }
        bool IsWinUSBPrinter { get; }
        bool IsUSBPrintPrinter { get; }
        string UserDefinedPrinterName { get; }
    }

    /// <summary>A printer found through its Windows driver.</summary>
    public interface IDriverPrinterDiscoveryInfo
    {
    }

    /// <summary>The name/value pairs shown for a discovered printer.</summary>
    public interface IDiscoveredPrinterProperties
    {
        List<DiscoveredPrinterProperty> Properties { get; }
    }
}
