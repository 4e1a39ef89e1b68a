/*
 * Backs the system dashboard. It exposes the shared service state and log record collection from
 * EventViewerRecordsServiceManager, and turns three event-level switches, a text filter and the
 * channel filter into calls to that manager. It hands reprints to a channel's watcher as JSON
 * request files. The two detail commands write a Windows Event Viewer view file to the temp folder
 * and start eventvwr.msc on it, or bring an open viewer forward by its remembered process id.
 * Analytics run off a pulse counter: a caller adds elapsed amounts with TickAnalyticsTimer, and
 * RefreshAsync reports once the interval is reached or at the first chance that records exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Newtonsoft.Json;
using SolriVia;
using SolriVia.Config;

using TORVOVO.Common.Components.Logger;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.DataPipeline.App.Properties;
using Resources = TORVOVO.DataPipeline.App.Properties.Resources;
using TORVOVO.DataPipeline.App.Services;

using DaEventViewerRuntime;
using DaEventViewerRuntime.UI;

namespace TORVOVO.DataPipeline.App.Channels
{
    public class SystemDashboardViewModel : ViewModel, IReprint, IFilter
    {
		#region Commands

		public DelegateCommand RefreshDashboardCommand { get; private set; }

        public DelegateCommand ShowInfoDetailsCommand { get; private set; }

        public DelegateCommand ShowErrorDetailsCommand { get; private set; }

		#endregion

		#region Members

        /// <summary>
        /// Both are read from the manager singleton once, when the view model is built. The
        /// properties below return these same references, so bindings follow changes made to that
        /// collection object.
        /// </summary>
        readonly DaServiceSharedStateViewModel _daServiceSharedStateViewModel = EventViewerRecordsServiceManager.Instance.DaServiceSharedStateViewModel;
        readonly ObservableCollection<DaServiceLogRecordViewModel> _daServiceLogRecords = EventViewerRecordsServiceManager.Instance.DaServiceLogRecords;

        uint _errorsCount;

        uint _printJobsCompletedCount;

        /// <summary>
        /// These flags are raised for the duration of a viewer launch. The Show methods set them to
        /// true before the await and back to false after it.
        /// </summary>
        bool _isLaunchingErrorViewer = false;

        bool _isLaunchingPrintJobViewer = false;

        private readonly ChannelService _channelSvc;

        bool _showErrorEvents = true;

        bool _showWarningEvents = true;

        bool _showInformationalEvents = true;

        #endregion

        #region Constructors

        public SystemDashboardViewModel(ChannelService channelSvc)
        {
            this._channelSvc = channelSvc;

            RefreshDashboardCommand = DelegateCommand.FromAsyncHandler(RefreshAsync);

            ShowInfoDetailsCommand = DelegateCommand.FromAsyncHandler(ShowJobEventsAsync);

            ShowErrorDetailsCommand = DelegateCommand.FromAsyncHandler(ShowErrorEventsAsync);

			// A MaxChannels of 0 makes ApplyFilter and InitializeEventLogFilter do nothing until a
			// ChannelFilterInformation with channels is supplied.
			ChannelFilterInformation channelFilterInformation = new ChannelFilterInformation()
			{
				MaxChannels = 0,
				ChannelsToShow = new uint[0]
			};
			// The info object calls back on updates, so the record filter is re-run with the
			// current channels, text and levels.
			channelFilterInformation.ChannelFilterInformationUpdated = new ChannelFilterInformation.ChannelFilterInformationChangedDelegate(() => { ApplyFilter(); });
			// This is assigned through the property, whose setter calls ApplyFilter; with
			// MaxChannels 0 that call returns at once.
			this.ChannelFilterInformation = channelFilterInformation;

            _analyticsPulseCounter = 0;
            _isFirstReportDone = false;
        }

		#endregion

		#region Commands Methods

		#region _isLaunchingErrorViewer

		/// <summary>
		/// Returns the process id to remember. When the given id is non-zero and ProcessLauncher
		/// finds and shows its window, that id is returned. Otherwise the config file is rewritten
		/// and a new viewer is started, and its id is returned. An id of 0 always leads to a
		/// launch.
		/// </summary>
		private async Task<int> LaunchOrShowEventViewerAsync(int viewerProcessId, string configPath,string configContent)
        {
            if (viewerProcessId != 0 && ProcessLauncher.ShowManagementConsoleWindow(viewerProcessId))
            {
                // already running and we've found the window - bring it to top
                return viewerProcessId;
            }

            // either we haven't run the viewer yet, or we cannot see it because it's closed
            await WriteViewerConfigAsync(configPath, configContent);

            // The /v switch names the view file, and the path is quoted so spaces in the temp
            // folder path stay part of one argument.
            string eventVwrArguments = $"eventvwr.msc /v:\"{configPath}\" ";

            viewerProcessId = await ProcessLauncher.LaunchProcessAsync(eventVwrArguments);

            return viewerProcessId;
        }

        /// <summary>
        /// Creates the parent folder when it is missing, skipping a null folder name. Then it
        /// overwrites any existing file with the full contents, since StreamWriter(path) does not
        /// append.
        /// </summary>
        private async Task WriteViewerConfigAsync(string configPath, string configContents)
        {
            // first ensure the hosting folder exists
            string directoryPath = Path.GetDirectoryName(configPath);
            if (directoryPath != null && !Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);

            // then write the file
            using (StreamWriter writer = new StreamWriter(configPath))
                await writer.WriteAsync(configContents);
        }

        const string DataAutomationEventLogName = "Syranex Data Automation";

        /// <summary>
        /// This is static, so all instances share the remembered error viewer process id; 0 means
        /// none has been started.
        /// </summary>
        static int _errorViewerProcessId = 0;

        /// <summary>
        /// The flag is cleared only when the awaited launch completes without an exception.
        /// </summary>
        public async Task ShowErrorEventsAsync()
        {
            IsLaunchingErrorViewer = true;

            #region ErrorEventViewerXML

            StringBuilder errorEventViewXMLBuilder = new StringBuilder();

            // AppendFormat fills {0} with the event log name in the Query and Select paths and {1}
            // with the localized title. Any literal brace added to this text would have to be
            // doubled.
            errorEventViewXMLBuilder.AppendFormat(@"
<ViewerConfig>
	<QueryConfig>
		<QueryParams>
			<Simple>
				<BySource>False</BySource>
				<Channel>Syranex Data Automation</Channel>
			</Simple>
		</QueryParams>
		<QueryNode>
			<Name LanguageNeutralValue='Data Automation Errors - Last 7 Days'>{1}</Name>
			<QueryList>
				<Query Id='0' Path='{0}'>
					<Select Path='{0}'>*[System[(Level=2) and (EventID=2020) and TimeCreated[timediff(@SystemTime) &lt;= 604800000]]]</Select>
				</Query>
			</QueryList>
		</QueryNode>
	</QueryConfig>
</ViewerConfig>
", DataAutomationEventLogName, Resources.EventLog_ErrorViewerTitle);

            // This is a fixed name under the user's temp folder, so every launch rewrites the same
            // view file.
            string errorEventViewXMLPath = Path.Combine(Path.GetTempPath(), "Syranex\\Data Automation\\ErrorEventViewer.xml");

            #endregion

            // The returned id replaces the stored one, so a closed viewer's id is swapped for the
            // newly started process.
            _errorViewerProcessId = await LaunchOrShowEventViewerAsync(_errorViewerProcessId, errorEventViewXMLPath, errorEventViewXMLBuilder.ToString());

            IsLaunchingErrorViewer = false;
        }

        #endregion

        #region _isLaunchingPrintJobViewer
        
        /// <summary>
        /// This is tracked apart from _errorViewerProcessId, so each view is found or launched on
        /// its own.
        /// </summary>
        static int _printJobViewerProcessId = 0;

        public async Task ShowJobEventsAsync()
        {
            IsLaunchingPrintJobViewer = true;

            #region PrintJobEventViewerXML

            StringBuilder printJobEventViewXMLBuilder = new StringBuilder();

            // Same layout as the error view with a different Select query and title; {0} and {1}
            // are filled the same way.
            printJobEventViewXMLBuilder.AppendFormat(@"
<ViewerConfig>
	<QueryConfig>
		<QueryParams>
			<Simple>
				<BySource>False</BySource>
				<Channel>Syranex Data Automation</Channel>
			</Simple>
		</QueryParams>
		<QueryNode>
			<Name LanguageNeutralValue='Data Automation Print Jobs - Last 7 Days'>{1}</Name>
            <QueryList> 
                <Query Id='0' Path='{0}'> 
                    <Select Path='{0}'>*[System[(Level=4 or Level=0) and (EventID=1001) and TimeCreated[timediff(@SystemTime) &lt;= 604800000]]]</Select> 
                </Query> 
            </QueryList>
		</QueryNode>
	</QueryConfig>
</ViewerConfig>
", DataAutomationEventLogName, Resources.EventLog_PrintJobViewerTitle);

            string printJobEventViewXMLPath = Path.Combine(Path.GetTempPath(), "Syranex\\Data Automation\\PrintJobEventViewer.xml");

            #endregion

            _printJobViewerProcessId = await LaunchOrShowEventViewerAsync(_printJobViewerProcessId, printJobEventViewXMLPath, printJobEventViewXMLBuilder.ToString());

            IsLaunchingPrintJobViewer = false;
        }
        #endregion

        #endregion

        #region Properties

        public uint ErrorsCount
        {
            get
            {
                return _errorsCount;
            }
            set
            {
                SetProperty(ref _errorsCount, value, "ErrorsCount");
            }
        }

        public uint PrintJobsCompletedCount
        {
            get
            {
                return _printJobsCompletedCount;
            }
            set
            {
                SetProperty(ref _printJobsCompletedCount, value, "PrintJobsCompletedCount");
            }
        }

        public bool IsLaunchingPrintJobViewer
        {
            get
            {
                return _isLaunchingPrintJobViewer;
            }
            set
            {
                SetProperty(ref _isLaunchingPrintJobViewer, value, "IsLaunchingPrintJobViewer");
            }
        }

        public bool IsLaunchingErrorViewer
        {
            get
            {
                return _isLaunchingErrorViewer;
            }
            set
            {
                SetProperty(ref _isLaunchingErrorViewer, value, "IsLaunchingErrorViewer");
            }
        }

        /// <summary>
        /// Runs synchronously despite the Task signature. It checks IsTimeForReporting and, when
        /// that is true, runs SendNewAnalytics before the task is returned.
        /// </summary>
        public async Task RefreshAsync()
        {
            if (IsTimeForReporting())
                SendNewAnalytics();
        }


        #region Analytics


        /// <summary>
        /// Holds the sum of the values passed to TickAnalyticsTimer; SendNewAnalytics sets it back
        /// to 0.
        /// </summary>
        int _analyticsPulseCounter;
        /// <summary>
        /// Fetched from the service locator on first use inside SendNewAnalytics and kept
        /// afterwards.
        /// </summary>
        IAnalyticsService _analyticsService;
        /// <summary>
        /// Becomes true after the first report that found records, which ends the early-report
        /// trigger in IsTimeForReporting.
        /// </summary>
        bool _isFirstReportDone;

        /// <summary>
        /// Adds the amount with no cap. The units must match
        /// AnalyticsHelper.GetJobHistoryReportingInterval, since the two are compared directly:
        /// ticks of 60 against an interval of 300 reach it on the fifth call.
        /// </summary>
        public void TickAnalyticsTimer(int heartBeatDelayValue)
        {
            _analyticsPulseCounter += heartBeatDelayValue;
        }

        /// <summary>
        /// True when the pulses reach the interval, or when no report has been done yet and at
        /// least one log record exists. This way the first report does not wait a full interval.
        /// </summary>
        public bool IsTimeForReporting()
        {
            if (_analyticsPulseCounter >= AnalyticsHelper.GetJobHistoryReportingInterval() || (!_isFirstReportDone && DaServiceLogRecords.Count > 0))
                return true;
            return false;
        }

        /// <summary>
        /// Reports only records stamped after the last reported time, then stores the current time
        /// as the new mark. With no records at all it returns before resetting anything, so once
        /// the interval has passed IsTimeForReporting stays true on each later refresh.
        /// </summary>
        private void SendNewAnalytics()
        {
            if (DaServiceLogRecords == null || DaServiceLogRecords.Count == 0)
                return;

            DateTime lastReportedDateTime = AnalyticsHelper.GetLastReportedDateTime();

            // The timestamp string is parsed with DateTime.Parse in the current culture, and the
            // query is lazy. Any and the foreach each re-run the parsing, and a value that cannot
            // be parsed throws there.
            IEnumerable<DaServiceLogRecordViewModel> logRecordsToReport = DaServiceLogRecords.Where(r => DateTime.Parse(r.TimeStampEventRecordCreated) > lastReportedDateTime);

            // Taken before the records are processed, so the next cutoff is this moment rather
            // than the newest record's time.
            DateTime maxDateTime = DateTime.Now;
            
            if (logRecordsToReport.Any())
            {
                if (_analyticsService == null)
                    _analyticsService = BWServiceLocator.Current.GetAnalyticsService();

                foreach (DaServiceLogRecordViewModel record in logRecordsToReport)
                {
                    if (record.ErrorLevel > 3)
                    {
                        string labelId = string.Empty;

                        string[] details = record.Details.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        if (details.Count() > 0)
                        {
                            string labelIdStringWithBrackets = string.Empty;
                            if (details[0].Contains("[") && details[0].Contains("]"))
                            {
                                labelIdStringWithBrackets = details[0];
                            }
                            else if (details.Length > 2 && details[2].Contains("[") && details[2].Contains("]"))
                            {
                                labelIdStringWithBrackets = details[2];
                            }

                            if (!string.IsNullOrWhiteSpace(labelIdStringWithBrackets))
                            {
                                int startIndex = labelIdStringWithBrackets.IndexOf('[');
                                int endIndex = labelIdStringWithBrackets.IndexOf(']');
                                labelIdStringWithBrackets = labelIdStringWithBrackets.Remove(startIndex, endIndex - startIndex);

                                labelId = new Regex("[0-9]+").Match(labelIdStringWithBrackets).Value;
                            }
                        }
                    }
                }
                // Logging happens only when the service reports analytics as enabled and at least
                // one record passed the time filter.
                if (_analyticsService.IsAnalyticsEnabled)
                    BWServiceLocator.Current.GetLogger<DataPipelineApp>().Info("Print Job History sent to Google Analytics");
            }
            // The reset and the new mark happen whether or not any record was newer than the
            // previous mark.
            _isFirstReportDone = true;
            _analyticsPulseCounter = 0;
            AnalyticsHelper.SetLastReportedDateTime(maxDateTime);
        }

        #endregion

        #endregion

        #region Channel Data Methods

        public DaServiceSharedStateViewModel DaServiceSharedStateViewModel
        {
            get
            {
                return _daServiceSharedStateViewModel;
            }
        }

        public ObservableCollection<DaServiceLogRecordViewModel> DaServiceLogRecords
        {
            get
            {
                return _daServiceLogRecords;
            }
        }

        private DaServiceLogRecordViewModel _selectedDaServiceLogRecord;
        public DaServiceLogRecordViewModel SelectedDaServiceLogRecord
        {
            get
            {
                return _selectedDaServiceLogRecord;
            }
            set
            {
                this.SetProperty(ref _selectedDaServiceLogRecord, value, "SelectedDaServiceLogRecord");
            }
        }

        private ChannelFilterInformation _channelFilterInformation;
        /// <summary>
        /// Setting this re-runs ApplyFilter, which reads MaxChannels from it, so it must not be set
        /// to null.
        /// </summary>
        public ChannelFilterInformation ChannelFilterInformation
        {
            get
            {
				return _channelFilterInformation;
            }
            set
            {
                this.SetProperty(ref _channelFilterInformation, value, "ChannelFilterInformation");
                ApplyFilter();
            }
        }

        /// <summary>
        /// DoReprint for LogRecords
        /// </summary>
        /// <param name="logRecord"></param>
        /// <returns></returns>
        public async Task<Tuple<bool, Exception>> DoReprint(DaServiceLogRecordViewModel logRecord)
        {
            // Any failure is caught and returned as (false, exception) rather than thrown; this
            // includes a null record or ReprintInfo, or a file system error. With no await, the
            // work finishes before the task is returned.
            try
            {
                DaServiceReprintRequestInfo reprintRequestInfo = logRecord.ReprintInfo;

                ReprintRequestDto reprintRequestDto = new ReprintRequestDto()
                {
                    // This is the ReprintInfo of the Log Record.
                    ReprintGuid = reprintRequestInfo.ReprintGuid,
                    ReprintIndex = reprintRequestInfo.ReprintIndex,
                    ReprintCode = logRecord.ReprintCode,
                    ChannelNumber = reprintRequestInfo.ChannelNumber, 
                    ChannelGuid = reprintRequestInfo.ChannelGuid,
                    PrinterName = reprintRequestInfo.PrinterName,
                    DateTimeOfPrint = reprintRequestInfo.DateTimeOfPrint
                };

                // The request goes to the channel's reprint watcher (ReprintsWatcherStep) as a *.json
                // file, one new name per request, in the channel's ReprintRequests folder. The watcher
                // is told of a file by a change of its creation time, which creating the file does not
                // raise: the time is set once the request is written in full.
                string requestsFolder = ReprintsWatcherStep.ChannelReprintRequestsFolderPath(reprintRequestDto.ChannelNumber);
                // Does nothing when the folder already exists, so every request can call it.
                Directory.CreateDirectory(requestsFolder);
                // A new GUID in the 32-digit N form per request keeps two requests from sharing a
                // file name.
                string requestPath = Path.Combine(requestsFolder, Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(requestPath, JsonConvert.SerializeObject(reprintRequestDto));
                File.SetCreationTime(requestPath, DateTime.Now);

                // Track analytics event
                BWServiceLocator.Current.GetAnalyticsService()?.TrackEvent("Print job is reprinted", "TRUE", null);

                // True once the request is handed on; the second item holds the exception when one
                // was caught.
                return new Tuple<bool, Exception>(true, null);
            }
            catch (Exception exc)
            {
                return new Tuple<bool, Exception>(false, exc);
            }
        }

		/// <summary>
		/// Passes the current channels, text filter and level flags to the manager's
		/// InitializeFilterParameters. Like ApplyFilter, it does nothing while MaxChannels is 0.
		/// </summary>
		public void InitializeEventLogFilter()
		{
			if (ChannelFilterInformation.MaxChannels > 0)
            {
                EventViewerRecordsServiceManager.Instance.InitializeFilterParameters(ChannelFilterInformation.ChannelsToShow, _filter, EventsFilter);
            }
		}

        /// <summary>
        /// Remove the filter
        /// </summary>
        public void Clear()
        {
            // Null, not an empty string, is stored as the text filter.
            ApplyFilter(null);
        }

        /// <summary>
        /// Apply a new filter.
        /// </summary>
        /// <param name="filter"></param>
        public void ApplyFilter(string filter)
        {
            _filter = filter;
            ApplyFilter();
        }

        /// <summary>
        /// The text last passed to ApplyFilter(string); it is null before any filter is applied and
        /// after Clear.
        /// </summary>
        string _filter;

        /// <summary>
        /// Apply filter overload.
        /// </summary>
        public void ApplyFilter()
        {
			// Every change of channels, text or level switches ends here, and EventsFilter is
			// computed afresh on each call.
			if (ChannelFilterInformation.MaxChannels > 0)
                EventViewerRecordsServiceManager.Instance.FilterRecords(ChannelFilterInformation.ChannelsToShow, _filter, EventsFilter);
        }

        /// <summary>
        /// This and IFilter below both return this instance typed as the interface.
        /// </summary>
        public IReprint IReprint
        {
            get { return this; }
        }

        public string Filter
        {
            get { return _filter; }
        }

        public IFilter IFilter
        {
            get { return this; }
        }

        public Func<DaServiceLogRecordViewModel, Task<Tuple<bool, Exception>>> Reprint
        {
            get
            {
                // The method group becomes a new delegate bound to this instance on each read of
                // the getter.
                return DoReprint;
            }
        }

        /// <summary>
        /// Each level switch notifies and then re-filters; ApplyFilter runs even when the same
        /// value is set again.
        /// </summary>
        public bool ShowErrorEvents
        {
            get
            {
                return _showErrorEvents;
            }
            set
            {
                this.SetProperty(ref _showErrorEvents, value, "ShowErrorEvents");
                ApplyFilter();
            }
        }

        public bool ShowWarningEvents
        {
            get
            {
                return _showWarningEvents;
            }
            set
            {
                this.SetProperty(ref _showWarningEvents, value, "ShowWarningEvents");
                ApplyFilter();
            }
        }

        public bool ShowInformationalEvents
        {
            get
            {
                return _showInformationalEvents;
            }
            set
            {
                this.SetProperty(ref _showInformationalEvents, value, "ShowInformationalEvents");
                ApplyFilter();
            }
        }

        /// <summary>
        /// Builds the flags on each read, and the errors switch adds both Error and CriticalErrors.
        /// With errors and informational on and warnings off this gives Error | CriticalErrors |
        /// Informational; with all three off it gives None.
        /// </summary>
        NotificationTrigger EventsFilter
        {
            get
            {
                NotificationTrigger eventsFilter = NotificationTrigger.None;
                if (ShowErrorEvents)
                    eventsFilter |= NotificationTrigger.Error | NotificationTrigger.CriticalErrors;
                if (ShowWarningEvents)
                    eventsFilter |= NotificationTrigger.Warning;
                if (ShowInformationalEvents)
                    eventsFilter |= NotificationTrigger.Informational;
                return eventsFilter;
            }
        }

        #endregion
    }

	/// <summary>
	/// Pairs a ChannelConfig with an IsConfigured flag fixed at construction; the config itself can
	/// still be replaced through its public setter.
	/// </summary>
	public class ChannelConfigExDto
    {
        public ChannelConfigExDto(ChannelConfig channelConfig, bool isConfigured)
        {
            this.ChannelConfig = channelConfig;
            this.IsConfigured = isConfigured;
        }

        public ChannelConfig ChannelConfig { get; set; }

        public bool IsConfigured { get; private set; }
    }
}
