/*
 * Describes one discovered printer, classed as USB or network by Enumed_PrinterType alone. USB
 * vendor, product and port values are parsed lazily from Enumed_DevicePath by regular expressions
 * and cached in fields. Setting the device path or printer type clears those caches. Runtime
 * capability flags are marked XmlIgnore, so XML holds mostly the enumerated and identifying
 * values. SetupUnknownDirectPrinterData fills defaults when no driver is known,
 * InitializeFriendlyPrinterName builds the display name, and Clone copies a chosen subset of the
 * properties into a new object.
 */
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using PrintEngine.PrinterServices;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace PrintersDiscovery
{
  /// <summary>
  /// XmlSerializer writes only public read/write members, so get-only properties such as
  /// IsNetworkPrinter, IsManual, Comment and the USB values are never serialized, nor is anything
  /// marked XmlIgnore.
  /// </summary>
  [XmlRoot("", IsNullable = false)]
  public class DirectPrinterData : ICloneable, IPrinterCommonData
  {
    #region members
    /// <summary>
    /// For these three caches, null means not yet computed, while an empty string means computed
    /// with no regex match, and that empty result is kept rather than retried.
    /// </summary>
    string _usbvid = null;
    string _usbpid = null;
    string _usbport = null;
    string _usbportAlternative = null;
    string _enumed_devicepath;
    string _enumed_printertype;
    public string DiscoveryProviderName { get; set; }
    public string Enumed_PrinterName { get; set; }

    [XmlIgnore]
    public string USBVID
    {
      get
      {
        if (!IsUsbPrinter)
        {
          return null;
        }

        if (_usbvid == null)
        {
          // Takes the four non-whitespace characters after a lowercase vid_, so a path containing
          // vid_1234&pid_5678 yields 1234 here and 5678 for USBPID. Matching is case-sensitive,
          // and a null device path makes Regex.Match throw.
          _usbvid = Regex.Match(this.Enumed_DevicePath, @"(?<=vid_)\S{4}").Value;
        }

        return _usbvid;
      }
    }

    [XmlIgnore]
    public string USBPID
    {
      get
      {
        if (!IsUsbPrinter)
        {
          return null;
        }

        if (_usbpid == null)
        {
          _usbpid = Regex.Match(this.Enumed_DevicePath, @"(?<=pid_)\S{4}").Value;
        }

        return _usbpid;
      }
    }

    [XmlIgnore]
    public string USBPort
    {
      get
      {
        if (!IsUsbPrinter)
        {
          return null;
        }

        if (_usbport == null)
        {
          // Takes the digits between an ampersand and #{, so &0005#{ gives 0005. That value keeps
          // its leading zeros, because only an all-zero value is replaced below.
          _usbport = Regex.Match(this.Enumed_DevicePath, @"(?<=&)\d+(?=#{)").Value;

          // Send such ports such as 0000, 00000, 00000000, etc to port 0.

          var zeroAlready = false;

          if (!string.IsNullOrEmpty(_usbport))
          {
            zeroAlready = true;

            var idx = 0;
            // Stops at the first non-zero digit; for example, 0000 leaves zeroAlready true and
            // 0010 makes it false.
            while (idx < _usbport.Length && zeroAlready)
            {
              if (_usbport[idx++] != '0')
                zeroAlready = false;
            }
          }

          if (string.IsNullOrEmpty(_usbport) || zeroAlready)
          {
            // if _usbport is null then maybe this printer is on a USBHub or shared USB port.
            // Retrieve the usb port assigned to this printer's name
            if (string.IsNullOrEmpty(_usbportAlternative))
              _usbport = "0"; // Escape from null pointer exceptions
            else
              _usbport = _usbportAlternative;
          }
        }

        // The result is cached, so setting USBPortAlternative after the first read does not change
        // it until a reset.
        return _usbport;
      }
    }

    [XmlIgnore]
    public string USBPortAlternative
    {
      get
      {
        return _usbportAlternative;
      }

      // ResetCachedVariables clears this field too, so it must be set after Enumed_DevicePath and
      // Enumed_PrinterType, or it is lost.
      set
      {
        _usbportAlternative = value;
      }
    }

    public string Enumed_DevicePath
    {
      get
      {
        return this._enumed_devicepath;
      }

      set
      {
        this._enumed_devicepath = value;
        // Clearing the caches makes the USB values be parsed again from the new path on the next
        // read.
        this.ResetCachedVariables();
      }
    }

    public string Enumed_PrinterType
    {
      get
      {
        return this._enumed_printertype;
      }

      set
      {
        this._enumed_printertype = value;
        this.ResetCachedVariables();
      }
    }

    public string Enumed_HostName { get; set; }

    [XmlIgnore]
    public string HostNameOrIpAddress
    {
      // USB printers always give an empty string; a host name that is not blank wins over the IP
      // address.
      get
      {
        if (IsUsbPrinter)
        {
          return String.Empty;
        }
        else if (!String.IsNullOrWhiteSpace(Enumed_HostName))
        {
          return Enumed_HostName;
        }
        else if (!String.IsNullOrWhiteSpace(Enumed_IPAddress))
        {
          return Enumed_IPAddress;
        }

        return String.Empty;  // if we reach here, it means this network printer does not have any hostname or ip,
                              // which is not possible.
      }
    }

    public string Enumed_IPAddress { get; set; }
    public string PrinterName { get; set; }
    public string InternalPrinterName { get; set; }
    public string UsbPortNumber { get; set; }
    public string SerialNumber { get; set; }
    public string DriverName { get; set; }
    public string UserDefinedPrinterName { get; set; }

    [XmlIgnore]
    public string NetworkServicePortionOfPrinterName
    {
      get
      {
        // Returns null when the suffix is missing (index -1) or starts at position 0 or 1;
        // otherwise it returns the text before it. For example, Lab
        // Printer._pdl-datastream._tcp.local gives Lab Printer. A null PrinterName throws.
        var pdlDatastreamIndex = PrinterName.IndexOf("." + Constants.DataStream);
        if (pdlDatastreamIndex <= 1)
        {
          return null;
        }

        var networkServicePortion = PrinterName.Substring(0, pdlDatastreamIndex);
        return networkServicePortion;
      }
    }

    [XmlIgnore]
    public bool IsAeppPrinter { get; set; }

    [XmlIgnore]
    public bool SupportsCopiesAndCollating { get; set; }

    [XmlIgnore]
    public bool HasPrintEngineSupport { get; set; }

    public string PrintEngineVersion { get; set; }

    public string PrintEngineSupportedFonts { get; set; }

    [XmlIgnore]
    public PiclSupportType PiclSupportType { get; set; }

    public bool IsPiclLitePrinter { get; set; }

    public bool IsBcsUsbPrinter { get; set; }

    public bool GetBidirectionalData { get; set; }

    [XmlIgnore]
    public bool SupportsColor { get; set; }

    [XmlIgnore]
    public PrinterStatus OnlinePrinterStatus
    {
      get
      {
        if (IsOnline)
        {
          return PrinterStatus.NormalOtherMedia;
        }
        else
        {
          return PrinterStatus.Offline;
        }
      }
    }

    [XmlIgnore]
    public bool IsOnline { get; set; }
    [XmlIgnore]
    //make xml serializer ignore this variable
    public BidiQueryProtocol? BidiQueryProtocol { get; set; }

    [XmlIgnore]
    public string Location
    {
      get
      {
        // Compares the printer type, not DiscoveryProviderName, with Manual; every other type
        // reports UsbPortNumber, which is a separate field from the parsed USBPort.
        if (this.Enumed_PrinterType == Constants.Manual)
        {
          return Enumed_IPAddress;
        }
        else
        {
          return UsbPortNumber;
        }
      }
    }

    [XmlIgnore]
    public bool NeedsShortPacket { get; set; }

    [XmlIgnore]
    public bool IsUsbPrinter
    {
      get
      {
        return IsUSBPrintPrinter || IsWinUSBPrinter;
      }
    }

    [XmlIgnore]
    public bool IsUSBPrintPrinter
    {
      get
      {
        return this.Enumed_PrinterType == Constants.USBPrintPrinter;
      }
    }

    [XmlIgnore]
    public bool IsWinUSBPrinter
    {
      get
      {
        return this.Enumed_PrinterType == Constants.WinUSBPrinter;
      }
    }

    public bool IsNetworkPrinter
    {
      get
      {
        // Anything not typed as USB counts as network, including an unset or unrecognized type.
        return !IsUsbPrinter;
      }
    }

    public bool IsManual
    {
      get
      {
        return this.DiscoveryProviderName == Constants.DIRECT_PRINT_PROVIDER_MANUAL;
      }
    }

    public bool IsBonjour
    {
      get
      {
        return this.DiscoveryProviderName == Constants.DIRECT_PRINT_PROVIDER_BONJOUR;
      }
    }

    [XmlIgnore]
    public bool UseDirect2d { get; set; }

    public string Comment
    {
      get
      {
        return PrinterName + "," + InternalPrinterName;
      }
    }

    public bool IsAnalyticsCapable { get; set; }

    public string MinimumVersionCanUpload { get; set; }
    #endregion //
    #region constructors
    public DirectPrinterData(string discoveryProviderName)
    {
      DiscoveryProviderName = discoveryProviderName;
    }

    public DirectPrinterData()
    {
    }
    #endregion

    #region other methods
    /// <summary>
    /// SupportsColor is cleared in every case. Since IsNetworkPrinter is the inverse of
    /// IsUsbPrinter, exactly one branch always runs, and the two differ only in NeedsShortPacket
    /// and the placeholder internal name.
    /// </summary>
    public void SetupUnknownDirectPrinterData()
    {
      SupportsColor = false;

      if (IsUsbPrinter)
      {
        NeedsShortPacket = true;
        InternalPrinterName = "unknown_USB";
        DriverName = "unknown";
        IsAeppPrinter = false;
        HasPrintEngineSupport = false;
        SupportsCopiesAndCollating = false;
        PiclSupportType = PiclSupportType.None;
        IsPiclLitePrinter = false;
        IsBcsUsbPrinter = false;
        GetBidirectionalData = true;
        IsAnalyticsCapable = true;
        MinimumVersionCanUpload = string.Empty;
      }
      else if (IsNetworkPrinter)
      {
        InternalPrinterName = "unknown_Ethernet";
        DriverName = "unknown";
        IsAeppPrinter = false;
        HasPrintEngineSupport = false;
        SupportsCopiesAndCollating = false;
        PiclSupportType = PiclSupportType.None;
        IsPiclLitePrinter = false;
        IsBcsUsbPrinter = false;
        GetBidirectionalData = true;
        IsAnalyticsCapable = true;
        MinimumVersionCanUpload = string.Empty;
      }
    }

    /// <summary>
    /// The Manual check comes first, so a manual printer keeps Enumed_PrinterName whatever its
    /// type. For a USB printer with InternalPrinterName ABC and UsbPortNumber 2, the result is ABC
    /// (2) - direct.
    /// </summary>
    public void InitializeFriendlyPrinterName()
    {
      if (IsManual)
      {
        PrinterName = Enumed_PrinterName;
      }
      else if (IsUsbPrinter)
      {
        PrinterName = InternalPrinterName;
        PrinterName += " (";
        PrinterName += UsbPortNumber;
        PrinterName += ")";
        PrinterName += " - direct";
      }
      else if (IsNetworkPrinter)
      {
        // The verbatim string makes this replace the literal four characters backslash, 0, 3, 2
        // with a space, so Lab\032Printer becomes Lab Printer - direct.
        PrinterName = Enumed_PrinterName.Replace(@"\032", " ");
        PrinterName += " - direct";
      }
    }
    #endregion  //

    #region private implementation
    private void ResetCachedVariables()
    {
      this._usbpid = null;
      this._usbvid = null;
      this._usbport = null;
      this._usbportAlternative = null;
    }
    #endregion //

    #region icloneable
    object ICloneable.Clone()
    {
      return this.Clone();
    }

    /// <summary>
    /// The setters on the copy reset its caches, so USB values are parsed again from the copied
    /// path. USBPortAlternative, NeedsShortPacket, UseDirect2d, PrintEngineVersion,
    /// PrintEngineSupportedFonts, IsAnalyticsCapable and MinimumVersionCanUpload are not copied and
    /// start at their defaults.
    /// </summary>
    public DirectPrinterData Clone()
    {
      DirectPrinterData overTheWire = new DirectPrinterData(this.DiscoveryProviderName);
      overTheWire.Enumed_PrinterName = this.Enumed_PrinterName;
      overTheWire.Enumed_DevicePath = this.Enumed_DevicePath;
      overTheWire.Enumed_PrinterType = this.Enumed_PrinterType;
      overTheWire.Enumed_HostName = this.Enumed_HostName;
      overTheWire.Enumed_IPAddress = this.Enumed_IPAddress;
      overTheWire.PrinterName = this.PrinterName;
      overTheWire.InternalPrinterName = this.InternalPrinterName;
      overTheWire.UserDefinedPrinterName = this.UserDefinedPrinterName;
      overTheWire.UsbPortNumber = this.UsbPortNumber;
      overTheWire.IsOnline = this.IsOnline;
      overTheWire.DriverName = this.DriverName;
      overTheWire.IsAeppPrinter = this.IsAeppPrinter;
      overTheWire.HasPrintEngineSupport = this.HasPrintEngineSupport;
      overTheWire.SupportsCopiesAndCollating = this.SupportsCopiesAndCollating;
      overTheWire.SupportsColor = this.SupportsColor;
      overTheWire.SerialNumber = this.SerialNumber;
      overTheWire.PiclSupportType = this.PiclSupportType;
      overTheWire.IsPiclLitePrinter = this.IsPiclLitePrinter;
      overTheWire.IsBcsUsbPrinter = this.IsBcsUsbPrinter;
      overTheWire.GetBidirectionalData = this.GetBidirectionalData;
      overTheWire.BidiQueryProtocol = this.BidiQueryProtocol;
      return overTheWire;
    }
    #endregion //
  }
}
