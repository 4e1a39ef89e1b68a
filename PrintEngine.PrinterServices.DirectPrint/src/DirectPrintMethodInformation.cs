/*
 * Holds the description of one direct-print printer. Identity and connection data come from the
 * Interface's printer record. Device resolution, band size, port write limits, page length
 * extents, ribbon colors and print-time settings come from PrinterData.xml in the running
 * assembly's folder. A caller sets the Interface with SetDirectPrintInterface and then calls
 * Initialize, which copies the record and looks up the DirectPrinter entry whose Name attribute
 * equals the record's driver name. The XML readers fill private fields, and the properties only
 * expose them. GetPageSizeExtents runs the same extents lookup statically, without an instance or
 * an Interface.
 */
using System;
using System.Collections.Generic;
using PrintEngine.Common.Framework;
using PrintEngine.DirectPrintInterface;
using System.Collections.ObjectModel;
using System.Windows;
using PrintersDiscovery;

using System.IO;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Security;
using PrintEngine.Logging;


namespace PrintEngine.PrinterServices.DirectPrint
{

    /// <summary>
    /// Page length limits for one driver, read from a PageSizeExtents node. Each length stays 0.0
    /// when its child node is missing or unparsable. A non-zero MaxColorPageLength makes Initialize
    /// mark the printer as color-capable.
    /// </summary>
    public class PageSizeExtents
    {
        public double MinPageLength { get; set; }
        public double MaxMonoPageLength { get; set; }
        public double MaxColorPageLength { get; set; }
        public double MaxCutPageLength { get; set; }
    }

    /// <summary>
    /// Values from a PrintTimeSettings node. When their nodes are absent or unparsable, the strings
    /// default to empty, the numbers to 0 and PtaSetMarginsToZero to false.
    /// </summary>
    public class PrintTimeSettings
    {
        public string PrintDataPrinterLanguageGeneratorType { get; set; }
        public string CutDataPrinterLanguageGeneratorType { get; set; }
        public double PrintPageTrailerPad { get; set; }
        public int PpslPortrait { get; set; }
        public int PpslLandscape { get; set; }
        public bool PtaSetMarginsToZero { get; set; }
    }

    public class DirectPrintMethodInformation : IPrintMethodInformation
    {
        /// <summary>
        /// Sets the state an unmatched printer keeps: Offline, empty strings, zero resolution and
        /// port, and null extents, settings and ribbon maps.
        /// </summary>
        public DirectPrintMethodInformation()
        {
            _directPrintInterface = null;
            _supportedPageSizes.Clear();
            _printerName = "";
            _userDefinedPrinterName = "";
            _status = PrinterStatus.Offline;
            _location = "";
            _comment = "";
            _driverName = "";
            _supportsColor = false;
            _isNetworkPrinter = false;
            _hostName = "";
            _portNumber = 0;
            _deviceXUPI = 0;
            _deviceYUPI = 0;
            _deviceIPPXUPI = 0;
            _deviceIPPYUPI = 0;
            _pageSizeExtents = null;
            _printTimeSettings = null;
            _spotColorRibbons = null;
            _fullColorRibbons = null;
            _spotColorRibbonsDrawingWith = null;
            _maxPortWriteByteCount = 0;
            _bandSize = 0;
        }

        /// <summary>
        /// The same value for every instance; it identifies this class as the direct-print method.
        /// </summary>
        public PrintMethodType PrintMethodType
        {
            get
            {
                return PrintMethodType.EnumComDirectPrint;
            }
        }

        /// <summary>
        /// Nothing in this class adds to the collection; the getter returns the same live
        /// collection every time.
        /// </summary>
        private Collection<Size> _supportedPageSizes = new Collection<Size>();
        public Collection<Size> SupportedPageSizes
        {
            get
            {
                return _supportedPageSizes;
            }
        }

        private string _printerName;
        public string PrinterName
        {
            get
            {
                return _printerName;
            }
        }

        private string _userDefinedPrinterName;
        public string UserDefinedPrinterName
        {
            get
            {
                return _userDefinedPrinterName;
            }
        }

        private PrinterStatus _status;
        public PrinterStatus Status
        {
            get
            {
                return _status;
            }
        }

        private string _location;
        public string Location
        {
            get
            {
                return _location;
            }
        }

        private string _comment;
        public string Comment
        {
            get
            {
                return _comment;
            }
        }

        private string _driverName;
        public string DriverName
        {
            get
            {
                return _driverName;
            }
        }

        private Version _driverVersion;
        public Version DriverVersion
        {
            get
            {
                return _driverVersion;
            }
        }

        private bool _supportsColor;
        public bool SupportsColor
        {
            get
            {
                return _supportsColor;
            }
        }

        private bool _isNetworkPrinter;
        public bool IsNetworkPrinter
        {
            get
            {
                return _isNetworkPrinter;
            }
        }

        /// <summary>
        /// Connection details copied from the printer record by Initialize. GetNetworkPrinterInfo
        /// and GetUsbPrinterInfo hand them out, since there are no properties for them. _vid and
        /// _pid stay as hex text until GetUsbPrinterInfo converts them.
        /// </summary>
        private string _hostName;
        private int _portNumber;
        private string _devicePath;
        private string _serialNumber;
        private string _vid;
        private string _pid;
        private bool _isPiclLitePrinter;
        private bool _isBcsUsbPrinter;

        public string NetworkHost
        {
            get
            {
                return _hostName;
            }
        }

        /// <summary>
        /// Set only from the matching entry's xUPI node; it stays 0 until an entry matches.
        /// </summary>
        private int _deviceXUPI;
        public int DeviceXUPI
        {
            get
            {
                return _deviceXUPI;
            }
        }

        private int _deviceYUPI;
        public int DeviceYUPI
        {
            get
            {
                return _deviceYUPI;
            }
        }

        /// <summary>
        /// The IPP values are optional in the XML and stay 0 when their nodes are absent.
        /// </summary>
        private int _deviceIPPXUPI;
        public int DeviceIPPXUPI
        {
            get
            {
                return _deviceIPPXUPI;
            }
        }

        private int _deviceIPPYUPI;
        public int DeviceIPPYUPI
        {
            get
            {
                return _deviceIPPYUPI;
            }
        }

        /// <summary>
        /// Copied from the printer record's UseDirect2d during Initialize.
        /// </summary>
        public bool UseDirect2dRendering { get; private set; }

        /// <summary>
        /// Filled only from a BandSize node, parsed with the invariant culture, so "12.5" reads the
        /// same under any locale. A missing or unparsable node leaves the value unchanged.
        /// </summary>
        private double _bandSize;
        public double BandSize
        {
            get
            {
                return _bandSize;
            }
            set
            {
            }
        }

        /// <summary>
        /// Stays 0 unless the matching entry supplies a MaxPortWriteByteCount node.
        /// </summary>
        private int _maxPortWriteByteCount;
        public int MaxPortWriteByteCount
        {
            get
            {
                return _maxPortWriteByteCount;
            }
        }

        /// <summary>
        /// The constructor does not assign this field, so it starts at the int default of 0. It
        /// changes only when the entry has a FlowControlTimeoutValue node.
        /// </summary>
        private int _flowControlTimeoutValue;
        public int FlowControlTimeoutValue
        {
            get
            {
                return _flowControlTimeoutValue;
            }
        }

        /// <summary>
        /// Null when Initialize found no printer record or no matching XML entry. Once an entry
        /// matches, it is never null, even if the entry has no PageSizeExtents node.
        /// </summary>
        private PageSizeExtents _pageSizeExtents;
        public PageSizeExtents PageSizeExtents
        {
            get
            {
                return _pageSizeExtents;
            }
        }

        /// <summary>
        /// Null unless the matching entry has a PrintTimeSettings node.
        /// </summary>
        private PrintTimeSettings _printTimeSettings;
        public PrintTimeSettings PrintTimeSettings
        {
            get
            {
                return _printTimeSettings;
            }
        }

        /// <summary>
        /// Maps each color name to its packed RGB value for the set named by the entry's
        /// SpotColorRibbonSet; null when the entry names no set.
        /// </summary>
        private Dictionary<string, int> _spotColorRibbons;
        public Dictionary<string, int> SpotColorRibbons
        {
            get
            {
                return _spotColorRibbons;
            }
        }

        /// <summary>
        /// Same map as the spot ribbons, but for the set named by FullColorRibbonSet; null when no
        /// set is named.
        /// </summary>
        private Dictionary<string, int> _fullColorRibbons;
        public Dictionary<string, int> FullColorRibbons
        {
            get
            {
                return _fullColorRibbons;
            }
        }

        /// <summary>
        /// The name from the entry's FullColorRibbonSet node; null if the node is absent.
        /// </summary>
        private string _colorRibbonSetToUse;
        public string ColorRibbonSetToUse
        {
            get
            {
                return _colorRibbonSetToUse;
            }
        }

        /// <summary>
        /// Maps each color name to every distinct packed RGB value it has across the sets listed
        /// under SpotColorRibbonSetsDrawingWith.
        /// </summary>
        private Dictionary<string, List<int>> _spotColorRibbonsDrawingWith;
        public Dictionary<string, List<int>> SpotColorRibbonsDrawingWith
        {
            get
            {
                return _spotColorRibbonsDrawingWith;
            }
        }

        /// <summary>
        /// Supplied by SetDirectPrintInterface; it must be set before Initialize.
        /// </summary>
        private Interface _directPrintInterface;
        public Interface DirectPrintInterface
        {
            get
            {
                return _directPrintInterface;
            }
        }

        /// <summary>
        /// Copies the Interface's record for printerName (and serialNumber, if given), then loads
        /// the XML data for the record's driver. A null record leaves every field at its
        /// constructor default and still returns true. Any exception, including one from the XML
        /// load or from a missing Interface, is logged. The name, status, location, comment,
        /// driver, network, host and port fields are then cleared, and the exception is rethrown,
        /// so the method never returns false.
        /// </summary>
        [SecurityCritical]
        public bool Initialize(string printerName, string serialNumber = "")
        {
            bool initialized = false;

            try
            {
                DirectPrinterData directPrinterData;
                _directPrintInterface.FindDirectPrinterData(printerName, serialNumber, out directPrinterData);

                if (directPrinterData != null)
                {
                    _printerName = printerName;
                    _status = directPrinterData.OnlinePrinterStatus;
                    _location = directPrinterData.Location;
                    _isNetworkPrinter = directPrinterData.IsNetworkPrinter;
                    _hostName = directPrinterData.HostNameOrIpAddress;

                    _serialNumber = directPrinterData.SerialNumber;
                    _vid = directPrinterData.USBVID;
                    _pid = directPrinterData.USBPID;
                    _isPiclLitePrinter = directPrinterData.IsPiclLitePrinter;
                    _isBcsUsbPrinter = directPrinterData.IsBcsUsbPrinter;
                    _devicePath = directPrinterData.Enumed_DevicePath;
					_userDefinedPrinterName = directPrinterData.UserDefinedPrinterName;

                    // The port number can be null
                    if (!string.IsNullOrWhiteSpace(directPrinterData.USBPort))
                    {
                        // Int32.Parse throws on non-numeric text such as "USB001", which sends
                        // Initialize to its catch block. Blank text keeps port 0.
                        _portNumber = Int32.Parse(directPrinterData.USBPort);
                    }
                    _comment = directPrinterData.Comment;
                    // _driverName must be set before the XML lookup below, because that lookup
                    // picks the DirectPrinter entry by this value.
                    _driverName = directPrinterData.DriverName;
                    _supportsColor = directPrinterData.SupportsColor;
                    UseDirect2dRendering = directPrinterData.UseDirect2d;

                    GetDirectPrinterDataFromXmlFile();

                    // A non-zero maximum color length in the XML turns color support on, both here
                    // and in the record object the Interface returned, even if the record said
                    // otherwise. For example, MaxColorLength 600 makes SupportsColor true.
                    if (PageSizeExtents != null && PageSizeExtents.MaxColorPageLength != 0)
                    {
                        directPrinterData.SupportsColor = true;
                        _supportsColor = true;
                    }
                }
                initialized = true;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug(ex);

                _printerName = "";
                _status = PrinterStatus.Offline;
                _location = "";
                _comment = "";
                _driverName = "";
                initialized = false;
                _isNetworkPrinter = false;
                _hostName = "";
                _portNumber = 0;
                throw;
            }
            return initialized;
        }

        /// <summary>
        /// Returns the host and port copied by Initialize; the port is 0 when the record had no
        /// port text.
        /// </summary>
        public void GetNetworkPrinterInfo(out string hostName, out int portNumber)
        {
            hostName = _hostName;
            portNumber = _portNumber;
        }

        /// <summary>
        /// The vendor and product IDs are stored as hex text and parsed in base 16, so "1A2B" gives
        /// 6699. If either one fails to parse, both come back 0, even when the first was valid. The
        /// port comes back as the decimal text of the parsed number, so a missing port yields "0".
        /// </summary>
        public void GetUsbPrinterInfo(out string devicePath, out string serialNumber, out string port, out uint vid, out uint pid, out bool isPiclLitePrinter, out bool isBcsUsbPrinter)
        {
            devicePath = _devicePath;
            serialNumber = _serialNumber;
            port = _portNumber.ToString();
            isPiclLitePrinter = _isPiclLitePrinter;
            isBcsUsbPrinter = _isBcsUsbPrinter;
            vid = 0;
            pid = 0;

            try
            {
                vid = Convert.ToUInt32(_vid, 16);
                pid = Convert.ToUInt32(_pid, 16);
            }
            catch
            {
                vid = 0;
                pid = 0;
            }
        }

        /// <summary>
        /// Static form of the extents lookup that needs no instance. It reads PrinterData.xml and
        /// uses the first DirectPrinter entry whose Name equals driverName. It never returns null:
        /// an unmatched name, a missing file or a malformed entry yields an object with every
        /// length at 0.0, and errors are only logged.
        /// </summary>
        public static PageSizeExtents GetPageSizeExtents(string driverName)
        {
            string filePath = Path.Combine(GetInstallLocation(), "PrinterData.xml");
            PageSizeExtents retval = new PageSizeExtents();
            XmlDocument xDoc = new XmlDocument();
            try
            {
                xDoc.Load(filePath);

                foreach (XmlNode directPrinterNameEntry in xDoc.SelectNodes("PrinterData/DirectPrintData/DirectPrinters/DirectPrinter"))
                {
                    if (directPrinterNameEntry.Attributes["Name"].Value == driverName)
                    {
                        GetPageSizeExtentsFromXml(directPrinterNameEntry, out retval);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug(string.Format("{0} {1}() error opening file", "DirectPrintMethodInformation", "GetDirectPrinterDataFromXmlFile"), ex);
            }
            return retval;
        }

        /// <summary>
        /// Must be called before Initialize, which queries printer data through this Interface.
        /// </summary>
        public void SetDirectPrintInterface(Interface dpi)
        {
            _directPrintInterface = dpi;
        }

        /// <summary>
        /// Loads PrinterData.xml and applies every DirectPrinter entry whose Name equals
        /// _driverName. The loop does not stop at the first match, so a later duplicate entry
        /// overwrites earlier values. xUPI and yUPI are required: a missing one throws a
        /// NullReferenceException, and Convert.ToInt32 parses with the current culture. Any error
        /// is logged and rethrown, so Initialize treats it as a failure.
        /// </summary>
        private void GetDirectPrinterDataFromXmlFile()
        {
            string filePath = Path.Combine(GetInstallLocation(), "PrinterData.xml");
            XmlDocument xDoc = new XmlDocument();
            try
            {
                xDoc.Load(filePath);

                foreach (XmlNode directPrinterNameEntry in xDoc.SelectNodes("PrinterData/DirectPrintData/DirectPrinters/DirectPrinter"))
                {
                    if (directPrinterNameEntry.Attributes["Name"].Value == _driverName)
                    {
                        XmlNode deviceData;

                        deviceData = directPrinterNameEntry.SelectSingleNode("xUPI");
                        _deviceXUPI = Convert.ToInt32(deviceData.InnerText);

                        deviceData = directPrinterNameEntry.SelectSingleNode("yUPI");
                        _deviceYUPI = Convert.ToInt32(deviceData.InnerText);

                        // When an optional node like this one is absent, its field keeps whatever
                        // value it already had.
                        deviceData = directPrinterNameEntry.SelectSingleNode("IPPxUPI");
                        if (deviceData != null)
                        {
                            _deviceIPPXUPI = Convert.ToInt32(deviceData.InnerText);
                        }

                        deviceData = directPrinterNameEntry.SelectSingleNode("IPPyUPI");
                        if (deviceData != null)
                        {
                            _deviceIPPYUPI = Convert.ToInt32(deviceData.InnerText);
                        }

                        deviceData = directPrinterNameEntry.SelectSingleNode("BandSize");
                        {
                            double bandSize;
                            if (deviceData != null && Double.TryParse(deviceData.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out bandSize))
                                _bandSize = bandSize;
                        }

                        deviceData = directPrinterNameEntry.SelectSingleNode("MaxPortWriteByteCount");
                        if (deviceData != null)
                        {
                            _maxPortWriteByteCount = Convert.ToInt32(deviceData.InnerText);
                        }

                        deviceData = directPrinterNameEntry.SelectSingleNode("FlowControlTimeoutValue");
                        if (deviceData != null)
                        {
                            _flowControlTimeoutValue = Convert.ToInt32(deviceData.InnerText);
                        }

                        // Replaces _pageSizeExtents with a new object even when the entry has no
                        // PageSizeExtents node, so a matched printer always has non-null extents.
                        GetPageSizeExtentsFromXml(directPrinterNameEntry, out _pageSizeExtents);

                        // The ribbon lookups take the whole document because ribbon sets are
                        // defined once under RibbonColors and referenced by name from printer
                        // entries.
                        GetRibbonColorInfoFromXml(xDoc, directPrinterNameEntry);

                        GetPrintTimeSettingsFromXml(directPrinterNameEntry);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    ProxyLogger.Instance.Debug(string.Format("{0} {1}() error opening file at path {2}", "DirectPrintMethodInformation", "GetDirectPrinterDataFromXmlFile", filePath), ex);
                }
                else
                {
                    ProxyLogger.Instance.Debug(string.Format("{0} {1}() error opening file", "DirectPrintMethodInformation", "GetDirectPrinterDataFromXmlFile"), ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Cached for the life of the process after the first GetInstallLocation call, and shared
        /// by all instances.
        /// </summary>
        private static string _InstallLocation;
        private static string InstallLocation
        {
            get { return _InstallLocation; }
            set { _InstallLocation = value; }
        }

        /// <summary>
        /// Uses the entry assembly's folder, falling back to this assembly when there is no entry
        /// assembly, as when called from unmanaged code. CodeBase is a file URI, so LocalPath turns
        /// it into a file system path before the directory is taken.
        /// </summary>
        private static string GetInstallLocation()
        {
            if (!String.IsNullOrEmpty(InstallLocation))
            {
                return InstallLocation;
            }

            var asmLocation = new Uri((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).CodeBase);

            InstallLocation = Path.GetDirectoryName(asmLocation.LocalPath);
            return InstallLocation;
        }

        /// <summary>
        /// Always produces a new object; when the entry has no PageSizeExtents node, every length
        /// stays 0.0. Lengths are parsed with NumberStyles.Any and the invariant culture, and
        /// unparsable text also gives 0.0. For example, MinLength "abc" gives 0.0 and MaxMonoLength
        /// "36.5" gives 36.5.
        /// </summary>
        private static void GetPageSizeExtentsFromXml(XmlNode directPrinterNameEntry, out PageSizeExtents pageSizeExtents)
        {
            pageSizeExtents = new PageSizeExtents();

            XmlNode nodeRetrieved;

            XmlNode pageSizeExtentsNode = directPrinterNameEntry.SelectSingleNode("PageSizeExtents");
            if (pageSizeExtentsNode != null)
            {
                pageSizeExtents = new PageSizeExtents();
                pageSizeExtents.MinPageLength = 0.0;
                pageSizeExtents.MaxMonoPageLength = 0.0;
                pageSizeExtents.MaxColorPageLength = 0.0;
                pageSizeExtents.MaxCutPageLength = 0.0;

                nodeRetrieved = pageSizeExtentsNode.SelectSingleNode("MinLength");
                if (nodeRetrieved != null)
                {
                    double minLength;
                    if (!Double.TryParse(nodeRetrieved.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out minLength))
                        minLength = 0.0;
                    pageSizeExtents.MinPageLength = minLength;
                }

                nodeRetrieved = pageSizeExtentsNode.SelectSingleNode("MaxMonoLength");
                if (nodeRetrieved != null)
                {
                    double maxLength;
                    if (!Double.TryParse(nodeRetrieved.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out maxLength))
                        maxLength = 0.0;
                    pageSizeExtents.MaxMonoPageLength = maxLength;
                }

                nodeRetrieved = pageSizeExtentsNode.SelectSingleNode("MaxColorLength");
                if (nodeRetrieved != null)
                {
                    double maxLength;
                    if (!Double.TryParse(nodeRetrieved.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out maxLength))
                        maxLength = 0.0;
                    pageSizeExtents.MaxColorPageLength = maxLength;
                }

                nodeRetrieved = pageSizeExtentsNode.SelectSingleNode("MaxCutLength");
                if (nodeRetrieved != null)
                {
                    double maxLength;
                    if (!Double.TryParse(nodeRetrieved.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out maxLength))
                        maxLength = 0.0;
                    pageSizeExtents.MaxCutPageLength = maxLength;
                }
            }
        }

        /// <summary>
        /// The spot set name comes from SpotColorRibbonSet and the full-color set name from
        /// FullColorRibbonSet; an absent node yields a null dictionary. _colorRibbonSetToUse is
        /// written only when its node exists. The drawing-with map is built last, from its own list
        /// of set names.
        /// </summary>
        private void GetRibbonColorInfoFromXml(XmlDocument xDoc, XmlNode directPrinterNameEntry)
        {
            XmlNode retrievedNode;
            string ribbonName = "";

            retrievedNode = directPrinterNameEntry.SelectSingleNode("SpotColorRibbonSet");
            if (retrievedNode != null)
            {
                ribbonName = retrievedNode.InnerText;
            }
            ExtractRibbonsFromXml(xDoc, ribbonName, "PrinterData/DirectPrintData/RibbonColors/SpotColorRibbonSets/SpotColorRibbonSet", out _spotColorRibbons);

            ribbonName = "";
            retrievedNode = directPrinterNameEntry.SelectSingleNode("FullColorRibbonSet");
            if (retrievedNode != null)
            {
                _colorRibbonSetToUse = retrievedNode.InnerText;
            }
            ExtractRibbonsFromXml(xDoc, _colorRibbonSetToUse, "PrinterData/DirectPrintData/RibbonColors/FullColorRibbonSets/FullColorRibbonSet", out _fullColorRibbons);

            GetSpotColorRibbonsDrawingWith(xDoc, directPrinterNameEntry);
        }

        private void GetPrintTimeSettingsFromXml(XmlNode directPrinterNameEntry)
        {
            XmlNode ptsNode;
            XmlNode nodeRetrieved;

            // Reset first, so an entry without a PrintTimeSettings node leaves no earlier settings
            // behind.
            _printTimeSettings = null;

            ptsNode = directPrinterNameEntry.SelectSingleNode("PrintTimeSettings");
            if (ptsNode != null)
            {
                _printTimeSettings = new PrintTimeSettings();
                _printTimeSettings.PpslPortrait = 0;
                _printTimeSettings.PpslLandscape = 0;
                _printTimeSettings.PrintDataPrinterLanguageGeneratorType = "";
                _printTimeSettings.CutDataPrinterLanguageGeneratorType = "";
                _printTimeSettings.PtaSetMarginsToZero = false;
                _printTimeSettings.PrintPageTrailerPad = 0.0;

                nodeRetrieved = ptsNode.SelectSingleNode("PrintDataPrinterLanguageGeneratorType");
                if (nodeRetrieved != null)
                {
                    _printTimeSettings.PrintDataPrinterLanguageGeneratorType = nodeRetrieved.InnerText;
                }

                nodeRetrieved = ptsNode.SelectSingleNode("CutDataPrinterLanguageGeneratorType");
                if (nodeRetrieved != null)
                {
                    _printTimeSettings.CutDataPrinterLanguageGeneratorType = nodeRetrieved.InnerText;
                }

                nodeRetrieved = ptsNode.SelectSingleNode("PrintPageTrailerPad");
                if (nodeRetrieved != null)
                {
                    double value;
                    if (!Double.TryParse(nodeRetrieved.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                        value = 0.0;
                    _printTimeSettings.PrintPageTrailerPad = value;
                }

                // Portrait and Landscape are parsed with Int32.TryParse under the current culture;
                // unparsable text gives 0.
                XmlNode pslNode = ptsNode.SelectSingleNode("PageProcessingStartingLocation");
                if (pslNode != null)
                {
                    nodeRetrieved = pslNode.SelectSingleNode("Portrait");
                    if (nodeRetrieved != null)
                    {
                        int value;
                        if (!Int32.TryParse(nodeRetrieved.InnerText, out value))
                            value = 0;
                        _printTimeSettings.PpslPortrait = value;
                    }

                    nodeRetrieved = pslNode.SelectSingleNode("Landscape");
                    if (nodeRetrieved != null)
                    {
                        int value;
                        if (!Int32.TryParse(nodeRetrieved.InnerText, out value))
                            value = 0;
                        _printTimeSettings.PpslLandscape = value;
                    }
                }

                // Boolean.TryParse accepts only "true" or "false", in any letter case; anything
                // else, such as "1", sets false.
                XmlNode printTimeAdjustments = ptsNode.SelectSingleNode("PrintTimeAdjustments");
                {
                    if (printTimeAdjustments != null)
                    {
                        nodeRetrieved = printTimeAdjustments.SelectSingleNode("SetMarginsToZero");
                        if (nodeRetrieved != null)
                        {
                            bool value;
                            if (!Boolean.TryParse(nodeRetrieved.InnerText, out value))
                                value = false;
                            _printTimeSettings.PtaSetMarginsToZero = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a map from color name to the distinct packed RGB values found across every set
        /// named under SpotColorRibbonSetsDrawingWith. For example, set A with Red=16711680 and set
        /// B with Red=16711680 and Blue=255 give Red→[16711680] and Blue→[255]. The map stays null
        /// when the node is absent and is empty when the node has no children.
        /// </summary>
        private void GetSpotColorRibbonsDrawingWith(XmlDocument xDoc, XmlNode directPrinterNameEntry)
        {
            _spotColorRibbonsDrawingWith = null;

            XmlNode spotColorRibbonSetsDrawingWith = directPrinterNameEntry.SelectSingleNode("SpotColorRibbonSetsDrawingWith");
            if (spotColorRibbonSetsDrawingWith != null)
            {
                _spotColorRibbonsDrawingWith = new Dictionary<string, List<int>>();

                foreach (XmlNode spotColorRibbonSetDrawingWith in spotColorRibbonSetsDrawingWith.SelectNodes("SpotColorRibbonSetDrawingWith"))
                {
                    string spotColorRibbonSetName = spotColorRibbonSetDrawingWith.InnerText;
                    
                    Dictionary<string, int> localDictionary = null;
                    ExtractRibbonsFromXml(xDoc, spotColorRibbonSetName, "PrinterData/DirectPrintData/RibbonColors/SpotColorRibbonSets/SpotColorRibbonSet", out localDictionary);

                    foreach (KeyValuePair<string, int> colorsAndRGBs in localDictionary)
                    {
                        // A value already listed for a name is skipped, so each list keeps the
                        // order in which values first appear.
                        if (_spotColorRibbonsDrawingWith.ContainsKey(colorsAndRGBs.Key))
                        {
                            if (!_spotColorRibbonsDrawingWith[colorsAndRGBs.Key].Contains(colorsAndRGBs.Value))
                            {
                                _spotColorRibbonsDrawingWith[colorsAndRGBs.Key].Add(colorsAndRGBs.Value);
                            }
                        }
                        else
                        {
                            _spotColorRibbonsDrawingWith[colorsAndRGBs.Key] = new List<int>();
                            _spotColorRibbonsDrawingWith[colorsAndRGBs.Key].Add(colorsAndRGBs.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields null for a null or empty set name, and an empty map when no set of that name
        /// exists under ribbonSetsToUse. Every set whose Name matches is merged into one map. A
        /// color name repeated within those sets makes Dictionary.Add throw, and the exception
        /// propagates out of the XML load.
        /// </summary>
        private void ExtractRibbonsFromXml(XmlDocument xDoc, string colorRibbonSet, string ribbonSetsToUse, out Dictionary<string, int> ribbonDictionary)
        {
            ribbonDictionary = null;

            if (!String.IsNullOrEmpty(colorRibbonSet))
            {
                ribbonDictionary = new Dictionary<string, int>();

                foreach (XmlNode ribbonSet in xDoc.SelectNodes(ribbonSetsToUse))
                {
                    if (ribbonSet.Attributes["Name"].Value == colorRibbonSet)
                    {
                        foreach (XmlNode color in ribbonSet.SelectNodes("./Colors/Color"))
                        {
                            string colorPrintName = color.Attributes["Name"].Value.ToString(CultureInfo.InvariantCulture); ;
                            int r, g, b;
                            Int32.TryParse(color.Attributes["Red"].Value.ToString(), out r);
                            Int32.TryParse(color.Attributes["Green"].Value.ToString(), out g);
                            Int32.TryParse(color.Attributes["Blue"].Value.ToString(), out b);
                            // Packs the channels as 0xRRGGBB with a zero alpha byte; r=255, g=128,
                            // b=0 gives 16744448. A channel that fails to parse counts as 0, and a
                            // value above 255 spills into the next higher byte.
                            int gdiPlusArgbColor = (r << 16) | (g << 8) | (b);
                            ribbonDictionary.Add(colorPrintName, gdiPlusArgbColor);
                        }
                    }
                }
            }
        }
    }
}
