/*
 * Reads printer capability records from PrinterData.xml in the install directory and answers
 * per-driver capability questions. PrinterSpecificInfoDataBase is a lazily created singleton whose
 * constructor loads every PrinterData/PrinterTypes/PrinterType element into a PrinterSpecificInfo
 * through LoadFromXml; that list is filled once and then only read. Each query method resolves a
 * driver name to one record through GetInfo, which tries an exact name match, then a substring
 * match, then a mapped parts-database key. When nothing matches, the query returns a neutral value
 * such as false, -1, null or "0.0.0". Two queries also gate a flag on a firmware version compared
 * with System.Version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using PrintEngine.Common.PartsDb;
using PrintEngine.Logging;

namespace PrintEngine.PrinterSpecificInfo
{
    /// <summary>
    /// Holds one printer type's capabilities as read-only properties. Values change only through
    /// LoadFromXml, so each instance reflects the constructor defaults overlaid by whatever
    /// elements its PrinterType node supplied.
    /// </summary>
    public class PrinterSpecificInfo
    {
        /// <summary>
        /// Fields not assigned here start at the CLR default. _directPrintIsSupported,
        /// _isEnhancedInkjetPrinter and _isVariableDpiPrinter start as false, and
        /// _minimumVersionCanStore and _minimumVersionCanUpload start as null.
        /// </summary>
        public PrinterSpecificInfo()
        {
            // Defaults are used for any element the data file omits. _minimumVersionToStoreAsVELMENIX
            // starts at "0.0.0" so that callers always get a version string.
            this._printerName = "";
            // -1 marks an unknown order, the same value
            // PrinterSpecificInfoDataBase.GetPrinterOrder returns when no record matches.
            this._printerOrder = -1;
            this._hasXYCutter = false;
            this._hasPrintJobCutOptionEOL = false;
            this._hasPrintJobCutOptionEOJ = false;
            this._hasPrintJobCutOptionNever = false;
            this._hasFlashPostPrintAccessoryOption = false;
            this._canPrintFullColorOnDieCuts = false;
            this._isAeppPrinter = false;
            this._supportsCopiesAndCollating = false;
            this._hasPrintEngineSupport = false;
            this._canStoreAndPrintJob = false;
            this._canPreRenderStoredJobs = false;
            this._canStoreVELMENIXFiles = false;
            this._canAccessStoredTemplate = false;
            this._isAnalyticsCapable = false;
            this._isPiclLitePrinter = false;
            this._isBcsUsbPrinter = false;
            this._isNewWifiChipPrinter = false;
            this._isInkjetPrinter = false;
            this._is180RotatablePrinter = false;
            this._isRfidCapable = false;
            this._minimumVersionToStoreAsVELMENIX = "0.0.0";
            // Empty rather than null; CanStoreCounter treats a blank value as having no firmware
            // minimum.
            this._minimumVersionCanStoreCounter = "";
        }

        #region Public Properties
        public string PrinterName
        {
            get
            {
                return this._printerName;
            }
        }
        public int PrinterOrder
        {
            get
            {
                return this._printerOrder;
            }
        }
        public bool HasXYCutter
        {
            get
            {
                return this._hasXYCutter;
            }
        }
        public bool HasPrintJobCutOptionEOL
        {
            get
            {
                return this._hasPrintJobCutOptionEOL;
            }
        }
        public bool HasPrintJobCutOptionEOJ
        {
            get
            {
                return this._hasPrintJobCutOptionEOJ;
            }
        }
        public bool HasPrintJobCutOptionNever
        {
            get
            {
                return this._hasPrintJobCutOptionNever;
            }
        }
        public bool HasPrintJobCutOptions
        {
            get
            {
                // True when any one of the three cut options is set; for example, only EOJ set to
                // true gives true.
                return (this._hasPrintJobCutOptionEOL || this._hasPrintJobCutOptionEOJ || this._hasPrintJobCutOptionNever);
            }
        }
        public bool HasFlashPostPrintAccessoryOption
        {
            get
            {
                return this._hasFlashPostPrintAccessoryOption;
            }
        }
        public bool CanPrintFullColorOnDieCuts
        {
            get
            {
                return this._canPrintFullColorOnDieCuts;
            }
        }
        public bool IsAeppPrinter
        {
            get
            {
                return this._isAeppPrinter;
            }
        }
        public bool SupportsCopiesAndCollating
        {
            get
            {
                return this._supportsCopiesAndCollating;
            }
        }
        public bool HasPrintEngineSupport
        {
            get
            {
                return this._hasPrintEngineSupport;
            }
        }
        public bool DirectPrintIsSupported
        {
            get
            {
                return this._directPrintIsSupported;
            }
        }
        public bool CanPreRenderStoredJobs
        {
            get
            {
                return this._canPreRenderStoredJobs;
            }
        }
        public bool CanStoreAndPrintJob
        {
            get
            {
                return this._canStoreAndPrintJob;
            }
        }
        /// <summary>
        /// Null when the element is absent, because the constructor leaves this field unset;
        /// CanStoreAndPrintJob treats null or blank as no minimum.
        /// </summary>
        public string MinimumVersionCanStore
        {
            get
            {
                return this._minimumVersionCanStore;
            }
        }
        public bool IsAnalyticsCapable
        {
            get
            {
                return this._isAnalyticsCapable;
            }
        }
        public bool IsPiclLitePrinter
        {
            get
            {
                return this._isPiclLitePrinter;
            }
        }
        public bool IsBcsUsbPrinter
        {
            get
            {
                return this._isBcsUsbPrinter;
            }
        }
        /// <summary>
        /// Null when the MinimumVersionCanUpload element is absent, since the constructor leaves
        /// this field unset.
        /// </summary>
        public string MinimumVersionCanUpload
        {
            get
            {
                return this._minimumVersionCanUpload;
            }
        }
        public bool IsNewWifiChipPrinter
        {
            get
            {
                return this._isNewWifiChipPrinter;
            }
        }
        public bool IsInkjetPrinter
        {
            get
            {
                return this._isInkjetPrinter;
            }
        }
        public bool IsEnhancedInkjetPrinter
        {
            get
            {
                return this._isEnhancedInkjetPrinter;
            }
        }
        public bool IsVariableDpiPrinter
        {
            get
            {
                return this._isVariableDpiPrinter;
            }
        }
        public bool Is180RotatablePrinter
        {
            get
            {
                return this._is180RotatablePrinter;
            }
        }
        public bool IsRfidCapable
        {
            get
            {
                return this._isRfidCapable;
            }
        }
        public string MinimumVersionToStoreAsVELMENIX
        {
            get
            {
                return this._minimumVersionToStoreAsVELMENIX;
            }
        }
        public string MinimumVersionCanStoreCounter
        {
            get
            {
                return this._minimumVersionCanStoreCounter;
            }
        }

        public bool CanStoreVELMENIXFiles
        {
            get
            {
                return this._canStoreVELMENIXFiles;
            }
        }
        public bool CanAccessStoredTemplate
        {
            get
            {
                return this._canAccessStoredTemplate;
            }
        }
        /// <summary>
        /// Three states: null when the data file has no UseSoftwareIPP element, otherwise true only
        /// for text that parses to true.
        /// </summary>
        public bool? UseSoftwareIPP
        {
            get
            {
                return _useSoftwareIPP;
            }
        }
        /// <summary>
        /// Backed by the InternetPrintingProtocol element, not an element named after this
        /// property; null when that element is absent.
        /// </summary>
        public bool? UseInternetPrintingProtocol
        {
            get
            {
                return _internetPrintingProtocol;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Fills this record from one PrinterType element. Every child element is optional and
        /// found by a relative path. An absent element keeps the constructor default, and a boolean
        /// element whose text bool.TryParse rejects (such as "1" or "yes"; "True" and " false " are
        /// accepted) sets false. String elements are copied as raw InnerText without trimming or
        /// validation. Calling it twice overlays the second node on the first, since absent
        /// elements do not reset fields.
        /// </summary>
        public void LoadFromXml(XmlNode node)
        {
            // The Name attribute is required: without it the indexer yields null and reading Value
            // throws, which aborts the whole load in LoadPrinterSpecificInfo.
            this._printerName = node.Attributes["Name"].Value;

            XmlNode subNode = node.SelectSingleNode("./PrinterOrder");
            if (subNode != null)
            {
                if (!int.TryParse(subNode.InnerText, out this._printerOrder))
                {
                    // int.TryParse stores 0 in the field on failure, so this reset is what keeps
                    // -1 as the marker for unreadable text such as "first".
                    this._printerOrder = -1;
                }
            }
            subNode = node.SelectSingleNode("./HasXYCutter");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out _hasXYCutter))
                {
                    _hasXYCutter = false;
                }
            }

            subNode = node.SelectSingleNode("./HasPrintJobCutOptionEOL");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._hasPrintJobCutOptionEOL))
                {
                    _hasPrintJobCutOptionEOL = false;
                }
            }
            subNode = node.SelectSingleNode("./HasPrintJobCutOptionEOJ");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._hasPrintJobCutOptionEOJ))
                {
                    _hasPrintJobCutOptionEOJ = false;
                }
            }

            subNode = node.SelectSingleNode("./HasPrintJobCutOptionNever");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._hasPrintJobCutOptionNever))
                {
                    _hasPrintJobCutOptionNever = false;
                }
            }

            subNode = node.SelectSingleNode("./HasFlashPostPrintAccessoryOption");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._hasFlashPostPrintAccessoryOption))
                {
                    _hasFlashPostPrintAccessoryOption = false;
                }
            }

            subNode = node.SelectSingleNode("./CanPrintFullColorOnDieCuts");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._canPrintFullColorOnDieCuts))
                {
                    _canPrintFullColorOnDieCuts = false;
                }
            }

            subNode = node.SelectSingleNode("./IsAeppPrinter");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._isAeppPrinter))
                {
                    _isAeppPrinter = false;
                }
            }

            subNode = node.SelectSingleNode("./SupportsCopiesAndCollating");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._supportsCopiesAndCollating))
                {
                    _supportsCopiesAndCollating = false;
                }
            }

            subNode = node.SelectSingleNode("./HasPrintEngineSupport");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._hasPrintEngineSupport))
                {
                    _hasPrintEngineSupport = false;
                }
            }

            subNode = node.SelectSingleNode("./DirectPrintIsSupported");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._directPrintIsSupported))
                {
                    _directPrintIsSupported = false;
                }
            }

            subNode = node.SelectSingleNode("./CanStoreAndPrintJob");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._canStoreAndPrintJob))
                {
                    _canStoreAndPrintJob = false;
                }
            }
            subNode = node.SelectSingleNode("./MinimumVersionCanStore");
            if(subNode != null)
            {
                // An empty element stores "", which CanStoreAndPrintJob treats the same as having
                // no minimum.
                this._minimumVersionCanStore = subNode.InnerText;
            }

            subNode = node.SelectSingleNode("./IsPiclLitePrinter");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._isPiclLitePrinter))
                {
                    _isPiclLitePrinter = false;
                }
            }

            subNode = node.SelectSingleNode("./IsBcsUsbPrinter");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._isBcsUsbPrinter))
                {
                    _isBcsUsbPrinter = false;
                }
            }

            subNode = node.SelectSingleNode("./IsAnalyticsCapable");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._isAnalyticsCapable))
                {
                    _isAnalyticsCapable = false;
                }
            }

            subNode = node.SelectSingleNode("./MinimumVersionCanUpload");
            if (subNode != null)
            {
                this._minimumVersionCanUpload = subNode.InnerText;
            }

            subNode = node.SelectSingleNode("./IsNewWifiChipPrinter");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._isNewWifiChipPrinter))
                {
                    _isNewWifiChipPrinter = false;
                }
            }

            subNode = node.SelectSingleNode("./IsInkjetPrinter");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._isInkjetPrinter))
                {
                    _isInkjetPrinter = false;
                }
            }

            subNode = node.SelectSingleNode("./IsEnhancedInkjetPrinter");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._isEnhancedInkjetPrinter))
                {
                    _isEnhancedInkjetPrinter = false;
                }
            }

            subNode = node.SelectSingleNode("./IsVariableDpiPrinter");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._isVariableDpiPrinter))
                {
                    _isVariableDpiPrinter = false;
                }
            }

            // The element is named Is180Rotatable, without the Printer suffix that the field and
            // property carry.
            subNode = node.SelectSingleNode("./Is180Rotatable");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._is180RotatablePrinter))
                {
                    _is180RotatablePrinter = false;
                }
            }
            subNode = node.SelectSingleNode("./IsRfidCapable");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._isRfidCapable))
                {
                    _isRfidCapable = false;
                }
            }
            subNode = node.SelectSingleNode("./UseSoftwareIPP");
            if (subNode != null)
            {
                bool result;
                // Unparsable text gives false rather than null, so null only ever means the
                // element is missing.
                _useSoftwareIPP = bool.TryParse(subNode.InnerText, out result) && result;
            }
            subNode = node.SelectSingleNode("./InternetPrintingProtocol");
            if (subNode != null)
            {
                bool result;
                // Same three-state rule as UseSoftwareIPP: absent gives null, present gives true
                // only for text that parses to true.
                _internetPrintingProtocol = bool.TryParse(subNode.InnerText, out result) && result;
            }

            subNode = node.SelectSingleNode("./MinimumVersionToStoreAsVELMENIX");
            if (subNode != null)
            {
                // An empty element replaces the "0.0.0" default with "", so callers can receive an
                // empty version string.
                this._minimumVersionToStoreAsVELMENIX = subNode.InnerText;
            }
            subNode = node.SelectSingleNode("./CanStoreVELMENIXFiles");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._canStoreVELMENIXFiles))
                {
                    _canStoreVELMENIXFiles = false;
                }
            }

            subNode = node.SelectSingleNode("./CanAccessStoredTemplate");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._canAccessStoredTemplate))
                {
                    _canAccessStoredTemplate = false;
                }
            }

            subNode = node.SelectSingleNode("./CanPreRenderStoredJobs");
            if (subNode != null)
            {
                if (!bool.TryParse(subNode.InnerText, out this._canPreRenderStoredJobs))
                {
                    _canPreRenderStoredJobs = false;
                }
            }

            subNode = node.SelectSingleNode("./MinimumVersionCanStoreCounter");
            if (subNode != null)
            {
                // Kept as text; CanStoreCounter parses it again on each query.
                this._minimumVersionCanStoreCounter = subNode.InnerText;
            }
        }

        #endregion

        #region Member Variables
        private string _printerName;
        private int _printerOrder;
        private bool _hasXYCutter;
        private bool _hasPrintJobCutOptionEOL;
        private bool _hasPrintJobCutOptionEOJ;
        private bool _hasPrintJobCutOptionNever;
        private bool _hasFlashPostPrintAccessoryOption;
        private bool _canPrintFullColorOnDieCuts;
        private bool _isAeppPrinter;
        private bool _supportsCopiesAndCollating;
        private bool _hasPrintEngineSupport;
        private bool _directPrintIsSupported;
        private bool _canPreRenderStoredJobs;
        private bool _canStoreAndPrintJob;
        private string _minimumVersionCanStore;
        private bool _isAnalyticsCapable;
        private bool _isPiclLitePrinter;
        private bool _isBcsUsbPrinter;
        private bool _subscribeAllProperties;
        private bool _getAllProperties;
        private string _minimumVersionCanUpload;
        private bool _isNewWifiChipPrinter;
        private bool _isInkjetPrinter;
        private bool _isEnhancedInkjetPrinter;
        private bool _isVariableDpiPrinter;
        private bool _is180RotatablePrinter;
        private bool _isRfidCapable;
        private bool? _useSoftwareIPP;
        private bool? _internetPrintingProtocol;
        private string _minimumVersionToStoreAsVELMENIX;
        private string _minimumVersionCanStoreCounter;
        private bool _canStoreVELMENIXFiles;
        private bool _canAccessStoredTemplate;
        #endregion
    }

    /// <summary>
    /// Lazily created, process-wide store of every PrinterSpecificInfo in PrinterData.xml. The file
    /// is read once, in the private constructor, so later changes to the file or to InstallLocation
    /// are not picked up by an existing instance.
    /// </summary>
    public class PrinterSpecificInfoDataBase
    {
        #region singlton
        private static readonly object _lockObj = new object();
        /// <summary>
        /// volatile makes the fully constructed instance visible to threads that pass the unlocked
        /// null check.
        /// </summary>
        private static volatile PrinterSpecificInfoDataBase _instance;

        public static PrinterSpecificInfoDataBase Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock after creation, and the
                // inner test stops two threads that both saw null from each building an instance.
                // If the constructor throws, _instance stays null and the next access tries the
                // load again.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new PrinterSpecificInfoDataBase();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Loading here means the first Instance access does file I/O and can throw whatever
        /// LoadPrinterSpecificInfo rethrows.
        /// </summary>
        private PrinterSpecificInfoDataBase()
        {
            this.LoadPrinterSpecificInfo();
        }
        #endregion

        /// <summary>
        /// Filled only by LoadPrinterSpecificInfo, in file order; every query scans it linearly in
        /// that order.
        /// </summary>
        private readonly List<PrinterSpecificInfo> _printerSpecificInfoList = new List<PrinterSpecificInfo>();

        /// <summary>
        /// Must be set before the first Instance access to change which file is read. When it is
        /// left empty, GetInstallLocation fills it with the entry assembly's directory.
        /// </summary>
        static public string InstallLocation { get; set; }

        #region Public methods
        /// <summary>
        /// Resolves a driver name to a record, or returns null. The direct lookup runs first, so
        /// the key from PartsDbHelpers.GetThePartsDatabaseKeyForThisName is used only when neither
        /// an exact nor a substring match exists. The second lookup is skipped when the key equals
        /// the input, because it would only repeat the same failed search.
        /// </summary>
        public PrinterSpecificInfo GetInfo(string driverName)
        {
            PrinterSpecificInfo crapyNatureOfDriverNames = GetPrinterSpecificInfoEntry(driverName);
            if (crapyNatureOfDriverNames == null)
            {
                string mappedString = PartsDbHelpers.GetThePartsDatabaseKeyForThisName(driverName);
                if (mappedString != driverName)
                {
                    crapyNatureOfDriverNames = this.GetPrinterSpecificInfoEntry(mappedString);
                }
            }
            return crapyNatureOfDriverNames;
        }

        /// <summary>
        /// Like the other query methods here, it returns a neutral value (-1) when GetInfo finds no
        /// record, so callers cannot tell an unknown printer from one whose PrinterOrder element is
        /// missing or unreadable.
        /// </summary>
        public int GetPrinterOrder(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            int printerOrder = -1;
            if (info != null)
            {
                printerOrder = info.PrinterOrder;
            }
            return printerOrder;
        }
        public bool HasXYCutter(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            bool hasXYCutter = false;
            if (info != null)
            {
                hasXYCutter = info.HasXYCutter;
            }
            return hasXYCutter;
        }
        public bool HasPrintJobCutOptions(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            bool hasPrintJobCutOptions = false;
            if (info != null)
            {
                hasPrintJobCutOptions = info.HasPrintJobCutOptions;
            }
            return hasPrintJobCutOptions;
        }
        public bool HasPrintJobCutOptionNever(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            bool hasOption = false;
            if (info != null)
            {
                hasOption = info.HasPrintJobCutOptionNever;
            }
            return hasOption;
        }
        public bool CanPrintFullColorOnDieCuts(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            bool hasOption = false;
            if (info != null)
            {
                hasOption = info.CanPrintFullColorOnDieCuts;
            }
            return hasOption;
        }
        public bool IsAeppPrinter(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            bool hasOption = false;
            if (info != null)
            {
                hasOption = info.IsAeppPrinter;
            }
            return hasOption;
        }
        public bool SupportsCopiesAndCollating(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            bool hasOption = false;
            if (info != null)
            {
                hasOption = info.SupportsCopiesAndCollating;
            }
            return hasOption;
        }
        public bool DirectPrintIsSupported(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            bool hasOption = false;
            if (info != null)
            {
                hasOption = info.DirectPrintIsSupported;
            }
            return hasOption;
        }
        /// <summary>
        /// Returns the CanStoreAndPrintJob flag, gated by firmware only when both a firmware string
        /// and a non-blank MinimumVersionCanStore exist; a null firmwareVersion skips the check.
        /// For example, minimum "2.5" with firmware "2.10.1" passes because Version compares 10
        /// &gt; 5 numerically, while "2.4.9" returns false.
        /// </summary>
        public bool CanStoreAndPrintJob(string printerName, string firmwareVersion=null)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            bool hasOption = false;
            if (info != null)
            {
                if (firmwareVersion != null && !string.IsNullOrWhiteSpace(info.MinimumVersionCanStore))
                {
                    System.Version minVersion, currentVersion;
                    // Both strings must parse. A string like "3.1-dev" fails System.Version
                    // parsing and falls through to the dev test below, while other unparsable
                    // strings, including "", give false.
                    if (System.Version.TryParse(info.MinimumVersionCanStore, out minVersion) && System.Version.TryParse(firmwareVersion, out currentVersion))
                    {
                        // Version treats a missing component as lower than zero, so firmware
                        // "2.5.0" meets a minimum of "2.5", but firmware "2.5" fails a minimum of
                        // "2.5.0".
                        if (currentVersion >= minVersion)
                        {
                            hasOption = info.CanStoreAndPrintJob;
                        }
                    }
                    else if (firmwareVersion.ToLower().Contains("dev"))
                    {
                        // Development builds, recognised by "dev" anywhere in the text regardless
                        // of case, bypass the minimum whenever either string fails to parse.
                        hasOption = info.CanStoreAndPrintJob;
                    }
                }
                else
                {
                    hasOption = info.CanStoreAndPrintJob;
                }
            }
            return hasOption;
        }
        /// <summary>
        /// The single-expression queries below follow the same rule: false when no record matches,
        /// otherwise the record's flag.
        /// </summary>
        public bool HasPrintEngineSupport(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            return (info != null && info.HasPrintEngineSupport);
        }
        public bool IsInkjetPrinter(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            return (info != null && info.IsInkjetPrinter);
        }
        public bool IsEnhancedInkjetPrinter(string printerName)
        {
            var info = this.GetInfo(printerName);
            return (info != null && info.IsEnhancedInkjetPrinter);
        }
        public bool Is180RotatablePrinter(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            return (info != null && info.Is180RotatablePrinter);
        }
        public bool IsRfidCapablePrinter(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            return (info != null && info.IsRfidCapable);
        }
        /// <summary>
        /// Returning "0.0.0" for an unknown printer matches the constructor default, so callers see
        /// one value whether the record or only its element is missing.
        /// </summary>
        public string MinimumVersionToStoreAsVELMENIX(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            if (info != null)
            {
                return info.MinimumVersionToStoreAsVELMENIX;
            }

            return "0.0.0";
        }
        public bool CanStoreVELMENIXFiles(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);  
            return (info != null && info.CanStoreVELMENIXFiles);
        }
        /// <summary>
        /// Stricter than CanStoreAndPrintJob. CanAccessStoredTemplate must be true, and once
        /// MinimumVersionCanStoreCounter is set, a null or blank firmwareVersion returns false
        /// instead of skipping the check. With minimum "4.0", firmware "4.1" gives true, "3.9"
        /// gives false and "dev-build" gives true. Without a minimum, the answer is
        /// CanAccessStoredTemplate alone.
        /// </summary>
        public bool CanStoreCounter(string printerName, string firmwareVersion = null)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            bool hasOption = false;
            if (info != null)
            {
                // Because of this early return, every later assignment from
                // CanAccessStoredTemplate can only set true.
                if (!info.CanAccessStoredTemplate)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(info.MinimumVersionCanStoreCounter))
                {
                    hasOption = info.CanAccessStoredTemplate;

                }
                else if (string.IsNullOrWhiteSpace(firmwareVersion))
                {
                    hasOption = false;
                }
                else
                {
                    System.Version minVersion, currentVersion;
                    if (System.Version.TryParse(info.MinimumVersionCanStoreCounter, out minVersion) && System.Version.TryParse(firmwareVersion, out currentVersion))
                    {
                        if (currentVersion >= minVersion)
                        {
                            hasOption = info.CanAccessStoredTemplate;
                        }
                    }
                    else if (firmwareVersion.ToLower().Contains("dev"))
                    {
                        hasOption = info.CanAccessStoredTemplate;
                    }
                }
            }
            return hasOption;

        }

        public bool CanAccessStoredTemplate(string printerName)
        {
            PrinterSpecificInfo info = this.GetInfo(printerName);
            return info != null && info.CanAccessStoredTemplate;
        }

        /// <summary>
        /// Passes the record's three-state value through. Null means either no matching record or
        /// no UseSoftwareIPP element, and callers cannot tell the two apart.
        /// </summary>
        public bool? ShouldUseSoftwareIPP(string driverName)
        {
            PrinterSpecificInfo info = this.GetInfo(driverName);
            return info?.UseSoftwareIPP;
        }
        /// <summary>
        /// Same null rules as ShouldUseSoftwareIPP, backed by the InternetPrintingProtocol element.
        /// </summary>
        public bool? ShouldUseInternetPrintingProtocol(string driverName)
        {
            PrinterSpecificInfo info = this.GetInfo(driverName);
            return info?.UseInternetPrintingProtocol;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Rebuilds the list from PrinterData.xml. Each PrinterType under PrinterData/PrinterTypes
        /// becomes one record in file order, and that order decides which substring match
        /// GetPrinterSpecificInfoEntry keeps. A missing or malformed file, or a PrinterType without
        /// a Name attribute, is logged at debug level and rethrown, so the exception reaches
        /// whoever first touched Instance.
        /// </summary>
        private void LoadPrinterSpecificInfo()
        {
            this._printerSpecificInfoList.Clear();
            // The path is built outside the try, so a failure in GetInstallLocation or
            // Path.Combine is neither logged nor caught here.
            string dataFilePath = Path.Combine(this.GetInstallLocation(), "PrinterData.xml");
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(dataFilePath);

                // The query is relative to the document, so the root element must be PrinterData;
                // any other root yields an empty list without an error.
                foreach (XmlNode node in doc.SelectNodes("./PrinterData/PrinterTypes/PrinterType"))
                {
                    PrinterSpecificInfo info4Printer = new PrinterSpecificInfo();
                    info4Printer.LoadFromXml(node);
                    this._printerSpecificInfoList.Add(info4Printer);
                }
            }
            catch (Exception exception)
            {
                if (!string.IsNullOrWhiteSpace(dataFilePath))
                {
                    ProxyLogger.Instance.Debug($"{nameof(PrinterSpecificInfoDataBase)} {nameof(LoadPrinterSpecificInfo)}() error opening file at path {dataFilePath}", exception);
                }
                else
                {
                    ProxyLogger.Instance.Debug($"{nameof(PrinterSpecificInfoDataBase)} {nameof(LoadPrinterSpecificInfo)}() error opening file", exception);
                }
                // A bare throw keeps the original stack trace and makes the Instance access that
                // triggered loading fail.
                throw;
            }
        }
        /// <summary>
        /// Support an explicit set of the install location, used for test cases
        /// When no set use the adhoc method that is used in the executable
        /// </summary>
        private string GetInstallLocation()
        {
            if (!string.IsNullOrEmpty(InstallLocation))
            {
                return InstallLocation;
            }
            // GetEntryAssembly can return null, for example when managed code is called from an
            // unmanaged host, so the assembly containing this class is used instead. CodeBase is a
            // file URI, hence the Uri conversion to a local path before taking its directory.
            string codeBase = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).CodeBase;
            Uri uri = new Uri(codeBase);
            // Caches the computed directory in the static property, so later calls reuse it.
            InstallLocation = Path.GetDirectoryName(uri.LocalPath);
            return InstallLocation;
        }
        /// <summary>
        /// A case-insensitive exact name match returns at once; otherwise the last record whose
        /// name appears anywhere inside driverName wins. With records "ABC 10" and "ABC 100" in
        /// that order, "abc 100 Plus" returns "ABC 100"; with the order reversed it returns "ABC
        /// 10". A record with an empty name matches every driver name as a fallback, because
        /// IndexOf of an empty string returns 0.
        /// </summary>
        private PrinterSpecificInfo GetPrinterSpecificInfoEntry(string driverName)
        {
            if (driverName == null)
            {
                return null;
            }
            PrinterSpecificInfo fall_back_option = null;
            foreach (PrinterSpecificInfo info in this._printerSpecificInfoList)
            {
                // The exact test compares with the invariant culture and the substring test
                // compares ordinally; both ignore case.
                if (info.PrinterName.Equals(driverName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return info;
                }
                else if (driverName.IndexOf(info.PrinterName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Later matches overwrite earlier ones rather than being discarded, so file
                    // order decides the fallback.
                    fall_back_option = info;
                }
            }
            return fall_back_option;
        }
        #endregion
    }
}
