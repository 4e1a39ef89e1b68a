using log4net;
using LZ4ps;
using ME.MonitoringEngineShared;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Presentation;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.DirectPrintInterface;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.DirectPrint;
using PrintersDiscovery;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Printing;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using PrinterStatus = TORVOVO.Presentation.PrinterStatus;

namespace TORVOVO.Common.Components
{
    public class PrinterServicesWrapper : IDisposable
    {
        /// <summary>
        /// Printer-side analytics folders. GetPrinterAnalyticsFiles picks the J7300 variants when
        /// IsSyranexJ7300Printer matches and the firmware is below 1.1.0 or unreadable.
        /// ArchivedLocationOnPrinter is also the folder that UploadSnapshotAnalyticsFiles lists
        /// again after each deletion.
        /// </summary>
        private const string AnalyticsLocationOnPrinter = "/Store/Analytics";
        private const string AnalyticsLocationOnPrinterJ7300 = "/Storage_Card/Analytics";
        private const string ArchivedLocationOnPrinter = "/Store/Analytics/Archived";
        private const string ArchivedLocationOnPrinterJ7300 = "/Storage_Card/Analytics/Archived";
        /// <summary>
        /// The JSON name is searched for in the printer's directory listing and then awaited in the
        /// temp folder. The two .lz4 names are the files the PICL Lite path waits for after each of
        /// its two copy operations.
        /// </summary>
        private const string LifetimeAnalyticsFileNameJson = "AnalyticsLog.json";
        private const string LifetimeAnalyticsFileNameLz4 = "AnalyticsLifetime.lz4";
        private const string SnapshotAnalyticsFileNameLz4 = "AnalyticsSnapshot.lz4";
        private PartsDatabase _partsDb;
        private PartsDatabase _customPartsDb;
        private readonly string _sharedPartsComponentPath;
        /// <summary>
        /// Static, so every instance shares it. StartPrinterDiscoveryServices sets it.
        /// StopPrinterDiscoveryServices and both enumeration-hint methods do nothing while it is
        /// false.
        /// </summary>
        private static bool _deviceDiscoverySupportServicesStarted = false;
        private Printers _installedPrinters;
        /// <summary>
        /// Names that MakePrettyPrinterNameString formats through Resources.Printer_DesignOnly
        /// instead of parsing them.
        /// </summary>
        private readonly List<string> DesignOnlyPrinters = new List<string>() { "M211" };
        /// <summary>
        /// These three rule flags come from PrinterRule entries in the supported-printers file. The
        /// two Windows-driver flags are set to true whenever no file is configured.
        /// _onlyShowSupportedPrinters starts false and only a rule can change it.
        /// </summary>
        private bool _showWindowsDriverSheetFedPrinters;
        private bool _showWindowsDriverRollFedPrinters;
        private bool _onlyShowSupportedPrinters;
        /// <summary>
        /// Static backing list for PICLSupportedPrinters. Because it is static, parsing a file in
        /// any instance replaces the list for all of them.
        /// </summary>
        private static List<string> _pICLSupportedPrinters = null;
        /// <summary>
        /// Filled lazily from PrinterData.xml by PopulateSupportOfflinePrintToFileList. Once the
        /// list is non-null it is never reloaded, even if it stayed empty.
        /// </summary>
        private static List<Guid> _printersWithOfflinePrintToFile = null;
        /// <summary>
        /// Handed to WPF through BindingOperations.EnableCollectionSynchronization, so bindings
        /// lock on it when they read PrinterList.
        /// </summary>
        private object _printerListLock = new object();
        /// <summary>
        /// Passed to Printers on every refresh and freshen. The keys used here are
        /// IgnoreDriversWithDirectPrintSupport and IncludeMetadataPrintersOffline.
        /// </summary>
        private Dictionary<string, object> _discoveryOptions = new Dictionary<string, object>();
        private IgnoreDriversWithDirectPrintSupport _ignoreDriversWithDirectPrintSupport = IgnoreDriversWithDirectPrintSupport.ShowBoth;
        /// <summary>
        /// One semaphore with a count of 1 per printer name, created by GetPrinterLock, so at most
        /// one caller holds a given printer at a time. Entries are removed and disposed when a
        /// printer disappears or on Dispose. For that reason every Release is wrapped in a catch
        /// for ObjectDisposedException.
        /// </summary>
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _printerAccessLocks = new ConcurrentDictionary<string, SemaphoreSlim>();
        /// <summary>
        /// Long wait used before bidirectional supply reads and bidi lookups. The short wait below
        /// is used by the UI-facing calls GetPrinterByName and GetErrorStatusInfoFromPrinter.
        /// </summary>
        private static readonly TimeSpan PrinterLockTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan PrinterLockTimeoutShort = TimeSpan.FromSeconds(2);
        public PartsDatabase PartsDB
        {
            get
            {
                // Re-resolves the database from the service locator when none is set or the
                // current one reports IsExpired. A null passed to a constructor is therefore
                // replaced on the first read.
                if (_partsDb == null || _partsDb.IsExpired)
                    _partsDb = CustomLocatorExtension.GetPartsDatabase(BWServiceLocator.Current);
                return _partsDb;
            }
            set
            {
                _partsDb = value;
            }
        }

        public PartsDatabase CustomPartsDB
        {
            get
            {
                // Same lazy re-resolve as PartsDB. GetSupplyInfoFromPrinter uses this database as
                // a second source when the main database only yields a defaulted tape color.
                if (_customPartsDb == null || _customPartsDb.IsExpired)
                    _customPartsDb = CustomLocatorExtension.GetCustomPartsDatabase(BWServiceLocator.Current);
                return _customPartsDb;
            }
            set
            {
                _customPartsDb = value;
            }
        }
        /// <summary>
        /// The bound collection. Entries are matched by PrinterName when deduplicating, updating
        /// and removing. The one exception is parts-database entries, which CombinePrinterLists
        /// matches by DriverName.
        /// </summary>
        public ObservableCollection<PrinterComboBoxModel> PrinterList
        {
            get;
            set;
        }

        /// <summary>
        /// Null means no id filter. Otherwise it holds the parsed ID attributes of every
        /// PrinterType element in the supported-printers file.
        /// </summary>
        public List<Guid> SupportedPrinterIds
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by ParseSupportedPrintersFile from PrinterType elements whose IsSmartPrinter
        /// attribute is exactly "true".
        /// </summary>
        public List<Guid> SmartPrinterIds
        {
            get;
            set;
        }

        public static List<string> PICLSupportedPrinters
        {
            get
            {
                // When the cached list is null, or no file name is stored, the cached value is
                // returned as is. Otherwise the file is read again and the list rebuilt on every
                // get.
                if (_pICLSupportedPrinters == null || String.IsNullOrEmpty(_supportedPrintersFile))
                    return _pICLSupportedPrinters;

                // Resolved against the directory of the executing assembly, the same base that
                // ParseSupportedPrintersFile uses.
                var file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _supportedPrintersFile);

                if (!File.Exists(file))
                    return _pICLSupportedPrinters;

                XDocument document = XDocument.Load(file);
                // GetIdAttribute returns an empty string for a missing attribute, so a PrinterType
                // without IsSupportsPICLMonitoring simply does not match "true" below.
                var printers = document.Descendants("PrinterType")
                    .Select(item =>
                    new
                    {
                        Id = GetIdAttribute(item, "ID"),
                        Name = GetIdAttribute(item, "Name"),
                        IsSupportsPICLMonitoring = GetIdAttribute(item, "IsSupportsPICLMonitoring").ToString()
                    }
                    ).ToList();

                _pICLSupportedPrinters = new List<string>();
                foreach (var printer in printers)
                {
                    // The comparison is case-sensitive: "True" or "TRUE" does not add the printer.
                    if (printer.IsSupportsPICLMonitoring == "true")
                    {
                        _pICLSupportedPrinters.Add(printer.Name);
                    }
                }

                return _pICLSupportedPrinters;
            }

            set
            {
                _pICLSupportedPrinters = value;
            }
        }

        public Printers InstalledPrinters
        {
            get
            {
                return _installedPrinters;
            }
        }

        /// <summary>
        /// Raised at the end of every GeneratePrinterList run, with the added, existing and removed
        /// lists, or nulls on a plain refresh. The metadata branch of FreshenDiscoveredDevices also
        /// raises it with all three arguments null.
        /// </summary>
        public event EventHandler<PrinterChangedEventArgs> PrinterListChanged;

        /// <summary>
        /// Compared with PrinterName, not DriverName. It is checked only when no printer type or
        /// name pattern matched in GetPrinterComboboxFromPrinterContext.
        /// </summary>
        private readonly IReadOnlyList<string> _excludedPrinters;

        /// <summary>
        /// Unlike the other constructor, this one parses supportedPrintersFile directly and does
        /// not store it in the static field. Later RefreshPrinterServicesWrapper calls therefore
        /// use whatever file name another instance stored, or show all printers when none was
        /// stored.
        /// </summary>
        public PrinterServicesWrapper(PartsDatabase partsDb, string sharedPartsComponentPath, IgnoreDriversWithDirectPrintSupport ignoreDriversWithDirectPrintSupport, string supportedPrintersFile = null)
        {
            PartsDB = partsDb;
            PrinterList = new ObservableCollection<PrinterComboBoxModel>();
            // Registers the lock before anything is added, so WPF bindings can read the collection
            // while it is changed from another thread.
            BindingOperations.EnableCollectionSynchronization(PrinterList, _printerListLock);
            this._sharedPartsComponentPath = sharedPartsComponentPath;
            _installedPrinters = new Printers();
            _discoveryOptions["IgnoreDriversWithDirectPrintSupport"] = ignoreDriversWithDirectPrintSupport;
            // Printer names hidden from the list when no printer type or name pattern matched
            // them.
            _excludedPrinters = new List<string> { "PowerMark", "GlobalMark Monocolor", "Labelizer PLUS", "HandiMark", "VersaPrinter" };
            try
            {
                // Both discovery methods must be registered before RefreshInstalledPrinters, so
                // that the refresh enumerates both windows-driver and direct-print printers.
                _installedPrinters.AddPrintMethodDiscovery("WINDOWS_DRIVER");
                _installedPrinters.AddPrintMethodDiscovery("DIRECT_PRINT");
                _installedPrinters.RefreshInstalledPrinters(_discoveryOptions, PrinterConnections.ShowConnectedAndNetworkedMetadataPrintersOnly, RefreshInstalledPrintersMode.Incremental);
            }
            catch (PrintServerException ex)
            {
                // A print-server failure is only logged. The list is still generated below from
                // whatever Printers holds.
                ProxyLogger.Instance.Debug(ex);
            }
            // With a file, the id filter and rule flags come from it. Without one, every printer
            // type is allowed and both kinds of Windows-driver printer are shown.
            if (supportedPrintersFile != null)
            {
                ParseSupportedPrintersFile(supportedPrintersFile);
            }
            else
            {
                SupportedPrinterIds = null;
                _showWindowsDriverRollFedPrinters = true;
                _showWindowsDriverSheetFedPrinters = true;
            }
            // Runs after the filters are set, so entries are built against the final
            // SupportedPrinterIds.
            GeneratePrinterList();
        }

        /// <summary>
        /// Its parameter order differs from the other constructor: the path comes before the
        /// database. This constructor stores the file name in the static field, so every later
        /// refresh of any instance re-parses that file.
        /// </summary>
        public PrinterServicesWrapper(string sharedPartsComponentPath, PartsDatabase partsDB, IgnoreDriversWithDirectPrintSupport ignoreDriversWithDirectPrintSupport, string supportedPrintersFile = null, bool showOfflineMetadataPrinters = false)
        {
            PartsDB = partsDB;
            PrinterList = new ObservableCollection<PrinterComboBoxModel>();
            BindingOperations.EnableCollectionSynchronization(PrinterList, _printerListLock);
            this._sharedPartsComponentPath = sharedPartsComponentPath;
            _installedPrinters = new Printers();
            _discoveryOptions["IgnoreDriversWithDirectPrintSupport"] = ignoreDriversWithDirectPrintSupport;
            // Only set when true. RefreshPrinterServicesWrapper overwrites this key with the same
            // argument straight after.
            if (showOfflineMetadataPrinters)
                _discoveryOptions["IncludeMetadataPrintersOffline"] = showOfflineMetadataPrinters;
            _supportedPrintersFile = supportedPrintersFile;
            _excludedPrinters = new List<string> { "PowerMark", "GlobalMark Monocolor", "Labelizer PLUS", "HandiMark", "VersaPrinter" };
            // Clears the shared PICL list before the first refresh re-parses the file.
            _pICLSupportedPrinters = new List<string>();
            RefreshPrinterServicesWrapper(PrinterConnections.ShowConnectedAndNetworkedMetadataPrintersOnly, RefreshInstalledPrintersMode.Incremental, showOfflineMetadataPrinters);
        }

        /// <summary>
        /// Static caches. m_InstallLocation is computed once per process. _supportedPrintersFile is
        /// written only by the second constructor.
        /// </summary>
        private static string m_InstallLocation = null;
        private static string _supportedPrintersFile = null;

        public static string GetInstallLocation()
        {
            // The null-or-empty test means the path is computed only on the first call.
            if (string.IsNullOrEmpty(m_InstallLocation))
            {
                Uri assemUri = new Uri((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).CodeBase);
                m_InstallLocation = Path.GetDirectoryName(assemUri.LocalPath);

            }
            return m_InstallLocation;
        }

        public static void StartPrinterDiscoveryServices(Dictionary<string, string> applicationOverrideArguments = null)
        {
            // The flag is set before the library call, so it is already true even if that call
            // throws.
            _deviceDiscoverySupportServicesStarted = true;
            Printers.StartPrinterDiscoveryServices(applicationOverrideArguments);
        }

        public static void StopPrinterDiscoveryServices()
        {
            // Stops only what this class started, and clears the flag so a repeated Stop does
            // nothing.
            if (_deviceDiscoverySupportServicesStarted)
            {
                Printers.StopPrinterDiscoveryServices();
                _deviceDiscoverySupportServicesStarted = false;
            }
        }

        /// <summary>
        /// Clears the list and then runs a FullRefresh, which clears it again and rebuilds every
        /// entry. The offline-metadata option is reset to false by the default argument of the
        /// refresh.
        /// </summary>
        public void CleanupDetectedPrinters(PrinterConnections printerConnections = PrinterConnections.ShowConnectedAndNetworkedMetadataPrintersOnly)
        {
            PrinterList.Clear();
            RefreshPrinterServicesWrapper(printerConnections, RefreshInstalledPrintersMode.FullRefresh);
        }

        public void FreshenDiscoveredDevices(string discoverySystemName, string discoveryProviderName)
        {
            // Metadata-provider hints only update the user-defined names of entries that already
            // exist. No printers are rediscovered and no entries are added.
            if (discoveryProviderName == PrintersDiscovery.Constants.DIRECT_PRINT_PROVIDER_METADATA)
            {
                var discoveredPrinters = ManualDeviceWatcher.GetAvailableMetadataPrinters();
                if (discoveredPrinters != null)
                {
                    List<PrinterComboBoxModel> result = new List<PrinterComboBoxModel>();

                    foreach (var printer in discoveredPrinters)
                    {
                        // Matched by PrinterName. Discovered metadata printers without an existing
                        // entry are skipped.
                        var element = PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName);
                        if (element != null)
                        {
                            element.UserDefinedPrinterName = printer.UserDefinedPrinterName;
                            result.Add(element);
                        }
                    }

                    // Raised with all three lists null, so subscribers learn that names may have
                    // changed but receive no diff.
                    if (PrinterListChanged != null)
                    {
                        PrinterListChanged(this, new PrinterChangedEventArgs(null, null, null));
                    }
                }
            }
            else
            {

                // Printers reports which printers for this provider were kept, added or removed
                // since the last enumeration.
                _installedPrinters.FreshenInstalledPrinters(discoverySystemName, discoveryProviderName, _discoveryOptions,
                    out List<PrinterNameWithContext> existingPrinters, out List<PrinterNameWithContext> addedPrinters, out List<PrinterNameWithContext> removedPrinters);

                // This refresh uses the defaults (Incremental, offline metadata off) and raises
                // PrinterListChanged once with null lists. The diff method below raises it again
                // with the real lists.
                RefreshPrinterServicesWrapper();
                GeneratePrinterListFromAddedRemovedPrinters(addedPrinters, existingPrinters, removedPrinters);
            }
        }

        public void RefreshPrinterServicesWrapper(PrinterConnections printerConnections = PrinterConnections.ShowConnectedAndNetworkedMetadataPrintersOnly, RefreshInstalledPrintersMode refreshMode = RefreshInstalledPrintersMode.Incremental, bool showOfflineMetadataPrinters = false)
        {
            try
            {
                // Written on every call. Callers that use the default argument turn offline
                // metadata printers off even if a constructor turned them on.
                _discoveryOptions["IncludeMetadataPrintersOffline"] = showOfflineMetadataPrinters;
                // FullRefresh empties PrinterList, so CombinePrinterLists adds every entry again.
                // Incremental keeps existing entries and only appends names that are not yet
                // present.
                if (refreshMode == RefreshInstalledPrintersMode.FullRefresh)
                {
                    PrinterList.Clear();
                }
                // Registering again on every call keeps both methods in place before the refresh.
                _installedPrinters.AddPrintMethodDiscovery("WINDOWS_DRIVER");
                _installedPrinters.AddPrintMethodDiscovery("DIRECT_PRINT");
                _installedPrinters.RefreshInstalledPrinters(_discoveryOptions, printerConnections, refreshMode);
            }
            catch (PrintServerException)
            {
            }
            // The static file name is re-parsed on each refresh, which resets SupportedPrinterIds,
            // SmartPrinterIds and the shared PICL list.
            if (_supportedPrintersFile != null)
            {
                ParseSupportedPrintersFile(_supportedPrintersFile);
            }
            else
            {
                SupportedPrinterIds = null;
                _showWindowsDriverRollFedPrinters = true;
                _showWindowsDriverSheetFedPrinters = true;
            }

            GeneratePrinterList();
        }

        public bool StartGettingPrinterEnumerationHints()
        {
            // Returns false without subscribing when the discovery services were not started.
            if (!_deviceDiscoverySupportServicesStarted)
                return false;

            // Captures the dispatcher of the calling thread. Dispatcher.CurrentDispatcher creates
            // one if the thread has none.
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            if (dispatcher == null)
                return false;

            // Each hint is queued with InvokeAsync to the captured dispatcher, so
            // FreshenDiscoveredDevices and its PrinterList changes run on that thread, in the
            // order the hints arrive.
            _printerEnumerationHintsDelegate = (discoverySystemName, discoveryProviderName) =>
            {
                dispatcher.InvokeAsync(() =>
                {
                    FreshenDiscoveredDevices(discoverySystemName, discoveryProviderName);
                });
            };

            // The delegate instance is kept in a field, because StopGettingPrinterEnumerationHints
            // must pass the same instance to unsubscribe.
            Printers.StartGettingPrinterEnumerationHints(_printerEnumerationHintsDelegate);
            return true;
        }

        public void StopGettingPrinterEnumerationHints()
        {
            if (!_deviceDiscoverySupportServicesStarted)
                return;
            // Nothing to stop when hints were never started or were already stopped.
            if (_printerEnumerationHintsDelegate == null)
                return;

            Printers.StopGettingPrinterEnumerationHints(_printerEnumerationHintsDelegate);
            _printerEnumerationHintsDelegate = null;
        }

        Action<string, string> _printerEnumerationHintsDelegate;

        public IPrinter GetPrinterByName(string printerName)
        {
            // Waits at most 2 seconds. On a timeout the printer interface is still looked up,
            // without the lock, and only a debug message records the timeout.
            SemaphoreSlim guardLock = GetPrinterLock(printerName);
            bool acquired = guardLock.Wait(PrinterLockTimeoutShort);
            try
            {
                if (!acquired)
                    ProxyLogger.Instance.Debug($"GetPrinterByName: could not acquire printer lock within {PrinterLockTimeoutShort.TotalSeconds}s for printer: {printerName}");

                // Any exception from the lookup is logged and turned into a null result.
                return _installedPrinters.GetPrinterInterface(printerName);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance?.Debug(ex);
                return null;
            }
            finally
            {
                if (acquired)
                {
                    // Releases only when the wait succeeded. If the printer's lock was removed and
                    // disposed meanwhile, the ObjectDisposedException is ignored.
                    try { guardLock.Release(); } catch (ObjectDisposedException) { }
                }
            }
        }

        public string GetPrinterDriverNameFromPrinterName(string printerName)
        {
            // Returns an empty string, not null, when the printer or its PrinterInfo cannot be
            // found.
            string driverName = string.Empty;
            var printer = GetPrinterByName(printerName);
            if (printer != null)
            {
                if (printer.PrinterInfo != null)
                {
                    driverName = printer.PrinterInfo.DriverName;
                }
            }

            return driverName;
        }

        /// <summary>
        /// Builds a printer object for a bare driver name and wires it to a newly created
        /// direct-print Interface. The name, driver and direct-print data all carry driverName. Any
        /// failure, including a null from GetPrinterFromDriverName, is logged and returns null.
        /// </summary>
        public IPrinter CreateDirectPrinterFromDriverName(string driverName)
        {
            try
            {
                IPrinter driverPrinter = _installedPrinters.GetPrinterFromDriverName(driverName);
                driverPrinter.Name = driverName;
                driverPrinter.PrinterInfo = new PrinterInformation
                {
                    DriverName = driverName,
                    Name = driverName,
                    PrintMethodType = PrintEngine.Common.Framework.PrintMethodType.DirectPrint
                };

                DirectPrintMethodInteraction directPrintMethodInteraction = new DirectPrintMethodInteraction();
                DirectPrintMethodInformation directPrintMethodInformation = new DirectPrintMethodInformation();

                // One Interface instance is shared by the interaction and information objects. Its
                // m_DirectPrinterData holds the single context, keyed by driverName, that is added
                // before Initialize runs.
                Interface directPrintInterface = new Interface();
                directPrintMethodInteraction.SetDirectPrintInterface(directPrintInterface);
                DirectPrinterData directPrinterData = new DirectPrinterData();
                directPrinterData.SetupUnknownDirectPrinterData();
                directPrinterData.PrinterName = driverName;
                directPrinterData.DriverName = driverName;
                PrinterNameWithDirectPrintContext printerContext = new PrinterNameWithDirectPrintContext(driverName, directPrinterData);
                directPrintInterface.m_DirectPrinterData.Add(printerContext);
                directPrintMethodInformation.SetDirectPrintInterface(directPrintInterface);
                directPrintMethodInformation.Initialize(driverName, "");
                driverPrinter.IPrintMethodInteraction = directPrintMethodInteraction;
                driverPrinter.PrinterInfo.PMInformation = directPrintMethodInformation;
                return driverPrinter;
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error("An error occurred when attempting to Print to File.", e);
                return null;
            }
        }

        public LabelPartInfo GetPartFromPrinter(string printerName)
        {
            LabelPartInfo result = null;
            // Only names in the current discovery set are queried. For any other name the result
            // is null without touching the printer.
            if (_installedPrinters.GetDiscoveredPrinterNames(null).Contains(printerName))
            {
                IPrinter currentPrinter = null;
                try
                {
                    currentPrinter = _installedPrinters.GetPrinterInterface(printerName);

                    if (currentPrinter != null)
                    {
                        // Read from the cached discovery context
                        // (DirectPrinterData.IsPiclLitePrinter), not from the printer itself.
                        bool isPiclLitePrinter = IsSyranexPiclLitePrinter(printerName);
                        // This is only for design time parts, so no point in checking bidi printer for additional custom print methods here
                        result = GetPartFromPrinter(currentPrinter, isPiclLitePrinter);
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Debug(ex);
                }
            }
            return result;
        }

        public bool CanThisPrinterBeMonitored(string printerName)
        {
            return _installedPrinters.CanThisPrinterBeMonitored(printerName);
        }

        public bool DoesThisPrinterNeedMonitoringDriverInstalled(string printerName, string programDataFolder)
        {
            string monitoringDriverFolder = Path.Combine(programDataFolder, "MonitoringEngineWin7");
            return _installedPrinters.DoesThisPrinterNeedMonitoringDriverInstalled(printerName, monitoringDriverFolder);
        }

        public void CheckForWinUSBDriverInstallation(string printerName, IUserInteractionService uiService)
        {
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (DoesThisPrinterNeedMonitoringDriverInstalled(printerName, appDataFolder))
            {
                if (uiService.ShowYesNoQuestion(Resources.WinUSB_Installation_Prompt))
                {
                    RunMonitoringEngineDriverInstaller(printerName, appDataFolder);
                }
            }
        }

        public int? RunMonitoringEngineDriverInstaller(string printerName, string programDataFolder)
        {
            string monitoringDriverFolder = Path.Combine(programDataFolder, "MonitoringEngineWin7");
            string monitoringSourceFolder = Path.Combine(_sharedPartsComponentPath, "MonitoringEngineWin7");
            return _installedPrinters.RunMonitoringEngineDriverInstaller(printerName, monitoringSourceFolder, monitoringDriverFolder);
        }

        public MonitoringEngineServiceSession StartMonitoringThisPrinter(string printerName)
        {
            MonitoringEngineServiceClientConnection connection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceDefaultConnection;
            return _installedPrinters.StartMonitoringThisPrinter(printerName, connection);
        }

        public MonitoringEngineServiceSession CreatePiclQueryConnection(string printerName)
        {
            MonitoringEngineServiceClientConnection connection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceRunPiclQueryConnection;
            return _installedPrinters.StartMonitoringThisPrinter(printerName, connection);
        }

        private SupplyInfo GetSupplyInfoUsingCacheBlock(IPrinter currentPrinter, out List<PrinterCommunicationError> printerCommunicationErrors, bool forceRefresh, bool generateCustomPartFromBiDi = false, bool isPiclLitePrinter = false)
        {
            // forceRefresh selects a cache refresh when the cached bidi data is older than 500 ms.
            // Otherwise only cached data is read.
            DesiredBidiCacheBehaviorSetting bidiCacheDesired;
            if (forceRefresh)
                bidiCacheDesired = DesiredBidiCacheBehaviorSetting.RefreshCacheIfOlderThan500ms;
            else
                bidiCacheDesired = DesiredBidiCacheBehaviorSetting.UseCacheOnly;

            TimeSpan? bidiAge = null;
            bool bidiRefreshed = false;
            SupplyInfo result = null;
            List<PrinterCommunicationError> printerCommunicationErrorsInternal = null;
            // The callback copies its values into locals. Only the communication-error list leaves
            // this method, through the out parameter assigned after the block ends.
            using (BidiCacheBehaviorHelper.DeclareBidiCacheBehaviorBlock(currentPrinter, bidiCacheDesired,
                (_bidiAge, _bidiRefreshed, _communicationErrors) => {
                    bidiAge = _bidiAge;
                    bidiRefreshed = _bidiRefreshed;
                    printerCommunicationErrorsInternal = _communicationErrors;
                }))
            {
                result = GetSupplyInfoFromPrinter(currentPrinter, generateCustomPartFromBiDi, isPiclLitePrinter);
            }
            printerCommunicationErrors = printerCommunicationErrorsInternal;
            return result;
        }

        private SupplyInfo GetSupplyInfoUsingCacheBlock(IPrinter currentPrinter, bool forceRefresh, bool generateCustomPartFromBiDi = false)
        {
            // A null printer yields null before any cache block is declared.
            if (currentPrinter == null)
                return null;

            List<PrinterCommunicationError> printerCommunicationErrors;
            // isPiclLitePrinter is not passed through here, so this overload always reads as a
            // non-PICL-Lite printer.
            return GetSupplyInfoUsingCacheBlock(currentPrinter, out printerCommunicationErrors, forceRefresh, generateCustomPartFromBiDi);
        }

        public Tuple<LabelPartInfo, TapeColor> GetPartAndTapeColorFromPrinter(string printerName, bool forceRefresh = false, bool generateCustomPartFromBiDi = false)
        {
            SupplyInfo result = null;
            if (_installedPrinters.GetDiscoveredPrinterNames(null).Contains(printerName))
            {
                IPrinter currentPrinter = null;
                SemaphoreSlim guardLock = GetPrinterLock(printerName);
                // Waits up to 30 seconds. On a timeout the bidi read is skipped and the result
                // stays null.
                bool acquired = guardLock.Wait(PrinterLockTimeout);
                try
                {
                    if (!acquired)
                    {
                        ProxyLogger.Instance.Debug($"GetPartAndTapeColorFromPrinter: could not acquire printer lock within {PrinterLockTimeout.TotalSeconds}s, skipping bidi read for printer: {printerName}");
                    }
                    else
                    {
                        currentPrinter = _installedPrinters.GetPrinterInterface(printerName);
                        if (currentPrinter != null)
                        {
                            result = GetSupplyInfoUsingCacheBlock(currentPrinter, forceRefresh, generateCustomPartFromBiDi);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the lookup or the read are logged and leave the result null.
                    ProxyLogger.Instance.Debug(ex);
                }
                finally
                {
                    if (acquired)
                    {
                        try { guardLock.Release(); } catch (ObjectDisposedException) { }
                    }
                }
            }
            // For an undiscovered name, a lock timeout, an exception or a printer without bidi,
            // the caller gets a tuple whose two items are both null, never a null tuple.
            if (result == null)
                return new Tuple<LabelPartInfo, TapeColor>(null, null);

            return new Tuple<LabelPartInfo, TapeColor>(result.LabelPartInfo, result.TapeColor);
        }

        public SupplyInfo GetSupplyInfoFromPrinter(string printerName, out List<PrinterCommunicationError> printerCommunicationErrors, bool forceRefresh = false, bool generateCustomPartFromBiDi = false, string appInvoking = null)
        {
            BWServiceLocator.Current.GetLogger<PrinterServicesWrapper>();
            SupplyInfo result = null;
            printerCommunicationErrors = null;
            // Computed from the discovery context before the discovered-name check. It picks the
            // PICL Lite path inside GetSupplyInfoFromPrinter.
            bool isPiclLitePrinter = IsSyranexPiclLitePrinter(printerName); // if we query PICL on USB PICL Lite printers we get caching issue, so we need to use a different path to get GetSupplyInfo

            if (_installedPrinters.GetDiscoveredPrinterNames(null).Contains(printerName))
            {
                IPrinter currentPrinter = null;
                try
                {
                    currentPrinter = _installedPrinters.GetPrinterInterface(printerName);
                    if (currentPrinter != null)
                    {
                        // AppInvoking is set on the printer object before the lock is taken, so it
                        // applies to whatever read comes next.
                        currentPrinter.AppInvoking = appInvoking;
                    }

                    if (currentPrinter != null)
                    {
                        SemaphoreSlim guardLock = GetPrinterLock(printerName);
                        // Same 30-second wait as the part and tape-color read. A timeout logs and
                        // returns null with the errors still null.
                        bool acquired = guardLock.Wait(PrinterLockTimeout);
                        try
                        {
                            if (acquired)
                                result = GetSupplyInfoUsingCacheBlock(currentPrinter, out printerCommunicationErrors, forceRefresh, generateCustomPartFromBiDi, isPiclLitePrinter);
                            else
                                ProxyLogger.Instance.Debug($"GetSupplyInfoFromPrinter: could not acquire printer lock within {PrinterLockTimeout.TotalSeconds}s, skipping bidi read for printer: {printerName}");
                        }
                        finally
                        {
                            if (acquired)
                            {
                                try { guardLock.Release(); } catch (ObjectDisposedException) { }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and turns into a null result.
                    ProxyLogger.Instance.Debug(ex);
                    result = null;
                    return null;
                }
            }

            return result;
        }

        public SupplyInfo GetSupplyInfoFromPrinter(string printerName, bool forceRefresh = false, bool generateCustomPartFromBiDi = false)
        {
          // The communication errors are discarded and appInvoking is left null.
          return GetSupplyInfoFromPrinter(printerName, out _, forceRefresh, generateCustomPartFromBiDi, null);
        }

        public PrinterStatus GetPrinterStatus(string printerName)
        {
            // Only an online printer counts as Ready. A missing printer, an offline printer and a
            // print-server exception all map to NotFound.
            BWServiceLocator.Current.GetLogger<PrinterServicesWrapper>().DebugFormat("Getting printer status: {0}", printerName);

            try
            {
                PrinterNameWithContext printer = _installedPrinters.PrinterNameWithContextFromPrinterName(printerName);

                if (printer == null)
                {
                    return PrinterStatus.NotFound;
                }
                else if (printer.IsOnline)
                {
                    return PrinterStatus.Ready;
                }
                else {
                    return PrinterStatus.NotFound;
                }
            }
            catch (PrintServerException)
            {
                return PrinterStatus.NotFound;
            }
        }

        public PrinterStatus GetPrinterStatus(PrintEngine.PrinterServices.PrinterStatus printerStatus)
        {
            // Returns Ready for every input value.
            return PrinterStatus.Ready;
        }

        public TapeColor GetTapeColorFromColor(Color color)
        {
            // Linear search that returns the first tape color whose BrushColor equals the color,
            // or null when none does.
            foreach (TapeColor item in PartsDB.TapeColors)
            {
                if (item.BrushColor == color)
                    return item;
            }
            return null;
        }

        public LabelOutputOrientation GetPartInfoOutputOrientation(Guid partId)
        {
            LabelPartInfo info = PartsDB.GetLabelPartById(partId);
            if (info != null)
                return info.OutputOrientation;

            // Unknown part ids fall back to Landscape.
            return LabelOutputOrientation.Landscape;
        }

        public static string GetDriverNameFromModelName(string model_name)
        {
            // Each listed pair of model names maps to one combined driver name. Any other value,
            // including null, is returned unchanged.
            if (model_name == "BBP35" || model_name == "BBP37")
                return "BBP35(37)";
            if (model_name == "BMP51" || model_name == "BMP53")
                return "BMP51(53)";

            return model_name;
        }

        public string MakePrettyPrinterNameString(string printer_name, string driver_name)
        {
            // Design-only names are formatted from the resource string before any other rule is
            // applied.
            if (DesignOnlyPrinters.Contains(printer_name))
                return string.Format(Resources.Printer_DesignOnly, printer_name);

            // A name already in PrinterList returns its PrinterNameWithIndex, so the parsing rules
            // below apply only to names not in the list.
            var printer = PrinterList.FirstOrDefault(x => x.PrinterName == printer_name);
            if (printer != null)
                return printer.PrinterNameWithIndex;

            if (string.IsNullOrWhiteSpace(printer_name))
            {
                return string.Empty;
            }

            // Example "X1::USB001.1": first_pos is 2, the driver becomes "X1", the port is the
            // text between "::" and the next "." ("USB001"), and the result is "X1 [X1::USB001]".
            // When no "." follows, the port stays empty.
            if (printer_name.Contains("::"))
            {
                int first_pos = printer_name.IndexOf("::");
                string driver = string.Empty;
                if (first_pos > 0)
                {
                    driver = printer_name.Substring(0, first_pos);
                    driver = GetDriverNameFromModelName(driver);
                }
                string port = string.Empty;
                if (printer_name.Length > first_pos + 2)
                {
                    int last_pos = printer_name.IndexOf(".", first_pos + 2);
                    if (last_pos > 0)
                        port = printer_name.Substring(first_pos + 2, last_pos - (first_pos + 2));
                }
                printer_name = driver + " [" + driver + "::" + port + "]";
            }
            else if (printer_name.Contains(" (") && printer_name.Contains("- direct"))
            {
                printer_name = printer_name.Replace(" - direct", "").TrimEnd();
                int first_pos = printer_name.IndexOf(" (");
                var driver = GetDriverNameFromModelName(printer_name.Substring(0, first_pos));
                var port = printer_name.Substring(first_pos).Replace("(", "[").Replace(")", "]");
                printer_name = driver + port;
            }
            else if (printer_name.Contains("._pdl-datastream."))
            {
                // The port is the text before "._pdl-datastream.", e.g. "host" for
                // "host._pdl-datastream._tcp.local". When the marker starts the string, the port
                // stays empty.
                int first_pos = printer_name.IndexOf("._pdl-datastream.");
                string port = string.Empty;
                if (first_pos > 0)
                {
                    port = printer_name.Substring(0, first_pos);
                }         
                // Looks for the first three-letter model prefix (the second only when the first is
                // absent). It then takes five characters from that position as the model to map.
                int bbp_first_pos = printer_name.IndexOf("BBP");
                if(bbp_first_pos < 0)
                {
                    bbp_first_pos = printer_name.IndexOf("BMP");
                }
                string tempDriverName = null;       
                if (bbp_first_pos >= 0)
                {
                    tempDriverName = GetDriverNameFromModelName(printer_name.Substring(bbp_first_pos,5));
                }

                // A "_manual" marker and everything after it are cut off the port, e.g.
                // "host_manual" becomes "host".
                int manualIndex = port.IndexOf("_manual");
                if(manualIndex >= 0)
                {
                    port = port.Substring(0, manualIndex);
                }

                // With no model found in the name, the caller's driver_name is used, e.g. driver
                // "D" and port "host" give "D [host]".
                if(tempDriverName != null)
                {
                    printer_name = tempDriverName + " [" + port + "]";
                }
                else
                {
                    printer_name = driver_name + " [" + port + "]";
                }
            }

            return printer_name;
        }

        /// <summary>
        /// Builds one list entry from a discovery context and tells the caller, through
        /// addThisPrinter, whether to list it. The printer type is found first by exact,
        /// case-insensitive name. When that fails, a chain of driver-name patterns is tried, where
        /// the first matching branch wins. Unmatched names are either excluded by PrinterName or
        /// fall back to the Inkjet type. Driver entries without a DriverName return null with
        /// addThisPrinter false.
        /// </summary>
        public PrinterComboBoxModel GetPrinterComboboxFromPrinterContext(PrinterNameWithContext printerNameWithContext, bool isDirectPrinters, out bool addThisPrinter)
        {
            PrinterComboBoxModel dropDown = null;

            addThisPrinter = true;

            // The DPI is looked up for every context, but it is only stored on direct entries.
            int printerDPI = PrintEngine.BarcodeLibrary.Renderer.DensityCalculatorHelper.GetDpiFromPrinterDataXml(printerNameWithContext.DriverName);

            if (isDirectPrinters)
            {
                dropDown = new PrinterComboBoxModel()
                {
                    PrinterName = printerNameWithContext.PrinterName,
                    DriverName = printerNameWithContext.DriverName,
                    IsDirectPrinter = true,
                    Status = printerNameWithContext.IsOnline ? PrinterStatus.Ready : PrinterStatus.NotFound,
                    ImageData = GetPrinterImage(printerNameWithContext.DriverName),
                    IsSyranex = IsSyranexPrinter(printerNameWithContext.DriverName),
                    Location = printerNameWithContext.PrinterLocation,
                    PrinterDPI = printerDPI
                };

                // These friendly-name checks run in order, so a driver matching both ends up with
                // the second name.
                if (PrintEngine.Printing.Common.IsBradyi5300Printer(printerNameWithContext.DriverName))
                {
                    dropDown.PrinterFriendlyName = "i5300";
                }
                if (PrintEngine.Printing.Common.IsBradyi5311Printer(printerNameWithContext.DriverName))
                {
                    dropDown.PrinterFriendlyName = "i5311";
                }
                if (!string.IsNullOrWhiteSpace(printerNameWithContext.UserGivenPrinterName))
                {
                    // A user-given name is kept unless the context is a Bonjour network printer.
                    if (!(printerNameWithContext is INetworkPrinterDiscoveryInfo networkInfo && networkInfo.IsBonjour == true))
                    {
                        dropDown.UserDefinedPrinterName = printerNameWithContext.UserGivenPrinterName;
                    }
                }

                // For USB contexts, the name recorded by ManualDeviceWatcher replaces any
                // user-given name set just above.
                if (printerNameWithContext is IUSBPrinterDiscoveryInfo)
                {
                    var manualPrinterData = ManualDeviceWatcher.GetAvailableMetadataPrinters();
                    var mp = manualPrinterData?.FirstOrDefault(p => p.PrinterName == dropDown.PrinterName);
                    if (mp != null)
                    {
                        dropDown.UserDefinedPrinterName = mp.UserDefinedPrinterName;
                    }
                }
            }
            else
            {
                // Windows-driver contexts without a driver name cannot be typed, so they are
                // rejected here with a null entry.
                if (printerNameWithContext.DriverName != null)
                {
                    dropDown = new PrinterComboBoxModel()
                    {
                        PrinterName = printerNameWithContext.PrinterName,
                        IsDirectPrinter = false,
                        DriverName = printerNameWithContext.DriverName,
                        Status = printerNameWithContext.IsOnline ? PrinterStatus.Ready : PrinterStatus.NotFound,
                        ImageData = GetPrinterImage(printerNameWithContext.DriverName),
                        IsSyranex = IsSyranexPrinter(printerNameWithContext.DriverName),
                        Location = printerNameWithContext.PrinterLocation,
                        UserDefinedPrinterName = printerNameWithContext.UserGivenPrinterName
                    };
                }
                else
                {
                    addThisPrinter = false;
                    return dropDown;
                }
            }

            // Exact match on type name, ignoring case. Direct entries get a second attempt through
            // GetPrinterTypeInfoByName.
            var lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name.ToUpper() == dropDown.DriverName.ToUpper());
            if (isDirectPrinters && lp == null)
            {
                lp = PartsDB.GetPrinterTypeInfoByName(dropDown.DriverName);

            }

            // Only a type found by these two lookups is checked against SupportedPrinterIds.
            // Entries typed by the pattern chain below are filtered only by the
            // _onlyShowSupportedPrinters check at the end.
            if (lp != null)
            {
                dropDown.PrinterId = lp.Id;
                if (SupportedPrinterIds != null)
                {
                    if (!SupportedPrinterIds.Contains(dropDown.PrinterId))
                    {
                        addThisPrinter = false;
                    }
                }
            }
            else if (PrintEngine.Printing.Common.IsBBP72Printer(dropDown.DriverName))
            {
                lp = PartsDB.GetPrinterTypeInfoByName(dropDown.DriverName);

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("BBP72");
                }
            }
            else if (PrintEngine.Printing.Common.IsBBP72PlusPrinter(dropDown.DriverName))
            {
                lp = PartsDB.GetPrinterTypeInfoByName(dropDown.DriverName);

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("BBP72 PLUS");
                }
            }
            else if (dropDown.DriverName.StartsWith("SYRANEX TLS PC Link", StringComparison.OrdinalIgnoreCase) || dropDown.DriverName.StartsWith("SYRANEX TLS 2200", StringComparison.OrdinalIgnoreCase))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "TLS2200 / TLS PC Link");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("TLS2200 / TLS PC Link");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("BP-PR") && printerNameWithContext.DriverName.ToUpperInvariant().Contains("PLUS"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "Syranex PR Plus");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("Syranex PR Plus");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("BP-PR") && printerNameWithContext.DriverName.ToUpperInvariant().Contains("+CS"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "Syranex PR CS+");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("Syranex PR CS+");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("SYRANEX BBP11"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "BBP11");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("BBP11");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("SYRANEX BBP12"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "BBP12");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("BBP12");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("I7100"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "i7100");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("i7100");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("BBP16E"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "BBP16E");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("BBP16E");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("BBP16M"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "BBP16M");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("BBP16M");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("I5100"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "i5100");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("i5100");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("PA1100"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "PA1100");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("PA1100");
                }
            }
            else if (printerNameWithContext.DriverName.ToUpperInvariant().Contains("PA1300"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "PA1300");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("PA1300");
                }
            }
            else if (printerNameWithContext.DriverName.ToUpperInvariant().Contains("I6100"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "i6100");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("i6100");
                }
            }
            else if (dropDown.DriverName.ToUpperInvariant().Contains("J1000") || dropDown.DriverName.ToUpperInvariant().Contains("IJET2L_"))
            {
                lp = PartsDB.PrinterTypes.FirstOrDefault(printer => printer.Name == "J1000");

                if (lp != null)
                {
                    dropDown.PrinterId = lp.Id;
                    dropDown.ImageData = GetPrinterImage("J1000");
                }
            }
            else if (_excludedPrinters.Contains(dropDown.PrinterName))
            {
                addThisPrinter = false;
            }
            else
            {
                // An unrecognised non-Syranex driver falls back to the Inkjet type, or to Guid.Empty
                // if that type is missing. Sheet-feed support is left null for a later check.
                var inkjet = PartsDB.PrinterTypes.FirstOrDefault(type => type.Name == "Inkjet");
                dropDown.PrinterId = inkjet != null ? inkjet.Id : Guid.Empty;
                dropDown.NeedToDetermineSheetFeedCapabilty = true;
                dropDown.IsSheetFedPrinter = null;
            }

            // With the flag set, an entry is dropped when its id is not in SupportedPrinterIds.
            // When the list is null, Contains yields null, null == false is false, and the entry
            // is kept.
            if (_onlyShowSupportedPrinters == true)
            {
                if (SupportedPrinterIds?.Contains(dropDown.PrinterId) == false)
                    addThisPrinter = false;
            }

            return dropDown;
        }

        /// <summary>
        /// Parts-database entries are always NotFound and IsSyranex. The type id is passed to
        /// GetPrinterImage so that the no-printer id resolves to noprinter.png.
        /// </summary>
        public PrinterComboBoxModel GetPrinterModel(PrinterTypeInfo typeInfo)
        {
            return new PrinterComboBoxModel()
            {
                PrinterName = typeInfo.Name,
                DriverName = typeInfo.Name,
                Status = PrinterStatus.NotFound,
                PrinterId = typeInfo.Id,
                ImageData = GetPrinterImage(typeInfo.Name, typeInfo?.Id.ToString()),
                IsSyranex = true
            };
        }

        /// <summary>
        /// Maps a printer or driver name to an image file stem in the shared parts folder and
        /// returns the file's bytes. Missing files fall back to a no-printer, TLS or generic image,
        /// and the result is null when the fallback file is missing too. printerName must not be
        /// null, because the first test calls StartsWith on it.
        /// </summary>
        public byte[] GetPrinterImage(string printerName, string printerId = null)
        {
            byte[] resultImg;

            string printerNameTmp = printerName;

            // Patterns are tried in order and the first match wins. Names that match none are used
            // as the file stem unchanged, e.g. "Inkjet" looks for Inkjet.png.
            if (printerName.StartsWith("SYRANEX TLS PC Link", StringComparison.OrdinalIgnoreCase) || printerName.StartsWith("SYRANEX TLS 2200", StringComparison.OrdinalIgnoreCase))
            {
                printerNameTmp = "TLS2200";
            }
            else if (printerName.ToUpperInvariant().Contains("BP-PR") && printerName.ToUpperInvariant().Contains("PLUS"))
            {
                printerNameTmp = "Syranex PR Plus";
            }
            else if (printerName.ToUpperInvariant().Contains("BP-PR") && printerName.Contains("+CS"))
            {
                printerNameTmp = "Syranex PR CS+";
            }
            else if (printerName.ToUpperInvariant().Contains("SYRANEX BBP11"))
            {
                printerNameTmp = "BBP11";
            }
            else if (printerName.ToUpperInvariant().Contains("SYRANEX BBP12"))
            {
                printerNameTmp = "BBP12";
            }
            else if (printerName.ToUpperInvariant().Contains("I7100"))
            {
                printerNameTmp = "i7100";
            }
            else if (printerName.ToUpperInvariant().Contains("BBP16E"))
            {
                printerNameTmp = "BBP16E";
            }
            else if (printerName.ToUpperInvariant().Contains("BBP16M"))
            {
                printerNameTmp = "BBP16M";
            }
            else if (printerName.ToUpperInvariant().Contains("I5100"))
            {
                printerNameTmp = "i5100";
            }
            else if (printerName.ToUpperInvariant().Contains("I5300"))
            {
                printerNameTmp = "i5300";
            }
            else if (printerName.ToUpperInvariant().Contains("I5311"))
            {
                printerNameTmp = "i5311";
            }
            else if (printerName.ToUpperInvariant().Contains("J1000") || printerName.ToUpperInvariant().Contains("IJET2L_"))
            {
                printerNameTmp = "J1000";
            }
            else if (printerName.ToUpperInvariant().Contains("SYRANEX PR") && printerName.ToUpperInvariant().Contains("PLUS"))
            {
                printerNameTmp = "Syranex PR Plus";
            }
            else if (printerName.ToUpperInvariant().Contains("PA1100"))
            {
                printerNameTmp = "PA1100";
            }
            else if (printerName.ToUpperInvariant().Contains("PA1300"))
            {
                printerNameTmp = "PA1300";
            }
            else if (printerName.ToUpperInvariant().Contains("I6100"))
            {
                printerNameTmp = "i6100";
            }
            else if (printerName.ToUpperInvariant().Contains("C1-30"))
            {
                printerNameTmp = "C1-30";
            }

            // Images live directly under _sharedPartsComponentPath, named <stem>.png.
            string filename = Path.Combine(_sharedPartsComponentPath, printerNameTmp + ".png");

            if (File.Exists(filename))
            {
                resultImg = File.ReadAllBytes(filename);
            }
            else
            {
                // Note:  No Printer Selected
                bool isNoPrinter = false;
                // The no-printer check compares the id string against NOPRINTER_GUID, ignoring
                // case.
                if (printerId != null)
                {
                    isNoPrinter = printerId.Equals(PrinterComboBoxModel.NOPRINTER_GUID.ToString(), StringComparison.OrdinalIgnoreCase);
                }

                if (isNoPrinter)
                {
                    filename = Path.Combine(_sharedPartsComponentPath, "noprinter.png");
                    resultImg = File.Exists(filename) ? File.ReadAllBytes(filename) : null;
                }
                else if ((printerId != null && printerId.Equals("ddcd02a7 - 686b - 4004 - 889e-d3c4af86b7b2", StringComparison.OrdinalIgnoreCase)) || printerName == "TLS2200 / TLS PC Link")
                {
                    filename = Path.Combine(_sharedPartsComponentPath, "TLS2200.png");
                    resultImg = File.Exists(filename) ? File.ReadAllBytes(filename) : null;
                }
                else
                {
                    filename = Path.Combine(_sharedPartsComponentPath, "GenericPrinter.png");
                    resultImg = File.Exists(filename) ? File.ReadAllBytes(filename) : null;
                }
            }

            return resultImg;
        }

        public bool? IsSheetFedPrinter(string printerName)
        {
            try
            {
                // Returns null, meaning unknown, when the printer, its page-size list or the
                // lookup is unavailable.
                IPrinter currentPrinter = _installedPrinters.GetPrinterInterface(printerName);
                if (currentPrinter == null)
                    return null;

                Collection<Size> supportedPageSizes = currentPrinter.PrinterInfo.SupportedPageSizes;
                if (supportedPageSizes == null)
                    return null;

                // WPF sizes are in 1/96-inch units, so the check looks for an 816 by 1056 page,
                // i.e. 8.5 by 11 inches. Any such size marks the printer as sheet-fed.
                return supportedPageSizes.Any(size => size.Width == 8.5 * 96.0 && size.Height == 11.0 * 96.0);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Info(ex);
                return null;
            }
        }

        public bool IsSupportOfflinePrintToFile(PrinterComboBoxModel printerComboBoxModel)
        {
            if (printerComboBoxModel == null)
            {
                return false;
            }

            // The static list is loaded on first use and shared by all instances.
            if (_printersWithOfflinePrintToFile == null)
            {
                PopulateSupportOfflinePrintToFileList();
            }

            // Compares the entry's PrinterId with the ids read from PrinterData.xml. An empty list
            // always gives false.
            return _printersWithOfflinePrintToFile.Count > 0 && _printersWithOfflinePrintToFile.Where(p => p == printerComboBoxModel.PrinterId).Any();
        }

        public void GetPrinterAnalyticsFiles(string printerName, string driverName, string userTempDirectory)
        {
            PiclPrinterDataObject piclObject = new PiclPrinterDataObject();
            piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.CopyFileFromPrinter;

            const string errorPreamble = "While getting printer analytics files (.json and .lz4)";
            try
            {
                // The temp directory must exist before any copy, because every copy step waits for
                // its file to appear there.
                CreateUserTempDirectory(userTempDirectory, errorPreamble);

                // GetBidiObjFromPrinterName throws instead of returning null when the printer or
                // its bidi object cannot be found.
                IBidirectionalInformation bidiInfo = GetBidiObjFromPrinterName(printerName, errorPreamble);

                // PICL Lite printers use the two-file .lz4 flow. Every other printer lists its
                // analytics folder and copies the JSON lifetime file, then any archived snapshots.
                if (IsSyranexPiclLitePrinter(printerName))
                {
                    UploadPiclLiteAnalyticsFiles(printerName, bidiInfo, userTempDirectory, errorPreamble);
                }
                else
                {
                    // non-caching printer, continue as before
                    // first get main/current lifetime analytics file from printer
                    string analyticsLocationOnPrinter = AnalyticsLocationOnPrinter;
                    bool printerIsJ7300 = PrintEngine.Printing.Common.IsSyranexJ7300Printer(driverName);
                    bool firmwareSupportsArchiveFilesOnPhysicalStorage = false;
                    if (printerIsJ7300 && bidiInfo != null) // it could be null if the printer is not actually on
                    {
                        System.Version firmwareVersion;
                        System.Version.TryParse(bidiInfo.FirmwareVersion, out firmwareVersion);
                        // An unparseable firmware version gives null and is treated as older. For
                        // example, "1.0.9" selects the storage-card folder, while "1.1.0" and
                        // above use the standard store folder.
                        firmwareSupportsArchiveFilesOnPhysicalStorage = firmwareVersion != null ? firmwareVersion >= new System.Version("1.1.0") : false;
                        analyticsLocationOnPrinter = !firmwareSupportsArchiveFilesOnPhysicalStorage ? AnalyticsLocationOnPrinterJ7300 : AnalyticsLocationOnPrinter;
                    }
                    List<string> analyticsDirectoryContents = null;
                    // Returns false only when the listing succeeded but contained no lifetime JSON
                    // entry.
                    bool retrieveSucceeded = UploadPiclLifetimeAnalyticsFile(bidiInfo, printerName, analyticsLocationOnPrinter, userTempDirectory, errorPreamble, out analyticsDirectoryContents);

                    // check archive directory for snapshot (if there is one)
                    string archivedLocationOnPrinter = printerIsJ7300 && !firmwareSupportsArchiveFilesOnPhysicalStorage ? ArchivedLocationOnPrinterJ7300 : ArchivedLocationOnPrinter;
                    List<string> archivedDirectoryContents = null;
                    if (analyticsDirectoryContents != null)
                    {
                        foreach (string line in analyticsDirectoryContents)
                        {
                            // Each listing line whose text contains the archive path, ignoring
                            // case, triggers a listing of that archive folder.
                            if (line.Trim().ToUpperInvariant().Contains(archivedLocationOnPrinter.ToUpperInvariant()))
                            {
                                GetPrinterDirectoryContents(printerName, bidiInfo, archivedLocationOnPrinter, out archivedDirectoryContents);
                            }
                        }
                    }

                    // the printer can operate with no archived files (only lifetime files) or no lifetime files with archived files (unlikely), generally there is at least the first set, but making sure we cover each pattern
                    // no lifetime files, but had archived files
                    if (retrieveSucceeded == false && archivedDirectoryContents == null)
                    {
                        return;
                    }
                    else // 1 or more snapshot files
                    {
                        if (archivedDirectoryContents != null)
                        {
                            UploadSnapshotAnalyticsFiles(printerName, bidiInfo, archivedDirectoryContents, userTempDirectory, errorPreamble);
                        }
                    }
                    // else we don't need to do anything - the single lifetime set has been uploaded and we are done
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the current local time to the printer as its last power-up timestamp, in
        /// dd:MM:yyyy:HH:mm:ss form. The PICL Lite upload writes the same field in UTC.
        /// </summary>
        public void UpdatePiclAnalyticsTimestamp(string printerName)
        {
            const string errorPreamble = "While getting printer analytics files (.json and .lz4)";

            IBidirectionalInformation bidiInfo = GetBidiObjFromPrinterName(printerName, errorPreamble);
            if (bidiInfo == null)
            {
                // Never reached in practice, because GetBidiObjFromPrinterName already throws
                // instead of returning null.
                throw new NullReferenceException(errorPreamble + ", bidirectional information object cannot be equal to null");
            }

            PiclPrinterDataObject piclObject = new PiclPrinterDataObject();
            piclObject.IsPiclLitePrinter = true;
            piclObject.IsBcsUsbPrinter = IsSyranexBcsUsbPrinter(printerName);

            piclObject.OperationValueString = DateTime.Now.ToString("dd:MM:yyyy:HH:mm:ss");
            piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.InitializeLastPowerUp;

            bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);
        }

        /// <summary>
        /// Records one connection-type analytics event per direct-print printer. A network host
        /// that answers a 1-second ping counts as Ethernet. A timed-out, non-manual host counts as
        /// WiFi. USB contexts count as USB. Any other ping status records nothing.
        /// </summary>
        public void TrackAnalyticEvents()
        {
            Collection<string> directPrinters = _installedPrinters.GetDiscoveredPrinterNames("DIRECT_PRINT");
            IAnalyticsService service = BWServiceLocator.Current.GetAnalyticsService();
            string hostname = string.Empty;
            foreach (string printerName in directPrinters)
            {
                try
                {
                    PrinterNameWithContext printerNameWithContext = _installedPrinters.PrinterNameWithContextFromPrinterName(printerName);

                    INetworkPrinterDiscoveryInfo networkDiscoveryInfo = printerNameWithContext as INetworkPrinterDiscoveryInfo;
                    hostname = networkDiscoveryInfo?.HostName;
                    if (hostname != null)
                    {
                        Ping pingSender = new Ping();

                        // Send pings to the host associated with the specified IP address using defaults and wait up to 1 second for a reply.
                        PingReply pingResni = pingSender.Send(hostname, 1000);
                        if (pingResni.Status == IPStatus.Success)
                        {
                            // Wired
                            service.TrackEvent("Printer connection type", "Ethernet");
                        }
                        else if (pingResni.Status == IPStatus.TimedOut)
                        {
                            // Manually added network printers that time out are not counted at
                            // all.
                            if (networkDiscoveryInfo.IsManual == false)
                            {
                                // Wireless
                                service.TrackEvent("Printer connection type", "WiFi");
                            }
                        }
                    }

                    if (printerNameWithContext is IUSBPrinterDiscoveryInfo usbDiscoveryInfo)
                    {
                        // USB
                        service.TrackEvent("Printer connection type", "USB");
                    }
                }
                catch (Exception e)
                {
                    // A failure for one printer is logged and the loop moves on to the next.
                    ProxyLogger.Instance.Debug("Failed to get printer connection type for analytics, host: " + hostname + ", error: " + e.Message);
                }
            }
        }

        public void SetM811JPrinterLanguage(string printerName, string languageCode)
        {
            // Runs in the background and returns at once. Lookup or operation failures are only
            // logged, so callers get no result or error.
            Task.Run(() =>
            {
                try
                {
                    IBidirectionalInformation bidiInfo = GetBidiObjFromPrinterName(printerName, "While setting M811J printer language");
                    PiclPrinterDataObject piclObject = new PiclPrinterDataObject();
                    piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.SetM811JPrinterLanguage;
                    piclObject.OperationValueString = languageCode;
                    bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Debug("While setting M811J printer language, printer: " + printerName + ", language: " + languageCode + ", exception: ", ex);
                }
            });
        }

        private SemaphoreSlim GetPrinterLock(string printerName)
        {
            // A null name maps to the empty-string key, so all nameless callers share one lock.
            // Each lock is created with a count of 1, i.e. a mutex.
            return _printerAccessLocks.GetOrAdd(printerName ?? string.Empty, _ =>
                new SemaphoreSlim(1, 1));
        }

        #region Public helper methods

        public bool IsSyranexPrinter(string printerName)
        {
            // Syranex is decided by a non-negative order index from the printer-specific database.
            return GetSyranexPrinterOrderIndex(printerName) >= 0;
        }


        #endregion

        #region Private helper methods for analytics uploads

        private void CreateUserTempDirectory(string directoryPath, string errorPreamble)
        {
            // CreateDirectory also creates missing parent folders. The second check throws when
            // the folder still does not exist afterwards.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException(errorPreamble + ", could not create directory: " + directoryPath);
            }
        }

        private bool UploadPiclLifetimeAnalyticsFile(IBidirectionalInformation bidiInfo, string printerName, string analyticsLocationOnPrinter, string userTempDirectory, string errorPreamble, out List<string> analyticsDirectoryContents)
        {
            // Starts as null so callers see no listing when the method fails early.
            analyticsDirectoryContents = null;

            if (bidiInfo == null)
            {
                throw new NullReferenceException(errorPreamble + ", bidirectional information object cannot be equal to null");
            }

            try
            {

                GetPrinterDirectoryContents(printerName, bidiInfo, analyticsLocationOnPrinter, out analyticsDirectoryContents);

                string pathToTemporaryFile = Path.Combine(userTempDirectory, LifetimeAnalyticsFileNameJson);
                // Finds the first listing line that contains the lifetime JSON file name. A null
                // listing gives -1.
                int fileNameIndex = analyticsDirectoryContents?.FindIndex(x => x != null && x.Contains(LifetimeAnalyticsFileNameJson)) ?? -1;

                if (fileNameIndex != -1)
                {
                    PiclPrinterDataObject piclObject = new PiclPrinterDataObject();
                    piclObject.PrinterName = printerName;
                    piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.CopyFileFromPrinter;
                    // The listing line itself is passed to the printer as the source path.
                    piclObject.FilePathOne = analyticsDirectoryContents[fileNameIndex];
                    piclObject.LockFile = false;
                    piclObject.IsPiclLitePrinter = false;
                    piclObject.IsBcsUsbPrinter = IsSyranexBcsUsbPrinter(printerName);
                    bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);
                    // Waits up to about six seconds for AnalyticsLog.json to appear in
                    // userTempDirectory.
                    WaitForFileToCopy(pathToTemporaryFile, errorPreamble, analyticsDirectoryContents[fileNameIndex]);
                }

                if (fileNameIndex == -1)
                {
                    return false;
                }

            }
            catch
            {

            }
            return true;
        }

        /// <summary>
        /// PICL Lite flow. It checks that analytics are enabled, copies the lifetime and snapshot
        /// .lz4 files in turn with the same operation object, then writes a UTC last power-up
        /// timestamp. Each copy must show up in the temp folder within the WaitForFileToCopy limit,
        /// or the method throws.
        /// </summary>
        private bool UploadPiclLiteAnalyticsFiles(string printerName, IBidirectionalInformation bidiInfo, string userTempDirectory, string errorPreamble)
        {
            if (bidiInfo == null)
            {
                throw new NullReferenceException(errorPreamble + ", bidirectional information object cannot be equal to null");
            }

            PiclPrinterDataObject piclObject = new PiclPrinterDataObject();
            piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.GetPiclLiteAnalyticsEnabled;
            piclObject.IsPiclLitePrinter = true;
            piclObject.IsBcsUsbPrinter = IsSyranexBcsUsbPrinter(printerName);
            bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);

            bool result;
            // A value that is not a boolean skips the check and the copies go ahead. Only an
            // explicit "false" stops the upload with an exception.
            if (Boolean.TryParse(piclObject.OperationValueString, out result) == true)
            {
                if (result == false)
                {
                    throw new Exception(errorPreamble + ", printer analytics are not enabled for this printer, firmware: " + bidiInfo.FirmwareVersion);
                }
            }

            // Get lifetime analytics file
            Thread.Sleep(1000);
            piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.CopyFileFromPrinter;
            // The same CopyFileFromPrinter operation selects the lifetime file while this flag is
            // true and the snapshot file once it is cleared below.
            piclObject.GetPiclLiteLifetimeAnalytics = true;
            bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);
            string pathToTemporaryFile = Path.Combine(userTempDirectory, LifetimeAnalyticsFileNameLz4);
            WaitForFileToCopy(pathToTemporaryFile, errorPreamble, "Lifetime");

            // Get snapshot analytics file
            piclObject.GetPiclLiteLifetimeAnalytics = false;
            bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);
            pathToTemporaryFile = Path.Combine(userTempDirectory, SnapshotAnalyticsFileNameLz4);
            WaitForFileToCopy(pathToTemporaryFile, errorPreamble, "Snapshot");

            // Write timestamp
            Thread.Sleep(1000);
            // The timestamp is written in UTC, in the same dd:MM:yyyy:HH:mm:ss layout as
            // UpdatePiclAnalyticsTimestamp.
            piclObject.OperationValueString = DateTime.Now.ToUniversalTime().ToString("dd:MM:yyyy:HH:mm:ss");
            piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.InitializeLastPowerUp;
            bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);

            return true;
        }

        /// <summary>
        /// Copies archived analytics files from the printer, and deletes each one on the printer
        /// when the firmware allows it. Every exception is logged and not rethrown, so a failure
        /// here ends the snapshot upload quietly.
        /// </summary>
        private void UploadSnapshotAnalyticsFiles(string printerName, IBidirectionalInformation bidiInfo, List<string> archivedDirectoryContents, string userTempDirectory, string errorPreamble)
        {
            if (bidiInfo == null)
            {
                throw new NullReferenceException(errorPreamble + ", bidirectional information object cannot be equal to null");
            }

            try
            {
                PiclPrinterDataObject piclObject = new PiclPrinterDataObject();
                // Exact, case-insensitive match on the driver name. The lookup goes through
                // GetPrinterByName and its 2-second lock.
                bool j7300Printer = GetPrinterDriverNameFromPrinterName(printerName).ToUpperInvariant().Equals("J7300");
                bool firmwareSupportsArchivedFileDeletion = true;
                if (j7300Printer) // archived files move to physical filesystem starting with firmware 1.1.0 for J7300
                {
                    System.Version firmwareVersion;
                    System.Version.TryParse(bidiInfo.FirmwareVersion, out firmwareVersion);
                    // Deletion is disabled only when the version parses and is below 1.1.0. For
                    // example, "1.0.5" disables it, while an unparseable version leaves it
                    // enabled.
                    if (firmwareVersion != null && firmwareVersion < new System.Version("1.1.0"))
                    {
                        firmwareSupportsArchivedFileDeletion = false;
                    }
                }
                foreach (var analyticsFilePath in archivedDirectoryContents)
                {
                    bool downloadFile = false;
                    if (Path.GetExtension(analyticsFilePath).ToUpperInvariant().Contains(".LZ4"))
                    {
                        downloadFile = true;
                    }
                    // For this printer, JSON files are copied only when the file name has exactly
                    // three dot-separated parts, e.g. "a.b.json" splits into 3 and is copied,
                    // while "a.json" splits into 2 and is not.
                    if (j7300Printer == true && Path.GetExtension(analyticsFilePath).ToUpperInvariant().Contains(".JSON") && Path.GetFileName(analyticsFilePath).Split(new char[] { '.' }).Length == 3)
                    {
                        downloadFile = true;
                    }
                    if (downloadFile == true)
                    {
                        string pathToTemporaryFile = Path.Combine(userTempDirectory, Path.GetFileName(analyticsFilePath));
                        piclObject.PrinterName = printerName;
                        piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.CopyFileFromPrinter;
                        piclObject.FilePathOne = analyticsFilePath;
                        piclObject.LockFile = false;
                        piclObject.IsBcsUsbPrinter = IsSyranexBcsUsbPrinter(printerName);
                        bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);
                        WaitForFileToCopy(pathToTemporaryFile, errorPreamble, analyticsFilePath);
                        // The delete reuses the same operation object, so it targets the path that
                        // was just copied. A result without "SUCCESS" raises an exception.
                        if (firmwareSupportsArchivedFileDeletion)
                        {
                            piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.DeleteFile;
                            bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);
                            if (piclObject.OperationResult.ToUpperInvariant().Contains("SUCCESS") == false)
                            {
                                throw new Exception(errorPreamble + ", printer file deletion operation result was not successful, result: " + piclObject.OperationResult);
                            }
                        }
                    }
                    if (firmwareSupportsArchivedFileDeletion)
                    {
                        string archivedLocationOnPrinter = ArchivedLocationOnPrinter;
                        GetPrinterDirectoryContents(printerName, bidiInfo, archivedLocationOnPrinter, out archivedDirectoryContents);
                        if (archivedDirectoryContents != null)
                        {
                            foreach (string filePath in archivedDirectoryContents)
                            {
                                if (Path.GetExtension(filePath).ToUpperInvariant().Contains(".LZ4") || Path.GetExtension(filePath).ToUpperInvariant().Contains(".JSON"))
                                {
                                    throw new Exception(errorPreamble + ", could not delete file from printer location: " + filePath);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error("Error uploading analytics snapshot: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false with a message when the printer reports a failed operation. Otherwise the
        /// status comes from the operation value.
        /// </summary>
        private bool GetPiclLitePrintJobCompleteStatus(string printerName, out bool status, out string errorMsg)
        {
            status = false;
            errorMsg = null;

            IBidirectionalInformation bidiInfo = GetBidiObjFromPrinterName(printerName, "While getting PICL Lite printer IsPrintJobComplete status");
            if (bidiInfo == null)
            {
                throw new NullReferenceException("bidirectional information object cannot be equal to null");
            }

            PiclPrinterDataObject piclObject = new PiclPrinterDataObject();
            piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.GetPrintJobComplete;
            piclObject.IsPiclLitePrinter = true;

            bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);
            if (piclObject.OperationResult.ToUpperInvariant().Contains("SUCCESS") == false)
            {
                errorMsg = "printer print job complete status operation result was not successful, result: " + piclObject.OperationResult;
                return false;
            }

            // Convert.ToBoolean accepts "True" or "False" in any case and returns false for null.
            // Any other text throws a FormatException to the caller.
            status = Convert.ToBoolean(piclObject.OperationValueString);
            return true;
        }

        private void GetPrinterDirectoryContents(string printerName, IBidirectionalInformation bidiInfo, string locationOnPrinter, out List<string> result)
        {
            result = null;

            if (bidiInfo == null)
            {
                throw new NullReferenceException("bidirectional information object cannot be equal to null");
            }

            PiclPrinterDataObject piclObject = new PiclPrinterDataObject();
            piclObject.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.GetDirectoryContents;
            piclObject.DirectoryLocationOnPrinter = locationOnPrinter;
            piclObject.IsBcsUsbPrinter = IsSyranexBcsUsbPrinter(printerName);
            bidiInfo.ExecutePiclPrinterPropertyOperation(piclObject);
            if (piclObject.OperationResult.ToUpperInvariant().Contains("SUCCESS") == false)
            {
                // An empty or missing folder is not an error. The result is then whatever the
                // value string holds, usually null.
                if (!(piclObject.OperationResult.ToUpperInvariant().Contains("DIRECTORYEMPTY") || piclObject.OperationResult.ToUpperInvariant().Contains("DIRECTORYNOTFOUND")))
                {
                    throw new Exception("printer directory contents operation result was not successful, result: " + piclObject.OperationResult);
                }
            }

            if (piclObject.OperationValueString != null)
            {
                // Entries are separated by '*'. "a*b" gives ["a", "b"], and an empty string or one
                // starting with "*" leaves the result null.
                string[] analyticsDirectoryContents = piclObject.OperationValueString.Split('*');
                if (analyticsDirectoryContents.Length > 0 && string.IsNullOrWhiteSpace(analyticsDirectoryContents[0]) == false)
                {
                    result = new List<string>(analyticsDirectoryContents);
                }
            }
        }

        private void WaitForFileToCopy(string filePath, string errorPreamble, string printerLocation)
        {
            // Polls once a second and throws once five seconds have passed. A file that never
            // appears fails after about six checks, while one that appears after 2.5 seconds is
            // seen on the check at about 3 seconds.
            DateTime timeUntilError = DateTime.Now.Add(TimeSpan.FromSeconds(5));
            while (File.Exists(filePath) == false)
            {
                if (DateTime.Now > timeUntilError)
                {
                    throw new Exception(errorPreamble + ", could not upload file from printer to temporary location, printer location: " + printerLocation + ", temporary location: " + filePath);
                }
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Reads one analytics file into a string. .lz4 files are decoded into a fixed-size buffer,
        /// and any other file is read as text. The method never throws: failures and empty results
        /// return false with errorMsg set.
        /// </summary>
        public bool GetAnalyticsFileData(string filePath, out string data, out string errorMsg, bool isJ7300Printer = false)
        {
            data = string.Empty;
            errorMsg = null;

            int size = 48000; // This should always be able to accommodate the largest size of uncompressed analytics JSON file from a BSCII printer = just over 40k, this is the standard for all printers that are not J7300s
            if (isJ7300Printer == true) // J7300 analytics bid corresponds to a much larger uncompressed analytics JSON file, for now it seems it could go to 1M or even larger
            {
                size = 1024 * 1024 + 100 * 1024; // For J7300 using room for 1.1 Meg, though we probably don't need that much
            }
            try
            {
                if (Path.GetExtension(filePath).ToUpperInvariant().Contains(".LZ4"))
                {
                    byte[] compressedBuffer = File.ReadAllBytes(filePath);
                    if (compressedBuffer == null || compressedBuffer.Length == 0)
                    {
                        throw new Exception("there was no data in the file to decompress, file: " + filePath);
                    }
                    byte[] buffer = new byte[size];
                    // The first four bytes form the header read here. The decode below starts
                    // after them.
                    int outputLength = BitConverter.ToInt32(compressedBuffer, 0);
                    // The decode reads the block after the 4-byte header and writes into the
                    // fixed-size buffer from above, so the decoded data has to fit within that
                    // size. The last argument asks the codec for a non-exact-size decode.
                    LZ4Codec.Decode32(compressedBuffer, 4, compressedBuffer.Length - 4, buffer, 0, buffer.Length, false);
                    // The string covers the whole buffer, so bytes beyond the decoded data come
                    // through as '\0' characters.
                    data = Encoding.ASCII.GetString(buffer);
                }
                else
                {
                    data = File.ReadAllText(filePath);
                }
                if (string.IsNullOrWhiteSpace(data))
                {
                    throw new Exception("analytics file contained no data, file: " + filePath);
                }
            }
            catch (Exception ex)
            {
                errorMsg = string.Format("While getting decompressed .lz4 analytics file for analytics upload, file: {0}, exception: {1}", filePath, ex);
                return false;
            }
            return true;
        }

        public void WaitNonCachingPiclLitePrinterPrintJobComplete(string printerName, Popup printSpoolerDialog = null, int timeout = 60000)
        {
            // Only names matching IsSyranexM511Printer wait. The check is made on the printer
            // name, and every other printer returns at once.
            if (PrintEngine.Printing.Common.IsSyranexM511Printer(printerName) == false)
            {
                return;
            }
            // Waits 2.5 seconds before the first poll, then polls once per second.
            Thread.Sleep(2500);
            bool printDone = false;
            string errorMesage = string.Empty;
            var start = DateTime.Now;

            while (printDone == false)
            {
                if (GetPiclLitePrintJobCompleteStatus(printerName, out printDone, out errorMesage) == false)
                {
                    throw new Exception("While waiting for non-caching printer print job to complete, error: " + errorMesage);
                }
                if (printDone == true)
                {
                    break;
                }
                // Reopens the caller's popup whenever it has been closed while the job is still
                // running.
                if (printSpoolerDialog != null && printSpoolerDialog.IsOpen == false)
                {
                    printSpoolerDialog.IsOpen = true;
                }
                Thread.Sleep(1000);
                // With the default 60000 ms, the wait throws after roughly 2.5 seconds plus about
                // 60 polls if the job never completes.
                if (DateTime.Now.Subtract(start).TotalMilliseconds > timeout)
                {
                    throw new Exception(string.Format("While waiting for non-caching printer print job to complete, job did not complete before timeout (ms): {0}", timeout));
                }
            }
        }

        private IBidirectionalInformation GetBidiObjFromPrinterName(string printerName, string errorPreambleMsg)
        {
            // Tries an exact name match first. A substring match is used only when no exact match
            // exists.
            string currentPrinter = _installedPrinters.GetDiscoveredPrinterNames(null).FirstOrDefault(x => x.Equals(printerName));

            if (currentPrinter == null)
            {
                // perform a less explicit search
                currentPrinter = _installedPrinters.GetDiscoveredPrinterNames(null).FirstOrDefault(x => x.Contains(printerName));

                if (currentPrinter == null)
                {
                    throw new Exception(errorPreambleMsg + ", could not find specified printer by name in the collection of available printers: " + printerName);
                }
            }

            // The lock is keyed by the resolved name. On a timeout the lookup still runs and only
            // a debug message is logged.
            SemaphoreSlim guardLock = GetPrinterLock(currentPrinter);
            bool acquired = guardLock.Wait(PrinterLockTimeout);
            try
            {
                if (!acquired)
                    ProxyLogger.Instance.Debug($"{errorPreambleMsg}: could not acquire printer lock within {PrinterLockTimeout.TotalSeconds}s for printer: {printerName}");

                IPrinter currentIPrinter = _installedPrinters.GetPrinterInterface(currentPrinter);
                if (currentIPrinter == null)
                {
                    throw new NullReferenceException(errorPreambleMsg + ", could not find specified printer interface by name in the collection of available printer interfaces: " + printerName);
                }

                bool isBcsUsbPrinter;
                IBidirectionalInformation result = GetBidiInformationFromPrinter(currentIPrinter, out isBcsUsbPrinter);

                if (result == null)
                {
                    throw new NullReferenceException(errorPreambleMsg + ", could not get bidirectional data, bidiInfo object cannot be equal to null");
                }

                // The lock is released when this returns, so the caller uses the bidi object
                // without holding it.
                return result;
            }
            finally
            {
                if (acquired)
                {
                    try { guardLock.Release(); } catch (ObjectDisposedException) { }
                }
            }
        }

        #endregion

        private LabelPartInfo GetPartFromPrinter(IPrinter printer, bool isPiclLitePrinter = false)
        {
            if (printer == null)
                return null;

            LabelPartInfo result = null;

            // isBcsUsbPrinter comes from the bidi lookup and is forwarded to the part builder.
            IBidirectionalInformation bidiInfo = GetBidiInformationFromPrinter(printer, out bool isBcsUsbPrinter);

            if (bidiInfo != null)
            {
                result = bidiInfo.GetOrMakeLabelPartInfo(PartsDB, isPiclLitePrinter, isBcsUsbPrinter);
                // Note: The only currently known case when we need to check our bidi with the actual printer.SubstrateMode:
                //       1) J26 Printers.
                if (PrintEngine.Printing.Common.IsBradyi7500Printer(printer))
                {
                    // Only for printers matching IsBradyi7500Printer is the part's SubstrateMode
                    // replaced by the bidi value.
                    result.SubstrateMode = bidiInfo.SubstrateMode;
                }
            }

            // Makes sure the part lists the printer's own type. GetPrinterTypeInfoByName is called
            // once for the test and again for the add.
            if (result != null && printer.PrinterInfo != null && !result.PrinterTypes.Contains(PartsDB.GetPrinterTypeInfoByName(printer.PrinterInfo.DriverName)))
            {
                result.PrinterTypes.Add(PartsDB.GetPrinterTypeInfoByName(printer.PrinterInfo.DriverName));
            }
            return result;
        }

        private SupplyInfo GetSupplyInfoFromPrinter(IPrinter printer, bool generateCustomPartFromBiDi = false, bool isPiclLitePrinter = false)
        {
            SupplyInfo result = null;
            IBidirectionalInformation pnwcBidiInfo = GetBidiInformationFromPrinter(printer, out bool isBcsUsbPrinter);
            if (pnwcBidiInfo != null)
            {
                LabelPartInfo partInfo = null;
                if (generateCustomPartFromBiDi)
                {
                    // For a J7300 that is not on direct print, the direct-print context is
                    // requested first. If one exists, the part is built inside a try, and the
                    // matching second call (with true) runs in the finally even when building
                    // throws.
                    if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(printer) && printer.PrinterInfo.PrintMethodType != PrintEngine.Common.Framework.PrintMethodType.DirectPrint) // this is a physical USB printer J7300, bidi won't work regardless, it needs to go through direct print..
                    {
                        bool isFallback = false;
                        if (_installedPrinters.GetDirectPrinterWithContext(printer, false, ref isFallback) != null)
                        {
                            try
                            {
                                isBcsUsbPrinter = true;
                                partInfo = pnwcBidiInfo.GetOrMakeLabelPartInfo(PartsDB, isPiclLitePrinter, isBcsUsbPrinter);
                            }
                            finally
                            {
                                _installedPrinters.GetDirectPrinterWithContext(printer, true, ref isFallback);
                            }
                        }
                    }
                    else
                    {
                        partInfo = pnwcBidiInfo.GetOrMakeLabelPartInfo(PartsDB, isPiclLitePrinter, isBcsUsbPrinter);
                    }
                }
                // When no part was generated, the plain GetLabelPartInfo result is used. The
                // printer's own type is added only to generated parts.
                if (partInfo == null)
                {
                    partInfo = pnwcBidiInfo.GetLabelPartInfo(PartsDB);
                }
                else
                {
                    if (printer.PrinterInfo != null)
                    {
                        if (!partInfo.PrinterTypes.Contains(PartsDB.GetPrinterTypeInfoByName(printer.PrinterInfo.DriverName)))
                        {
                            partInfo.PrinterTypes.Add(PartsDB.GetPrinterTypeInfoByName(printer.PrinterInfo.DriverName));
                        }
                    }
                }
                TapeColor tapeColor = pnwcBidiInfo.GetTapeColor(PartsDB);
                // A defaulted tape color from the main database is looked up again in the custom
                // parts database, when one is available.
                if (tapeColor.IsDefaulted && CustomPartsDB != null)
                {
                    tapeColor = pnwcBidiInfo.GetTapeColor(CustomPartsDB);
                }
                var ribbonPanelLength = pnwcBidiInfo.GetRibbonPanelLengthInInches();
                var panelColors = pnwcBidiInfo.GetRibbonPanelColors();

                ECutCapability cutCapability = pnwcBidiInfo.GetCutCapability();

                RibbonInfo ribbonInfo = null;
                // Panel length and panel colors are both needed for the detailed RibbonInfo.
                // Otherwise the bidi-only constructor is used.
                if (panelColors != null && ribbonPanelLength != null)
                    ribbonInfo = new RibbonInfo(ribbonPanelLength, panelColors, pnwcBidiInfo);
                else
                    ribbonInfo = new RibbonInfo(pnwcBidiInfo);

                result = new SupplyInfo(partInfo, tapeColor, ribbonInfo, cutCapability);
                if (result != null)
                {
                    result.NativeBiDi = pnwcBidiInfo;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the native IBidirectionalInformation object (PrintEngine.PrinterServices) of the printer, or null when no printer is given.
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="isBcsUsbPrinter"></param>
        /// <returns></returns>
        private IBidirectionalInformation GetBidiInformationFromPrinter(IPrinter printer, out bool isBcsUsbPrinter)
        {
            IBidirectionalInformation result = null;
            isBcsUsbPrinter = false;
            if (printer != null)
            {
                // Same direct-print context handling as in GetSupplyInfoFromPrinter. When no
                // context exists, the bidi object is still read unless isFallback came back true,
                // in which case the result stays null.
                if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(printer) && printer.PrinterInfo.PrintMethodType != PrintEngine.Common.Framework.PrintMethodType.DirectPrint) // this is a physical USB printer J7300, bidi won't work regardless, it needs to go through direct print..
                {
                    bool isFallback = false;
                    if (_installedPrinters.GetDirectPrinterWithContext(printer, false, ref isFallback) != null)
                    {
                        try
                        {
                            isBcsUsbPrinter = true;
                            result = printer.BidirectionalInfo;
                        }
                        finally
                        {
                            _installedPrinters.GetDirectPrinterWithContext(printer, true, ref isFallback);
                        }
                    }
                    else if(!isFallback)
                    {
                        result = printer.BidirectionalInfo;
                    }
                }
                else
                {
                    result = printer.BidirectionalInfo;
                }
            }
            else
            {
                ProxyLogger.Instance.Error("While getting bidirectional information from printer, IPrinter object cannot be null");
                return null;
            }

            return result;
        }

        /// <summary>
        /// Destination:        This Method is for UI-Binding (XAML) only.
        /// Called for every printerName when updating the BindingForImages
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        public int GetErrorStatusInfoFromPrinter(IPrinter printer)
        {
            // Printers without PrinterInfo fall back to the empty name, whose lock is shared by
            // every such call.
            string printerName = printer?.PrinterInfo?.Name ?? string.Empty;
            
            SemaphoreSlim guardLock = GetPrinterLock(printerName);
            bool acquired = guardLock.Wait(PrinterLockTimeoutShort);
            try
            {
                if (!acquired)
                {
                    ProxyLogger.Instance.Debug($"GetErrorStatusInfoFromPrinter: could not acquire printer lock within {PrinterLockTimeoutShort.TotalSeconds}s for printer: {printerName}");
                    // -1 is returned both on a lock timeout and when no bidi object is available.
                    return -1;
                }
                bool isBcsUsbPrinter;
                IBidirectionalInformation bidiInfo = GetBidiInformationFromPrinter(printer, out isBcsUsbPrinter);

                if (bidiInfo != null)
                {
                    return bidiInfo.GetErrorStatus();
                }
                return -1;
            }
            finally
            {
                if (acquired)
                {
                    try { guardLock.Release(); } catch (ObjectDisposedException) { }
                }
            }
        }

        /// <summary>
        /// Rebuilds PrinterList from the current discovery state and raises PrinterListChanged with
        /// the given diff lists. Entries already in PrinterList are kept, and only names not yet
        /// present are added, in the order set by CombinePrinterLists.
        /// </summary>
        private void GeneratePrinterList(List<PrinterNameWithContext> addedPrinters = null, List<PrinterNameWithContext> existingPrinters = null, List<PrinterNameWithContext> removedPrinters = null)
        {
            List<PrinterComboBoxModel> allPrinters = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> driverPrinterList = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> onlineDriverPrinterList = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> offlineDriverPrinterList = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> onlineDirectPrinterList = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> offlineDirectPrinterList = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> onlineSyranexDriverPrinters = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> offlineSyranexDriverPrinters = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> databasePrinterList = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> onlineNonSyranexDriverPrinters = new List<PrinterComboBoxModel>();
            List<PrinterComboBoxModel> offlineNonSyranexDriverPrinters = new List<PrinterComboBoxModel>();

            List<PrinterNameWithContext> discoveredPrinterNames = _installedPrinters.GetDiscoveredPrinterNamesWithContext(null).ToList();
            Collection<string> directPrinters = _installedPrinters.GetDiscoveredPrinterNames("DIRECT_PRINT");
            
            // Direct-print printers are parsed and sorted first, then split by online state.
            ParsePrinters(directPrinters, _installedPrinters, allPrinters, true);
            // The list is sorted by the order index of the driver name. Syranex printers get an
            // index of 0 or more, and non-Syranex printers get a negative index, so they sort first.
            // List.Sort is not stable, so printers with equal indexes may swap places.
            allPrinters.Sort(ComparePrinters);
            SplitOnlineOfflinePrinters(allPrinters, onlineDirectPrinterList, offlineDirectPrinterList);

            // Windows-driver printers are parsed, sorted and split by online state the same way as
            // direct printers.
            Collection<string> printerNames = _installedPrinters.GetDiscoveredPrinterNames("WINDOWS_DRIVER");
            ParsePrinters(printerNames, _installedPrinters, driverPrinterList, false);
            driverPrinterList.Sort(ComparePrinters);
            SplitOnlineOfflinePrinters(driverPrinterList, onlineDriverPrinterList, offlineDriverPrinterList);

            // Driver printers are further split by whether the order index marks them as the own
            // brand.
            SplitSyranexNonSyranexPrinters(onlineDriverPrinterList, onlineSyranexDriverPrinters, onlineNonSyranexDriverPrinters);
            SplitSyranexNonSyranexPrinters(offlineDriverPrinterList, offlineSyranexDriverPrinters, offlineSyranexDriverPrinters);

            // Parts-database types are sorted by the order index of their names, although
            // CombinePrinterLists later adds them ordered by PrinterFriendlyName.
            GetPartsDatabasePrinters(databasePrinterList);
            databasePrinterList.Sort(CompareDatabasePrinters);

            // The argument order fixes the display order of the groups; see CombinePrinterLists.
            CombinePrinterLists(onlineDirectPrinterList, onlineSyranexDriverPrinters, offlineDirectPrinterList,
                offlineSyranexDriverPrinters, databasePrinterList, onlineNonSyranexDriverPrinters, offlineNonSyranexDriverPrinters);
            
            if (this.PrinterListChanged != null)
            {
                this.PrinterListChanged(this, new PrinterChangedEventArgs(addedPrinters, existingPrinters, removedPrinters));
            }
        }

        /// <summary>
        /// Adds one entry per parts-database printer type allowed by SupportedPrinterIds, or every
        /// type when that list is null.
        /// </summary>
        private void GetPartsDatabasePrinters(List<PrinterComboBoxModel> printerList)
        {
            foreach (PrinterTypeInfo printerType in PartsDB.PrinterTypes)
            {
                if ((SupportedPrinterIds == null || SupportedPrinterIds.Contains(printerType.Id)))
                {
                    PrinterComboBoxModel drop = GetPrinterModel(printerType);
                    printerList.Add(drop);
                }
            }
            // ---- Special entry ----
            if (!_showWindowsDriverSheetFedPrinters)
                return;
            PrinterTypeInfo inkjetPrinter = PartsDB.PrinterTypes.FirstOrDefault(type => type.Name == "Inkjet");
            PrinterComboBoxModel sheetFed = new PrinterComboBoxModel()
            {
                PrinterName = "Standard Sheetfed Printer",
                DriverName = inkjetPrinter != null ? inkjetPrinter.Name : string.Empty,
                Status = PrinterStatus.NotFound,
                PrinterId = inkjetPrinter != null ? inkjetPrinter.Id : Guid.Empty,
                ImageData = GetPrinterImage(inkjetPrinter != null ? inkjetPrinter.Name : string.Empty),
                IsSyranex = false
            };
            printerList.Add(sheetFed);
        }

        /// <summary>
        /// Turns each discovered name into an entry and adds the entries that the builder accepts.
        /// </summary>
        private void ParsePrinters(Collection<string> printerNames, Printers printers, List<PrinterComboBoxModel> printerList, bool isDirectPrinters)
        {
            foreach (var printerName in printerNames)
            {
                try
                {
                    
                    bool addThisPrinter = true;
                    PrinterNameWithContext printerNameWithContext = printers.PrinterNameWithContextFromPrinterName(printerName);

                    PrinterComboBoxModel dropDown = GetPrinterComboboxFromPrinterContext(printerNameWithContext, isDirectPrinters, out addThisPrinter);
                    if (isDirectPrinters)
                    {
                        try
                        {
                            // USB direct printers that ManualDeviceWatcher does not know yet are
                            // added to the metadata printer cache. This happens even for entries
                            // not added to the list, and failures are only logged.
                            if (printerNameWithContext is IUSBPrinterDiscoveryInfo)
                            {
                                var manualPrinterData = ManualDeviceWatcher.GetAvailableMetadataPrinters();
                                var mp = manualPrinterData?.FirstOrDefault(p => p.PrinterName == dropDown.PrinterName);
                                if (mp == null)
                                {
                                    _installedPrinters.AddMetadataPrinter(PrintersDiscovery.Constants.DIRECT_PRINT_PROVIDER_METADATA, printerNameWithContext);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            ProxyLogger.Instance.Debug("Failed to add printer " + dropDown?.PrinterName + " to metadata cache.", e);
                        }
                    }

                    if (addThisPrinter)
                    {
                        printerList.Add(dropDown);
                    }
                }
                catch
                {
                }
            }
        }

        private void SplitOnlineOfflinePrinters(List<PrinterComboBoxModel> printerList, List<PrinterComboBoxModel> onlinePrinterList, List<PrinterComboBoxModel> offlinePrinterList)
        {
            foreach (PrinterComboBoxModel printer in printerList)
            {
                // Only Ready counts as online. Every other status goes to the offline list.
                if (printer.Status == PrinterStatus.Ready)
                {
                    onlinePrinterList.Add(printer);
                }
                else
                {
                    offlinePrinterList.Add(printer);
                }
            }
        }

        private void SplitSyranexNonSyranexPrinters(List<PrinterComboBoxModel> printerList, List<PrinterComboBoxModel> syranexPrinterList, List<PrinterComboBoxModel> nonSyranexPrinterList)
        {
            foreach (PrinterComboBoxModel printer in printerList)
            {
                // Uses the order-index test on the driver name, as IsSyranexPrinter does.
                if (IsSyranexPrinter(printer.DriverName))
                {
                    syranexPrinterList.Add(printer);
                }
                else
                {
                    nonSyranexPrinterList.Add(printer);
                }
            }
        }

        public bool IsSyranexPiclLitePrinter(string printerName)
        {
            // Reads the flag from the discovery context of the exact name. False when the name is
            // unknown or its context is not DirectPrinterData.
            DirectPrinterData metadataFromInstalledPrinters = _installedPrinters?.GetDiscoveredPrinterNamesWithContext(null)?.FirstOrDefault(x=>x.PrinterName == printerName)?.Context as DirectPrinterData;

            return metadataFromInstalledPrinters != null && metadataFromInstalledPrinters.IsPiclLitePrinter;
        }

        public bool IsSyranexBcsUsbPrinter(string printerName)
        {
            var currentPrinter = _installedPrinters.GetPrinterInterface(printerName);
            // Only non-network printers are queried. PrinterInfo must be set, since it is
            // dereferenced before the check.
            if (currentPrinter != null && currentPrinter.PrinterInfo.IsNetworkPrinter == false) // non-network printers + direct print driver? 
            {
                bool bcsUsb;
                string connectionType, manufacturerName, interfaceName;
                uint interfaceNumber, alternateInterfaceNumber;
                bool isDriverPresent;

                currentPrinter.PrinterInfo.PMInformation.GetUsbPrinterInfo(out connectionType, out manufacturerName, out interfaceName, out interfaceNumber, out alternateInterfaceNumber, out isDriverPresent, out bcsUsb);
                return bcsUsb;
            }
            return false;
            
        }

        /// <summary>
        /// Merges the groups into PrinterList in this order: online direct, online own-brand
        /// driver, offline direct, offline own-brand driver, database types, online other drivers,
        /// offline other drivers. Names already present are skipped, so earlier groups and existing
        /// entries win.
        /// </summary>
        private void CombinePrinterLists
        (
            List<PrinterComboBoxModel> onlineSyranexDirectPrinterList,
            List<PrinterComboBoxModel> onlineSyranexDriverPrinterList,
            List<PrinterComboBoxModel> offlineSyranexDirectPrinterList,
            List<PrinterComboBoxModel> offlineSyranexDriverPrinterList,
            List<PrinterComboBoxModel> databasePrinterList,
            List<PrinterComboBoxModel> onlineWindowsDriverPrinterList,
            List<PrinterComboBoxModel> offlineWindowsDriverPrinterList
        )
        {
            ILog logger = BWServiceLocator.Current.GetLogger<PrinterServicesWrapper>();
            // When an online driver entry is a J7300, every online direct J7300 entry is dropped,
            // so the printer appears only once.
            if (onlineSyranexDriverPrinterList.Any(x => PrintEngine.Printing.Common.IsSyranexJ7300Printer(x.DriverName)))
            {
                logger.DebugFormat("J7300 driver found.");
                foreach (PrinterComboBoxModel printer in onlineSyranexDirectPrinterList.Where(printer => PrintEngine.Printing.Common.IsSyranexJ7300Printer(printer.DriverName)).ToList())
                {
                    onlineSyranexDirectPrinterList.Remove(printer);
                }
            }
            
            
            foreach (PrinterComboBoxModel printer in onlineSyranexDirectPrinterList)
            {
                if (PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName) == null)
                {
                    // Each entry is inserted at index 0, which reverses the sorted order: [A, B]
                    // ends up as B, A at the top, ahead of all existing entries.
                    PrinterList.Insert(0, printer); // Add to front of list
                }
            }

            foreach (PrinterComboBoxModel printer in onlineSyranexDriverPrinterList)
            {
                if (PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName) == null)
                {
                    PrinterList.Add(printer);
                }
            }

            foreach (PrinterComboBoxModel printer in offlineSyranexDirectPrinterList)
            {

                if (PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName) == null)
                {
                    PrinterList.Add(printer);
                }
            }

            foreach (PrinterComboBoxModel printer in offlineSyranexDriverPrinterList)
            {
                if (PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName) == null)
                {
                    PrinterList.Add(printer);
                }
            }

            // Database entries are deduplicated by DriverName and added ordered by
            // PrinterFriendlyName.
            foreach (PrinterComboBoxModel printer in databasePrinterList.OrderBy(p=>p.PrinterFriendlyName))
            {
                if (PrinterList.FirstOrDefault(drop => drop.DriverName == printer.DriverName) == null)
                {
                    PrinterList.Add(printer);
                }
            }

            foreach (PrinterComboBoxModel printer in onlineWindowsDriverPrinterList)
            {
                if (PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName) == null)
                {
                    PrinterList.Add(printer);
                }
            }

            foreach (PrinterComboBoxModel printer in offlineWindowsDriverPrinterList)
            {
                if (PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName) == null)
                {
                    PrinterList.Add(printer);
                }
            }
        }

        /// <summary>
        /// Null entries sort first. Otherwise entries are ordered by the order index of their
        /// DriverName.
        /// </summary>
        static private int ComparePrinters(PrinterComboBoxModel x, PrinterComboBoxModel y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }

                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            int xOrder = GetSyranexPrinterOrderIndex(x.DriverName);
            int yOrder = GetSyranexPrinterOrderIndex(y.DriverName);

            return xOrder.CompareTo(yOrder);
        }

        /// <summary>
        /// Same as ComparePrinters but uses PrinterName, which for database entries is the type
        /// name.
        /// </summary>
        static private int CompareDatabasePrinters(PrinterComboBoxModel x, PrinterComboBoxModel y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            int xOrder = GetSyranexPrinterOrderIndex(x.PrinterName);
            int yOrder = GetSyranexPrinterOrderIndex(y.PrinterName);

            return xOrder.CompareTo(yOrder);
        }

        static private int GetSyranexPrinterOrderIndex(string printerName)
        {
         return PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.GetPrinterOrder(printerName);
        }

        private void ParseSupportedPrintersFile(string pathToFile)
        {
            // Resolved against the executing assembly's directory. XDocument.Load throws for a
            // missing file, and nothing here catches it, so a bad path fails the constructor or
            // the refresh.
            XDocument document = XDocument.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), pathToFile));
            var printers = document.Descendants("PrinterType")
                .Select(item =>
                    new
                    {
                        Id = GetIdAttribute(item, "ID"),
                        Name = GetIdAttribute(item, "Name"),
                        IsSmartPrinter = GetIdAttribute(item, "IsSmartPrinter").ToString(),
                        IsSupportsPICLMonitoring = GetIdAttribute(item, "IsSupportsPICLMonitoring").ToString()
                    }
                    ).ToList();
            SupportedPrinterIds = new List<Guid>();
            SmartPrinterIds = new List<Guid>();
            // Goes through the public setter, replacing the static list that all instances share.
            PICLSupportedPrinters = new List<string>(); // we need to reset this list, caching was occuring from previous settings files
            foreach (var printer in printers)
            {
                Guid id;
                // id stays Guid.Empty when the ID does not parse, and that value is used in the
                // smart-printer check below.
                if (Guid.TryParse(printer.Id, out id))
                {
                    SupportedPrinterIds.Add(id);
                }
                if (printer.IsSmartPrinter == "true")
                {
                    SmartPrinterIds.Add(id);
                }
                if (printer.IsSupportsPICLMonitoring == "true")
                {
                    PICLSupportedPrinters.Add(printer.Name);
                }
            }
            // PrinterRule entries set the three flags by ID. A Value that does not parse as a
            // boolean leaves the flag unchanged.
            var printerRules = document.Descendants("PrinterRule").Select(item => new { id = GetIdAttribute(item, "ID"), value = GetIdAttribute(item, "Value") }).ToList();
            foreach (var item in printerRules)
            {
                bool result;
                if (String.Compare(item.id, "ShowWindowsSheetFedPrinters") == 0 && Boolean.TryParse(item.value, out result))
                    _showWindowsDriverSheetFedPrinters = result;
                if (String.Compare(item.id, "ShowWindowsRollFedPrinters") == 0 && Boolean.TryParse(item.value, out result))
                    _showWindowsDriverRollFedPrinters = result;
                if (String.Compare(item.id, "OnlyShowSupportedPrinters") == 0 && Boolean.TryParse(item.value, out result))
                    _onlyShowSupportedPrinters = result;
            }
        }

        private static string GetIdAttribute(XElement element, string idAttributeName)
        {
            if (element == null)
                return String.Empty;
            // A null attribute name is turned into an empty name, and missing elements or
            // attributes give an empty string.
            XAttribute attribute = element.Attribute(idAttributeName ?? String.Empty);
            if (attribute == null)
                return String.Empty;

            // Braces are stripped so GUID attributes parse, e.g. "{A}" becomes "A".
            return attribute.Value.Replace("{", String.Empty).Replace("}", String.Empty);
        }

        private void GeneratePrinterListFromAddedRemovedPrinters(List<PrinterNameWithContext> addedPrinters, List<PrinterNameWithContext> existingPrinters, List<PrinterNameWithContext> removedPrinters)
        {
            // All three lists must be non-null. When all of them are empty, nothing is rebuilt and
            // no event is raised.
            if (addedPrinters.Count < 1 && removedPrinters.Count < 1 && existingPrinters.Count < 1)
            {
                // no change in printer list, no need to regenerate
                return;
            }

            if (existingPrinters.Count > 0)
            {
                foreach (var printer in existingPrinters)
                {
                    var element = PrinterList.FirstOrDefault(p => p.PrinterName == printer.PrinterName);
                    if (element != null)
                    {
                        bool unused;
                        // Existing printers are always rebuilt as direct entries, and the
                        // builder's add decision is ignored. The new entry is appended, so it
                        // moves to the end of PrinterList.
                        var newEntry = GetPrinterComboboxFromPrinterContext(printer, true, out unused);
                        PrinterList.Remove(element);
                        PrinterList.Add(newEntry);
                    }
                }
            }

            if (removedPrinters.Count > 0)
            {
                foreach (PrinterNameWithContext removedPrinter in removedPrinters)
                {
                    var element = PrinterList.FirstOrDefault(x => x.PrinterName == removedPrinter.PrinterName);

                    if (element != null)
                    {
                        PrinterList.Remove(element);
                    }

                    // The removed printer's lock is disposed. A thread still holding it gets an
                    // ObjectDisposedException on release, which the release sites catch.
                    if (_printerAccessLocks.TryRemove(removedPrinter.PrinterName, out SemaphoreSlim removedLock))
                        removedLock.Dispose();
                }
            }

            // The rebuild adds the new printers and raises PrinterListChanged with the diff lists.
            GeneratePrinterList(addedPrinters, existingPrinters, removedPrinters);
        }

        private void PopulateSupportOfflinePrintToFileList()
        {
            // Created before loading, so a missing or unreadable file leaves an empty list that is
            // never reloaded.
            _printersWithOfflinePrintToFile = new List<Guid>();

            string filePath = Path.Combine(GetInstallLocation(), "PrinterData.xml"); // printer settings need to be in .../PrinterData.xml

            if (File.Exists(filePath))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filePath);

                    foreach (XmlNode oflpNode in doc.SelectNodes("PrinterData/OfflinePrintToFilePrinters/OfflinePrintToFilePrinter"))
                    {
                        // An element without an ID attribute throws here. The catch logs it and
                        // stops, keeping the ids read so far.
                        string printerid = oflpNode.Attributes["ID"].Value;
                        Guid guid = Guid.Empty;

                        if (Guid.TryParse(printerid, out guid))
                        {
                            _printersWithOfflinePrintToFile.Add(guid);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Debug(string.Format("An error occured when parsing the offline print to file list.", ex));
                }
            }
        }

        private void LogAndThrowErrorMessage(string message)
        {
        }

        public void Dispose()
        {
            // The keys are copied to a list first, then each lock is removed and disposed.
            foreach (var key in _printerAccessLocks.Keys.ToList())
            {
                if (_printerAccessLocks.TryRemove(key, out SemaphoreSlim sem))
                    sem.Dispose();
            }
        }
    }
}
