#region Using declarations

using System;
using System.ComponentModel;
using System.Diagnostics;

#endregion Using declarations

namespace TORVOVO.Presentation;

/// <summary>
///     Designed to contain the information about a Printer
/// </summary>
[DebuggerDisplay("Name : {PrinterName}")]
public class PrinterComboBoxModel : INotifyPropertyChanged
{
    /// <summary>
    /// These ids mark the sentinel and type entries and are compared by value with PrinterId.
    /// </summary>
    public static Guid NOPRINTER_GUID = new("908DFE33-DAC5-4CA6-BBA6-1C7F7735CFBD");
    public static Guid LaserPrinterGuid = new("{b3dcd04a-42e4-4c43-8ecd-dd3acc3a40d7}");
    public static Guid InkJetPrinterGuid = new("{b5ed6fcd-31cd-4e6c-bb6d-047314cd6745}");
    public static Guid PRINTTOFILE_GUID = new("95f01a53-9277-4751-8b98-284a036d36f5");
    public const string NOPRINTER_NAME = "No Printer";
    public const string PRINTTOFILE_NAME = "Print to File";
    private string _printerFriendlyName;
    private int _printerDpi;
    private string _userDefinedPrinterName;
    private string _printerNameWithIndex;
    private string _driver_name;

    /// <summary>
    ///     Used to group the items in the PrinterCombobox
    /// </summary>
    public PrinterComboBoxGroup PrinterGroupId
    {
        get
        {
            // The No Printer entry needs both the sentinel id and the sentinel driver name.
            if (PrinterId == NOPRINTER_GUID && DriverName == NOPRINTER_NAME)
                return PrinterComboBoxGroup.NoPrinter;
            // Non-Syranex printers always go to the system group, whatever their status.
            if (!IsSyranex)
                return PrinterComboBoxGroup.MySystemPrinters;
            return IsSyranex && Status == PrinterStatus.Online
                ? PrinterComboBoxGroup.MyPrinters
                : PrinterComboBoxGroup.OtherSyranexPrinters;
        }
    }

    /// <summary>
    /// The Unique printer name
    /// </summary>
    public string PrinterName { get; set; }

    /// <summary>
    /// DPI of the printer
    /// </summary>
    public int PrinterDPI
    {
        get => _printerDpi;
        set
        {
            if (_printerDpi == value)
                return;
            _printerDpi = value;
            NotifyPropertyChanged("PrinterDPI");
        }
    }

    /// <summary>
    /// User friendly printer name
    /// </summary>
    public string PrinterFriendlyName
    {
        // This falls back to PrinterName until a friendly name is assigned.
        get => _printerFriendlyName ?? PrinterName;
        set => _printerFriendlyName = value;
    }

    /// <summary>
    /// User given printer name
    /// </summary>
    public string UserDefinedPrinterName
    {
        get => _userDefinedPrinterName;
        set
        {
            if (_userDefinedPrinterName == value)
                return;

            _userDefinedPrinterName = value;
            NotifyPropertyChanged("UserDefinedPrinterName");
        }
    }

    /// <summary>
    /// The user friendly name of the printer with
    /// the index
    /// </summary>
    public string PrinterNameWithIndex
    {
        // The name is recomputed on every read. Assigning discards the value and only raises the
        // notification, so bindings re-read it.
        get => GetPrinterNameWithIndexString();
        set
        {
            NotifyPropertyChanged("PrinterNameWithIndex");
        }
    }
    
    private string GetPrinterNameWithIndexString()
    {
        // Only direct printers get a decorated name. All others show PrinterName unchanged.
        if (!IsDirectPrinter)
        {
            return PrinterName;
        }
        if (UserDefinedPrinterName != null)
        {
            return DriverName + " [" + UserDefinedPrinterName + "]";
        }
        if (Location == null)
        {
            return PrinterFriendlyName;
        }

        // With no usable Location, the service name is taken from PrinterName. Example:
        // "Lab2._pdl-datastream._tcp.local" with friendly name "X" gives "X [Lab2]". A prefix
        // shorter than two characters falls back to the friendly name.
        if (Location.Length < 2)
        {
            var serviceSuffixIndex = PrinterName.IndexOf("._pdl-datastream._tcp");
            var serviceName = string.Empty;
            if (serviceSuffixIndex > 1)
            {
                serviceName = PrinterName.Substring(0, serviceSuffixIndex);
            }
            if (serviceSuffixIndex <= 1)
            {
                return PrinterFriendlyName;
            }

            return PrinterFriendlyName + " [" + serviceName + "]";
        }

        return DriverName + " [" + Location + "]";
    }

    /// <summary>
    /// The location of the printer
    /// </summary>
    public string Location { get; set; }

    /// <summary>
    /// The name of driver
    /// </summary>
    public string DriverName
    {
        get => _driver_name;
        set
        {
            // DriverName seeds the friendly name only while none is set. Later driver names do not
            // overwrite it.
            _driver_name = value;
            if (_printerFriendlyName == null)
            {
                PrinterFriendlyName = _driver_name;
            }
        }
    }

    /// <summary>
    /// Does it connected to WindowsSpooler as a direct IP printer
    /// </summary>
    public bool IsDirectPrinter { get; set; }

    /// <summary>
    /// The GUID of the printer
    /// </summary>
    public Guid PrinterId { get; set; }

    public bool NeedToDetermineSheetFeedCapabilty { get; set; }

    /// <summary>
    /// Does the printer have manual sheetfeeder
    /// </summary>
    public bool? IsSheetFedPrinter { get; set; }

    /// <summary>
    /// The current status of printer (Online / Offline)
    /// </summary>
    public PrinterStatus Status { get; set; }

    /// <summary>
    /// Image source that represents the printer as an image
    /// </summary>
    public byte[] ImageData { get; set; }

    /// <summary>
    /// bool value specifying whether this printer is a Syranex printer or not 
    /// </summary>
    public bool IsSyranex { get; set; }

    public override bool Equals(object obj)
    {
        // Equality rests on PrinterName alone, so entries with the same name but different ids are
        // equal.
        if (!(obj is PrinterComboBoxModel model)) return false;
        return PrinterName == model.PrinterName;
    }

    public override int GetHashCode()
    {
        // This throws when PrinterName is null.
        return PrinterName.GetHashCode();
    }

    public bool IsPrintToFilePrinter()
    {
        return PrinterId == PRINTTOFILE_GUID;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }
}
