/*
 * Holds the firmware and label library details of one printer as a settable, XML-serializable
 * record. Each string property except AppStoreAlias passes its value through
 * RemoveInvalidXMLChars, so the stored text has none of the characters the pattern matches, and
 * null becomes an empty string. PrinterVersionSettings builds these records from its stored
 * strings and flattens them back into strings when saving.
 */
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace TORVOVO.Core
{
    /// <summary>
    /// XmlInclude registers string as a known type for XmlSerializer when it handles this class.
    /// </summary>
    [XmlInclude(typeof(string))]
    public class PrinterFirmwareInfo
    {
        private string _serialNumber;
        private string _firmwareVersionNumber;
        private string _firmwareVersionNumberMinimumCanUpgrade;
        private string _firmwareUpgradeDate;
        private string _labelLibraryVersionNumber;
        private string _labelLibraryUpgradeDate;
        private string _printerName;
        private string _driverName;
        private int _printerDpi;
        /// <summary>
        /// Null means RFID encoding support is not known, as distinct from true or false.
        /// </summary>
        private bool? _encodeRfidDataSupported;
        private bool _canUpgradeOnlyLabelLibrary;
        private bool _canUpgradeOnlyFirmware;
        private string _appStoreAlias;

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = RemoveInvalidXMLChars(value);
            }
        }
        public string FirmwareVersionNumber
        {
            get => _firmwareVersionNumber;
            set
            {
                _firmwareVersionNumber = RemoveInvalidXMLChars(value);
            }
        }
        public string FirmwareVersionNumberMinimumCanUpgrade
        {
            get => _firmwareVersionNumberMinimumCanUpgrade;
            set
            {
                _firmwareVersionNumberMinimumCanUpgrade = RemoveInvalidXMLChars(value);
            }
        }
        public string FirmwareUpgradeDate
        {
            get => _firmwareUpgradeDate;
            set
            {
                _firmwareUpgradeDate = RemoveInvalidXMLChars(value);
            }
        }
        public string LabelLibraryVersionNumber
        {
            get => _labelLibraryVersionNumber;
            set
            {
                _labelLibraryVersionNumber = RemoveInvalidXMLChars(value);
            }
        }
        public string LabelLibraryUpgradeDate
        {
            get => _labelLibraryUpgradeDate;
            set
            {
                _labelLibraryUpgradeDate = RemoveInvalidXMLChars(value);
            }
        }
        /// <summary>
        /// Unlike the other string setters, this one ignores null and keeps the previous name
        /// rather than storing an empty string.
        /// </summary>
        public string PrinterName
        {
            get => _printerName;
            set
            {
                if (value != null)
                {
                    _printerName = RemoveInvalidXMLChars(value);
                }
            }
        }
        public string DriverName
        {
            get => _driverName;
            set
            {
                _driverName = RemoveInvalidXMLChars(value);
            }
        }
        public int PrinterDpi
        {
            get => _printerDpi;
            set
            {
                _printerDpi = value;
            }
        }

        public bool? EncodeRfidDataSupported
        {
            get => _encodeRfidDataSupported;
            set
            {
                _encodeRfidDataSupported = value;
            }
        }

        public bool CanUpdateOnlyLabelLibrary
        {
            get => _canUpgradeOnlyLabelLibrary;
            set
            {
                _canUpgradeOnlyLabelLibrary = value;
            }
        }
        public bool CanUpdateOnlyFirmware
        {
            get => _canUpgradeOnlyFirmware;
            set
            {
                _canUpgradeOnlyFirmware = value;
            }
        }

        /// <summary>
        /// Stored as given; this is the only string property that skips RemoveInvalidXMLChars.
        /// </summary>
        public string AppStoreAlias
        {
            get => _appStoreAlias;
            set
            {
                _appStoreAlias = value;
            }
        }

        /// <summary>
        /// Mind the argument order: firmwareUpgradeDate comes before the minimum upgradable
        /// version, and canUpdateOnlyYB sets CanUpdateOnlyLabelLibrary. Every string goes through
        /// its property setter, so it is cleaned the same way as later assignments.
        /// </summary>
        public PrinterFirmwareInfo(string serialNumber, string firmwareVersionNumber, string firmwareUpgradeDate, string firmwareVersionNumberMinmumCanUpgrade, string labelLibraryVersionNumber, string labelLibraryUpgradeDate, string printerName, string driverName, bool canUpdateOnlyYB, bool canUpdateFirmwareOnly, int printerDpi, bool? encodeRfidDataSupported, string appStoreAlias)
        {
            SerialNumber = serialNumber;
            FirmwareVersionNumber = firmwareVersionNumber;
            FirmwareUpgradeDate = firmwareUpgradeDate;
            FirmwareVersionNumberMinimumCanUpgrade = firmwareVersionNumberMinmumCanUpgrade;
            LabelLibraryVersionNumber = labelLibraryVersionNumber;
            LabelLibraryUpgradeDate = labelLibraryUpgradeDate;
            PrinterName = printerName;
            DriverName = driverName;
            CanUpdateOnlyLabelLibrary = canUpdateOnlyYB;
            CanUpdateOnlyFirmware = canUpdateFirmwareOnly;
            PrinterDpi = printerDpi;
            EncodeRfidDataSupported = encodeRfidDataSupported;
            AppStoreAlias = appStoreAlias;
        }

        /// <summary>
        /// These defaults (empty strings, false, 0, null) are what PrinterVersionSettings leaves in
        /// place for fields missing from a shorter stored string. XmlSerializer also needs this
        /// parameterless constructor.
        /// </summary>
        public PrinterFirmwareInfo()
        {
            SerialNumber = string.Empty;
            FirmwareVersionNumber = string.Empty;
            FirmwareUpgradeDate = string.Empty;
            FirmwareVersionNumberMinimumCanUpgrade = string.Empty;
            LabelLibraryVersionNumber = string.Empty;
            LabelLibraryUpgradeDate = string.Empty;
            PrinterName = string.Empty;
            DriverName = string.Empty;
            CanUpdateOnlyLabelLibrary = false;
            CanUpdateOnlyFirmware = false;
            PrinterDpi = 0;
            EncodeRfidDataSupported = null;
            AppStoreAlias = string.Empty;
        }

        public static string RemoveInvalidXMLChars(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return _invalidXMLChars.Replace(text, "");
        }

        /// <summary>
        /// Matches a low surrogate with no high surrogate before it and a high surrogate with no
        /// low surrogate after it. It also matches control characters other than tab, line feed and
        /// carriage return, plus U+007F to U+009F, U+FEFF, U+FFFE and U+FFFF. It is built once as a
        /// static compiled regex and shared by every setter call.
        /// </summary>
        private static Regex _invalidXMLChars = new Regex(@"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]", RegexOptions.Compiled);
    }
}
