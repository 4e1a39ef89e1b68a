/*
 * Reads two event-log feeds for the whole process and turns them into UI state. The shared-state
 * feed supplies one newest record, which refreshes the shared-state view model and reports changes
 * in channel count. The log-record feed fills an ObservableCollection of view models that is kept
 * newest first and capped in size. The Initialize* methods only store names, controllers, timeouts
 * and limits, so they must run before the StartReading* methods that read them. Each StartReading
 * method captures the calling thread's dispatcher and runs every callback on it. FilterRecords
 * installs a predicate through ApplyFilterInterface and recounts errors, warnings and
 * informationals, which are published through PropertyChanged.
 */
using DaEventViewerRuntime.Logging;
using DaEventViewerRuntime.SharedState;
using DaEventViewerRuntime.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace DaEventViewerRuntime
{
    public class EventViewerRecordsServiceManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the new count when the newest shared-state record shows a channel count
        /// different from the last one reported.
        /// </summary>
        public delegate void NumberOfChannelsChangedDelegate(int numberOfChannels);
        public event NumberOfChannelsChangedDelegate NumberOfChannelsChanged;

        //**********
        //  Singleton (these assignments are inline which forces beforefieldinit semantics)
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Created lazily on first access to Instance and then never replaced, so every caller
        /// shares one collection, one pair of services and one set of parameters.
        /// </summary>
        private static EventViewerRecordsServiceManager _singletonInstance = null;

        public static EventViewerRecordsServiceManager Instance
        {
            get
            {
                // Checking first without the lock avoids taking it on every access once the
                // instance exists.
                if (_singletonInstance == null)
                {
                    lock (_lockObject)
                    {
                        // Checked again inside the lock so that two threads that both passed the
                        // outer check still create only one instance.
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new EventViewerRecordsServiceManager();
                        }
                    }
                }
                return _singletonInstance; 
            }
        }
        //  Singleton
        //**********

        private EventViewerRecordsServiceManager()
        {
            // Created once here and held in a readonly field, so DaServiceLogRecords returns the
            // same collection for the life of the process and views can re-query it after being
            // recreated.
            _daServiceLogRecords = new ObservableCollection<UI.DaServiceLogRecordViewModel>();
        }

        public event ShowNotificationDelegate ShowNotification;
        /// <summary>
        /// The list holds the new view models in the order they now occupy at the head of
        /// DaServiceLogRecords, because each one is added with AddFirst while it is also inserted
        /// at index 0.
        /// </summary>
        public delegate void ShowNotificationDelegate(LinkedList<UI.DaServiceLogRecordViewModel> newLogRecordViewModels);
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            // Copying to a local first means a handler that unsubscribes between the null check
            // and the call cannot cause a null reference.
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null) { temp(this, new PropertyChangedEventArgs(name)); }
        }

        /// <summary>
        /// Services for the two feeds. Each is killed in Shutdown and disconnected in
        /// StopReadingAllRecordsAndShowConnectionError, and one is passed to its StartReading
        /// method.
        /// </summary>
        private readonly EventViewerRecordsService<DaServiceLogRecord> _logRecordsEventViewerRecordsService = new EventViewerRecordsService<DaServiceLogRecord>();
        private readonly EventViewerRecordsService<DaServiceSharedState> _sharedStateEventViewerRecordsService = new EventViewerRecordsService<DaServiceSharedState>();
        private readonly ObservableCollection<UI.DaServiceLogRecordViewModel> _daServiceLogRecords;

        /// <summary>
        /// Starts with an empty view model, so the getter returns a usable object before any
        /// shared-state record arrives.
        /// </summary>
        private DaServiceSharedStateViewModel _daServiceSharedState = new DaServiceSharedStateViewModel();

        // All app wide event views should query this property to draw their content to the UI.
        // Binding does not work because when the GUI is closed/reopened the next GUI instance does not displays
        // its content (which it did not bind) but rather the old remembered binding (that references 
        // this old visual tree), so for that reason we expose interface property.
        public ObservableCollection<UI.DaServiceLogRecordViewModel> DaServiceLogRecords => _daServiceLogRecords;

        /// <summary>
        /// Set by the UI. FilterRecords does nothing while this is null, but
        /// InitializeFilterParameters calls it with no null check, so it must be set before that
        /// method is called directly.
        /// </summary>
        public UI.IApplyFilter ApplyFilterInterface { get; set; }

        public UI.DaServiceSharedStateViewModel DaServiceSharedStateViewModel
        {
            get { return _daServiceSharedState; }
            set
            {
                // Compares references, so assigning the instance already held raises no
                // PropertyChanged.
                if (_daServiceSharedState != value)
                {
                    _daServiceSharedState = value;
                    NotifyPropertyChanged("DaServiceSharedStateViewModel");
                }
            }
        }

        /// <summary>
        /// Kills both services in turn and always reports Success.
        /// </summary>
        public EventViewerResult Shutdown()
        {
            _logRecordsEventViewerRecordsService.Kill();
            _sharedStateEventViewerRecordsService.Kill();
            return EventViewerResult.Success();
        }

        /// <summary>
        /// Only stores values. The timeout and read count are used when reading starts, and the
        /// keep count caps the collection in DaServiceLogRecordsAvailable. If this is never called,
        /// the keep count is 0 and every log-record callback empties the collection.
        /// </summary>
        public EventViewerResult InitializeServiceParameters(int connectionTimeout,
                                                              int maxNumberOfOlderRecordsToRead,
                                                              int maxNumberOfOlderRecordsToKeep)
        {

            _connectionTimeout = connectionTimeout;
            _maxNumberOfOlderRecordsToRead = maxNumberOfOlderRecordsToRead;
            _maxNumberOfOlderRecordsToKeep = maxNumberOfOlderRecordsToKeep;

            return EventViewerResult.Success();
        }

        /// <summary>
        /// Stored for StartReadingSharedStateAndShowUI, which reads these fields when it is called.
        /// </summary>
        public EventViewerResult InitializeSharedStateServiceParameters(string sharedStateLogName, string sharedStateSourceName,
                                                                        IEventViewerRecordsAppStartupControllerHelper sharedStateRecordsController)
        {
            _sharedStateLogName = sharedStateLogName;
            _sharedStateSourceName = sharedStateSourceName;
            _sharedStateRecordsController = sharedStateRecordsController;

            return EventViewerResult.Success();
        }

        /// <summary>
        /// Stored for StartReadingErrogLogRecordsAndShowUI. The controller is also used by
        /// StopReadingAllRecordsAndShowConnectionError to show its error screen.
        /// </summary>
        public EventViewerResult InitializeEventRecordsServiceParameters(string eventRecordsLogName, string eventRecordsSourceName,
                                                            IEventViewerRecordsAppStartupControllerHelper eventRecordsController)
        {
            _eventRecordsLogName = eventRecordsLogName;
            _eventRecordsSourceName = eventRecordsSourceName;
            _eventRecordsController = eventRecordsController;

            return EventViewerResult.Success();
        }

        public void InitializeFilterParameters(uint[] channelsToShow, string detailsFilter, UI.NotificationTrigger eventRecordsToShow)
        {
            if (channelsToShow != null)
            {
                // Cloned so that a caller who later changes its own array does not change the
                // channels captured by the predicate.
                channelsToShow = (uint[])channelsToShow.Clone();
            }

            // A null array means every channel passes. An empty array lets no record through.
            bool allChannels = channelsToShow == null;

            // A record passes when three checks hold: its channel is allowed, detailsFilter is
            // null or appears (ignoring case) in PrinterName or else in Details, and its trigger
            // shares at least one flag with eventRecordsToShow. For example, with
            // eventRecordsToShow = PrintJobError | GeneralWarning, a GeneralWarning record passes
            // and a GeneralStatus record fails.
            Func<UI.DaServiceLogRecordViewModel, bool> containsFilter = delegate (UI.DaServiceLogRecordViewModel daServiceLogRecord)
            {
                bool result = false;
                if (allChannels || channelsToShow.Contains(daServiceLogRecord.ChannelNumber))
                {
                    if (detailsFilter != null)
                    {
                        string printerName = daServiceLogRecord.PrinterName;
                        if (printerName != null && printerName.IndexOf(detailsFilter, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            result = true;
                        }
                        else
                        {
                            string details = daServiceLogRecord.Details;
                            if (details != null && details.IndexOf(detailsFilter, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }

                // We havent't passed BasciFilter yet
                if (result)
                {
                    // The trigger check runs only after the channel and text checks pass, so it
                    // can turn a pass into a fail but never the reverse.
                    result = (daServiceLogRecord.NotificationTrigger & eventRecordsToShow) != 0;
                }

                // Each time the predicate is evaluated it also writes the result to the view
                // model's IsVisible.
                daServiceLogRecord.IsVisible = result;
                return result;
            };

            ApplyFilterInterface.SetFilter(containsFilter);
        }

        /// <summary>
        /// Counts over the whole collection, including records the filter hides. Each record is
        /// counted at most once, with error taking priority over warning and warning over
        /// informational. A record with both PrintJobError and GeneralWarning counts only as an
        /// error, and one with none of the six flags is not counted.
        /// </summary>
        public void UpdateRecordCounts()
        {
            int localNumberOfErrors = 0, localNumberOfWarnings = 0, localNumberOfInformationals = 0;

            foreach (UI.DaServiceLogRecordViewModel daServiceLogRecordViewModel in DaServiceLogRecords)
            {
                UI.NotificationTrigger localNotificationTrigger = daServiceLogRecordViewModel.NotificationTrigger;
                if ((localNotificationTrigger & (UI.NotificationTrigger.PrintJobError | UI.NotificationTrigger.GeneralError)) != 0)
                {
                    ++localNumberOfErrors;
                }
                else if ((localNotificationTrigger & (UI.NotificationTrigger.PrintJobWarning | UI.NotificationTrigger.GeneralWarning)) != 0)
                {
                    ++localNumberOfWarnings;
                }
                else if ((localNotificationTrigger & (UI.NotificationTrigger.PrintJobStatus | UI.NotificationTrigger.GeneralStatus)) != 0)
                {
                    ++localNumberOfInformationals;
                }
            }
            // Counts are gathered in locals and assigned once at the end, so each property raises
            // at most one PropertyChanged, and only if its value changed.
            NumberOfErrors = localNumberOfErrors;
            NumberOfWarnings = localNumberOfWarnings;
            NumberOfInformationals = localNumberOfInformationals;
        }


        public void FilterRecords(uint[] channelsToShow, string detailsFilter, UI.NotificationTrigger eventRecordsToShow)
        {
            if (ApplyFilterInterface == null)
            {
                return;
            }
            // The order is: install the new predicate, recount, then ask the view to re-evaluate
            // the records with the new predicate.
            InitializeFilterParameters(channelsToShow, detailsFilter, eventRecordsToShow);
            UpdateRecordCounts();

            if (ApplyFilterInterface != null)
            {
                ApplyFilterInterface.Refresh();
            }
        }

        /// <summary>
        /// Runs on the captured dispatcher thread. It uses the last new record, or else the first
        /// existing record. With neither, it returns true without setting Handled. A canceled batch
        /// returns false and changes nothing.
        /// </summary>
        private static bool DaServiceSharedStateRecordsAvailable(EventViewerServiceNewRecordsAvailableEventArgs<DaServiceSharedState> args)
        {
            lock (args.LockObject) // do not interfere with reentrant callers
            {
                if (args.Canceled)
                {
                    return false;
                }

                List<DaServiceSharedState> newRecords = args.NewDaServiceEventViewerRecords;
                DaServiceSharedState newestSharedState = null;
                if (newRecords != null)
                {
                    newestSharedState = newRecords.LastOrDefault();
                }

                List<DaServiceSharedState> existingRecords = args.ExistingDaServiceEventViewerRecords;
                if (newestSharedState == null && existingRecords != null)
                {
                    newestSharedState = existingRecords.FirstOrDefault();
                }

                if (newestSharedState == null)
                {
                    return true; // done but keeps collection
                }

                // Accessed through Instance because this method is static. It updates the current
                // view model in place rather than replacing it.
                Instance.DaServiceSharedStateViewModel.RefreshDaServiceSharedState(newestSharedState);

                // Raise event informing app that we got the number of channels in the DA Service event ready for it to use
                NumberOfChannelsChangedDelegate localNumberOfChannelsChanged = Instance.NumberOfChannelsChanged;
                if (localNumberOfChannelsChanged != null)
                {
                    try
                    {
                        // Count() on a null ChannelStates throws ArgumentNullException. That
                        // exception, and any thrown by a handler, is logged and swallowed so the
                        // callback still finishes.
                        int currentNumberOfChannels = newestSharedState.ChannelStates.Count();
                        // The event is raised on the first record and on any change. Counts of 4,
                        // 4, 5 raise 4 and then 5. The cache is only updated while a subscriber
                        // exists, so a subscriber that attaches late still gets the count on the
                        // next record.
                        if (Instance._numberOfChannels == null || Instance._numberOfChannels != currentNumberOfChannels)
                        {
                            Instance._numberOfChannels = currentNumberOfChannels;
                            localNumberOfChannelsChanged(currentNumberOfChannels);
                        }
                    }
                    catch (Exception exp)
                    {
                        DaLogger.Instance.Error(exp);
                    }
                }

                // Sets Handled to true and returns that same value.
                return args.Handled = true; // done
            }
        }

        public async Task<EventViewerResult> StartReadingSharedStateAndShowUI(string serverHostOrIpAddress)
        {
            string localLogName = _sharedStateLogName;
            string localSourceName = _sharedStateSourceName;
            // Builds an XPath filter that selects only events whose provider name equals the
            // stored source name. The name is inserted inside double quotes without escaping.
            string localQuery = "*[" + "System/Provider/@Name=\"" + localSourceName + "\"]";

            // Must be called on the thread that owns the UI, because the callback later runs on
            // this dispatcher. Dispatcher.CurrentDispatcher creates a new dispatcher for a thread
            // that has none.
            Dispatcher originalDispatcher = CurrentDispatcher;

            // Marshals each batch synchronously onto the captured dispatcher, allowing it 100 ms,
            // and passes the handler's result back to the service.
            Func<EventViewerServiceNewRecordsAvailableEventArgs<DaServiceSharedState>, object> callbackFunction = (args) => originalDispatcher.Invoke(new Func<EventViewerServiceNewRecordsAvailableEventArgs<DaServiceSharedState>, bool>(DaServiceSharedStateRecordsAvailable), TimeSpan.FromMilliseconds(100), args);
            // Only one earlier record is requested, because the handler only uses a single newest
            // state.
            return await EventViewerRecordsAppStartupController<DaServiceSharedState>.StartReadingRecords(_sharedStateEventViewerRecordsService,
                                                                                                          _sharedStateRecordsController,
                                                                                                          serverHostOrIpAddress,
                                                                                                          localLogName,
                                                                                                          localQuery,
                                                                                                          callbackFunction, numberOfPreviousEventViewerRecordsMax: 1,
                                                                                                          eventLogReaderTimeout: _connectionTimeout);
        }

        public async Task<EventViewerResult> TestServerConnection(string desiredServerHostNameOrIpAddress, string desiredLogName)
        {
            // Only the log-records service is used for the test; the shared-state service is not
            // touched.
            return await EventViewerRecordsAppStartupController<DaServiceLogRecord>.ExecuteServerConnectionTests(_logRecordsEventViewerRecordsService,
                                                                                                                 desiredServerHostNameOrIpAddress,
                                                                                                                 desiredLogName);
        }

        public async Task StopReadingAllRecordsAndShowConnectionError(Exception unexpectedException)
        {
            // Each disconnect has its own try block, so a failure in the shared-state service is
            // logged and the log-records service is still disconnected.
            try
            {
                await _sharedStateEventViewerRecordsService.DisconnectFromEventRecordsServer();
            }
            catch (Exception exp)
            {
                DaLogger.Instance.Error(exp);
            }
            try
            {
                await _logRecordsEventViewerRecordsService.DisconnectFromEventRecordsServer();
            }
            catch (Exception exp)
            {
                DaLogger.Instance.Error(exp);
            }

            // The error screen is always shown through the event-records controller, even when the
            // failure came from shared-state reading.
            _eventRecordsController.ShowConnectErrorScreen(unexpectedException);
        }

        /// <summary>
        /// Runs on the captured dispatcher thread. With collection [C], new [A, B] and existing [D,
        /// E], the result is [B, A, C, D, E], and the notification list holds [B, A]. The
        /// collection is then trimmed from the end to the keep count.
        /// </summary>
        private object DaServiceLogRecordsAvailable(EventViewerServiceNewRecordsAvailableEventArgs<DaServiceLogRecord> args)
        {
            lock (args.LockObject) // do not interfere with reentrant callers
            {
                if (args.Canceled)
                {
                    return false;
                }

                ObservableCollection<UI.DaServiceLogRecordViewModel> localDaServiceLogRecordsTable = Instance.DaServiceLogRecords;

                //  Preprend the newly available records to the head -- these records ARE NEWER than those in collection
                List<DaServiceLogRecord> localNewDaServiceLogRecords = args.NewDaServiceEventViewerRecords;

                if (localNewDaServiceLogRecords != null)
                {
                    LinkedList<UI.DaServiceLogRecordViewModel> notifiableRecords = new LinkedList<DaServiceLogRecordViewModel>();
                    foreach (DaServiceLogRecord daServiceLogRecord in localNewDaServiceLogRecords)
                    {
                        UI.DaServiceLogRecordViewModel daServiceLogRecordViewModel = new UI.DaServiceLogRecordViewModel(daServiceLogRecord);
                        // On an empty collection, Add and Insert(0) have the same effect, so the
                        // branch only chooses how the first item goes in.
                        if (localDaServiceLogRecordsTable.Count < 1)
                        {
                            localDaServiceLogRecordsTable.Add(daServiceLogRecordViewModel);
                        }
                        else
                        {
                            localDaServiceLogRecordsTable.Insert(0, daServiceLogRecordViewModel); // reverse chronological order
                        }

                        notifiableRecords.AddFirst(daServiceLogRecordViewModel);
                    }

                    // Subscribers are only notified when at least one new record was converted, so
                    // an empty new list raises nothing. Existing records never trigger a
                    // notification.
                    if (notifiableRecords.Count > 0)
                    {
                        ShowNotificationDelegate localShowNotification = Instance.ShowNotification;
                        if (localShowNotification != null)
                        {
                            localShowNotification(notifiableRecords);
                        }
                    }
                }

                // Since we read the most recent events in reverse chronological order we need to append the older events 
                // read prior to what we already in collection in forward chronological order (such that push to watchdog preserves
                // sequence (i.e., most recent at top). 
                // The preceding above method preserves this sequence while moving most recent events to head of queue.
                List<DaServiceLogRecord> localExistingDaServiceLogRecords = args.ExistingDaServiceEventViewerRecords;
                if (localExistingDaServiceLogRecords != null)
                {
                    // order is as received.
                    foreach (DaServiceLogRecord daServiceLogRecord in localExistingDaServiceLogRecords)
                    {
                        if (localDaServiceLogRecordsTable.Count < 1)
                        {
                            localDaServiceLogRecordsTable.Add(new UI.DaServiceLogRecordViewModel(daServiceLogRecord));
                        }
                        else
                        {
                            // Inserting at Count places the record at the end, after everything
                            // already present, so existing records keep the order in which they
                            // were received.
                            localDaServiceLogRecordsTable.Insert(localDaServiceLogRecordsTable.Count, new UI.DaServiceLogRecordViewModel(daServiceLogRecord));
                        }
                    }
                }

                // When we finally do have too much, drop records from the end
                while (localDaServiceLogRecordsTable.Count > Instance._maxNumberOfOlderRecordsToKeep)
                {
                    localDaServiceLogRecordsTable.RemoveAt(localDaServiceLogRecordsTable.Count - 1);
                }

                // Counts are recomputed after trimming, so they cover exactly what remains in the
                // collection.
                UpdateRecordCounts();

                return args.Handled = true; // done
            }
        }

        public async Task<EventViewerResult> StartReadingErrogLogRecordsAndShowUI(string serverHostOrIpAddress)
        {
            string localLogName = _eventRecordsLogName;
            string localSourceName = _eventRecordsSourceName;
            string localQuery = "*[" + "System/Provider/@Name=\"" + localSourceName + "\"]";

            Dispatcher originalDispatcher = CurrentDispatcher;

            // Same marshaling as for shared state, but the handler returns object, and the number
            // of older records to read comes from InitializeServiceParameters.
            Func<EventViewerServiceNewRecordsAvailableEventArgs<DaServiceLogRecord>, object> callbackFunction = (args) => originalDispatcher.Invoke(new Func<EventViewerServiceNewRecordsAvailableEventArgs<DaServiceLogRecord>, object>(DaServiceLogRecordsAvailable), TimeSpan.FromMilliseconds(100), args);
            return await EventViewerRecordsAppStartupController<DaServiceLogRecord>.StartReadingRecords(_logRecordsEventViewerRecordsService,
                                                                                                        _eventRecordsController,
                                                                                                        serverHostOrIpAddress,
                                                                                                        localLogName,
                                                                                                        localQuery,
                                                                                                        callbackFunction, numberOfPreviousEventViewerRecordsMax: _maxNumberOfOlderRecordsToRead,
                                                                                                        eventLogReaderTimeout: _connectionTimeout);
        }

        /// <summary>
        /// Evaluated on each access, so it returns the dispatcher of whichever thread is calling at
        /// that moment.
        /// </summary>
        private static Dispatcher CurrentDispatcher => Dispatcher.CurrentDispatcher;

        private string _sharedStateLogName;
        private string _sharedStateSourceName;
        private IEventViewerRecordsAppStartupControllerHelper _sharedStateRecordsController;

        private string _eventRecordsLogName;
        private string _eventRecordsSourceName;
        private IEventViewerRecordsAppStartupControllerHelper _eventRecordsController;

        private int _connectionTimeout;
        private int _maxNumberOfOlderRecordsToRead;
        private int _maxNumberOfOlderRecordsToKeep;

        /// <summary>
        /// Null until a shared-state record is processed while NumberOfChannelsChanged has a
        /// subscriber, so the first count is always reported.
        /// </summary>
        private int? _numberOfChannels = null;

        private int _numberOfErrors;
        /// <summary>
        /// Recomputed by UpdateRecordCounts, and raises PropertyChanged only when the value
        /// changes. The same holds for the two properties below.
        /// </summary>
        public int NumberOfErrors
        {
            get { return _numberOfErrors; }
            set
            {
                if (_numberOfErrors != value)
                {
                    _numberOfErrors = value;
                    NotifyPropertyChanged("NumberOfErrors");
                }
            }
        }

        private int _numberOfWarnings;
        public int NumberOfWarnings
        {
            get { return _numberOfWarnings; }
            set
            {
                if (_numberOfWarnings != value)
                {
                    _numberOfWarnings = value;
                    NotifyPropertyChanged("NumberOfWarnings");
                }
            }
        }

        private int _numberOfInformationals;
        public int NumberOfInformationals
        {
            get { return _numberOfInformationals; }
            set
            {
                if (_numberOfInformationals != value)
                {
                    _numberOfInformationals = value;
                    NotifyPropertyChanged("NumberOfInformationals");
                }
            }
        }

    }
}
