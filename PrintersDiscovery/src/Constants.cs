/*
 * Holds the shared string values that discovery code compares against. These include the provider
 * names matched against DirectPrinterData.DiscoveryProviderName and used for DiscoveryManager
 * lookups, the printer-type tags that decide whether a printer counts as USB, and the service
 * suffix used to trim network printer names. All members are static, so the instance constructor
 * adds nothing.
 */
using System;

namespace PrintersDiscovery
{
  public class Constants
  {
    public Constants() { }

    public static string ClassGUID = "{D696BFEB-1734-417d-8A04-86D01071C512}";
    public static string PrinterName = "Printer Name";
    public static string DevicePath = "Device Path";
    public static string PrinterType = "Printer Type";
    /// <summary>
    /// When Enumed_PrinterType equals this or USBPrintPrinter, IsUsbPrinter is true; any other
    /// value, null included, makes the printer a network printer.
    /// </summary>
    public static string WinUSBPrinter = "WinUSBPrinter";
    public static string USBPrintPrinter = "USBPrintPrinter";

    public static string DIRECT_PRINT_SYSTEM_NAME = "DIRECT_PRINT";
    /// <summary>
    /// Also used as a prefix: DiscoveryManager replaces any provider name that starts with this
    /// value, ignoring case, with exactly this value.
    /// </summary>
    public static string DIRECT_PRINT_PROVIDER_MANUAL = "DIRECT_PRINT.Manual";
    public static string DIRECT_PRINT_PROVIDER_BONJOUR = "DIRECT_PRINT.Bonjour";
    public static string DIRECT_PRINT_PROVIDER_USB = "DIRECT_PRINT.USB";
    /// <summary>
    /// This begins with the Manual provider name, so that prefix check in DiscoveryManager turns it
    /// into DIRECT_PRINT.Manual as well.
    /// </summary>
    public static string DIRECT_PRINT_PROVIDER_METADATA = "DIRECT_PRINT.Manual.Metadata";

    public static string TEMPORARY_PRINTER_PREFIX = "*temp*";
    public static string DoNotKeepIfDriverUnknownKeyName = "DoNotKeepIfDriverUnknown";
    public static string DoNotKeepIfDriverUnknownKeyValueTrue = "true";
    /// <summary>
    /// NetworkServicePortionOfPrinterName searches PrinterName for this value with a dot in front
    /// of it.
    /// </summary>
    public static string DataStream = "_pdl-datastream._tcp";
    public static string HostName = "Host Name";
    public static string DriverName = "Driver Name";
    public static string DisplayName = "DisplayName";
    public static string IPAddress = "IP Address";

    public static string Network = "Network";
    public static string Manual = "Manual";
    public static string SelectWin32NWPrinter = "SELECT * FROM Win32_TCPIPPrinterPort";
    public static string Win32Printer = "Win32_Printer";

    public static string WorkOffline = "WorkOffline";
    public static string False = "false";
    public static string PrinterStatus = "PrinterStatus";
    public static string PortName = "PortName";
    public static string SerialNumber = "SerialNumber";
    public static string Name = "Name";
    public static string USB = "USB";
  }
}
