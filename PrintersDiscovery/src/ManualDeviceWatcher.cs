/*
 * Tracks printers listed by hand in a shared XML file, keeps them in memory, can confirm each one
 * is reachable by pinging it, and tells subscribers when the list changes.
 * StartPrinterDiscoveryService reads two flags and starts a private dispatcher thread, a debounce
 * timer and a file watcher. It then loads the file and, when availability checking is on, marks
 * printers found in a cache of earlier verified ones and begins pinging. Pings run one at a time:
 * each completion is moved onto the dispatcher, recorded, and then the next pending printer is
 * pinged. File changes reload the lists on the dispatcher. Reloads and ping results both start a
 * 250 ms timer whose tick saves verified printers to the cache and raises the hint event with a
 * provider name. One lock guards all shared static state, and enumeration returns no manual
 * printers until the service is started.
 */
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace PrintersDiscovery
{
    public static class ManualDeviceWatcher
    {
        /// <summary>
        /// Guards every static field below. Monitor locks are reentrant, so the nested locks taken
        /// when one locked method calls another on the same thread do not block.
        /// </summary>
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Dispatcher of the background STA thread created on start. Refreshes, ping processing,
        /// file reloads and debounce ticks all run on it. Null means the service is stopped, and
        /// late ping completions check for this and are dropped.
        /// </summary>
        private static Dispatcher _dispatcher = null;

        /// <summary>
        /// One ManualPrinterInfo per manual printer, holding its discovery data, a time stamp and a
        /// VerificationState. Entries are replaced rather than changed in place, so object identity
        /// shows whether a ping result still belongs to the current entry.
        /// </summary>
        private static List<ManualPrinterInfo> _manualPrinters = null;
        private static List<DirectPrinterData> _metadataPrinters = null;
        /// <summary>
        /// A single slot for a temporary printer. It is appended to the available list whatever its
        /// verification state, and setting it again replaces the previous one.
        /// </summary>
        private static ManualPrinterDiscoveryData _temporaryPrinterDiscoveryData = null;


        private static bool _serviceStarted = false;
        /// <summary>
        /// When true, only Verified manual printers are enumerated and printers are pinged. When
        /// false, entries get VerificationNotDesired and are listed at once.
        /// </summary>
        private static bool _checkAvailability = false;
        private static bool _isIncludeMetadataPrinters = false;

        /// <summary>
        /// True while a chain of pings is running. This keeps StartRefresh and
        /// RefreshDiscoveredPrinters from starting a second chain. ScheduleNextDesiredVerification
        /// clears it when nothing is left to verify.
        /// </summary>
        private static bool _doingRefresh = false;

        private static FileSystemWatcher _fileWatcher = null;

        /// <summary>
        /// Raw text of the XML file at its last parse. Identical text read again is treated as no
        /// change, so repeated watcher events for one save do not reparse the file.
        /// </summary>
        private static string _xmlCache = null;

        /// <summary>
        /// When true, GetAvailableManualPrinters lists every manual printer regardless of
        /// verification state.
        /// </summary>
        public static bool OverrideAvailabilityCheck { get; set; } = false;

        private static string _assemblyLocation = null;

        /// <summary>
        /// Cache file, kept in the install directory, holding the printers that were last verified.
        /// </summary>
        private const string CacheFileName = @"SyranexInstalledDirectPrinters.Manual.xml";

        /// <summary>
        /// Subscribers receive a system name and a provider name (manual or metadata) that tell
        /// them which enumeration to repeat.
        /// </summary>
        private static event Action<string, string> EnumerationHintEvent;

        private static DispatcherTimer _enumerationHintsDebounceTimer = null;
        /// <summary>
        /// Builds up which XML sections changed since the last debounce tick, so that tick can
        /// choose which provider hints to raise. The tick resets it to None.
        /// </summary>
        private static XmlSectionUpdated _printerXmlSectionUpdated = XmlSectionUpdated.None;

        /// <summary>
        /// Copies a source file over the manual printers XML. The copy is done under the lock so it
        /// never overlaps this class's own reads and edits in this process. The resulting write
        /// fires the watcher, which reloads the lists.
        /// </summary>
        public static bool InstallManualPrintersFile(string pathSource)
        {
            lock (_lockObject)
            {
                return ManualOrMetadataPrinterConfigurationManager.InstallManualPrintersFile(pathSource, ManualPrintersXmlPath());
            }
        }

        /// <summary>
        /// Copies the current manual printers XML to pathDestination while holding the lock.
        /// </summary>
        public static bool ArchiveManualPrintersFile(string pathDestination)
        {
            lock (_lockObject)
            {
                return ManualOrMetadataPrinterConfigurationManager.ArchiveManualPrintersFile(ManualPrintersXmlPath(), pathDestination);
            }
        }

        /// <summary>
        /// Adds a manual entry or updates an existing one in the XML file. The in-memory list is
        /// not touched here; it catches up through the file watcher and
        /// LoadAndVerifyManualPrintersFromXmlFile.
        /// </summary>
        public static bool AddOrUpdateManualPrinterEntry(
            string driverName,
            string printerName,
            string hostNameOrIpAddress,
            string displayName)
        {
            lock (_lockObject)
            {
                return ManualOrMetadataPrinterConfigurationManager.AddOrUpdateManualEntry(ManualPrintersXmlPath(), driverName, printerName, hostNameOrIpAddress, displayName);
            }
        }

        /// <summary>
        /// Stores the engine version and supported fonts for printerName in the manual printers
        /// XML, under the same lock as the other file edits.
        /// </summary>
        public static bool CachePrinterEngineVersionAndSupportedFonts(
            string printerName,
            string peVersion,
            string peSupportedFonts)
        {
            lock (_lockObject)
            {
                return ManualOrMetadataPrinterConfigurationManager.CachePrinterEngineVersionAndSupportedFonts(ManualPrintersXmlPath(), printerName, peVersion, peSupportedFonts);
            }
        }

        /// <summary>
        /// Reads back the values written by CachePrinterEngineVersionAndSupportedFonts through the
        /// out parameters.
        /// </summary>
        public static void GetCachedPrinterEngineVersionAndSupportedFonts(
            string printerName,
            out string peVersion,
            out string peSupportedFonts)
        {
            lock (_lockObject)
            {
                ManualOrMetadataPrinterConfigurationManager.GetCachePrinterEngineVersionAndSupportedFonts(ManualPrintersXmlPath(), printerName, out peVersion, out peSupportedFonts);
            }
        }

        /// <summary>
        /// Writes a metadata entry to the same XML file. The watcher reload then reports the
        /// metadata section as changed.
        /// </summary>
        public static bool AddOrUpdateMetadataPrinterEntry(DirectPrinterData directPrinterData)
        {
            lock (_lockObject)
            {
                return ManualOrMetadataPrinterConfigurationManager.AddOrUpdateMetadataEntry(ManualPrintersXmlPath(), directPrinterData);
            }
        }

        /// <summary>
        /// Removes a manual entry from the file. The watcher reload drops it from the list and
        /// raises a hint, because removals always trigger one.
        /// </summary>
        public static bool RemovePrinter(string printerName)
        {
            lock (_lockObject)
            {
                return ManualOrMetadataPrinterConfigurationManager.RemoveManual(ManualPrintersXmlPath(), printerName);
            }
        }

        public static bool RemoveMetadataPrinter(string printerName)
        {
            lock (_lockObject)
            {
                return ManualOrMetadataPrinterConfigurationManager.RemoveMetadataEntry(ManualPrintersXmlPath(), printerName);
            }
        }

        /// <summary>
        /// Parsing happens outside the lock. Defaults are CheckAvailability true and
        /// IsIncludeMetadataPrinters false. The static arguments override these, and the
        /// application arguments override both: static CheckAvailability=false with no runtime
        /// value gives false. A call made while the service is already running returns without
        /// applying new arguments.
        /// </summary>
        public static void StartPrinterDiscoveryService(string defaultXmlArguments, string applicationXmlArguments = null)
        {
            DiscoveryServiceArguments staticConfig = string.IsNullOrWhiteSpace(defaultXmlArguments) ? null : DiscoveryServiceArguments.Load(defaultXmlArguments);
            DiscoveryServiceArguments runtimeConfig = string.IsNullOrWhiteSpace(applicationXmlArguments) ? null : DiscoveryServiceArguments.Load(applicationXmlArguments);

            lock (_lockObject)
            {
                if (_serviceStarted)
                    return;

                _checkAvailability = true;
                _isIncludeMetadataPrinters = false;

                if (staticConfig != null)
                {
                    bool? checkAvailabilityArg = staticConfig.BoolArgument("CheckAvailability");
                    if (checkAvailabilityArg != null)
                        _checkAvailability = (bool)checkAvailabilityArg;

                    bool? includeMetadataArg = staticConfig.BoolArgument("IsIncludeMetadataPrinters");
                    if (includeMetadataArg != null)
                        _isIncludeMetadataPrinters = (bool)includeMetadataArg;
                }

                if (runtimeConfig != null)
                {
                    bool? checkAvailabilityArg = runtimeConfig.BoolArgument("CheckAvailability");
                    if (checkAvailabilityArg != null)
                        _checkAvailability = (bool)checkAvailabilityArg;

                    bool? includeMetadataArg = runtimeConfig.BoolArgument("IsIncludeMetadataPrinters");
                    if (includeMetadataArg != null)
                        _isIncludeMetadataPrinters = (bool)includeMetadataArg;
                }

                // Dispatcher.Run creates the thread's dispatcher only once the thread runs, so
                // FromThread returns null until then. The loop polls every 2 ms until it appears.
                // The thread is a background thread so it does not keep the process alive.
                if (_dispatcher == null)
                {
                    Thread thread = new Thread(Dispatcher.Run);
                    thread.IsBackground = true;
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Name = "ManualDeviceWatcher";
                    thread.Start();
                    Dispatcher dispatcher = Dispatcher.FromThread(thread);
                    while (dispatcher == null)
                    {
                        Thread.Sleep(2);
                        dispatcher = Dispatcher.FromThread(thread);
                    }

                    _dispatcher = dispatcher;
                }

                // The timer belongs to the dispatcher, so its Tick runs on that thread. It is
                // recreated on every start, because Stop shuts down the dispatcher it was bound
                // to.
                _enumerationHintsDebounceTimer = new DispatcherTimer(DispatcherPriority.Normal, _dispatcher);
                _enumerationHintsDebounceTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
                _enumerationHintsDebounceTimer.Tick += DebounceEnumerationEventsTimerEvent;

                _manualPrinters = new List<ManualPrinterInfo>();
                _metadataPrinters = new List<DirectPrinterData>();
                _xmlCache = null;

                // Watches only last-write changes to the manual printers file. Its events arrive
                // on worker threads, and OnXmlFileChanged moves the work onto the dispatcher.
                _fileWatcher = new FileSystemWatcher();
                _fileWatcher.Path = Path.GetDirectoryName(ManualPrintersXmlPath());
                _fileWatcher.Filter = Path.GetFileName(ManualPrintersXmlPath());
                _fileWatcher.NotifyFilter = NotifyFilters.LastWrite;
                _fileWatcher.Changed += OnXmlFileChanged;

                _fileWatcher.EnableRaisingEvents = true;

                _doingRefresh = false;

                // Set before the first load so that a watcher event queued behind this lock is not
                // rejected by the started check in LoadAndVerifyManualPrintersFromXmlFile.
                _serviceStarted = true;

                // The sections found by the first load are stored so the first debounce tick
                // reports them.
                _printerXmlSectionUpdated = LoadPrintersFromManualPrintersXMLFile();

                if (_checkAvailability)
                {
                    // Printers listed in the cache of the last run are marked Verified before
                    // pinging starts. ScheduleNextDesiredVerification only pings NeedsVerification
                    // entries, so cached printers are listed at once and are not pinged again
                    // until a refresh clears the cache.
                    DetermineWhichManualPrintersNeedToBeVerified();

                    LoadManualPrintersFromCache();

                    Action action = () =>
                    {
                        StartRefresh();
                    };
                    // Runs synchronously on the dispatcher so the first pings are started from
                    // that thread.
                    _dispatcher.Invoke(action);
                }
            }
        }

        /// <summary>
        /// InvokeShutdown ends Dispatcher.Run, so the thread exits. Nulling the field makes pending
        /// ping completions return early, and the next start creates a new thread.
        /// </summary>
        public static void StopPrinterDiscoveryService()
        {
            lock (_lockObject)
            {
                if (!_serviceStarted)
                    return;

                _serviceStarted = false;
                if (_dispatcher != null)
                {
                    _dispatcher.InvokeShutdown();
                    _dispatcher = null;
                }

                if (_fileWatcher != null)
                {
                    _fileWatcher.Dispose();
                    _fileWatcher = null;
                }
            }
        }

        /// <summary>
        /// Builds the full list handed to callers. Manual printers, plus the temporary one, are
        /// turned into key/value dictionaries and passed to DiscoveryManager under the manual
        /// provider name, then wrapped with a network context. Metadata printers are added with a
        /// USB context only when IsIncludeMetadataPrinters was set.
        /// </summary>
        public static List<PrinterNameWithContext> EnumerateDiscoveredPrinters()
        {
            lock (_lockObject)
            {
                List<ManualPrinterDiscoveryData> manualPrinters = GetAvailableManualPrinters();

                List<Dictionary<string, string>> deviceInfoList = new List<Dictionary<string, string>>();

                foreach (ManualPrinterDiscoveryData data in manualPrinters)
                {
                    Dictionary<string, string> deviceInfo = CreateManualPrinterDiscoveryInfoDictionary(data);

                    deviceInfoList.Add(deviceInfo);
                }

                List<PrinterNameWithContext> printerNameWithContextList = new List<PrinterNameWithContext>();

                printerNameWithContextList.AddRange(DiscoveryManager.CreateDirectPrintDataList(Constants.DIRECT_PRINT_PROVIDER_MANUAL, deviceInfoList).Select(directPrinterData => new PrinterNameWithNetworkContext(directPrinterData.PrinterName, directPrinterData)).ToList<PrinterNameWithContext>());

                if (_isIncludeMetadataPrinters)
                {
                    List<DirectPrinterData> directPrinterDatas = GetAvailableMetadataPrinters();

                    printerNameWithContextList.AddRange(directPrinterDatas.Select(directPrinterData => new PrinterNameWithUSBContext(directPrinterData.PrinterName, directPrinterData)).ToList<PrinterNameWithContext>());
                }

                return printerNameWithContextList;
            }
        }


        /// <summary>
        /// Raised on a FileSystemWatcher thread, often several times for one save. Duplicate
        /// content is filtered later by the _xmlCache comparison.
        /// </summary>
        private static void OnXmlFileChanged(object source, FileSystemEventArgs e)
        {
            LoadAndVerifyManualPrintersFromXmlFile();
        }

        /// <summary>
        /// Queues work only when the service runs, no ping chain is active and a dispatcher exists.
        /// The queued action does nothing unless clearCache is true. In that case it resets every
        /// entry that may be verified to NeedsVerification, deletes the verified cache, and starts
        /// a new chain of pings.
        /// </summary>
        public static void RefreshDiscoveredPrinters(bool clearCache)
        {
            Action action = () =>
            {
                lock (_lockObject)
                {
                    if (!clearCache)
                        return;
                    {
                        DetermineWhichManualPrintersNeedToBeVerified();

                        ClearManualPrintersCache();

                        StartRefresh();

                    }
                }
            };

            lock (_lockObject)
            {
                if (!_serviceStarted)
                    return;

                if (_doingRefresh)
                    return;

                if (_dispatcher == null)
                    return;

                _dispatcher.BeginInvoke(action);
            }
        }



        /// <summary>
        /// Only the name, host, driver and display name are filled in; device path, type, IP
        /// address and port are empty strings. The last pair sets the flag whose key is
        /// DoNotKeepIfDriverUnknown.
        /// </summary>
        private static Dictionary<string, string> CreateManualPrinterDiscoveryInfoDictionary(ManualPrinterDiscoveryData manualPrinterDiscoveryData)
        {
            return new Dictionary<string, string>()
                {
                    {
                      Constants.PrinterName,
                      manualPrinterDiscoveryData.PrinterName
                    },
                    {
                      Constants.DevicePath,
                      string.Empty
                    },
                    {
                      Constants.PrinterType,
                      string.Empty
                    },
                    {
                      Constants.HostName,
                      manualPrinterDiscoveryData.HostNameOrIpAddress
                    },
                    {
                      Constants.IPAddress,
                      string.Empty
                    },
                    {
                      Constants.PortName,
                      string.Empty
                    },
                    {
                      Constants.DriverName,
                      manualPrinterDiscoveryData.DriverName
                    },
                    {
                      Constants.DisplayName,
                      manualPrinterDiscoveryData.DisplayName
                    },
                    {
                      Constants.DoNotKeepIfDriverUnknownKeyName,
                      Constants.DoNotKeepIfDriverUnknownKeyValueTrue
                    }
                };
        }

        /// <summary>
        /// Runs on the dispatcher. The _doingRefresh flag lets only one ping chain exist at a time,
        /// so a second call during a chain returns without effect.
        /// </summary>
        private static void StartRefresh()
        {
            if (_doingRefresh)
                return;

            _doingRefresh = true;

            ScheduleNextDesiredVerification();
        }

        /// <summary>
        /// Starts one asynchronous ping and passes the entry as user state, so the completion can
        /// find the entry. Returns false with the exception when SendAsync throws, for example on
        /// an empty or bad host, and detaches the handler that would otherwise never run.
        /// </summary>
        private static bool StartToPingPrinterAsync(
            ManualPrinterInfo manualPrinterInfo,
            out Exception startToPingPrinterException)
        {
            Ping ping = new Ping();
            ping.PingCompleted += PingCompletedAction;

            startToPingPrinterException = null;
            try
            {
                ping.SendAsync(manualPrinterInfo.DiscoveryData.HostNameOrIpAddress, manualPrinterInfo);
                return true;
            }
            catch (Exception exception)
            {
                ping.PingCompleted -= PingCompletedAction;
                startToPingPrinterException = exception;
                return false;
            }
        }

        /// <summary>
        /// The completion may arrive on the dispatcher thread or on another thread. It is processed
        /// directly on the dispatcher, otherwise posted there, so list changes stay on one thread.
        /// </summary>
        private static void PingCompletedAction(object sender, PingCompletedEventArgs e)
        {
            lock (_lockObject)
            {
                if (_dispatcher == null)
                    return;

                if (_dispatcher.CheckAccess())
                {
                    PingCompleted(sender, e);
                }
                else
                {
                    Action action = () =>
                    {
                        ManualDeviceWatcher.PingCompleted(sender, e);
                    };

                    _dispatcher.BeginInvoke(action);
                }
            }
        }

        /// <summary>
        /// A reply with any status is passed on as that status, and the error is kept only when
        /// there is no reply. The handler is detached afterwards in every case.
        /// </summary>
        private static void PingCompleted(object sender, PingCompletedEventArgs e)
        {
            ManualPrinterInfo userState = e.UserState as ManualPrinterInfo;
            if (userState != null)
            {
                IPStatus? nullable = new IPStatus?();
                if (e.Reply != null)
                    nullable = new IPStatus?(e.Reply.Status);

                ProcessPingCompleted(userState, nullable, nullable.HasValue ? null : e.Error);
            }

            Ping ping = sender as Ping;
            ping.PingCompleted -= PingCompletedAction;
        }

        /// <summary>
        /// Records the result and then pings the next pending printer. This is what keeps the chain
        /// going after each SendAsync. Nothing happens if the service has been stopped in the
        /// meantime.
        /// </summary>
        private static void ProcessPingCompleted(
        ManualPrinterInfo oldManualPrinterInfo,
        IPStatus? ipStatus = null,
        Exception startToPingPrinterException = null)
        {
            if (oldManualPrinterInfo == null)
                return;

            lock (_lockObject)
            {
                if (_dispatcher == null)
                    return;

                ProcessPingResult(oldManualPrinterInfo, ipStatus, startToPingPrinterException);

                ScheduleNextDesiredVerification();
            }
        }

        /// <summary>
        /// Takes the first NeedsVerification entry and replaces it with a VerificationInProgress
        /// copy, which becomes the ping's user state. It returns as soon as one ping has started.
        /// When a ping cannot start, the loop records NotVerified for that printer and moves on.
        /// With no pending entries left, the chain ends and _doingRefresh is cleared.
        /// </summary>
        private static void ScheduleNextDesiredVerification()
        {
            ManualPrinterInfo next;
            while (true)
            {
                next = _manualPrinters.FirstOrDefault(x => x.State == VerificationState.NeedsVerification);
                if (next == null)
                    break;

                _manualPrinters.Remove(next);

                ManualPrinterInfo verificationInProgressInfo = new ManualPrinterInfo(next.DiscoveryData, DateTime.Now, VerificationState.VerificationInProgress);
                _manualPrinters.Add(verificationInProgressInfo);

                Exception exception;
                if (StartToPingPrinterAsync(verificationInProgressInfo, out exception))
                    return;

                ProcessPingResult(verificationInProgressInfo, null, exception);
            }

            _doingRefresh = false;
        }

        /// <summary>
        /// Only IPStatus.Success counts as Verified; a non-success reply, no reply or a failed
        /// start all give NotVerified. If the entry is no longer in the list (a reload or reset
        /// replaced it), the result is dropped and a hint is raised instead. The old state passed
        /// from ScheduleNextDesiredVerification is always VerificationInProgress, so a recorded
        /// result also raises a hint.
        /// </summary>
        private static void ProcessPingResult(
        ManualPrinterInfo oldManualPrinterInfo,
        IPStatus? replyStatus,
        Exception startToPingPrinterException = null)
        {
            VerificationState state;

            if (replyStatus != null && replyStatus == IPStatus.Success)
                state = VerificationState.Verified;
            else
                state = VerificationState.NotVerified;

            bool triggerSearch = false;
            if (_manualPrinters.Contains(oldManualPrinterInfo))
            {
                _manualPrinters.Remove(oldManualPrinterInfo);
                _manualPrinters.Add(new ManualPrinterInfo(oldManualPrinterInfo.DiscoveryData, DateTime.Now, state));
            }
            else
            {
                triggerSearch = true;
            }

            bool triggerHint = oldManualPrinterInfo.State != state && (state == VerificationState.NotVerified || state == VerificationState.Verified);

            if (triggerHint || triggerSearch)
                TriggerEnumerationHint();

            if (startToPingPrinterException != null)
            {
                ProxyLogger.Instance.Error(startToPingPrinterException);
            }
        }

        /// <summary>
        /// Entries that are Verified, NotVerified or VerificationInProgress become
        /// NeedsVerification. The loop iterates a copy because the list is changed inside it.
        /// Resetting an in-progress entry makes its pending ping result miss the Contains check
        /// later.
        /// </summary>
        private static void DetermineWhichManualPrintersNeedToBeVerified()
        {
            List<ManualPrinterInfo> snapshot = new List<ManualPrinterInfo>(_manualPrinters);

            foreach (ManualPrinterInfo oldManualPrinterInfo in snapshot)
            {
                if (oldManualPrinterInfo.State == VerificationState.NeedsVerification) { }
                else if (oldManualPrinterInfo.State == VerificationState.VerificationNotDesired) { }
                else
                {
                    _manualPrinters.Remove(oldManualPrinterInfo);
                    _manualPrinters.Add(new ManualPrinterInfo(oldManualPrinterInfo.DiscoveryData, DateTime.Now, VerificationState.NeedsVerification));
                }
            }
        }

        /// <summary>
        /// Same conversion as the first half of EnumerateDiscoveredPrinters, without taking the
        /// lock. Its caller FreshenDiscoveredPrinters already holds it.
        /// </summary>
        private static List<PrinterNameWithContext> EnumerateManualPrinters()
        {
            List<ManualPrinterDiscoveryData> manualPrinters = GetAvailableManualPrinters();

            List<Dictionary<string, string>> deviceInfoList = new List<Dictionary<string, string>>();

            foreach (ManualPrinterDiscoveryData data in manualPrinters)
            {
                Dictionary<string, string> deviceInfo = CreateManualPrinterDiscoveryInfoDictionary(data);

                deviceInfoList.Add(deviceInfo);
            }

            return DiscoveryManager.CreateDirectPrintDataList(Constants.DIRECT_PRINT_PROVIDER_MANUAL, deviceInfoList).Select(directPrinterData => new PrinterNameWithNetworkContext(directPrinterData.PrinterName, directPrinterData)).ToList<PrinterNameWithContext>();
        }

        private static List<DirectPrinterData> EnumerateMetadataPrinters()
        {
            return GetAvailableMetadataPrinters();
        }

        /// <summary>
        /// Reads metadata entries from the XML file again whenever the list is null or empty.
        /// Otherwise it returns the list kept up to date by the reload, which is not a copy. On a
        /// failed read the error is logged and the returned list is the one from that failed read.
        /// </summary>
        public static List<DirectPrinterData> GetAvailableMetadataPrinters()
        {
            if (_metadataPrinters == null || _metadataPrinters.Count == 0)
            {
                _metadataPrinters = ManualOrMetadataPrinterConfigurationManager.GetMetadataEntries(ManualPrintersXmlPath(), out bool success);
                if (!success)
                {
                    ProxyLogger.Instance.Error("Error loading metadata printers XML");
                }
            }

            return _metadataPrinters;
        }

        /// <summary>
        /// Returns an empty list while stopped. With checking on and no override, entries that are
        /// not Verified are skipped: a NotVerified or still-pending printer is left out. The
        /// temporary printer is appended last in every case.
        /// </summary>
        private static List<ManualPrinterDiscoveryData> GetAvailableManualPrinters()
        {
            List<ManualPrinterDiscoveryData> availablePrinters = new List<ManualPrinterDiscoveryData>();

            if (!_serviceStarted)
                return availablePrinters;

            foreach (ManualPrinterInfo manualPrinterInfo in _manualPrinters)
            {
                if (!OverrideAvailabilityCheck && _checkAvailability && manualPrinterInfo.State != VerificationState.Verified)
                {
                    continue;
                }

                availablePrinters.Add(manualPrinterInfo.DiscoveryData);
            }

            if (_temporaryPrinterDiscoveryData != null)
            {
                availablePrinters.Add(_temporaryPrinterDiscoveryData);
            }

            return availablePrinters;
        }

        /// <summary>
        /// Called by the watcher and by external callers. The reload is queued on the dispatcher.
        /// The section flags merge: None takes the new value, and a different non-None value makes
        /// Both, so ManualPrinterEntries followed by MetadataPrinterEntries gives Both. When
        /// something changed and checking is on, pinging restarts and a metadata hint is raised at
        /// once, without waiting for the debounce timer.
        /// </summary>
        public static void LoadAndVerifyManualPrintersFromXmlFile()
        {
            Action action = () =>
            {
                lock (_lockObject)
                {
                    XmlSectionUpdated sectionUpdated = LoadPrintersFromManualPrintersXMLFile();
                    if (_printerXmlSectionUpdated == XmlSectionUpdated.None)
                        _printerXmlSectionUpdated = sectionUpdated;
                    else if (sectionUpdated != XmlSectionUpdated.None && sectionUpdated != _printerXmlSectionUpdated)
                        _printerXmlSectionUpdated = XmlSectionUpdated.Both;

                    if (sectionUpdated != XmlSectionUpdated.None)
                        if (_checkAvailability)
                        {
                            StartRefresh();

                            Action<string, string> printerEnumerationHintsDelegate = EnumerationHintEvent;
                            printerEnumerationHintsDelegate?.Invoke(Constants.DIRECT_PRINT_SYSTEM_NAME, Constants.DIRECT_PRINT_PROVIDER_METADATA);
                        }
                }
            };

            lock (_lockObject)
            {
                if (!_serviceStarted)
                    return;

                if (_dispatcher == null)
                    return;

                _dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// A tick that arrives after the timer was turned off is ignored. With checking on, the
        /// verified printers are written to the cache file first. The timer is then turned off, so
        /// the next TriggerEnumerationHint starts a new 250 ms window.
        /// </summary>
        private static void DebounceEnumerationEventsTimerEvent(object sender, EventArgs e)
        {
            if (!_enumerationHintsDebounceTimer.IsEnabled)
                return;

            if (_checkAvailability)
            {
                lock (_lockObject)
                {
                    List<ManualPrinterDiscoveryData> manualPrinterDiscoveryDataList = new List<ManualPrinterDiscoveryData>();
                    foreach (ManualPrinterInfo manualPrinterInfo in _manualPrinters)
                    {
                        if (manualPrinterInfo.State == VerificationState.Verified)
                        {
                            manualPrinterDiscoveryDataList.Add(manualPrinterInfo.DiscoveryData);
                        }
                    }

                    SaveManualPrintersToCache(manualPrinterDiscoveryDataList);
                }
            }

            _enumerationHintsDebounceTimer.IsEnabled = false;

            Action<string, string> printerEnumerationHintsDelegate = EnumerationHintEvent;
            if (printerEnumerationHintsDelegate != null)
            {
                try
                {
                    // None or Both raise the manual-provider hint. MetadataPrinterEntries or Both
                    // raise the metadata-provider hint. Exceptions from subscribers are logged,
                    // and the section flag is reset afterwards either way.
                    if ((_printerXmlSectionUpdated == XmlSectionUpdated.None) || _printerXmlSectionUpdated == XmlSectionUpdated.Both)
                        printerEnumerationHintsDelegate(Constants.DIRECT_PRINT_SYSTEM_NAME, Constants.DIRECT_PRINT_PROVIDER_MANUAL);

                    if ((_printerXmlSectionUpdated == XmlSectionUpdated.MetadataPrinterEntries) || _printerXmlSectionUpdated == XmlSectionUpdated.Both)
                        printerEnumerationHintsDelegate(Constants.DIRECT_PRINT_SYSTEM_NAME, Constants.DIRECT_PRINT_PROVIDER_METADATA);                    
                }
                catch (Exception exception)
                {
                    ProxyLogger.Instance.Error(exception);
                }
                finally
                {
                    _printerXmlSectionUpdated = XmlSectionUpdated.None;
                }
            }
        }

        /// <summary>
        /// Reads the setting on every call. A relative path is joined to the install directory and
        /// normalized by Uri.LocalPath and GetFullPath, so a segment such as ".." resolves. Without
        /// the setting, a fixed path under the common application data folder is used.
        /// </summary>
        private static string ManualPrintersXmlPath()
        {
            String relativeManualPrintersPath = ConfigurationManager.AppSettings["relativeManualPrintersPath"];
            if (!string.IsNullOrWhiteSpace(relativeManualPrintersPath))
            {
                string adjPath = System.IO.Path.Combine(GetInstallLocation(), relativeManualPrintersPath);
                return System.IO.Path.GetFullPath(new Uri(adjPath).LocalPath);
            }
            else
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Syranex Corp\Syranex Workstation\CommonData\Syranex.ManualPrinters.xml";
            }
        }

        private static string ManualPrintersCacheXmlPath()
        {
            return Path.Combine(GetInstallLocation(), CacheFileName);
        }

        /// <summary>
        /// Compares the raw file text with _xmlCache and stops when it is unchanged. It also stops
        /// when the read failed after an earlier successful read, which keeps the current lists.
        /// Because _xmlCache is updated before parsing, text that failed to parse is not parsed
        /// again until the text changes. A manual entry that is unchanged keeps its state; a
        /// changed or new entry gets a fresh state. Entries missing from the file are removed
        /// afterwards.
        /// </summary>
        private static XmlSectionUpdated LoadPrintersFromManualPrintersXMLFile()
        {
            bool manualEntryAdded = false;
            bool metadataEntryAdded = false;
            bool manualEntryRemoved = false;
            bool metadataEntryRemoved = false;

            lock (_lockObject)
            {
                try
                {
                    if (!File.Exists(ManualPrintersXmlPath()))
                    {
                        ProxyLogger.Instance.Error($"ManualDeviceWatcher: LoadPrintersFromManualPrintersXMLFile(): File at {ManualPrintersXmlPath()} does not exist");
                        return XmlSectionUpdated.None;
                    }

                    string xmlCache = ReadManualPrintersXml();

                    if (xmlCache == _xmlCache || (_xmlCache != null && xmlCache == null))
                    {
                        return XmlSectionUpdated.None;
                    }

                    _xmlCache = xmlCache;

                    List<ManualPrinterDiscoveryData> discoveryDatas = ManualOrMetadataPrinterConfigurationManager.GetManualEntries(ManualPrintersXmlPath(), out var success);
                    if (!success)
                    {
                        ProxyLogger.Instance.Error("Error loading manual printers XML");
                        return XmlSectionUpdated.None;
                    }

                    List<DirectPrinterData> metadataDiscoveryDatas = ManualOrMetadataPrinterConfigurationManager.GetMetadataEntries(ManualPrintersXmlPath(), out success);
                    if (!success)
                    {
                        ProxyLogger.Instance.Error("Error loading metadata printers XML");
                        return XmlSectionUpdated.None;
                    }

                    foreach (ManualPrinterDiscoveryData discoveryData in discoveryDatas)
                    {
                        bool printerExistsNotChanged = false;
                        // The lookup is by printer name. Equals on the discovery data decides
                        // whether the entry was changed, for example a new host for the same name.
                        ManualPrinterInfo oldManualPrinterInfo = _manualPrinters?.FirstOrDefault(x => x.DiscoveryData.PrinterName == discoveryData.PrinterName);

                        if (oldManualPrinterInfo != null)
                        {
                            if (oldManualPrinterInfo.DiscoveryData.Equals(discoveryData))
                            {
                                printerExistsNotChanged = true;
                            }
                            else
                            {
                                _manualPrinters.Remove(oldManualPrinterInfo);
                            }
                        }

                        if (!printerExistsNotChanged)
                        {
                            if (_checkAvailability)
                            {
                                _manualPrinters.Add(new ManualPrinterInfo(discoveryData, DateTime.Now, VerificationState.NeedsVerification));
                            }
                            else
                            {
                                _manualPrinters.Add(new ManualPrinterInfo(discoveryData, DateTime.Now, VerificationState.VerificationNotDesired));
                            }

                            manualEntryAdded = true;
                        }
                    }

                    foreach (DirectPrinterData printerContext in metadataDiscoveryDatas)
                    {
                        DirectPrinterData oldMetadataPrinterInfo = _metadataPrinters?.FirstOrDefault(x => x.PrinterName == printerContext.PrinterName);
                        if (oldMetadataPrinterInfo != null)
                        {
                            if (!printerContext.Equals(oldMetadataPrinterInfo))
                            {
                                _metadataPrinters.Remove(oldMetadataPrinterInfo);
                                _metadataPrinters.Add(printerContext);
                                metadataEntryAdded = true;
                            }
                        }
                        else
                        {
                            _metadataPrinters.Add(printerContext);
                            metadataEntryAdded = true;
                        }
                    }

                    // The loops below iterate these copies because they remove items from the live
                    // lists.
                    List<ManualPrinterInfo> snapshot = new List<ManualPrinterInfo>(_manualPrinters);
                    List<DirectPrinterData> metadataSnapshot = new List<DirectPrinterData>(_metadataPrinters);

                    foreach (ManualPrinterInfo manualPrinterInfo in snapshot)
                    {
                        if (!discoveryDatas.Exists(x => x.PrinterName == manualPrinterInfo.DiscoveryData.PrinterName))
                        {
                            _manualPrinters.Remove(manualPrinterInfo);
                            manualEntryRemoved = true;
                        }
                    }

                    foreach (DirectPrinterData metadataPrinter in metadataSnapshot)
                    {
                        if (!metadataDiscoveryDatas.Exists(x => x.PrinterName == metadataPrinter.PrinterName))
                        {
                            _metadataPrinters.Remove(metadataPrinter);
                            metadataEntryRemoved = true;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any exception is logged, and the code continues with whatever flags were
                    // already set, so changes applied before the failure are still reported.
                    ProxyLogger.Instance.Error(exception);
                }

                // Trigger Hint
                if (manualEntryRemoved || metadataEntryRemoved ||
                    (!_checkAvailability && (metadataEntryAdded || manualEntryAdded)))
                {
                    // We intentionally don't trigger a search here as the metadata and manual sections can be written multiple times by the API before the file is ready. This widget will be told
                    // to go grab the latest data once we hit the debounce timer.
                    TriggerEnumerationHint();
                }

                // Maps the four flags to the return value: changes in both sections give Both, and
                // changes in one section give that section.
                if ((manualEntryRemoved || manualEntryAdded) && (metadataEntryRemoved || metadataEntryAdded))
                {
                    return XmlSectionUpdated.Both;
                }
                else if (manualEntryRemoved || manualEntryAdded)
                {
                    return XmlSectionUpdated.ManualPrinterEntries;
                }
                else if (metadataEntryRemoved || metadataEntryAdded)
                {
                    return XmlSectionUpdated.MetadataPrinterEntries;
                }
                else
                {
                    return XmlSectionUpdated.None;
                }
            }
        }

        /// <summary>
        /// Tries up to four times, while readTries goes from 3 to 0, and only an IOException is
        /// retried. The first retry waits a random 1–249 ms, and later retries wait 250 ms each. If
        /// all four reads fail, the error is logged and null is returned, which the caller treats
        /// as no change when earlier text exists.
        /// </summary>
        private static string ReadManualPrintersXml()
        {
            int readTries = 3;
            Random generator = new Random(DateTime.Now.Millisecond);
            int retryDelayMillisecond = 0; 
            string manualPrinterXMLDocument = null;
            while (readTries >= 0)
            {
                try
                {
                    manualPrinterXMLDocument = File.ReadAllText(ManualPrintersXmlPath());
                    break;
                }
                catch (IOException ex)
                {
                    if (readTries == 0)
                    {
                        ProxyLogger.Instance.Error("ReadManualPrintersXml " + ManualPrintersXmlPath() + " error", ex);
                    }
                    else
                    {
                        if (retryDelayMillisecond == 0)
                        {
                            retryDelayMillisecond = generator.Next(1, 250);
                            ProxyLogger.Instance.Info("ReadManualPrintersXml: interval set = " + retryDelayMillisecond.ToString() + "msec");
                        }
                        else
                        {
                            retryDelayMillisecond = 250;
                        }
                       
                        Thread.Sleep(retryDelayMillisecond);
                        
                    }
                    readTries--;
                    continue;
                }
            }

            return manualPrinterXMLDocument;
        }

        /// <summary>
        /// Starts the debounce window only if it is not already running. Calls made during the
        /// window are merged into the single tick that follows.
        /// </summary>
        private static void TriggerEnumerationHint()
        {
            if (!_enumerationHintsDebounceTimer.IsEnabled)
            {
                _enumerationHintsDebounceTimer.IsEnabled = true;
                _enumerationHintsDebounceTimer.Start();
            }
        }

        /// <summary>
        /// Printers listed in the cache that still exist are marked Verified with their current
        /// data, not the cached copy. Names no longer present are removed from the cache file. A
        /// missing or invalid cache is logged and changes nothing.
        /// </summary>
        private static void LoadManualPrintersFromCache()
        {
            if (!_serviceStarted)
                return;

            if (!_checkAvailability)
                return;

            bool success = true;
            List<ManualPrinterDiscoveryData> discoveryDatas = ManualOrMetadataPrinterConfigurationManager.GetManualEntries(ManualPrintersCacheXmlPath(), out success);
            if (!success)
            {
                ProxyLogger.Instance.Error("Manual printer cache file not found or not valid at path: " + ManualPrintersCacheXmlPath());
                return;
            }
            else
            {
                foreach (ManualPrinterDiscoveryData discoveryData in discoveryDatas)
                {
                    ManualPrinterInfo oldManualPrinterInfo = _manualPrinters?.FirstOrDefault(x => x.DiscoveryData.PrinterName == discoveryData.PrinterName);
                    if (oldManualPrinterInfo != null)
                    {
                        _manualPrinters.Remove(oldManualPrinterInfo);
                        _manualPrinters.Add(new ManualPrinterInfo(oldManualPrinterInfo.DiscoveryData, DateTime.Now, VerificationState.Verified));
                    }
                    else
                    {
                        ManualOrMetadataPrinterConfigurationManager.RemoveManual(ManualPrintersCacheXmlPath(), discoveryData.PrinterName);
                    }
                }
            }
        }

        /// <summary>
        /// Each metadata printer found in the cache is removed and added again, which moves it to
        /// the end of the list. Cache entries with no current match are removed from the cache
        /// file.
        /// </summary>
        private static void LoadMetadataPrintersFromCache()
        {
            List<DirectPrinterData> metadataDatas = ManualOrMetadataPrinterConfigurationManager.GetMetadataEntries(ManualPrintersCacheXmlPath(), out var success);
            if (!success)
            {
                ProxyLogger.Instance.Error("Metadata printer cache file not found or not valid at path: " + ManualPrintersCacheXmlPath());
                return;
            }
            else
            {
                foreach (DirectPrinterData discoveryData in metadataDatas)
                {
                    DirectPrinterData oldMetadataPrinterInfo = _metadataPrinters?.FirstOrDefault(x => x.PrinterName == discoveryData.PrinterName);

                    if (oldMetadataPrinterInfo != null)
                    {
                        _metadataPrinters.Remove(oldMetadataPrinterInfo);
                        _metadataPrinters.Add(oldMetadataPrinterInfo);
                    }
                    else
                    {
                        ManualOrMetadataPrinterConfigurationManager.RemoveMetadataEntry(ManualPrintersCacheXmlPath(), discoveryData.PrinterName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the given manual list and no metadata section to the cache file. IO errors are
        /// logged; other exceptions reach the caller.
        /// </summary>
        private static void SaveManualPrintersToCache(List<ManualPrinterDiscoveryData> discoveryData)
        {
            try
            {
                ManualOrMetadataPrinterConfigurationManager.Save(ManualPrintersCacheXmlPath(), discoveryData, null);
            }
            catch (IOException ex)
            {
                ProxyLogger.Instance.Error(@"SaveManualPrintersToCache file IO error: ", ex);
            }
        }

        /// <summary>
        /// File.Delete does not throw when the file is absent; other failures are only logged.
        /// </summary>
        private static void ClearManualPrintersCache()
        {
            try
            {
                File.Delete(ManualPrintersCacheXmlPath());
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error("Error deleting manual printers cache", ex);
            }
        }

        /// <summary>
        /// Computed once and reused. The entry assembly is used, or the executing assembly when
        /// there is none, and its CodeBase URI is turned into a local directory path.
        /// </summary>
        private static string GetInstallLocation()
        {
            if (_assemblyLocation == null)
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                Uri uri = new Uri(assembly.CodeBase);
                _assemblyLocation = System.IO.Path.GetDirectoryName(uri.LocalPath);
            }
            return _assemblyLocation;
        }

        /// <summary>
        /// Subscriptions change under the lock. Handlers are called on the dispatcher thread with a
        /// system name and a provider name.
        /// </summary>
        public static void StartGettingPrinterEnumerationHints(Action<string, string> printerEnumerationHintsDelegate)
        {
            lock (_lockObject)
            {
                EnumerationHintEvent += printerEnumerationHintsDelegate;
            }
        }

        public static void StopGettingPrinterEnumerationHints(Action<string, string> printerEnumerationHintsDelegate)
        {
            lock (_lockObject)
            {
                EnumerationHintEvent -= printerEnumerationHintsDelegate;
            }
        }

        /// <summary>
        /// Compares the caller's list with the current one by printer name. For a caller list {A,B}
        /// and a current list {B,C}, removed is {A}, added is {C} and existing is {B}. The existing
        /// items are the caller's own objects, and their DirectPrinterData context gets the current
        /// user-given name written into it.
        /// </summary>
        public static void FreshenDiscoveredPrinters(
        List<PrinterNameWithContext> knownManualPrintersByCaller,
        out List<PrinterNameWithContext> existing,
        out List<PrinterNameWithContext> added,
        out List<PrinterNameWithContext> removed)
        {
            lock (_lockObject)
            {
                List<PrinterNameWithContext> knownManualPrintersByDirectPrint = EnumerateManualPrinters();

                if (_isIncludeMetadataPrinters)
                {
                    List<DirectPrinterData> usbDevicesData = EnumerateMetadataPrinters();
                    knownManualPrintersByDirectPrint.AddRange(usbDevicesData.Select(directPrinterData => new PrinterNameWithUSBContext(directPrinterData.PrinterName, directPrinterData)));
                }

                removed = knownManualPrintersByCaller.Where(knownManualPrinterByCaller => knownManualPrintersByDirectPrint.FirstOrDefault(knownManualPrinterByDirectPrint => knownManualPrinterByCaller.PrinterName == knownManualPrinterByDirectPrint.PrinterName) == null).ToList();
                added = knownManualPrintersByDirectPrint.Where(knownManualPrinterByDirectPrint => knownManualPrintersByCaller.FirstOrDefault(knownManualPrinterByCaller => knownManualPrinterByDirectPrint.PrinterName == knownManualPrinterByCaller.PrinterName) == null).ToList();
                existing = knownManualPrintersByCaller.Where(knownManualPrinterByCaller => knownManualPrintersByDirectPrint.FirstOrDefault(knownManualPrinterByDirectPrint => knownManualPrinterByDirectPrint.PrinterName == knownManualPrinterByCaller.PrinterName) != null).ToList();
                if (existing.Count > 0)
                {
                    foreach (PrinterNameWithContext printer in existing)
                    {
                        PrinterNameWithContext matched = knownManualPrintersByDirectPrint.FirstOrDefault(p => p.PrinterName == printer.PrinterName);
                        if (matched != null && printer.Context is DirectPrinterData)
                        {
                            ((DirectPrinterData)printer.Context).UserDefinedPrinterName = matched.UserGivenPrinterName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores one temporary printer, replacing any previous one; nothing is stored while
        /// stopped. portOrLocation is not stored. The printer appears in enumeration immediately,
        /// without a ping.
        /// </summary>
        public static void AddTemporaryPrinter(
            string driverName,
            string printerName,
            string hostNameOrIpAddress,
            string portOrLocation,
            string displayName)
        {
            lock (_lockObject)
            {
                if (!_serviceStarted)
                    return;

                _temporaryPrinterDiscoveryData = new ManualPrinterDiscoveryData();
                _temporaryPrinterDiscoveryData.DriverName = driverName;
                _temporaryPrinterDiscoveryData.PrinterName = printerName;
                _temporaryPrinterDiscoveryData.HostNameOrIpAddress = hostNameOrIpAddress;
                _temporaryPrinterDiscoveryData.DisplayName = displayName;
            }
        }

        public static void RemoveTemporaryPrinter()
        {
            lock (_lockObject)
            {
                if (!_serviceStarted)
                    return;

                _temporaryPrinterDiscoveryData = null;
            }
        }

        /// <summary>
        /// Appends a fixed suffix to the name. Returns null while the service is stopped.
        /// </summary>
        public static string MakePrinterName(string printerName)
        {
            lock (_lockObject)
            {
                if (!_serviceStarted)
                    return null;

                return printerName + "_manual._pdl-datastream. - direct";
            }
        }

        /// <summary>
        /// Like MakePrinterName, but with the temporary prefix added in front, so
        /// IsTemporaryPrinter recognizes the result.
        /// </summary>
        public static string MakeTemporaryPrinterName(string printerName)
        {
            lock (_lockObject)
            {
                if (!_serviceStarted)
                    return null;

                return Constants.TEMPORARY_PRINTER_PREFIX + printerName + "_manual._pdl-datastream. - direct";
            }
        }

        /// <summary>
        /// Checks only the prefix and does not take the lock. A null printerName throws a
        /// NullReferenceException.
        /// </summary>
        public static bool IsTemporaryPrinter(string printerName)
        {
            return printerName.StartsWith(Constants.TEMPORARY_PRINTER_PREFIX);
        }
    }
}
