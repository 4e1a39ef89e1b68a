/*
 * Acts as the main window's view model for a channel-based data pipeline. It builds one
 * ChannelViewModel per channel slot from the ChannelService, and shows either the selected channel
 * or the dashboard. It also lists the saved configuration XML files in the config directory.
 * RefreshModel rebuilds the channel list and then refreshes the saved-configuration list, so the
 * first channel can be given a default name that no saved configuration uses. Load and delete
 * commands act on SavedConfigEntry items and on the selected channel's setup. A one-shot timer,
 * re-armed after each tick, feeds elapsed seconds to the dashboard's analytics until Shutdown
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TORVOVO.Core;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.ChannelSetup;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using SolriVia;
using TORVOVO.DataPipeline.App.Configuration;
using TORVOVO.DataPipeline.App.Properties;
using Resources = TORVOVO.DataPipeline.App.Properties.Resources;
using TORVOVO.DataPipeline.App.Services;
using TORVOVO.Presentation;
using log4net;
using SimpleChannels;
using ILog = log4net.ILog;

namespace TORVOVO.DataPipeline.App
{
    public partial class AppViewModel : ViewModel
    {
        /// <summary>
        /// Interval of the one-shot heartbeat timer; the same value is passed to the dashboard as
        /// the seconds elapsed per tick.
        /// </summary>
        private const int HeartbeatDelayInSeconds = 6; // Wake up the system every few seconds.

        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<AppViewModel>();

        private SystemDashboardViewModel _dashboardViewModel;
        private readonly ChannelService _channelService;
        /// <summary>
        /// Created on the first StartHeartbeatTimer call and set back to null by Shutdown.
        /// </summary>
        private Timer _heartBeatTimer;
        /// <summary>
        /// Dispatcher of the thread that constructed this object; AttemptRefreshAsync uses it to
        /// rebuild AllChannels on that thread.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _dispatcher;
        private bool _startOrStopAllInProgress = false;
        private ChannelViewModel _selectedChannelViewModel = null;
        /// <summary>
        /// Process id of the Services console last launched, or 0 when none has been launched; it
        /// is used to bring an existing console window to the front instead of starting another.
        /// </summary>
        private int _servicesConsoleProcessId = 0;
        private IAppNavigation _appNavigationInterface;
        private ObservableCollection<SavedConfigEntry> _savedConfigurations;
        private string _selectedSavedConfiguration;
        /// <summary>
        /// Static and lazily created, so every instance shares one command object; the handlers
        /// reach the live view model through DataPipelineApp.Current.
        /// </summary>
        private static ICommand _showAboutCommand;
        private static ICommand _showQuickStartHelpCommand;
        private ICommand _closeAppCommand;
        private bool _isLaunchingServicesConsole;

        public AppViewModel(ChannelService channelSvc, IAppNavigation appNavigationInterface)
        {
            _channelService = channelSvc;
            _appNavigationInterface = appNavigationInterface;

            AttemptRefreshCommand = DelegateCommand.FromAsyncHandler(AttemptRefreshAsync);
            ShowDashboardCommand = DelegateCommand.FromAsyncHandler(DisplayDashboardAsync);
            LaunchServicesConsoleCommand = DelegateCommand.FromAsyncHandler(ShowServicesConsoleAsync);
            CloseErrorMessageDialogCommand = new DelegateCommand(CloseErrorMessageDialog);
            LoadConfigurationCommand = new DelegateCommand<SavedConfigEntry>(LoadConfiguration);
            DeleteConfigurationCommand = new DelegateCommand<SavedConfigEntry>(DeleteConfiguration);

            AllChannels = new ObservableCollection<ChannelViewModel>();
            SavedConfigurations = new ObservableCollection<SavedConfigEntry>();

            // CurrentDispatcher belongs to the calling thread, so this object must be created on
            // the UI thread whose bindings observe AllChannels.
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _dashboardViewModel = new SystemDashboardViewModel(_channelService);

            // Runs after SavedConfigurations is assigned above, since it clears and fills that
            // collection.
            RefreshConfigurationsList();
        }

        public DelegateCommand AttemptRefreshCommand { get; private set; }

        public DelegateCommand ShowDashboardCommand { get; private set; }

        public DelegateCommand CloseErrorMessageDialogCommand { get; private set; }

        public DelegateCommand<SavedConfigEntry> LoadConfigurationCommand { get; private set; }

        public DelegateCommand<SavedConfigEntry> DeleteConfigurationCommand { get; private set; }

        public ObservableCollection<ChannelViewModel> AllChannels { get; private set; }

        public ObservableCollection<SavedConfigEntry> SavedConfigurations 
        { 
            get { return _savedConfigurations; }
            private set { this.SetProperty(ref _savedConfigurations, value); }
        }

        public string SelectedSavedConfiguration 
        { 
            get { return _selectedSavedConfiguration; }
            set { this.SetProperty(ref _selectedSavedConfiguration, value); }
        }

        public SystemDashboardViewModel DashboardViewModel
        {
            get { return this._dashboardViewModel; }
            set { this.SetProperty(ref _dashboardViewModel, value); }
        }

        public bool StartOrStopAllInProgress
        {
            get { return this._startOrStopAllInProgress; }
            set { this.SetProperty(ref _startOrStopAllInProgress, value); }
        }

        /// <summary>
        /// True whenever no channel is selected; DisplayDashboardAsync clears the selection to show
        /// the dashboard.
        /// </summary>
        public bool IsDashboardVisible
        {
            get
            {
                return (this.SelectedChannelViewModel == null);
            }
        }

        public ChannelViewModel SelectedChannelViewModel
        {
            get
            {
                return this._selectedChannelViewModel;
            }
            set
            {
                // IsDashboardVisible is computed from this value, so its change is raised only
                // when SetProperty reports a real change.
                if (SetProperty(ref this._selectedChannelViewModel, value))
                {
                    this.OnPropertyChanged(() => this.IsDashboardVisible);
                }
            }
        }

        /// <summary>
        /// Adapter with no parameters, so the refresh can be handed to Dispatcher.InvokeAsync as an
        /// Action.
        /// </summary>
        private void RefreshModelParameterlessWrapper()
        {
            RefreshModel(false);
        }

        /// <summary>
        /// Rebuilds AllChannels with exactly MaxChannelCount entries, one per channel id starting
        /// at 1000. A slot uses the stored configuration where one exists and an unconfigured
        /// placeholder otherwise. MaxChannelCount must be at least one, because the first channel
        /// is selected at the end with First(), which throws on an empty collection.
        /// </summary>
        public void RefreshModel(bool reportAnalytics = false)
        {
            foreach (ChannelViewModel viewModel in AllChannels)
            {
                // Detaches from the old view models before they are dropped, so they no longer
                // call into this object.
                viewModel.PropertyChanged -= OnChannelViewModelPropertyChanged;
            }

            AllChannels.Clear();
            var channelCfgList = this._channelService.ChannelConfigs.ToList();

            Dictionary<uint, ChannelViewModel> configuredChannels = new Dictionary<uint, ChannelViewModel>();
            foreach (var config in channelCfgList)
            {
                var cfgEx = new ChannelConfigExDto(config, isConfigured: true);
                // Keyed by ChannelId, so if two configs share an id the later one replaces the
                // earlier. Configs whose id falls outside the 1000-based range are never added to
                // AllChannels.
                configuredChannels[config.ChannelId] = new ChannelViewModel(_channelService, cfgEx);
            }

            var channels = new List<ChannelViewModel>((int)_channelService.MaxChannelCount);
            // Example: a MaxChannelCount of 4 gives ids 1000, 1001, 1002 and 1003, in that order.
            for (uint channelId = 1000; channelId < 1000 + _channelService.MaxChannelCount; channelId++)
            {
                if(!configuredChannels.ContainsKey(channelId))
                {
                    var baseCfg = new ChannelConfig("PrintChannel") { ChannelId = channelId };
                    var ex = new ChannelConfigExDto(baseCfg, isConfigured: false);
                    var vm = new ChannelViewModel(_channelService, ex);
                    configuredChannels.Add(channelId, vm);
                }
                channels.Add(configuredChannels[channelId]);
            }

            ChannelViewModel previousChannel = null;

            if (reportAnalytics)
            {
                // Counts only the slots backed by a stored configuration, not the placeholders.
                BWServiceLocator.Current.GetAnalyticsService()?.TrackEvent("Number of configured channels", channels.Where(x=>x.IsConfigured).Count().ToString());
            }

            foreach (var channelViewModel in channels)
            {
                channelViewModel.IsEditable = true;

                if (previousChannel != null)
                {
                    // Links each channel to the one after it in id order; the last channel's Next
                    // is not assigned here.
                    previousChannel.Next = channelViewModel;
                }

                previousChannel = channelViewModel;

                channelViewModel.PropertyChanged += OnChannelViewModelPropertyChanged;

                this.AllChannels.Add(channelViewModel);
            }

            // The filter is reset only when the slot count changed, so an existing filter is kept
            // across refreshes with the same count. The numbers shown run from 1 to Count, for
            // example 1 to 4 for four slots.
            if (this.DashboardViewModel.ChannelFilterInformation.MaxChannels != AllChannels.Count)
            {
                // Reset the channel filter so that all channels are shown.
                this.DashboardViewModel.ChannelFilterInformation.MaxChannels = AllChannels.Count;
                this.DashboardViewModel.ChannelFilterInformation.ChannelsToShow = Enumerable.Range(1, AllChannels.Count).Select(number => (uint)number).ToArray();

                // Each callback is invoked only if one is attached; Updated fires before Loaded.
                if (this.DashboardViewModel.ChannelFilterInformation.ChannelFilterInformationUpdated != null)
                    this.DashboardViewModel.ChannelFilterInformation.ChannelFilterInformationUpdated();
                if (this.DashboardViewModel.ChannelFilterInformation.ChannelFilterInformationLoaded != null)
                    this.DashboardViewModel.ChannelFilterInformation.ChannelFilterInformationLoaded();
            }

            // Must run before the naming step below, because GenerateUniqueConfigName checks
            // candidates against SavedConfigurations.
            this.RefreshConfigurationsList();

            this.SelectedChannelViewModel = this.AllChannels.First();

            var setup = this.SelectedChannelViewModel?.ChannelSetup;
            if (setup != null)
            {
                // A blank setup name, or the default channel name compared without case, is
                // replaced by a generated name that no saved configuration uses yet.
                if (string.IsNullOrWhiteSpace(setup.ConfigName) ||
                    string.Equals(setup.ConfigName, Resources.DefaultChannelName, StringComparison.OrdinalIgnoreCase))
                    setup.InitializeConfigName(GenerateUniqueConfigName());
            }
        }

        /// <summary>
        /// Applies only the first channel configuration in the saved file to the currently selected
        /// channel. It returns without change if the entry is null, the file is gone, the file
        /// holds no configurations, or no channel is selected. Any exception is logged rather than
        /// thrown.
        /// </summary>
        private void LoadConfiguration(SavedConfigEntry entry)
        {
            if (entry == null) { return; }

            try
            {
                string filePath = DataPipelinePathHelper.FindConfigFilePath(entry.DisplayName, entry.ShortId);

                if (!File.Exists(filePath))
                {
                    _logger.Error($"Configuration file not found: {filePath}");
                    return;
                }

                var configList = Registrar.GetInstance().CreateConfigList(filePath, false, false, false);
                if (configList == null || !configList.Any())
                {
                    _logger.Error($"No channel configurations found in: {filePath}");
                    return;
                }

                if (SelectedChannelViewModel == null)
                {
                    return;
                }

                SelectedChannelViewModel.LoadConfiguration(configList.First(), entry);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to load configuration: {entry.DisplayName}", ex);
            }
        }

        /// <summary>
        /// Rebuilds SavedConfigurations from the *.xml files in the config directory, newest write
        /// time first; the list is left empty if the directory does not exist.
        /// </summary>
        public void RefreshConfigurationsList()
        {
            SavedConfigurations.Clear();

            var configDirectory = DataPipelinePathHelper.GetConfigDirectory();
            if (!Directory.Exists(configDirectory))
            {
                return;
            }

            var registrar = Registrar.GetInstance();
            var entries = new List<SavedConfigEntry>();

            foreach (var fileInfo in new DirectoryInfo(configDirectory).GetFiles("*.xml"))
            {
                // Each file is named "<sanitized-or-guid>__<shortId>.xml".
                if (!DataPipelinePathHelper.TryParseConfigFileName(
                        Path.GetFileNameWithoutExtension(fileInfo.Name), out var displayName, out var shortId))
                {
                    // Files that do not match the expected name pattern are left out of the list
                    // rather than failing the refresh.
                    _logger.Warn($"RefreshConfigurationsList: skipping file with unrecognised name format: {fileInfo.FullName}");
                    continue;
                }

                // Always read the display name from the file contents — it is the authoritative source
                // and may differ from the encoded form if the user typed a name with forbidden characters.
                string fileDisplayName = null;
                try
                {
                    var configs = registrar.CreateConfigList(fileInfo.FullName, false, false, false);
                    fileDisplayName = configs?.FirstOrDefault()?.ChannelName;
                }
                catch (Exception ex)
                {
                    // A file that cannot be read is still listed, under the name decoded from its
                    // file name.
                    _logger.Warn($"RefreshConfigurationsList: could not read display name from '{fileInfo.FullName}'", ex);
                }

                if (string.IsNullOrWhiteSpace(fileDisplayName))
                    fileDisplayName = displayName; // fall back to the decoded filename name

                entries.Add(new SavedConfigEntry(shortId, fileDisplayName, fileInfo.LastWriteTimeUtc));
            }

            // Sorted by last write time in UTC, so the most recently saved configuration appears
            // first.
            foreach (var entry in entries.OrderByDescending(e => e.LastWriteTimeUtc))
            {
                SavedConfigurations.Add(entry);
            }
        }

        /// <summary>
        /// Returns the formatted default name for the lowest counter, starting at 1, that no saved
        /// configuration uses; names are compared ignoring case. For example, if the names for
        /// counters 1 and 2 exist and 3 does not, the loop formats 1, 2 and 3 and returns the
        /// third.
        /// </summary>
        public string GenerateUniqueConfigName()
        {
            var existingNames = SavedConfigurations
                .Select(e => e.DisplayName)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            int counter = 1;
            string candidate;

            do
            {
                candidate = string.Format(Resources.SetupConfigurationDefaultName, counter);
                counter++;
            } while (existingNames.Contains(candidate));

            return candidate;
        }

        /// <summary>
        /// For culture de-DE it tries Data_Pipeline_de-DE.chm, then Data_Pipeline_de.chm. If
        /// neither exists it returns the en-US path without checking that file, and ShowHelp checks
        /// before opening it.
        /// </summary>
        private string GetHelpFilePath(string helpDir, CultureInfo culture)
        {
            // format: Data_Pipeline_de-DE.chm
            // Find the help file for the current locale, with fall-back to short code.
            string tag = culture.IetfLanguageTag;
            string helpFile = System.IO.Path.Combine(helpDir, $"Data_Pipeline_{tag}.chm");

            if (File.Exists(helpFile))
                return helpFile;

            if (tag.Contains("-"))
            {
                tag = tag.Substring(0, 2);

                helpFile = System.IO.Path.Combine(helpDir, $"Data_Pipeline_{tag}.chm");

                if (File.Exists(helpFile))
                    return helpFile;
            }

            // Fall back to the English help file when no localised one is available.
            return System.IO.Path.Combine(helpDir, $"Data_Pipeline_{"en-US"}.chm");
        }

        public static ICommand ShowAboutCommand
        {
            get
            {
                return _showAboutCommand ?? (_showAboutCommand = new DelegateCommand(ShowAbout));
            }
        }

        public static ICommand ShowQuickStartHelpCommand
        {
            get
            {
                return _showQuickStartHelpCommand ?? (_showQuickStartHelpCommand = new DelegateCommand(ShowQuickStartHelp));
            }
        }

        private static void ShowQuickStartHelp()
        {
            // Does nothing when there is no running application or it has no view model.
            DataPipelineApp.Current?._appViewModel?.ShowHelp("/Topics/Quick%20start.htm");
        }

        public static void ShowAbout()
        {
            var releaseDate = GetReleaseDate();

            var aboutViewModel = new AboutViewModel()
            {
                ReleaseDate = $"{DateTimeFormatInfo.CurrentInfo.GetMonthName(releaseDate.Month)} {releaseDate.Year}",
                CopyRight = string.Format(Resources.AboutDialog_Copyright, releaseDate.Year),
                Version = DataPipelineApp.Current.Version
            };

            var aboutView = new AboutView { ViewModel = aboutViewModel };
            var modalAboutDlg = ModalDialogHelper.CreateDialog(aboutView);
            modalAboutDlg.Title = Resources.AboutDialog_TitleText;
            modalAboutDlg.ShowDialog();
        }

        private void CloseErrorMessageDialog()
        {
            this._appNavigationInterface.CloseErrorMessage();
        }

        private static DateTime GetReleaseDate()
        {
            return File.GetCreationTime(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Arms the timer for a single firing after HeartbeatDelayInSeconds with no repeat period.
        /// The callback calls this method again once its work is done, so the next tick is
        /// scheduled only after the previous one finishes.
        /// </summary>
        public void StartHeartbeatTimer()
        {
            if (_heartBeatTimer == null)
            {
                // A timer created without a due time does not fire until Change below sets one.
                _heartBeatTimer = new Timer(HeartbeatTimerCallback);
            }

            _heartBeatTimer.Change(TimeSpan.FromSeconds(HeartbeatDelayInSeconds), Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Opens the help file of the UI culture, found beside this assembly, at the given topic.
        /// </summary>
        public void ShowHelp(string topic)
        {
            var helpFile = GetHelpFilePath(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), CultureInfo.CurrentUICulture);
            if (File.Exists(helpFile))
            {
                // Opens the compiled help file at the given topic path, such as the quick-start
                // page; a missing file is silently ignored.
                System.Windows.Forms.Help.ShowHelp(null, helpFile, System.Windows.Forms.HelpNavigator.Topic, topic);
            }
        }

        public void CloseApp()
        {
            DataPipelineApp.Current?.CloseApplication();
        }

        public ICommand CloseAppCommand
        {
            get
            {
                return _closeAppCommand ?? (_closeAppCommand = new DelegateCommand(CloseApp));
            }
        }

        public DelegateCommand LaunchServicesConsoleCommand { get; private set; }

        /// <summary>
        /// Sets IsLaunchingServicesConsole around the launch so the UI can show progress, and keeps
        /// the returned process id for the next call.
        /// </summary>
        public async Task ShowServicesConsoleAsync()
        {
            IsLaunchingServicesConsole = true;
            _servicesConsoleProcessId = await LaunchOrShowServicesConsoleAsync(_servicesConsoleProcessId);
            IsLaunchingServicesConsole = false;
        }

        private static async Task<int> LaunchOrShowServicesConsoleAsync(int consoleProcessId)
        {
            // Reuses the known console process only if its window can still be shown; otherwise a
            // new services.msc process is started and its id returned.
            if (consoleProcessId != 0 && ProcessLauncher.ShowManagementConsoleWindow(consoleProcessId))
            {
                return consoleProcessId;
            }

            return await ProcessLauncher.LaunchProcessAsync("services.msc");
        }

        public bool IsLaunchingServicesConsole
        {
            get
            {
                return _isLaunchingServicesConsole;
            }

            set
            {
                SetProperty(ref _isLaunchingServicesConsole, value);
            }
        }
    
        /// <summary>
        /// Refreshes dashboard data before clearing the selection, so the dashboard becomes visible
        /// with current data.
        /// </summary>
        public async Task DisplayDashboardAsync()
        {
            await DashboardViewModel.RefreshAsync();
            BWServiceLocator.Current.GetAnalyticsService()?.TrackEvent("Print job history displayed", "TRUE");
            this.SelectedChannelViewModel = null;
        }

        private void OnChannelViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Refreshes the channel service first, so the rebuild in RefreshModel reads its latest
        /// ChannelConfigs. The rebuild is sent to the constructing thread's dispatcher because
        /// AllChannels is bound to the UI.
        /// </summary>
        private async Task AttemptRefreshAsync()
        {
            await this._channelService.RefreshAsync();
            await this.DashboardViewModel.RefreshAsync();
            await this._dispatcher.InvokeAsync(RefreshModelParameterlessWrapper);
        }
        
        /// <summary>
        /// Runs on a thread-pool thread. The finally block makes the analytics tick and the
        /// re-arming happen on every firing.
        /// </summary>
        private async void HeartbeatTimerCallback(object state)
        {
            try
            {
            }
            finally
            {
                // Reports the configured interval as the elapsed time, not a measured duration.
                this.DashboardViewModel.TickAnalyticsTimer(HeartbeatDelayInSeconds);
                StartHeartbeatTimer();
            }
        }

        /// <summary>
        /// Stops the heartbeats; because the field is cleared, a later StartHeartbeatTimer creates
        /// a new timer.
        /// </summary>
        public void Shutdown()
        {
            if (this._heartBeatTimer != null)
            {
                this._heartBeatTimer.Dispose();
            }

            this._heartBeatTimer = null;
        }

        /// <summary>
        /// Deletes the saved file that matches the entry, then resets the selected channel's setup
        /// if it was using that configuration, and reloads the list. If the file is missing or the
        /// delete fails, it returns early and leaves the list unchanged.
        /// </summary>
        public void DeleteConfiguration(SavedConfigEntry entry)
        {
            if (entry == null) { return; }

            try
            {
                // The path is found by matching ShortId against the listed file names, because
                // DisplayName may come from the file contents rather than the file name.
                string filePath = DataPipelinePathHelper.FindConfigFilePath(entry.DisplayName, entry.ShortId);

                if (!File.Exists(filePath))
                {
                    _logger.Warn($"DeleteConfiguration: file not found, nothing to delete: {filePath}");
                    return;
                }

                File.Delete(filePath);
                _logger.Info($"DeleteConfiguration: deleted '{filePath}'");
            }
            catch (Exception ex)
            {
                _logger.Error($"DeleteConfiguration: failed to delete configuration: {entry.DisplayName}", ex);
                return;
            }

            // If the deleted entry was the currently loaded configuration,
            // revert the channel setup to a fresh 'New configuration' state
            // so that the UI does not remain bound to a now-deleted file path.
            if (string.Equals(entry.ShortId,
                    SelectedChannelViewModel?.ChannelSetup?.ConfigShortId,
                    StringComparison.OrdinalIgnoreCase))
            {
                SelectedChannelViewModel.ChannelSetup.ResetToNewConfiguration();
            }

            RefreshConfigurationsList();
        }
    }
}
