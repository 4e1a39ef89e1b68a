/*
 * Keeps a table of printers found by pluggable discovery methods and builds printer objects and
 * monitoring sessions for them on demand. Construction reads PrinterData.xml from the install
 * location, optionally filtered by PrinterProviders.xml. From it, driver names are mapped to
 * printer types and method names to discovery types, and each discovery is then instantiated.
 * RefreshInstalledPrinters or FreshenInstalledPrinters fill a per-method table keyed by printer
 * name and context, with every printer slot starting null. GetPrinterInterface and
 * GetDirectPrinterWithContext fill those slots later, and the monitoring calls read the same table
 * to pick a USB or network route, so discovery must run before any lookup by name succeeds.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace PrintEngine.PrinterServices
{
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using ME.MonitoringEngineShared;
    using MonitoringEngineShared;
    using PrintEngine.Common.Framework;
    using PrintEngine.Common.Framework.DiscoveryAndCommunication;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.Logging;

    // Disabling SonarQube rule: Classes should not be coupled to too many other classes (Single Responsibility Principle).
    // This class has been identified as an exception and cannot be simply refactored to make SonarQube happy, so we are silencing this warning.
    ////NOSONAR
    public class Printers
    {
        /// <summary>
        /// Driver name that selects the special monitoring routes. It is matched exactly in the
        /// print-utility set and by substring in the J7300 paths, so any driver or printer name
        /// containing it counts there.
        /// </summary>
        private const string J7300DriverName = "J7300";
        /// <summary>
        /// Driver names whose printers count as print-utility printers. Membership uses exact,
        /// case-sensitive HashSet lookup.
        /// </summary>
        private static HashSet<string> _syranexPrintUtilityDriverNames = new HashSet<string> { J7300DriverName };

        /// <summary>
        /// Maps a driver name, as written in PrinterData.xml, to the IPrinter type to instantiate.
        /// Lookups upper-case the requested name first, so only keys stored in upper case can
        /// match.
        /// </summary>
        private readonly Dictionary<string, Type> _printerProviders = new Dictionary<string, Type>();
        /// <summary>
        /// Maps a discovery method name to its discovery type, loaded from the discoveryMethods
        /// section of PrinterData.xml. The keys are the names used elsewhere, such as DIRECT_PRINT
        /// and WINDOWS_DRIVER.
        /// </summary>
        private readonly Dictionary<string, Type> _printMethodDiscoveryProviders = new Dictionary<string, Type>();

        /// <summary>
        /// Holds one live discovery instance per registered method name, created by
        /// AddPrintMethodDiscovery. The same key names the matching bucket in
        /// _discoveredPrinterInfo.
        /// </summary>
        private Dictionary<string, IPrintMethodDiscovery> _printMethodDiscoveries = new Dictionary<string, IPrintMethodDiscovery>();
        /// <summary>
        /// Maps a discovery method name to a table of discovered printers. Each value is the
        /// IPrinter built for that printer, or null until GetPrinterInterface or
        /// GetDirectPrinterWithContext creates one. A bucket with no printers is removed rather
        /// than kept empty, so Count == 0 means nothing has been discovered.
        /// </summary>
        private Dictionary<string, Dictionary<PrinterNameWithContext, IPrinter>> _discoveredPrinterInfo
            = new Dictionary<string, Dictionary<PrinterNameWithContext, IPrinter>>();
        /// <summary>
        /// Static and shared by every instance. Each constructor call adds the J7300 name again,
        /// which the set ignores as a duplicate, and DetermineIfPrinterIsSyranexPrintUtilityPrinter
        /// adds matching printer names.
        /// </summary>
        public static HashSet<string> SyranexPrintUtilityPrinterNames = new HashSet<string>();

        /// <summary>
        /// Parts database handed to SyranexPrinterInformation when a printer object is built. It
        /// stays null unless PartsDB is set first.
        /// </summary>
        private PartsDatabase _partsDatabase = null;
        #region Constructors

        /// <summary>
        /// Both loaders read XML from GetInstallLocation(), so InstallLocation must be set before
        /// construction to take effect. A missing PrinterData.xml makes XmlDocument.Load throw out
        /// of the constructor.
        /// </summary>
        public Printers()
        {
            this.InitPrinterProviders();
            this.InitPrintMethodDiscoveryProviders();

            SyranexPrintUtilityPrinterNames.Add(J7300DriverName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Overrides the folder that holds PrinterProviders.xml and PrinterData.xml. When it is
        /// null or empty, the entry assembly's folder is used.
        /// </summary>
        public static string InstallLocation { get; set; }

        public PartsDatabase PartsDB
        {
            get
            {
                return _partsDatabase;
            }

            set
            {
                _partsDatabase = value;
            }
        }

        /// <summary>
        /// Printer names from the WINDOWS_DRIVER bucket only; the result is empty when that method
        /// found nothing.
        /// </summary>
        [Obsolete("The preferred method is GetDiscoveredPrinterNames()")]
        public Collection<string> InstalledPrinterNames => this.GetDiscoveredPrinterNames("WINDOWS_DRIVER");

        [Obsolete("The preferred method is GetDiscoveredPrinterNames()")]
        public Collection<string> InstalledDirectPrinterNames => this.GetDiscoveredPrinterNames("DIRECT_PRINT");

        /// <summary>
        /// Driver names that have a registered printer type, read live from the provider map.
        /// </summary>
        public IEnumerable<string> InstalledPrinterProviderNames => this._printerProviders.Keys;

        #endregion

        #region Methods

        /// <summary>
        /// These four static members only forward to DiscoveryServiceMethodManager and touch no
        /// instance state.
        /// </summary>
        public static bool StartPrinterDiscoveryServices(Dictionary<string, string> applicationArgumentOverrides = null)
        {
            return DiscoveryServiceMethodManager.StartPrinterDiscoveryServices(applicationArgumentOverrides);
        }

        public static void StartGettingPrinterEnumerationHints(Action<string, string> printerEnumerationHintsDelegate)
        {
            DiscoveryServiceMethodManager.StartGettingPrinterEnumerationHints(printerEnumerationHintsDelegate);
        }

        public static void StopGettingPrinterEnumerationHints(Action<string, string> printerEnumerationHintsDelegate)
        {
            DiscoveryServiceMethodManager.StopGettingEnumerationHints(printerEnumerationHintsDelegate);
        }

        public static void StopPrinterDiscoveryServices()
        {
            DiscoveryServiceMethodManager.StopPrinterDiscoveryServices();
        }

        /// <summary>
        /// Creates the discovery instance for a registered method name once. Unknown names and
        /// names already instantiated are ignored. A type that does not implement
        /// IPrintMethodDiscovery is silently dropped, because the as-cast yields null.
        /// </summary>
        public void AddPrintMethodDiscovery(string keyName)
        {
            if (this._printMethodDiscoveryProviders.ContainsKey(keyName))
            {
                if (!this._printMethodDiscoveries.ContainsKey(keyName))
                {
                    Type printMethodDiscoveryType = this._printMethodDiscoveryProviders[keyName];
                    IPrintMethodDiscovery pmd = Activator.CreateInstance(printMethodDiscoveryType) as IPrintMethodDiscovery;
                    if (pmd != null)
                        this._printMethodDiscoveries.Add(keyName, pmd);
                }
            }
        }

        /// <summary>
        /// Returns null when no discovery was instantiated for the name, which callers treat as the
        /// method being unavailable.
        /// </summary>
        public IPrintMethodDiscovery GetPrintMethodDiscovery(string keyName)
        {
            IPrintMethodDiscovery foundPrintMethodDiscovery = null;
            if (this._printMethodDiscoveries.ContainsKey(keyName))
                this._printMethodDiscoveries.TryGetValue(keyName, out foundPrintMethodDiscovery);

            return foundPrintMethodDiscovery;
        }

        /// <summary>
        /// Projects the name-and-context entries down to bare names. Names from different methods
        /// are not merged, so a printer found by two methods appears twice.
        /// </summary>
        public Collection<string> GetDiscoveredPrinterNames(string keyName = null)
        {
            return new Collection<string>(
                                          GetDiscoveredPrinterNamesWithContext(keyName)
                                            .Select((item) => item.PrinterName)
                                            .ToList());
        }

        /// <summary>
        /// A null key gathers every bucket in dictionary enumeration order, and an unknown key
        /// yields an empty collection rather than null. The keys are added to a new collection, so
        /// later table changes do not alter the returned one.
        /// </summary>
        public Collection<PrinterNameWithContext> GetDiscoveredPrinterNamesWithContext(string keyName = null)
        {
            // Get all the printers for a specified print method
            Collection<PrinterNameWithContext> printers = new Collection<PrinterNameWithContext>();
            if (keyName == null)
            {
                foreach (KeyValuePair<string, Dictionary<PrinterNameWithContext, IPrinter>> pair in this._discoveredPrinterInfo)
                {
                    printers.AddRange(pair.Value.Keys);
                }
            }
            else
            {
                if (this._discoveredPrinterInfo.ContainsKey(keyName))
                {
                    printers.AddRange(this._discoveredPrinterInfo[keyName].Keys);
                }
            }

            return printers;
        }

        /// <summary>
        /// Builds a search key from the bare name and returns the first stored key equal to it,
        /// scanning buckets in enumeration order. When a bucket has no match, FirstOrDefault yields
        /// a default pair whose Key is null, so the scan moves on and ends with null.
        /// </summary>
        public PrinterNameWithContext PrinterNameWithContextFromPrinterName(string printerName)
        {
            var desiredPrinterNameContext = PrinterNameWithContext.CreatePrinterNameWithContextForSearch(printerName);

            foreach (var pair in this._discoveredPrinterInfo)
            {
                var foundMatch = pair.Value.FirstOrDefault((item) =>
                                                           {
                                                               return item.Key == desiredPrinterNameContext;
                                                           });
                if (foundMatch.Key != null)
                    return foundMatch.Key;
            }

            return null;
        }

        /// <summary>
        /// Incrementally updates only the DIRECT_PRINT bucket; any other system name throws. The
        /// discovery receives a snapshot of the names currently held and reports, through the out
        /// lists, which are unchanged, new or gone. This method then applies those lists to the
        /// bucket. When no DIRECT_PRINT discovery exists, the three out lists come back empty.
        /// </summary>
        public void FreshenInstalledPrinters(
                                             string discoverySystemName,
                                             string discoveryProviderName,
                                             Dictionary<string, object> options,
                                             out List<PrinterNameWithContext> existing,
                                             out List<PrinterNameWithContext> added,
                                             out List<PrinterNameWithContext> removed)
        {
            // Assigned up front so every out parameter is set even on the early return below.
            existing = new List<PrinterNameWithContext>();
            added = new List<PrinterNameWithContext>();
            removed = new List<PrinterNameWithContext>();

            if (discoverySystemName != "DIRECT_PRINT")
            {
                throw new InvalidOperationException("not supported");
            }

            var directPrintMethod = this.GetPrintMethodDiscovery("DIRECT_PRINT");
            if (directPrintMethod == null)
            {
                return;
            }

            // The bucket is created with the same comparer GetDiscoveredPrintersInfo uses, so
            // lookups by search key behave alike in both paths.
            if (!this._discoveredPrinterInfo.ContainsKey("DIRECT_PRINT"))
            {
                this._discoveredPrinterInfo["DIRECT_PRINT"] = new Dictionary<PrinterNameWithContext, IPrinter>(
                                                                                                                         new PrinterNameWithContextComparer());
            }

            var installed = this._discoveredPrinterInfo["DIRECT_PRINT"];

            // Snapshot of the keys as they stand before the update. The out lists filled by the
            // discovery replace the empty ones assigned above.
            var existingNames = new List<PrinterNameWithContext>(this.GetDiscoveredPrinterNamesWithContext("DIRECT_PRINT"));

            directPrintMethod.FreshenInstalledPrinters(
                                                       discoveryProviderName,
                                                       options,
                                                       existingNames,
                                                       out existing,
                                                       out added,
                                                       out removed);
            // The ContainsKey guard makes a removal reported for a printer that is not stored a
            // no-op.
            foreach (PrinterNameWithContext removal in removed)
            {
                if (installed.ContainsKey(removal))
                {
                    installed.Remove(removal);
                }
            }

            // An added printer already present is removed first, because the Dictionary indexer
            // keeps the original key object when the key exists. Removing it lets the newly
            // reported key, with its fresh context, replace the old one. The value is reset to
            // null, so any cached IPrinter is rebuilt on the next request.
            foreach (PrinterNameWithContext pnc in added)
            {
                if (installed.ContainsKey(pnc))
                {
                    installed.Remove(pnc);
                }

                installed[pnc] = null;
            }

            // Drops the bucket when the update left it empty, keeping the rule that empty buckets
            // are absent.
            if (this._discoveredPrinterInfo.ContainsKey("DIRECT_PRINT"))
            {
                if (this._discoveredPrinterInfo["DIRECT_PRINT"].Count == 0)
                {
                    this._discoveredPrinterInfo.Remove("DIRECT_PRINT");
                }
            }
        }

        /// <summary>
        /// Passes the printer straight to the DIRECT_PRINT discovery and does nothing when that
        /// discovery is missing. This class's own table is not updated here.
        /// </summary>
        public void AddMetadataPrinter(
                                       string discoveryProviderName,
                                       PrinterNameWithContext printerToAdd)
        {
            var directPrintMethod = this.GetPrintMethodDiscovery("DIRECT_PRINT");
            if (directPrintMethod == null)
            {
                return;
            }

            directPrintMethod.AddMetadataPrinter(
                                                 discoveryProviderName,
                                                 printerToAdd);
        }

        /// <summary>
        /// Rebuilds every bucket from scratch through DiscoverPrinters, which discards all cached
        /// IPrinter objects.
        /// </summary>
        [System.Security.SecurityCritical]
        public void RefreshInstalledPrinters(Dictionary<string, object> options, PrinterConnections printerConnections = PrinterConnections.ANY,
                                             RefreshInstalledPrintersMode refreshMode = RefreshInstalledPrintersMode.ALL)
        {
            this.DiscoverPrinters(printerConnections, options, refreshMode);
        }

        /// <summary>
        /// Refreshes first when asked or when nothing has been discovered yet, then answers from
        /// the table. If the refresh also finds nothing, the result stays null.
        /// </summary>
        [System.Security.SecurityCritical]
        public string GetPrintDriverName(
            string printerName,
            Dictionary<string, object> options,
            PrinterConnections printerConnections = PrinterConnections.ANY,
            bool refreshPrintQueue = false)
        {
            if (refreshPrintQueue || this._discoveredPrinterInfo.Count == 0)
                this.RefreshInstalledPrinters(options, printerConnections);

            return this.GetPrintDriverName(printerName);
        }

        /// <summary>
        /// Scans all buckets linearly and returns the DriverName of the first entry whose name
        /// matches exactly, or null when the name is unknown. No refresh happens here.
        /// </summary>
        public string GetPrintDriverName(string printerName)
        {
            string printDriverName = null;
            var printerInfos = this.GetDiscoveredPrinterNamesWithContext();

            if (printerInfos == null)
            {
                return printDriverName;
            }

            foreach (var pnc in printerInfos)
            {
                if (pnc.PrinterName == printerName)
                {
                    return pnc.DriverName;
                }
            }

            return printDriverName;
        }

        /// <summary>
        /// Returns the cached printer object for a discovered name, or builds and caches one. A
        /// name missing from every bucket is logged at debug level and returns null. A name that is
        /// found but gets no printer information from its discovery throws
        /// InvalidOperationException.
        /// </summary>
        [System.Security.SecurityCritical]
        public IPrinter GetPrinterInterface(string printerName)
        {
            IPrinter printer;

            try
            {
                // The lookup returns true for a discovered printer whose slot is still null, so
                // only undiscovered names throw here and reach the catch.
                if (!this.GetIPrinterFromDiscoveredPrinterInfo(printerName, out printer))
                    throw new InvalidOperationException(string.Format("Printer \"{0}\" is not connected or does not exist!", printerName));
            }
            catch(Exception ex)
            {
                ProxyLogger.Instance.Debug(ex);
                return null;
            }
            
            if (printer != null)
            {
                // Return existing IPrinter
                return printer;
            }

            // Uses the discovery method that owns the bucket containing the name, so a printer is
            // built by the same method that found it.
            IPrintMethodDiscovery printMethodDiscovery = this.GetPrintMethodDiscoveryFromPrinterName(printerName);
            PrinterInformation printerInfo;

            try
            {
                // An empty serial is passed here, unlike GetDirectPrinterWithContext, which
                // supplies the serial recorded at discovery.
                printerInfo = printMethodDiscovery.CreatePrinterInformation(
                                                                            printerName,
                                                                            "");
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug(ex);
                return null;
            }

            IPrintMethodInteraction printMethodInfo = printMethodDiscovery.CreateIPrintMethodInteraction();
            SyranexPrinterInformation syranexInfo = new SyranexPrinterInformation();

            // The driver name picks both the Syranex data and the concrete printer class, and an
            // unregistered driver yields a GenericPrinter. The object is stored back in the table,
            // so later calls return this same instance until a refresh or freshen clears the slot.
            if (printerInfo != null)
            {
                // Load Syranex data and create driver specific printer object
                syranexInfo.LoadSyranexInformation(printerInfo.DriverName, this._partsDatabase);
                printer = this.GetPrinterFromDriverName(printerInfo.DriverName);
                printer.Name = printerName;
                printer.PrinterInfo = printerInfo;
                printer.IPrintMethodInteraction = printMethodInfo;
                printer.SyranexPrinterInfo = syranexInfo;
                this.SetIPrinterInDiscoveredPrinterInfo(
                                                        printerName,
                                                        printer);

                return printer;
            }

            throw new InvalidOperationException(string.Format("Printer \"{0}\" error loading printer information.", printerName));
        }

        /// <summary>
        /// Rebuilds the printer information of an existing local printer through the WINDOWS_DRIVER
        /// or DIRECT_PRINT discovery, reusing the serial number recorded at discovery. It returns
        /// null for network printers, for inputs without a driver name, when the discovery is
        /// missing or throws, and when no interaction object can be made. isDisconnected is cleared
        /// on entry and set only when the discovery answers with information that has no driver
        /// name.
        /// </summary>
        public IPrinter GetDirectPrinterWithContext(IPrinter printer, bool windowsContext, ref bool isDisconnected)
        {
            isDisconnected = false;

            if (printer == null || printer.PrinterInfo == null || string.IsNullOrWhiteSpace(printer.PrinterInfo.DriverName))
            {
                return null;
            }

            if (printer.PrinterInfo.IsNetworkPrinter)
            {
                return null;
            }

            string printerName = printer.PrinterInfo.Name;
            IPrintMethodDiscovery printMethodDiscovery = null;
            if (windowsContext)
            {
                printMethodDiscovery = this.GetPrintMethodDiscovery("WINDOWS_DRIVER");
            }
            else
            {
                printMethodDiscovery = this.GetPrintMethodDiscovery("DIRECT_PRINT");
            }

            if (printMethodDiscovery != null)
            {
                var serialNumber = this.GetPrinterSerialFromDiscoveredPrinterInfo(printerName);
                PrinterInformation printerInfo = null;
                try
                {
                    printerInfo = printMethodDiscovery.CreatePrinterInformation(printerName, serialNumber);
                }
                catch(Exception ex)
                {
                    ProxyLogger.Instance.Debug(ex);
                    return null;
                }

                // A blank driver name in the fresh information is read as the device being gone.
                // This is reported apart from the plain null returned for other failures.
                if (printerInfo != null && string.IsNullOrWhiteSpace(printerInfo.DriverName))
                {
                    isDisconnected = true;
                    return null;
                }

                // PrinterInfo is replaced before the interaction is created, so the passed printer
                // is changed even when null is returned below.
                if (printerInfo != null)
                {
                    printer.PrinterInfo = printerInfo;
                    IPrintMethodInteraction printMethodInteraction = printMethodDiscovery.CreateIPrintMethodInteraction();
                    if (printMethodInteraction != null)
                    {
                        printer.IPrintMethodInteraction = printMethodInteraction;
                        // A non-null serial makes SetIPrinterInDiscoveredPrinterInfo search only
                        // DIRECT_PRINT. There it prefers a USB J7300 entry with the same serial
                        // over a match by name.
                        this.SetIPrinterInDiscoveredPrinterInfo(
                                                                printerName,
                                                                printer,
                                                                serialNumber);
                        return printer;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the printer based on the passed driver name.
        /// </summary>
        /// <param name="driverName">Name of the driver.</param>
        /// <returns>IPrinter.</returns>
        public IPrinter GetPrinterFromDriverName(string driverName)
        {
            IPrinter printer = null;
            // Upper-cases the name before lookup, so j7300 and J7300 find the same provider key. A
            // null name throws NullReferenceException here.
            string driver = driverName.ToUpperInvariant();

            // detect driver printer is specifically setup for
            // based on driver print data
            if (this._printerProviders.ContainsKey(driver))
            {
                Type printerType = this._printerProviders[driver];
                printer = Activator.CreateInstance(printerType) as IPrinter;
            }
            else
            {
                // Drivers without a registered type fall back to the generic printer rather than
                // returning null.
                printer = new GenericPrinter();
            }

            return printer;
        }

        /// <summary>
        /// Type-only counterpart of GetPrinterFromDriverName, with the same upper-casing and the
        /// same fallback. Null or empty input throws ArgumentNullException up front.
        /// </summary>
        public Type GetPrinterTypeFromDriverName(string driverName)
        {
            if (string.IsNullOrEmpty(driverName)) throw new ArgumentNullException(nameof(driverName));

            Type printerType = null;
            string driver = driverName.ToUpperInvariant();

            // detect driver printer is specifically setup for
            // based on driver print data
            if (this._printerProviders.ContainsKey(driver))
            {
                printerType = this._printerProviders[driver];
            }
            else
            {
                printerType = typeof(GenericPrinter);
            }

            return printerType;
        }

        /// <summary>
        /// A printer can be monitored if it is a print-utility printer in any bucket. Otherwise its
        /// DIRECT_PRINT entry must be network or USB discovery info whose PiclSupportType is
        /// anything but NONE. A name found only under WINDOWS_DRIVER that is not a print-utility
        /// printer returns false.
        /// </summary>
        public bool CanThisPrinterBeMonitored(string printerName)
        {
            if (DetermineIfPrinterIsSyranexPrintUtilityPrinter(printerName))
                return true;

            bool haveDirectPrinters = _discoveredPrinterInfo.TryGetValue("DIRECT_PRINT", out var directPrinters);
            PrinterNameWithContext directPrinterKey = null;
            if (haveDirectPrinters)
            {
                // Only the first DIRECT_PRINT key with this exact name is checked. When there is
                // none, the default pair from FirstOrDefault gives a null key.
                directPrinterKey = directPrinters.FirstOrDefault((dp) => dp.Key.PrinterName == printerName).Key;
            }

            if (haveDirectPrinters && directPrinterKey != null)
            {
                if (directPrinterKey.PrinterName == printerName)
                {
                    // Network info is tested before USB, so a key implementing both is judged by
                    // its network PiclSupportType.
                    if (directPrinterKey is INetworkPrinterDiscoveryInfo net)
                    {
                        return net.PiclSupportType != PiclSupportType.NONE;
                    }
                    if (directPrinterKey is IUSBPrinterDiscoveryInfo usb)
                    {
                        return usb.PiclSupportType != PiclSupportType.NONE;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// An install is needed only on Windows 7, only for a printer that can be monitored and has
        /// a known driver name, and only when the WinUSB driver is not reported installed for that
        /// folder and driver name.
        /// </summary>
        public bool DoesThisPrinterNeedMonitoringDriverInstalled(string printerName, string unpackedWinUsbDriverFolder)
        {
            if ( ! MonitoringEngineServiceWinUsbInstaller.IsThisWindows7())
            {
                return false;
            }

            if ( ! CanThisPrinterBeMonitored(printerName))
            {
                return false;
            }

            string printerDriverName = GetPrintDriverName(printerName);
            if (String.IsNullOrWhiteSpace(printerDriverName))
            {
                return false;
            }

            bool isInstalled =
                MonitoringEngineServiceWinUsbInstaller.IsWinUsbDriverInstalled(
                    unpackedWinUsbDriverFolder, printerDriverName);

            return !isInstalled;
        }

        /// <summary>
        /// Returns 0 without running anything when no install is needed or the driver name is
        /// unknown. Otherwise it returns whatever the installer reports, which may be null.
        /// </summary>
        public int? RunMonitoringEngineDriverInstaller(string printerName,
                                                       string windowsSevenInstallerFolder,
                                                       string unpackedWinUsbDriverFolder
                                                      )
        {
            if ( ! DoesThisPrinterNeedMonitoringDriverInstalled(printerName, unpackedWinUsbDriverFolder))
            {
                return 0;
            }

            // The driver name is looked up again because the check above does not hand it back.
            string printerDriverName = GetPrintDriverName(printerName);
            if (String.IsNullOrWhiteSpace(printerDriverName))
            {
                return 0;
            }

            int? returnValue = 
                MonitoringEngineServiceWinUsbInstaller.RunInstaller(
                windowsSevenInstallerFolder,
                unpackedWinUsbDriverFolder,
                printerDriverName);

            return returnValue;
        }

        /// <summary>
        /// Requires a DIRECT_PRINT bucket even for the Windows-driver J7300 route, because its USB
        /// fallback matches against direct printers. Otherwise the first direct printer matching
        /// the name is monitored through its network or USB discovery info. Returns null when
        /// nothing matches or the chosen route refuses.
        /// </summary>
        public MonitoringEngineServiceSession StartMonitoringThisPrinter(string printerName, MonitoringEngineServiceClientConnection monitoringEngineServiceConnection)
        {
            bool haveDirectPrinters = _discoveredPrinterInfo.TryGetValue("DIRECT_PRINT", out Dictionary<PrinterNameWithContext, IPrinter> directPrinters);
            bool haveWindowsPrinters = _discoveredPrinterInfo.TryGetValue("WINDOWS_DRIVER", out var windowsPrinters);
            PrinterNameWithContext windowsPrinterKey = null;
            if (!haveDirectPrinters)
            {
                return null;
            }
            if (directPrinters == null)
            {
                return null;
            }
            
            if (haveWindowsPrinters)
            {
                // First WINDOWS_DRIVER entry with the exact name, or null.
                windowsPrinterKey = windowsPrinters.FirstOrDefault((dp) => dp.Key.PrinterName == printerName).Key;
            }

            // Windows driver printers of the J7300 are monitored by IP address or serial number
            if (haveWindowsPrinters && windowsPrinterKey != null && windowsPrinterKey.DriverName.Contains(J7300DriverName))
            {
                // A resolvable host from the driver printer's location takes precedence. Without
                // one, the printer is paired with a direct USB printer by serial number.
                string ipAddress = this.GetIpAddressFromDriverPrinterInfo(printerName);
                if (ipAddress != null && !string.IsNullOrWhiteSpace(ipAddress))
                {
                    // By IP Address
                    return this.StartMonitoringJ7300NetworkPrinter(printerName, ipAddress, monitoringEngineServiceConnection);
                }
                else
                {
                    // By Serial Number
                    return this.StartMonitoringJ7300USBPrinter(printerName, windowsPrinters, directPrinters, monitoringEngineServiceConnection);
                }
            }

            // Besides an exact name match, a request for the bare name J7300 accepts the first
            // direct printer whose name contains it. Entries that are neither network nor USB info
            // are skipped and the scan continues. The first network or USB match returns, even if
            // that route yields null.
            foreach (var keyValuePair in directPrinters)
            {
                if (keyValuePair.Key.PrinterName == printerName || (keyValuePair.Key.PrinterName.Contains(J7300DriverName) && printerName == J7300DriverName))
                {
                    PrinterNameWithContext discoveryInfo = keyValuePair.Key;
                    switch (discoveryInfo)
                    {
                        case INetworkPrinterDiscoveryInfo networkPrinterDiscoveryInfoInterface:
                            return StartMonitoringNetworkPrinter(printerName, networkPrinterDiscoveryInfoInterface, monitoringEngineServiceConnection);

                        case IUSBPrinterDiscoveryInfo usbPrinterDiscoveryInfoInterface:
                            return StartMonitoringUsbPrinter(printerName, usbPrinterDiscoveryInfoInterface, monitoringEngineServiceConnection);
                    }
                }
            }

            return null;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Any printer reporting a print-utility driver name is remembered in the static
        /// SyranexPrintUtilityPrinterNames set; the set is shared by all instances and is only
        /// ever added to.
        /// </summary>
        private bool DetermineIfPrinterIsSyranexPrintUtilityPrinter(string printerName)
        {
            // Flattens every bucket and looks for an entry whose driver name is exactly a
            // print-utility driver and whose printer name matches exactly.
            if (_discoveredPrinterInfo
                .SelectMany((dpi) => dpi.Value)
                .Select(dpi => dpi.Key)
                .Any((pnwc) => _syranexPrintUtilityDriverNames.Contains(pnwc.DriverName) && pnwc.PrinterName == printerName))
            {
                SyranexPrintUtilityPrinterNames.Add(printerName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Helper function to parse the driver data of a Windows driver printer to get its IP address.
        /// </summary>
        /// <param name="printerName">Printer Name</param>
        /// <returns>Ip Address</returns>
        private string GetIpAddressFromDriverPrinterInfo(string printerName)
        {
            HostNamePortNumberPair hostNamePortNumberPair = null;
            try
            {
                // Indexing throws when there is no WINDOWS_DRIVER bucket. The catch turns that,
                // and any failure of the host lookup, into null.
                var driverPrinters = _discoveredPrinterInfo["WINDOWS_DRIVER"];
                if (driverPrinters == null || driverPrinters.Count == 0)
                {
                    return null;
                }

                var foundTuple = driverPrinters.FirstOrDefault(x => x.Key.PrinterName == printerName);
                var foundPrinterKey = foundTuple.Key;
                if (foundPrinterKey == null)
                {
                    return null;
                }

                // Only driver-context keys carry a location to resolve. That location goes to
                // NetworkHelper.LookupPrinterHostName, and the resolved host name is what the
                // method returns.
                if (foundPrinterKey is PrinterNameWithDriverContext driverPrinter)
                {
                    hostNamePortNumberPair = NetworkHelper.LookupPrinterHostName(driverPrinter.PrinterLocation);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return hostNamePortNumberPair.HostName;
        }

        /// <summary>
        /// PrinterProviders.xml is optional. When it is present, only drivers it names under
        /// drivers/driver are taken from PrinterData.xml; when it is absent, every PrinterProvider
        /// entry is loaded.
        /// </summary>
        private void InitPrinterProviders()
        {
            List<string> installedPrintDrivers = new List<string>();

            this._printerProviders.Clear();

            string driverDetailsFile = Path.Combine(GetInstallLocation(), "PrinterProviders.xml");
            string printerDataFile = Path.Combine(GetInstallLocation(), "PrinterData.xml");
            bool onlyLoadInstalledPrinters = false;

            if (File.Exists(driverDetailsFile))
            {
                onlyLoadInstalledPrinters = true;

                // Load Printer Provider file which droves we are
                // guaranteed to support.
                XmlDocument doc = new XmlDocument();
                doc.Load(driverDetailsFile);
                XmlNodeList drivers = doc.SelectNodes("drivers/driver");
                foreach (XmlNode node in drivers)
                {
                    string name = node.Attributes["Name"].Value;
                    installedPrintDrivers.Add(name);
                }
            }

            // Read Printer Data File
            // get list of supported drivers
            XmlDocument aDoc = new XmlDocument();
            aDoc.Load(printerDataFile);
            XmlNodeList xnList = aDoc.SelectNodes("PrinterData/PrinterProviders/PrinterProvider");
            foreach (XmlNode xn in xnList)
            {
                string driverName = xn.Attributes["Name"].Value;
                string driverType = xn.Attributes["Type"].Value;
                // The filter comparison is exact and case-sensitive on the Name attribute.
                if (onlyLoadInstalledPrinters)
                {
                    if (!installedPrintDrivers.Contains(driverName))
                    {
                        continue;
                    }
                }

                // A type that cannot be found is logged as an error. A duplicate driver name makes
                // Dictionary.Add throw and is logged through the catch with the same message,
                // keeping the first entry.
                try
                {
                    // Type.GetType searches only the calling assembly and the core library for an
                    // unqualified name, so types in other assemblies need assembly-qualified names
                    // in the XML.
                    Type objType = Type.GetType(driverType);
                    if (objType != null)
                        this._printerProviders.Add(driverName, objType);
                    else
                        ProxyLogger.Instance.ErrorFormat("{0} {1}(): Could not find printer provider {2} of type {3}.",
                                                         nameof(Printers), nameof(InitPrinterProviders), driverName, driverType);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(string.Format("{0} {1}(): Could not find printer provider {2} of type {3}.",
                                                             nameof(Printers), nameof(InitPrinterProviders), driverName, driverType), ex);
                }
            }
        }

        /// <summary>
        /// Registers every discovery method listed under PrinterData/discoveryMethods, then
        /// instantiates each one. After construction, _printMethodDiscoveries holds one object per
        /// resolvable type that implements IPrintMethodDiscovery.
        /// </summary>
        private void InitPrintMethodDiscoveryProviders()
        {
            this._printMethodDiscoveryProviders.Clear();
            this._printMethodDiscoveries.Clear();

            string discoveryMethodsFile = Path.Combine(GetInstallLocation(), "PrinterData.xml");

            // Read Printer Data File
            // get list of supported drivers
            XmlDocument aDoc = new XmlDocument();
            aDoc.Load(discoveryMethodsFile);
            XmlNodeList xnList = aDoc.SelectNodes("PrinterData/discoveryMethods/method");
            foreach (XmlNode xn in xnList)
            {
                string methodName = xn.Attributes["Name"].Value;
                string methodType = xn.Attributes["Type"].Value;

                try
                {
                    Type objType = Type.GetType(methodType);
                    // Unresolvable types are skipped without logging, unlike in
                    // InitPrinterProviders.
                    if (objType == null)
                    {
                        continue;
                    }
                    this._printMethodDiscoveryProviders.Add(methodName, objType);
                }
                catch (Exception ex)
                {
                    // The message includes the name and type only when both are present. A
                    // duplicate method name also lands here through Dictionary.Add.
                    if (!string.IsNullOrWhiteSpace(methodName) && !string.IsNullOrWhiteSpace(methodType))
                        ProxyLogger.Instance.Debug(
                                                   $"Invalid method of printing: {methodName} {methodType}",
                                                   ex);
                    else
                        ProxyLogger.Instance.Debug(
                                                   "Invalid method of printing.",
                                                   ex);
                }
            }

            foreach (var item in this._printMethodDiscoveryProviders)
            {
                this.AddPrintMethodDiscovery(item.Key);
            }
        }

        /// <summary>
        /// Returns true when the name is in any bucket, even if its slot is still null, so callers
        /// can tell an undiscovered printer from one whose object is not built yet. Matching relies
        /// on each bucket's comparer treating the search key built from the name as equal to the
        /// stored key.
        /// </summary>
        private bool GetIPrinterFromDiscoveredPrinterInfo(string printerName, out IPrinter printer)
        {
            printer = null;
            bool foundPrinter = false;

            PrinterNameWithContext desiredPrinterNameContext = PrinterNameWithContext.CreatePrinterNameWithContextForSearch(printerName);
            foreach (KeyValuePair<string, Dictionary<PrinterNameWithContext, IPrinter>> pair in this._discoveredPrinterInfo)
            {
                if (pair.Value.ContainsKey(desiredPrinterNameContext))
                {
                    printer = pair.Value[desiredPrinterNameContext];
                    foundPrinter = true;
                    break;
                }
            }

            return foundPrinter;
        }

        /// <summary>
        /// Finds the bucket holding the name, then scans it for the exact name to read a serial
        /// number. Driver-context keys yield it from DriverPrinterData, and USB discovery keys from
        /// their own property. Entries of other kinds are passed over, and the result is null when
        /// no serial is found.
        /// </summary>
        public string GetPrinterSerialFromDiscoveredPrinterInfo(string printerName)
        {
            PrinterNameWithContext desiredPrinterNameContext = PrinterNameWithContext.CreatePrinterNameWithContextForSearch(printerName);
            foreach (KeyValuePair<string, Dictionary<PrinterNameWithContext, IPrinter>> pnpair in this._discoveredPrinterInfo)
            {
                if (pnpair.Value.ContainsKey(desiredPrinterNameContext))
                {
                    foreach (KeyValuePair<PrinterNameWithContext, IPrinter> pair in pnpair.Value)
                    {
                        if (pair.Key.PrinterName == printerName)
                        {
                            if (pair.Key is PrinterNameWithDriverContext pnwDriverCtx)
                            {
                                if (pnwDriverCtx.Context is DriverPrinterData legacy)
                                {
                                    return legacy.SerialNumber;
                                }
                            }
                            else if (pair.Key is IUSBPrinterDiscoveryInfo usbPrinterDiscoveryInfoInterface)
                            {
                                return usbPrinterDiscoveryInfoInterface.SerialNumber;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Stores a printer object in the table. Without a serial, the first bucket containing the
        /// name wins. With a serial, only DIRECT_PRINT is searched: the first J7300 key is used if
        /// its location contains USB and its serial matches, otherwise the entry is found by name.
        /// When nothing matches, the object is not stored.
        /// </summary>
        private void SetIPrinterInDiscoveredPrinterInfo(string printerName, IPrinter printer, string serialNumber = null)
        {
            PrinterNameWithContext desiredPrinterNameContext = PrinterNameWithContext.CreatePrinterNameWithContextForSearch(printerName);
            foreach (KeyValuePair<string, Dictionary<PrinterNameWithContext, IPrinter>> pointsToDict in this._discoveredPrinterInfo)
            {
                if (serialNumber != null)
                {
                    if (!pointsToDict.Key.Equals("DIRECT_PRINT"))
                    {
                        continue;
                    }

                    // Only the first J7300-driver key is considered; other J7300 printers in the
                    // bucket are never compared by serial.
                    var jPrinter = pointsToDict.Value.FirstOrDefault((dp) => dp.Key.DriverName.Contains(J7300DriverName)).Key;
                    if (jPrinter != null && jPrinter.PrinterLocation.Contains("USB"))
                    {
                        var jUsbPrinter = (IUSBPrinterDiscoveryInfo)jPrinter;
                        if (jUsbPrinter != null)
                        {
                            if (jUsbPrinter.SerialNumber == serialNumber)
                            {
                                pointsToDict.Value[jPrinter] = printer;

                                return;
                            }
                        }
                    }
                }
                if (pointsToDict.Value.ContainsKey(desiredPrinterNameContext))
                {
                    pointsToDict.Value[desiredPrinterNameContext] = printer;

                    return;
                }
            }
        }

        /// <summary>
        /// Maps a printer name to the discovery that owns its bucket, or null when the name was not
        /// discovered.
        /// </summary>
        private IPrintMethodDiscovery GetPrintMethodDiscoveryFromPrinterName(string printerName)
        {
            PrinterNameWithContext desiredPrinterNameContext = PrinterNameWithContext.CreatePrinterNameWithContextForSearch(printerName);
            foreach (KeyValuePair<string, Dictionary<PrinterNameWithContext, IPrinter>> pair in this._discoveredPrinterInfo)
            {
                if (pair.Value.ContainsKey(desiredPrinterNameContext))
                {
                    return this.GetPrintMethodDiscovery(pair.Key);
                }
            }

            return null;
        }

        /// <summary>
        /// The entry assembly can be null when managed code is hosted from unmanaged code, hence
        /// the fallback to the executing assembly. CodeBase is a file URI, so it goes through
        /// Uri.LocalPath before the directory is taken.
        /// </summary>
        private static string GetInstallLocation()
        {
            if (!string.IsNullOrEmpty(InstallLocation))
            {
                return InstallLocation;
            }

            Assembly entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            Uri uri = new Uri(entryAssembly.CodeBase);

            return Path.GetDirectoryName(uri.LocalPath);
        }

        /// <summary>
        /// Each discovery refreshes itself with the same connection filter, mode and options. Its
        /// bucket is then rebuilt from its InstalledPrinters list.
        /// </summary>
        private void DiscoverPrinters(PrinterConnections printerConnections, Dictionary<string, object> options, RefreshInstalledPrintersMode refreshMode)
        {
            foreach (var printMethodDiscoveryPair in this._printMethodDiscoveries)
            {
                IPrintMethodDiscovery printMethodDiscovery = printMethodDiscoveryPair.Value;
                if (printMethodDiscovery != null)
                {
                    printMethodDiscovery.RefreshInstalledPrinters(printerConnections, refreshMode, options);
                    this.GetDiscoveredPrintersInfo(printMethodDiscoveryPair.Key);
                }
            }
        }

        /// <summary>
        /// Replaces the bucket wholesale, and every slot starts null, so cached printer objects are
        /// dropped. Keys the comparer deems equal collapse into one through the indexer. No bucket
        /// is added when the discovery reports no printers.
        /// </summary>
        private void GetDiscoveredPrintersInfo(string keyName)
        {
            IPrintMethodDiscovery pmd = this.GetPrintMethodDiscovery(keyName);

            if (this._discoveredPrinterInfo.ContainsKey(keyName))
                this._discoveredPrinterInfo.Remove(keyName);

            Dictionary<PrinterNameWithContext, IPrinter> printerDictionary = new Dictionary<PrinterNameWithContext, IPrinter>(
                                                                                                                             new PrinterNameWithContextComparer());
            
            foreach (var printerNameInformation in pmd.InstalledPrinters)
            {
                printerDictionary[printerNameInformation] = null;
            }

            if (printerDictionary.Count > 0)
                this._discoveredPrinterInfo.Add(keyName, printerDictionary);
        }

        /// <summary>
        /// Only the DIRECT and POST_DRIVER_INSTALLATION support levels are monitored; any other
        /// level returns null without logging.
        /// </summary>
        private MonitoringEngineServiceSession StartMonitoringUsbPrinter(
            string printerName,
            IUSBPrinterDiscoveryInfo usbPrinterDiscoveryInfoInterface,
            MonitoringEngineServiceClientConnection monitoringEngineServiceConnection)
        {
            if (usbPrinterDiscoveryInfoInterface.PiclSupportType == PiclSupportType.DIRECT
                ||
                usbPrinterDiscoveryInfoInterface.PiclSupportType == PiclSupportType.POST_DRIVER_INSTALLATION)
            {
                uint vid;
                uint pid;

                try
                {
                    // VID and PID are hexadecimal strings, for example 1A2B gives 1×4096 + 10×256
                    // + 2×16 + 11 = 6699. A value that is not hex or overflows 32 bits is logged
                    // and returns null.
                    vid = Convert.ToUInt32(usbPrinterDiscoveryInfoInterface.VID, 16);
                    pid = Convert.ToUInt32(usbPrinterDiscoveryInfoInterface.PID, 16);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                    
                    return null;
                }

                if (monitoringEngineServiceConnection == null)
                {
                    ProxyLogger.Instance.Error("No monitoring engine service connection is available");
                    
                    return null;
                }

                ConnectionIdentifier connectionRequestId;
                // The arguments come from the discovery info, except for one fixed true. The
                // service fills connectionRequestId, which the session later uses to stop
                // monitoring.
                bool result = monitoringEngineServiceConnection.StartMonitoringUsbPrinter(
                    usbPrinterDiscoveryInfoInterface.SerialNumber,
                    usbPrinterDiscoveryInfoInterface.USBPort,
                    vid,
                    pid,
                    usbPrinterDiscoveryInfoInterface.DriverName,
                    usbPrinterDiscoveryInfoInterface.IsPiclLitePrinter,
                    usbPrinterDiscoveryInfoInterface.IsBcsUsbPrinter,
                    true,
                    usbPrinterDiscoveryInfoInterface.GetBidiectionalData,
                    out connectionRequestId);

                if (!result)
                {
                    ProxyLogger.Instance.Error("Could Not Start Monitoring Usb Printer");
                    
                    return null;
                }

                // The session's stop action captures this connection and id, so invoking it ends
                // monitoring of this printer on the same service connection.
                var metadata = new MonitoringEngineServiceSession(
                                                                  printerName,
                                                                  connectionRequestId,
                                                                  () => monitoringEngineServiceConnection.StopMonitoringPrinter(connectionRequestId));

                return metadata;
            }

            return null;
        }

        /// <summary>
        /// Uses the same support-level gate and session construction as the USB route. Here the
        /// service is addressed by the discovered host name, with a null second argument.
        /// </summary>
        private MonitoringEngineServiceSession StartMonitoringNetworkPrinter(string printerName, INetworkPrinterDiscoveryInfo networkPrinterDiscoveryInfoInterface, MonitoringEngineServiceClientConnection monitoringEngineServiceConnection)
        {
            if (networkPrinterDiscoveryInfoInterface.PiclSupportType == PiclSupportType.DIRECT
                ||
                networkPrinterDiscoveryInfoInterface.PiclSupportType == PiclSupportType.POST_DRIVER_INSTALLATION)
            {
                if (monitoringEngineServiceConnection == null)
                {
                    ProxyLogger.Instance.Error("No monitoring engine service connection is available");
                    
                    return null;
                }

                ConnectionIdentifier connectionRequestId;
                bool result = monitoringEngineServiceConnection.StartMonitoringNetworkPrinter(
                    networkPrinterDiscoveryInfoInterface.HostName,
                    null,
                    out connectionRequestId);

                if (!result)
                {
                    ProxyLogger.Instance.Error("Could Not Start Monitoring Network Printer");
                    
                    return null;
                }

                var metadata = new MonitoringEngineServiceSession(
                                                                  printerName,
                                                                  connectionRequestId,
                                                                  () => monitoringEngineServiceConnection.StopMonitoringPrinter(connectionRequestId));

                return metadata;
            }

            return null;
        }


        /// <summary>
        /// Unlike the discovery-based routes, this makes no support-level check. The address comes
        /// from the Windows driver printer's location.
        /// </summary>
        private MonitoringEngineServiceSession StartMonitoringJ7300NetworkPrinter(string printerName, string ipAddress, MonitoringEngineServiceClientConnection monitoringEngineServiceConnection)
        {
            if (monitoringEngineServiceConnection == null)
            {
                ProxyLogger.Instance.Error("No monitoring engine service connection is available");
                
                return null;
            }

            ConnectionIdentifier connectionRequestId;
            bool result = monitoringEngineServiceConnection.StartMonitoringNetworkPrinter(
                ipAddress,
                null,
                out connectionRequestId);

            if (!result)
            {
                ProxyLogger.Instance.Error("Could Not Start Monitoring Network Driver Printer");
                
                return null;
            }

            var metadata = new MonitoringEngineServiceSession(
                                                              printerName,
                                                              connectionRequestId,
                                                              () => monitoringEngineServiceConnection.StopMonitoringPrinter(connectionRequestId));

            return metadata;
        }

        /// <summary>
        /// Pairs a Windows driver J7300 with a direct USB printer: the driver printer's
        /// DriverPrinterData serial must equal a USB entry's serial. Monitoring then runs through
        /// the ordinary USB route, with its support-level check. Returns null when the driver
        /// printer is missing, is not a driver-context key, or has no serial match.
        /// </summary>
        private MonitoringEngineServiceSession StartMonitoringJ7300USBPrinter(string printerName, Dictionary<PrinterNameWithContext, IPrinter> driverPrinters, Dictionary<PrinterNameWithContext, IPrinter> directPrinters, MonitoringEngineServiceClientConnection monitoringEngineServiceConnection)
        {
            KeyValuePair<PrinterNameWithContext, IPrinter> windowsPrinter = driverPrinters.FirstOrDefault((x) => x.Key.PrinterName == printerName);
            PrinterNameWithContext windowsPrinterPnwc = windowsPrinter.Key;
            if (windowsPrinterPnwc == null)
            {
                return null;
            }

            if (windowsPrinterPnwc is PrinterNameWithDriverContext driverPrinter)
            {
                var driverPrinterData = driverPrinter.Context as DriverPrinterData;
                var directPrinter = directPrinters.FirstOrDefault((x) => x.Key is IUSBPrinterDiscoveryInfo && ((IUSBPrinterDiscoveryInfo)x.Key).SerialNumber == driverPrinterData.SerialNumber);
                if (directPrinter.Key is IUSBPrinterDiscoveryInfo usbPrinterDiscoveryInfoInterface)
                {
                    return this.StartMonitoringUsbPrinter(printerName, usbPrinterDiscoveryInfoInterface, monitoringEngineServiceConnection);
                }
            }

            return null;
        }

        #endregion


    }
}
