namespace PrintersDiscovery
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Windows.Threading;
    using System.Xml;
    using Bonjour;
    using PrintEngine.Logging;
    using PrintEngine.Common.Framework.DiscoveryAndCommunication;

    /// <summary>
    /// Manages two sources of iNetwork Direct Print Printers:
    ///    We use Bonjour to watch for Printers coming online after we enumerate the printers the first time.
    ///    We keep these newly noticed printers in an XML file in our program folder.
    ///    This way if the Bonjour monitoring service is not on, we can still show the previously noticed printers.
    /// 
    /// Note that this routine had been written to be shareable between LibraryResourceHandler (more likely) and
    /// LabelTemplateEditor (less likely...)...
    /// </summary>
    public class BonjourDeviceWatcher
    {
        public static int BonjourCachedCount = 0;

        #region Private Members

        /// <summary>
        /// Public methods and Bonjour callbacks on any thread take this lock. Work on the list and
        /// the timers is also queued to the single dispatcher thread.
        /// </summary>
        private static object _lockObject = new object();   // Used to protect this multi-threaded Static class

        // Bonjour Infrastructure Plumbing...
        private const string BonjourDomainFilterForPrinting = "_pdl-datastream._tcp";
        private static DNSSDService _bonjourServiceConnection;
        private static DNSSDService _bonjourServiceBrowser;

        /// <summary>
        /// True from the start call until stop. It makes a second start call only log and return,
        /// rather than creating a second dispatcher thread.
        /// </summary>
        private static volatile bool _started = false;

        private static volatile DispatcherTimer _verifyWasRediscoveredTimer;
        private static volatile DispatcherTimer _enumerationEventDebounceTimer;

        private static event Action<string, string> EnumerationHintEvent;

        private static DateTime? _lastRefresh = null;

        /// <summary>
        /// Test and product runs using the same product files.
        /// Also, right now we are changing how the product logs so that does not work well in the lab.
        /// Also, I don't want to change the product files without lab release to prove process works OK for existing ways of things. 
        /// So, oddly, we define our timeouts this way for now...
        /// </summary>
        private static int MinimumTimeBetweenRefreshes { get; set; }
        private static int RediscoveryTimeout { get; set; }

        // When we say "singleton" we really mean "whatever is using us"
        private static List<DiscoveredBonjourDeviceRecord> _discoveredBonjourPrinters = new List<DiscoveredBonjourDeviceRecord>();

        private static string _pathToBonjourDeviceWatcherCache = null;

        // Signals that the dispatcher thread has finished starting up
        private static volatile ManualResetEvent _startupResetEvent;

        // run Bonjour processing in its own thread...
        internal static volatile DNSSDEventManagerHelper _dnsEventManagerHelper = null;
        private static volatile Dispatcher _dispatcher = null;
        #endregion Private Members

        #region Public Methods to Start/Stop Service

        public static void StartPrinterDiscoveryService(string defaultXmlArguments, string applicationXmlArguments = null)
        {
            DiscoveryServiceArguments defaultDiscoveryServiceArguments;
            DiscoveryServiceArguments applicationDiscoveryServiceArguments;

            // parse the arguments (if the program didn't pass in any arguments, we might get a null reference... deal with that)...
            defaultDiscoveryServiceArguments = !string.IsNullOrWhiteSpace(defaultXmlArguments) ? DiscoveryServiceArguments.Load(defaultXmlArguments) : null;
            applicationDiscoveryServiceArguments = !string.IsNullOrWhiteSpace(applicationXmlArguments) ? DiscoveryServiceArguments.Load(applicationXmlArguments) : null;

            lock (_lockObject)
            {
                // The check and the set below are both made under the lock, so two threads
                // starting together cannot both create a dispatcher thread.
                if (_started == false)
                {
                    ProxyLogger.Instance.Debug("Starting Bonjour Printer Discovery Service...");

                    _started = true;

                    _startupResetEvent = new ManualResetEvent(false);

                    // Set the "defaults", we'll behave better if a different program that uses us tells us
                    //   what our timeouts are relative to...
                    RediscoveryTimeout = 2000;
                    MinimumTimeBetweenRefreshes = 1000;

                    // modify the defaults because that's what the calling program said...
                    int? rediscoveryTimeout = defaultDiscoveryServiceArguments != null ? defaultDiscoveryServiceArguments.IntegerArgument("RediscoveryTimeout") : null;
                    if (rediscoveryTimeout != null)
                    {
                        RediscoveryTimeout = rediscoveryTimeout.Value;
                    }

                    int? minimumTimeBetweenRefreshes = defaultDiscoveryServiceArguments != null ? defaultDiscoveryServiceArguments.IntegerArgument("MinimumTimeBetweenRefreshes") : null;
                    if (minimumTimeBetweenRefreshes != null)
                    {
                        MinimumTimeBetweenRefreshes = minimumTimeBetweenRefreshes.Value;
                    }

                    // Get our list of previously noticed installed printers...
                    LoadPreviouslyDiscoveredBonjourPrintersFromCache();

                    StartDispatcherThreadForThisService();

                    // Blocks the caller, still holding the lock, until the dispatcher thread has
                    // captured its Dispatcher and built the timers and the first query. The
                    // finally block on that thread always sets this event, so a failed startup
                    // still releases the caller.
                    _startupResetEvent.WaitOne();

                    Thread.Sleep(10);
                }
                else
                {
                    ProxyLogger.Instance.Debug("Bonjour service already started");
                }
            }
        }

        private static void StartDiscoveryService()
        {
            if (_dispatcher == null)
            {
                ProxyLogger.Instance.Debug("Dispatcher is null");

                return;
            }

            // used to "debounce" Enumeration event triggers...
            //      ...in actual practice, as we shut down the connections, a bunch of "RemoveRecord"s fire.
            //      ...we want to wait a few milliseconds to tell our listeners that our record collection changed,
            //      ...so as we saw things leaving, we want to reset this timer so we wait until everything is settled
            //      ...to tell our listeners...
            _enumerationEventDebounceTimer = new DispatcherTimer();
            _enumerationEventDebounceTimer.IsEnabled = false;
            // The debounce window is 250 ms. All record changes inside one window collapse into
            // one cache save and one listener notification.
            _enumerationEventDebounceTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            _enumerationEventDebounceTimer.Tick += DebounceEnumerationEventsTimerEvent;

            // used to timeout rediscovery operations...
            _verifyWasRediscoveredTimer = new DispatcherTimer();
            _verifyWasRediscoveredTimer.IsEnabled = false;
            // RediscoveryTimeout is read here once, at service start, so the value parsed in
            // StartPrinterDiscoveryService must be set before the dispatcher thread is created.
            _verifyWasRediscoveredTimer.Interval = new TimeSpan(0, 0, 0, 0, RediscoveryTimeout);
            _verifyWasRediscoveredTimer.Tick += VerifyWasRediscoveredTimerEvent;

            StartBonjourQuery(true);
        }

        public static void StopPrinterDiscoveryService()
        {
            lock (_lockObject)
            {
                if (_dispatcher != null)
                {
                    // StopBonjour must run on the dispatcher thread because the COM objects were
                    // created in that thread's apartment.
                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        lock (_lockObject)
                        {
                            StopBonjour(true);
                        }
                    }));

                    // The shutdown is queued after the StopBonjour action at the same Normal
                    // priority, so the Bonjour objects are released before the dispatcher loop
                    // ends.
                    _dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                }

                _started = false;
                // The field is cleared at once, while the queued work may still be pending. Later
                // calls and Bonjour callbacks see null and return early instead of queuing onto a
                // dispatcher that is shutting down.
                _dispatcher = null;
            }
        }

        #endregion Public Methods to Start/Stop Service

        public static void RefreshDiscoveredPrinters(bool clearCache)
        {
            lock (_lockObject)
            {
                if (_dispatcher == null)
                {
                    ProxyLogger.Instance.Error("BonjourDeviceWatcher: _dispatcher is null in Refresh");
                    return;
                }

                // Only requests with clearCache set are queued. A request with false returns here
                // and never reaches the throttled rescan.
                if (clearCache == false)
                {
                    ProxyLogger.Instance.Debug("clearCache == false");
                    return;
                }

                _dispatcher.BeginInvoke(new Action(() =>
                {
                    lock (_lockObject)
                    {
                        RefreshDiscoveredBonjourDevicesInternal(clearCache);
                    }
                }), null);
            }
        }

        public static List<PrinterNameWithContext> EnumerateDiscoveredPrinters()
        {
            lock (_lockObject)
            {
                return EnumerateBonjourPrinters();
            }
        }


        public static void StartGettingPrinterEnumerationHints(Action<string /* deviceInterface */, string /* directPrintProvider */> printerEnumerationHintsDelegate)    // called by DiscoveryManagerImplementation
        {
            lock (_lockObject)
            {
                // Subscribers are added under the lock. The debounce tick copies the handler list
                // before calling it outside the lock.
                EnumerationHintEvent += printerEnumerationHintsDelegate;
                return;
            }
        }

        // We are deprecating this particular service...
        public static void StopGettingPrinterEnumerationHints(Action<string /* deviceInterface */, string /* directPrintProvider */> printerEnumerationHintsDelegate)     // called by DiscoveryManagerImplementation
        {
            lock (_lockObject)
            {
                EnumerationHintEvent -= printerEnumerationHintsDelegate;
                return;
            }
        }

        public static void FreshenDiscoveredPrinters(
            List<PrinterNameWithContext> knownBonjourPrintersByCaller,
            out List<PrinterNameWithContext> existing,
            out List<PrinterNameWithContext> added,
            out List<PrinterNameWithContext> removed)
        {
            lock (_lockObject)
            {
                // The caller's list is compared with a fresh snapshot taken under the lock, so the
                // three results all describe one consistent state.
                List<PrinterNameWithContext> knownBonjourPrintersByDirectPrint = EnumerateBonjourPrinters();

                // All three lists are matched only on PrinterName. existing holds the caller's own
                // objects, while added holds newly built ones. Printers that appear twice on
                // either side are kept in every list they match.
                removed = knownBonjourPrintersByCaller.Where(knownBonjourPrinterByCaller =>
                    knownBonjourPrintersByDirectPrint.FirstOrDefault(knownBonjourPrinterByDirectPrint =>
                        knownBonjourPrinterByCaller.PrinterName == knownBonjourPrinterByDirectPrint.PrinterName) == null).ToList();

                added = knownBonjourPrintersByDirectPrint.Where(knownBonjourPrinterByDirectPrint =>
                    knownBonjourPrintersByCaller.FirstOrDefault(knownBonjourPrinterByCaller =>
                        knownBonjourPrinterByDirectPrint.PrinterName == knownBonjourPrinterByCaller.PrinterName) == null).ToList();

                existing = knownBonjourPrintersByCaller.Where(knownBonjourPrinterByCaller =>
                    knownBonjourPrintersByDirectPrint.FirstOrDefault(knownBonjourPrinterByDirectPrint =>
                        knownBonjourPrinterByDirectPrint.PrinterName == knownBonjourPrinterByCaller.PrinterName) != null).ToList();
            }
        }

        #region Private Methods

        private static void VerifyWasRediscoveredTimerEvent(object sender, EventArgs e)
        {
            lock (_lockObject)
            {
                // This guard skips a tick that was already queued before the timer was disabled by
                // a later refresh or by an earlier tick.
                if (_verifyWasRediscoveredTimer.IsEnabled == false)
                {
                    return;
                }

                // Only on time out rediscovery...
                _verifyWasRediscoveredTimer.IsEnabled = false;
                _verifyWasRediscoveredTimer.Stop();

                // This runs only once per refresh, because the tick disables the timer. A later
                // refresh must re-arm it.
                RemoveNotRediscoveredBonjourPrinterRecords();
            }
        }

        private static void DebounceEnumerationEventsTimerEvent(object sender, EventArgs e)
        {
            lock (_lockObject)
            {
                // The debounce is one-shot. After the first tick it stays off until
                // TriggerEnumerationEvent arms it again, so any number of changes within 250 ms
                // produce one save and one notification.
                _enumerationEventDebounceTimer.IsEnabled = false;
                _enumerationEventDebounceTimer.Stop();

                ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher: DebounceEnumerationEventsTimerEvent - {0}", string.Join(":", _discoveredBonjourPrinters.Select(o => o.HostName))));

                // Save whatever we have discovered in an XML file in this folder...
                SaveDiscoveredBonjourPrintersToCache();
            }

            // Listeners are called outside the lock, because the class comment on
            // TriggerEnumerationEvent says the listener calls back in to enumerate. The handler
            // list is copied first so a concurrent unsubscribe cannot null it between the check
            // and the call.
            Action<string, string> hintEvent = EnumerationHintEvent;
            if (hintEvent != null)
            {
                // A throwing listener is logged and swallowed so it cannot end the dispatcher
                // loop. It also stops any remaining subscribers of this multicast delegate from
                // being called in this round.
                try
                {
                    hintEvent(Constants.DIRECT_PRINT_SYSTEM_NAME, Constants.DIRECT_PRINT_PROVIDER_BONJOUR);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(string.Format("DebounceEnumerationEvents: {0}", ex.ToString()));
                }
            }
        }

        private static void BonjourDispatcherThread()
        {
            try
            {
                while (Dispatcher.CurrentDispatcher == null)
                {
                    // hope this doesn't really happen...
                    Thread.Sleep(2);
                }

                // The timers created next in StartDiscoveryService bind to the current thread's
                // Dispatcher, so they must be created on this thread after it is captured.
                _dispatcher = Dispatcher.CurrentDispatcher;
                StartDiscoveryService();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
            finally
            {
                _startupResetEvent.Set();
            }

            // Dispatcher.Run must come after the reset event is set, because Run does not return
            // until shutdown. Every timer tick and every action queued with BeginInvoke runs
            // inside this loop on this thread.
            Dispatcher.Run();
        }

        private static void StartDispatcherThreadForThisService()
        {
            if (_dispatcher == null)
            {
                Thread m_dispatcherThread = new Thread(new ThreadStart(BonjourDispatcherThread)); // Run all operations on this thread
                // The thread is STA so the Bonjour COM objects created on it live in this thread's
                // apartment, and the DispatcherTimer ticks come back on this same thread.
                m_dispatcherThread.SetApartmentState(ApartmentState.STA);
                m_dispatcherThread.IsBackground = true; //  Make sure it shutsdown when we go away. 
                m_dispatcherThread.Name = "BonjourDeviceWatcher";
                m_dispatcherThread.Start(); // Begin execution
            }
        }

        private static void StartBonjourQuery(bool startingService)
        {
            // This precondition requires that StopBonjour has run first. Two helpers or two
            // browsers alive together would deliver every callback twice.
            if (_dnsEventManagerHelper != null)
            {
                throw new InvalidOperationException("_dnsEventManagerHelper not null");
            }

            if( _bonjourServiceBrowser != null )
            {
                throw new InvalidOperationException("_bonjourServiceBrowser not null");
            }

            // DNSSDEventManagerClass class is a COM component that defines callbacks for various DNS-SD events.
            // It is also a .NET event source that fires corresponding events - this is when you will be notified 
            // as soon as your service is registered.
            try
            {
                DNSSDEventManager eventManager = (DNSSDEventManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("BEEB932A-8D4A-4619-AEFE-A836F988B221")));
                _dnsEventManagerHelper = new DNSSDEventManagerHelper();
                _dnsEventManagerHelper.ActivateCallbacks(eventManager);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(string.Format("BonjourDeviceWatcher Exception: {0}", ex.ToString()));
                return;
            }

            if (startingService)
            {
                try
                {
                    _bonjourServiceConnection = (DNSSDService)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("24CD4DE9-FF84-4701-9DC1-9B69E0D1090A")));
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                    // Callbacks are switched off before the helper is dropped, so no half-built
                    // query keeps receiving events. It also lets the next call pass the
                    // null-helper precondition.
                    if (_dnsEventManagerHelper != null)
                    {
                        _dnsEventManagerHelper.DeactivateCallbacks();
                    }

                    _dnsEventManagerHelper = null;
                    return;
                }
            }

            // The refresh throttle is measured from here. It is set whether or not Browse then
            // succeeds, so a failed query still delays the next refresh by
            // MinimumTimeBetweenRefreshes.
            _lastRefresh = DateTime.UtcNow;

            try
            {
                // The connection can be null here when a refresh follows a startup whose
                // connection creation failed. In that case no browse starts, but the new helper
                // stays active.
                if (_bonjourServiceConnection != null)
                {
                    _bonjourServiceBrowser = _bonjourServiceConnection.Browse((DNSSDFlags)0, 0, BonjourDomainFilterForPrinting, null, _dnsEventManagerHelper.DNSSDEventManager);
                }
            }

            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// This attribute lets the catch blocks below handle access violations and similar
        /// corrupted-state exceptions from the COM calls. Without it, .NET Framework 4 and later
        /// would not deliver them to managed catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void StopBonjour(bool stoppingService)
        {
            if (_dnsEventManagerHelper != null)
            {
                // Stop hearing things we are not really interested in hearing anymore...for now literally...
                try
                {
                    _dnsEventManagerHelper.DeactivateCallbacks();
                    // The helper is cleared so that StartBonjourQuery, which throws when a helper
                    // already exists, can build a new one on the next refresh.
                    _dnsEventManagerHelper = null;
                }
                catch (Exception ex)
                {
                    // this should never happen, but it's not uncommon in the test harness..
                    _dnsEventManagerHelper = null;
                    ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher.StopBonjour() exception: {0}", ex.ToString()));
                }
            }

            if (_bonjourServiceBrowser != null)
            {
                // stop looking for more printers...
                try
                {
                    _bonjourServiceBrowser.Stop();
                }
                catch (Exception ex)
                {
                    // this should never happen, but it's not uncommon in the test harness..
                    ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher Exception: {0}", ex.ToString()));
                }

                _bonjourServiceBrowser = null;
            }

            if (_bonjourServiceConnection != null)
            {
                // Another socket in a different apartment trying to talk to this service will cause a process corruption, so don't close this
                // unless we are really closing the service...
                if (stoppingService == true)
                {
                    // we're done with the service completely at this point...
                    try
                    {
                        _bonjourServiceConnection.Stop();
                    }
                    catch (Exception ex)
                    {
                        // this should never happen, but it's not uncommon in the test harness..
                        ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher Exception: {0}", ex.ToString()));
                    }

                    _bonjourServiceConnection = null;
                }
            }
        }

        /// <summary>
        /// The UI listener on this event will call us back to get our list of Discovered printers, 
        /// so we have to tell them _after_ we finish updating our discovered printers...
        /// </summary>
        private static void TriggerEnumerationEvent()
        {
            if (_dispatcher == null)
            {
                return;
            }

            // The debounce timer belongs to the dispatcher thread. VerifyAccess throws if a caller
            // reaches this method from any other thread.
            _dispatcher.VerifyAccess();

            // Debounce "rapid" event possibilities...
            if (_enumerationEventDebounceTimer.IsEnabled == false)
            {
                _enumerationEventDebounceTimer.IsEnabled = true;
                _enumerationEventDebounceTimer.Start();
            }                    
        }

        /// <summary>
        /// The Windows 7 system can "turn off" the Bonjour service for our program if our UI
        /// hasn't been used in a while.  Allow our program to "shake up" the Bonjour Services
        /// in the system...
        /// </summary>
        private static void RefreshDiscoveredBonjourDevicesInternal(bool clearCache)
        {
            if (_dispatcher == null)
            {
                ProxyLogger.Instance.Error("BonjourDeviceWatcher: _dispatcher is null in RefreshBonjourDeviceRecordsInternal");
                return;
            }

            _dispatcher.VerifyAccess();

            if (_lastRefresh != null)
            {
                // Example with the 1000 ms default: if the last query started 600 ms ago, this
                // refresh is dropped without a scan and without clearing the cache.
                if (DateTime.UtcNow.Subtract(_lastRefresh.Value).TotalMilliseconds < MinimumTimeBetweenRefreshes)
                {
                    return;
                }
            }

            if (clearCache == true)
            {
                RemovePreviouslyDiscoveredBonjourDevicesCache();
            }

            // A pending debounce tick is cancelled here so the cache file is not rewritten in the
            // middle of the rescan, while most flags are false.
            _enumerationEventDebounceTimer.IsEnabled = false;
            _enumerationEventDebounceTimer.Stop();

            // Passing false keeps _bonjourServiceConnection open and drops only the browser and
            // the callbacks. The comment in StopBonjour explains why this connection is closed
            // only when the service itself stops.
            StopBonjour(false);

            foreach (DiscoveredBonjourDeviceRecord discoveredBonjourPrinter in _discoveredBonjourPrinters)
            {
                // If we DON'T rediscover this record again before our timer expires,
                // we want to _remove_ it from this list...
                discoveredBonjourPrinter.WasRediscovered = clearCache ? false : true;
            }

            //
            // Start watching for printers again, which should fire ResolvedLost events
            // for every printer that is already "up".
            //
            StartBonjourQuery(false);

            //
            // Give all those ResolvedLost events a few seconds to enumerate before tossing every thing
            // that didn't notify us in this round...
            //
            _verifyWasRediscoveredTimer.IsEnabled = false;      // Why do I do this?  BECAUSE there are ways I can't figure out right now
            _verifyWasRediscoveredTimer.Stop();                 // to reset this timer, but I've tried lots of different ways, thus this code
            _verifyWasRediscoveredTimer.IsEnabled = true;
            _verifyWasRediscoveredTimer.Start();
        }

        private static void RemoveNotRediscoveredBonjourPrinterRecords()
        {
            bool recordsWereRemoved = false;

            //
            // Remove every record that we didn't rediscover in our timeout time-span...
            // We don't remove it if we didn't get all the "I'm not there anymore" callbacks for those records,
            // but we don't trigger an event if we removed them because we didn't get notifies,
            // but the user doesn't see those records anyway because they are timed out and we remove them here...
            //
            List<DiscoveredBonjourDeviceRecord> recordsToRemove = new List<DiscoveredBonjourDeviceRecord>();

            foreach (DiscoveredBonjourDeviceRecord discoveredBonjourPrinter in _discoveredBonjourPrinters)
            {
                if (discoveredBonjourPrinter.WasRediscovered == false)
                {
                    recordsToRemove.Add(discoveredBonjourPrinter);
                    recordsWereRemoved = true;
                }
            }

            foreach (DiscoveredBonjourDeviceRecord discoveredBonjourPrinter in recordsToRemove)
            {
                _discoveredBonjourPrinters.Remove(discoveredBonjourPrinter);
            }

            // ...this should give our listeners all of the new printers
            if (recordsWereRemoved == true)
            {
                TriggerEnumerationEvent();
            }
        }

        private static string GetInstallLocation()
        {
            // The folder is found once and reused. It is the entry assembly's folder, or this
            // assembly's folder when there is no entry assembly, so the cache lives beside the
            // program.
            if (string.IsNullOrEmpty(_pathToBonjourDeviceWatcherCache))
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                Uri u = new Uri(entryAssembly.CodeBase);
                _pathToBonjourDeviceWatcherCache = Path.GetDirectoryName(u.LocalPath);
            }

            return _pathToBonjourDeviceWatcherCache;
        }


        private static void SaveDiscoveredBonjourPrintersToCache()
        {
            try
            {
                string discoveredDirectPrinterCachePath = Path.Combine(GetInstallLocation(), "SyranexInstalledDirectPrinters.xml");

                // Each save replaces the whole file. If the writer fails partway, the exception is
                // only logged at Debug level, and the file can be left truncated until the next
                // save.
                XmlTextWriter xtw = new XmlTextWriter(discoveredDirectPrinterCachePath, Encoding.UTF8);
                xtw.WriteStartDocument(true);                                     // REQUIRED FIRST Statement
                xtw.Formatting = Formatting.Indented;
                xtw.Indentation = 2;

                xtw.WriteStartElement("Enumed_Printers");

                foreach (DiscoveredBonjourDeviceRecord discoveredBonjourPrinter in _discoveredBonjourPrinters)
                {
                    // Records still waiting for rediscovery are left out of the file. A rescan
                    // that has not finished therefore cannot write printers that are about to be
                    // dropped.
                    if (discoveredBonjourPrinter.WasRediscovered == false)
                    {
                        // _discoveredBonjourPrinters isn't as "decorated" in the "WasRediscovered" case, so if we're not
                        // keeping this record don't write it out...
                        continue;
                    }

                    xtw.WriteStartElement("Printer");

                    xtw.WriteStartElement("Enumed_PrinterName");
                    xtw.WriteString(discoveredBonjourPrinter.PrinterName);
                    xtw.WriteEndElement();

                    // The device path and IP address are written as empty elements. The loader
                    // reads only the name, host name and type, so these empty values are never
                    // used.
                    xtw.WriteStartElement("Enumed_DevicePath");
                    xtw.WriteEndElement();

                    xtw.WriteStartElement("Enumed_PrinterType");
                    xtw.WriteString("Network");
                    xtw.WriteEndElement();

                    xtw.WriteStartElement("Enumed_HostName");
                    xtw.WriteString(discoveredBonjourPrinter.HostName);
                    xtw.WriteEndElement();

                    xtw.WriteStartElement("Enumed_IPAddress");
                    xtw.WriteEndElement();              // Forcing this to be readable is "non-trivial"

                    xtw.WriteEndElement();
                    // This counter only grows. It counts every record written across all saves
                    // since the process started, not the size of the current file.
                    BonjourCachedCount++;
                }

                xtw.WriteEndElement();
                xtw.WriteEndDocument();                                           // Tie up loose ends (shouldn't be any)

                xtw.Close();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug(ex);
            }
        }

        private static void LoadPreviouslyDiscoveredBonjourPrintersFromCache()
        {
            string discoveredDirectPrinterCachePath = Path.Combine(GetInstallLocation(), "SyranexInstalledDirectPrinters.xml");

            // The in-memory list is cleared before reading, so a missing or unreadable file leaves
            // no cached printers instead of stale ones.
            _discoveredBonjourPrinters.Clear();

            try
            {
                if (File.Exists(discoveredDirectPrinterCachePath) == true)
                {
                    XmlDocument doc = new XmlDocument();
                    // A null resolver stops the XML document from fetching external entities or
                    // DTDs named inside the cache file.
                    doc.XmlResolver = null;
                    doc.Load(discoveredDirectPrinterCachePath);
                    XmlNodeList printerNodeList = doc.SelectNodes("Enumed_Printers/Printer");
                    foreach (XmlNode printerNode in printerNodeList)
                    {
                        XmlElement enumPrinterTypeElement = printerNode["Enumed_PrinterType"];
                        // Any Printer node without an Enumed_PrinterType child throws here. The
                        // catch below then ends the whole load, keeping only the records already
                        // added.
                        if (enumPrinterTypeElement.InnerText != "Network") // Check Type to make sure it is a network Printer
                        {
                            continue;
                        }

                        XmlElement enumPrinterNameElement = printerNode["Enumed_PrinterName"];
                        string printerName = enumPrinterNameElement.InnerText;

                        XmlElement enumHostNameElement = printerNode["Enumed_HostName"];
                        string hostname = enumHostNameElement.InnerText;

                        // Cached records are loaded already marked as rediscovered, so they are
                        // listed at once and survive until a refresh with clearCache resets the
                        // flags.
                        DiscoveredBonjourDeviceRecord discoveredBonjourPrinter = DiscoveredBonjourDeviceRecord.Create(printerName, hostname, true);
                        if (discoveredBonjourPrinter == null)
                        {
                            // Note that if we could have put a stale record in our cache because the power was turned off when we shutdown,
                            // that record will time out and get filtered here...
                            continue;
                        }

                        _discoveredBonjourPrinters.Add(discoveredBonjourPrinter);
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
        }

        private static void RemovePreviouslyDiscoveredBonjourDevicesCache()
        {
            try
            {
                string discoveredDirectPrinterCachePath = Path.Combine(GetInstallLocation(), "SyranexInstalledDirectPrinters.xml");

                if (File.Exists(discoveredDirectPrinterCachePath) == true)
                {
                    File.Delete(discoveredDirectPrinterCachePath);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
        }

        private static Dictionary<string, string> CreateDiscoveredBonjourPrinterInfo(DiscoveredBonjourDeviceRecord discoveredBonjourPrinter)
        {
            Dictionary<string, string> devicePrinterInfo = new Dictionary<string, string>
                {
                    { Constants.PrinterName, discoveredBonjourPrinter.PrinterName },
                    { Constants.DevicePath, string.Empty },
                    { Constants.PrinterType, string.Empty },
                    { Constants.HostName, discoveredBonjourPrinter.HostName },
                    { Constants.IPAddress, string.Empty },
                    { Constants.PortName, string.Empty },
                    { Constants.DoNotKeepIfDriverUnknownKeyName, Constants.DoNotKeepIfDriverUnknownKeyValueTrue }
                };

            return devicePrinterInfo;
        }

        private static List<PrinterNameWithContext> EnumerateBonjourPrinters()
        {
            List<Dictionary<string, string>> discoveredBonjourPrintersPrinterInfo = new List<Dictionary<string, string>>();
            foreach (DiscoveredBonjourDeviceRecord discoveredBonjourPrinter in _discoveredBonjourPrinters)
            {
                Dictionary<string, string> devicePrinterInfo = CreateDiscoveredBonjourPrinterInfo(discoveredBonjourPrinter);

                discoveredBonjourPrintersPrinterInfo.Add(devicePrinterInfo);
            }

            // DiscoveryManager.CreateDirectPrintDataList can return fewer entries than it was
            // given. ServiceResolved depends on that to reject devices that are not direct-print
            // printers.
            List<PrinterNameWithContext> bonjourPrintersWithPrinterInfo = DiscoveryManager.CreateDirectPrintDataList(Constants.DIRECT_PRINT_PROVIDER_BONJOUR, discoveredBonjourPrintersPrinterInfo)
                .Select(directPrinterData => new PrinterNameWithNetworkContext(directPrinterData.PrinterName, directPrinterData))
                .ToList<PrinterNameWithContext>();

            return bonjourPrintersWithPrinterInfo;
        }

        #endregion Private Methods

        #region Incoming Event Callbacks from Bonjour

        internal static void DnsEventManagerOperationFailed(DNSSDEventManagerHelper helper, DNSSDService service, DNSSDError error)
        {
            // Failures reported to a helper whose callbacks were deactivated, such as one from a
            // previous query, are dropped without logging.
            if (helper.CallbacksWereActivated == false)
            {
                return;
            }

            ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher: Bonjour Operation Failed - \"{0}\"", error.ToString()));
        }

        internal static void DnsEventManagerServiceLost(DNSSDEventManagerHelper helper, DNSSDService browser, DNSSDFlags flags, uint ifIndex, string serviceName, string regtype, string domain)
        {
            // rather annoyingly, if we can't reach the IP address the printer still exists but generates
            // this notify, so _all_ we can do in this case is hope that we see
            // ServiceFound on this printer again so we can rediscover it.
            // Unfortunately these "Found/Resolved" events can occur outside the context of a "query dispatcher"
            // context, so we need our own dispatcher for this event and this thread...
            ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher: Service Lost = {0}", serviceName));

            lock (_lockObject)
            {
                if (_dispatcher == null)
                {
                    ProxyLogger.Instance.Debug("Dispatcher is null");
                    return;
                }

                Action machine = new Action(() =>
                    {
                        // This is checked again inside the queued action because a refresh may
                        // have switched off this helper's callbacks after the action was queued.
                        if (helper.CallbacksWereActivated == false)
                        {
                            return;
                        }

                        // A lost service is matched on ServiceName, while ServiceResolved adds and
                        // matches records by PrinterName.
                        lock (_lockObject)
                        {
                            DiscoveredBonjourDeviceRecord discoveredBonjourDevice = _discoveredBonjourPrinters.FirstOrDefault(o => o.ServiceName == serviceName);
                            if (discoveredBonjourDevice != null)
                            {
                                _discoveredBonjourPrinters.Remove(discoveredBonjourDevice);
                                TriggerEnumerationEvent();
                            }
                        }
                    });

                // The action runs inline when Bonjour calls back on the dispatcher thread itself.
                // Otherwise it is queued to that thread, because the list and the timers may only
                // be touched there.
                if (_dispatcher.CheckAccess() == true)
                {
                    machine.Invoke();
                }
                else
                {
                    _dispatcher.BeginInvoke(machine);
                }
            }
        }

        internal static void DnsEventManagerServiceResolved(DNSSDEventManagerHelper helper, DNSSDService service, DNSSDFlags flags, uint ifIndex, string printerName, string hostname, ushort port, TXTRecord txtRecord)
        {
            // First, I need to know if this is something I recognize...
            ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher: Service Resolved = [{0}]", printerName));

            // Rather annoyingly, if we can't reach the IP address the printer still exists but generates
            // this notify, so _all_ we can do in this case is hope that we see
            // ServiceFound on this printer again so we can rediscover it.
            // Unfortunately these "Found/Resolved" events can occur outside the context of a "query dispatcher"
            // context, so we need our own dispatcher for this event and this thread...

            lock (_lockObject)
            {
                if (_dispatcher == null)
                {
                    ProxyLogger.Instance.Debug("Dispatcher is null");
                    return;
                }

                Action machine = new Action(() =>
                {
                    // We haven't "cancelled" the Bonjour callbacks if we've activated them...
                    if (helper.CallbacksWereActivated == false)
                    {
                        return;
                    }

                    // Note that two or more users could log in to the same PC and get the same callback
                    // here in which case they would share the same Bonjour Discovery Printer, which is a feature.
                    DiscoveredBonjourDeviceRecord discoveredBonjourDevice = _discoveredBonjourPrinters.FirstOrDefault(o => o.PrinterName == printerName);
                    if (discoveredBonjourDevice == null)
                    {
                        //
                        // Only fire this event if the record doesn't already exist...
                        //
                        ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher: Printer Name = [{0}], HostName = [{1}] [unknown]", printerName, hostname));

                        DiscoveredBonjourDeviceRecord discoveredBonjourPrinter = DiscoveredBonjourDeviceRecord.Create(printerName, hostname, true);
                        if (discoveredBonjourPrinter == null)
                        {
                            // Note that if we could have put a stale record in our cache because the power was turned off when we shutdown,
                            // that record will time out and get filtered here...
                            return;
                        }

                        Dictionary<string, string> devicePrinterInfo = CreateDiscoveredBonjourPrinterInfo(discoveredBonjourPrinter);
                        List<Dictionary<string, string>> discoveredBonjourPrintersPrinterInfo = new List<Dictionary<string, string>> { devicePrinterInfo };
                        List<DirectPrinterData> bonjourPrintersWithPrinterInfo = DiscoveryManager.CreateDirectPrintDataList(Constants.DIRECT_PRINT_PROVIDER_BONJOUR, discoveredBonjourPrintersPrinterInfo);

                        // we may have put a spurrious record into our database that we cached when we shutdown
                        // with a device that isn't a direct print printer, if so, remove it here...
                        bool printerFilterTestedTrue = bonjourPrintersWithPrinterInfo.Count > 0;
                        if (printerFilterTestedTrue == true)
                        {
                            // ...if we got called back, we tested ok in the direct print provider world
                            ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher: Adding Resolved Direct Print Printer = [{0}]", printerName));
                            lock (_lockObject)
                            {
                                _discoveredBonjourPrinters.Add(discoveredBonjourPrinter);
                                TriggerEnumerationEvent();
                            }
                        }
                        else
                        {
                            ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher: Resolved Printer Is Not A Direct Print Printer = [{0}]", printerName));
                        }
                    }
                    else
                    {
                        // We don't fire this event here, we already have the record...

                        // Low rent attempt to see if this printer needs to be checked for refresh...
                        ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher: Printer Name = [{0}], HostName = [{1}] [already known]", printerName, hostname));

                        // The cache is saved at once only on the switch from false to true.
                        // Repeated resolves of a printer already confirmed cause no disk writes.
                        if (discoveredBonjourDevice.WasRediscovered == false)
                        {
                            discoveredBonjourDevice.WasRediscovered = true;

                            // We detected some change in our system without other changes from the naturally notifying logic, 
                            // make sure our cache is updated on our disk just in case everything around gets spun down...
                            SaveDiscoveredBonjourPrintersToCache();
                        }
                    }
                });

                if (_dispatcher.CheckAccess() == true)
                {
                    machine.Invoke();
                }
                else
                {
                    _dispatcher.BeginInvoke(machine);
                }
            }
        }

        internal static void DnsEventManagerServiceFound(DNSSDEventManagerHelper helper, DNSSDService browser, DNSSDFlags flags, uint ifIndex, string serviceName, string regtype, string domain)
        {
            // the call to resolve has to come "from" the Bonjour thread...
            ProxyLogger.Instance.Debug(string.Format("BonjourDeviceWatcher: Service Found = {0}", serviceName));

            lock (_lockObject)
            {
                // Only do something if we are still alive...
                if (_bonjourServiceBrowser == null)
                {
                    return;
                }

                if (_dispatcher == null)
                {
                    ProxyLogger.Instance.Debug("Dispatcher is null");
                    return;
                }

                Action machine = new Action(() =>
                {
                    if (helper.CallbacksWereActivated == false)
                    {
                        return;
                    }

                    // Resolve is called on the dispatcher thread. Its answer comes back through
                    // the current helper's event manager as DnsEventManagerServiceResolved.
                    _bonjourServiceConnection.Resolve((DNSSDFlags)0, ifIndex, serviceName, regtype, domain, _dnsEventManagerHelper.DNSSDEventManager);
                });

                if (_dispatcher.CheckAccess() == true)
                {
                    machine.Invoke();
                }
                else
                {
                    _dispatcher.BeginInvoke(machine);
                }
            }
        }

        #endregion Incoming Event Callbacks from Bonjour
    }

    #region Private Class Definitions

    class BrowseData
    {
        public uint InterfaceIndex { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Domain { get; set; }
    }

    #endregion Private Class Definitions
}
