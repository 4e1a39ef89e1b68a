/*
 * The add-in's entry class for the data pipeline host: Initialize sets up logging and settings,
 * creates the view and view model, hooks global exception handlers, loads channel and dashboard
 * data, wires the event log record reader, and starts the heartbeat, monitoring engine and printer
 * discovery. ServiceLocatorInit registers shared instances in the Ninject kernel when the locator
 * is Ninject-based. Close reverses the startup work: it stops printer discovery and the monitoring
 * engine, shuts down the view model and the event viewer manager, then defers to the base class.
 * The view, view model, printer wrapper and logger are the state these methods share.
 */
using System;
using System.AddIn;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TORVOVO.ShellAppCommunication.AddInView;
using ME.MonitoringEngineShared;
using TORVOVO.Presentation;
using TORVOVO.Common.Components;
using PrintEngine.LabelPartsDB;
using TORVOVO.Common.Analytics;
using TORVOVO.CommonData;
using log4net;
using TORVOVO.DataPipeline.App.Services;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using DaEventViewerRuntime;
using DaEventViewerRuntime.Logging;
using DaEventViewerRuntime.UI;
using TORVOVO.Core;
using SolriVia;
using PrintEngine.Common.Framework;
using PrintEngine.Logging;
using CustomApp = TORVOVO.Common.Components.CustomApp;

namespace TORVOVO.DataPipeline.App
{
    [AddIn(ApplicationId, Version = "1.0.0.0")]
    public partial class DataPipelineApp : ApplicationBaseWithErrorHandling, IShowApplicationViews
    {
        /// <summary>
        /// Used as the AddIn attribute id, the base constructor name, the subfolder of
        /// AppDataDirectory and the monitoring engine argument.
        /// </summary>
        public const string ApplicationId = "DataPipeline";
        private const string ServiceEndpoint = @"http://localhost:8008/";
        private IUserInteractionService _userInteractionService;
        private AppView _appView;
        private PrinterServicesWrapper _printerServicesWrapper;
        /// <summary>
        /// These three values go to InitializeServiceParameters in this order: timeout, older
        /// records to read, records to keep.
        /// </summary>
        private const int _connectionTimeout = 30;
        private const int _numberOfOlderRecordsToRead = 1024;
        private const int _numberOfRecordsToKeep = 1024;
        private const string _eventLogName = "Syranex JS Data Automation";
        private ILog _logger;
        private const string _eventLogSourceName = "Syranex.JobStatus.DataAutomation";
        /// <summary>
        /// Passed on each call to StartReadingErrogLogRecordsAndShowUI; unlike its neighbours it is
        /// a field, not a constant.
        /// </summary>
        private string _eventLogHostName = "localhost";

        internal AppViewModel _appViewModel { get; private set; }
        /// <summary>
        /// A hard cast on the base singleton: it yields null if Instance is null and throws
        /// InvalidCastException if Instance is another type.
        /// </summary>
        public static DataPipelineApp Current => (DataPipelineApp)Instance;
        public string Version { get; private set; }
        public UserSettings Settings { get; private set; }
        /// <summary>
        /// Yields an empty string while Host is null; otherwise, for an AddinsDataPath of C:\Data
        /// it yields C:\Data\DataPipeline.
        /// </summary>
        public string AppDataDirectory
        {
            get
            {
                if (Host == null)
                {
                    return string.Empty;
                }

                return Path.Combine(Host.GetProductEnvironmentService().AddinsDataPath, ApplicationId);
            }
        }

        /// <summary>
        /// Returns null until Initialize creates _appView, so anything that reads MainWindow must
        /// run after that step.
        /// </summary>
        public override FrameworkElement MainWindow
        {
            get
            {
                return _appView;
            }
        }

        /// <summary>
        /// Resolved from the locator on every read; ServiceLocatorInit binds it as a constant when
        /// the locator is Ninject-based.
        /// </summary>
        public MessageService MessageService
        {
            get
            {
                return BWServiceLocator.Current.GetInstance<MessageService>();
            }
        }

        public ChannelService ChannelService { get; private set; }

        public DataPipelineApp()
            : base(typeof(DataPipelineApp),ApplicationId)
        {                    
        }

        /// <summary>
        /// Initializes the environment and application 
        /// </summary>
        /// <param name="host">The AppChassis environment</param>
        public override void Initialize(IHost host)
        {
            base.Initialize(host);

            //Logger configuration
            ConfigureLogging();

            //Set the data adapter file path for User defined Fields data binding
            PrintEngine.UDF.Databinding.DataBindingFactory.DataAdapterConfigPath = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "Databinding", "DataAdapters.xml");

            // Application info is read from that same assembly folder for the current UI culture
            // name.
            var info = ApplicationInfo.Load(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), Thread.CurrentThread.CurrentUICulture.Name, true);
            Version = info.Version;

            Settings = new UserSettings();
            
            _appView = new AppView();
            // Must follow the creation of _appView, because MainWindow returns that field and its
            // Dispatcher is needed here.
            MainWindow.Dispatcher.UnhandledException += OnUnhandledDispatcherException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledAppDomainException;
            ChannelService = new ChannelService();

            SolriVia.Registrar.GetInstance().UseSeparatePathAndFileName = true;

            _appViewModel = new AppViewModel(ChannelService, _appView);

            // Makes threads and tasks that start later use the same culture as the thread running
            // Initialize.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture;

            _appView.DataContext = _appViewModel;

            // Blocks Initialize until both refreshes finish; if either one faults, Task.WaitAll
            // throws an AggregateException and the rest of startup is skipped.
            Task.WaitAll(new[] { ChannelService.RefreshAsync(), _appViewModel.DashboardViewModel.RefreshAsync() });

            // Runs only once the channel and dashboard data above have loaded.
            _appViewModel.RefreshModel(true);

            // Start DA Service Log reading
            var startupController = EventViewerRecordsServiceManager.Instance;
            // The records viewer is attached before the view model initializes its filter and
            // before the service parameters are set.
            startupController.ApplyFilterInterface = _appView.DashboardView.ServiceRecordsViewer;
            _appViewModel.DashboardViewModel.InitializeEventLogFilter();
            startupController.InitializeServiceParameters(_connectionTimeout, _numberOfOlderRecordsToRead, _numberOfRecordsToKeep);
            startupController.InitializeEventRecordsServiceParameters(_eventLogName, _eventLogSourceName, new DaServiceLogRecordsAppControllerHelper(this, EventViewerRecordsServiceManager.Instance.DaServiceLogRecords));            
            // Goes through the IShowApplicationViews property, which returns this, to reach the
            // explicit interface method. That method only queues work on the dispatcher, so
            // Initialize continues without waiting for the event log to be read.
            IShowApplicationViews.ShowEventViewerWithNewConnection();

            _appViewModel.StartHeartbeatTimer();

            StartMonitoringEngine();

            StartPrinterDiscoveryServices();
        }

        /// <summary>
        /// The monitoring engine starts only when its folder exists under the shared components path.
        /// </summary>
        private void StartMonitoringEngine()
        {
            // When the MonitoringEngine folder is absent, nothing starts; the out value is
            // discarded.
            if (Directory.Exists(Path.Combine(Environment.SharedComponentsPath, "MonitoringEngine")))
            {
                MonitoringEngineServiceEvents.StartMonitoringEngine(Environment.SharedComponentsPath, Environment.LogsPath, ApplicationId, "monitoring", out _);
            }
        }

        private void StartPrinterDiscoveryServices()
        {
            // The static discovery services start before the instance wrapper exists;
            // CleanupOnClose stops them in the reverse order.
            PrinterServicesWrapper.StartPrinterDiscoveryServices(null);

            _printerServicesWrapper = new PrinterServicesWrapper(Current.Environment.SharedPartsComponentPath,
                BWServiceLocator.Current.GetPartsDatabase(), IgnoreDriversWithDirectPrintSupport.Yes, "SupportedPrinters.xml", false);

            // The wrapper is bound as a constant only for a Ninject locator; otherwise it is kept
            // only in the field.
            if ((BWServiceLocator.Current as CommonServiceLocator.NinjectAdapter.NinjectServiceLocator) is CommonServiceLocator.NinjectAdapter.NinjectServiceLocator ninjectServiceLocator)
            {
                ninjectServiceLocator.Kernel.Bind<PrinterServicesWrapper>().ToConstant<PrinterServicesWrapper>(_printerServicesWrapper);
            }

            _printerServicesWrapper.StartGettingPrinterEnumerationHints();
        }

        private void ConfigureLogging()
        {
            // Set before XmlConfigurator.Configure so that a log4net configuration that uses the
            // logsFolder property resolves it when the appenders are built.
            GlobalContext.Properties["logsFolder"] = Environment.LogsPath;
            log4net.Config.XmlConfigurator.Configure();
            _logger = BWServiceLocator.Current.GetLogger<DataPipelineApp>();
            // DaLogger and ProxyLogger are pointed at log4net so that their output reaches the
            // same logs.
            DaLogger.Instance.SetupDaLogger(new Log4NetLoggerEventSink(_logger), null);
            ProxyLogger.Configure(ServiceLocatorExtension.CreateLogger<DataPipelineApp>(null));
        }

        protected override void ServiceLocatorInit()
        {
            base.ServiceLocatorInit();
            var messageService = new MessageService(ApplicationInfo.Title, Host.MainWindowHandle);            
            // These services are built before the Ninject check, so without a Ninject locator they
            // are created but never bound.
            var analyticsService = new WorkstationGoogleAnalyticsService(Current.Environment.GoogleAnalyticsTrackingID, "Data Pipeline", typeof(DataPipelineApp).Assembly.GetName().Version.ToString(), "Data Pipeline", Current.Environment.IsAnalyticsEnabled, Current.Environment.AddinsCommonDataPath);
            var factory = new PartsDBFactory(Path.Combine(Current.Environment.SharedPartsComponentPath, "SyranexMWParts.xml"), Path.Combine(Environment.DataPath, PartsDatabase.DefaultOptimizedPartsDbFilename), Path.Combine(Environment.SharedPartsComponentPath, "CustomParts.xml"));
            var ninjectServiceLocator = BWServiceLocator.Current as CommonServiceLocator.NinjectAdapter.NinjectServiceLocator;

            if (ninjectServiceLocator == null)
            {
                return;
            }

            var parentApplicatonCapabilities = new CustomApp.ParentApplicatonCapabilities(true, true, false);

            ninjectServiceLocator.Kernel.Bind<MessageService>().ToConstant<MessageService>(messageService);
            ninjectServiceLocator.Kernel.Bind<IAnalyticsService>().ToConstant<WorkstationGoogleAnalyticsService>(analyticsService);
            ninjectServiceLocator.Kernel.Bind<CustomApp.ParentApplicatonCapabilities>().ToConstant<CustomApp.ParentApplicatonCapabilities>(parentApplicatonCapabilities);
            ninjectServiceLocator.Kernel.Bind<PartsDatabase>().ToConstant<PartsDatabase>(factory.PartsDB);
        }

        protected IUserInteractionService GetUserInteractionService(Ninject.Activation.IContext arg)
        {
            // Created on first use and cached, so later calls return the same instance.
            return _userInteractionService ?? (_userInteractionService = new UserInteractionService(Host.MainWindowHandle, ApplicationInfo.Title));
        }

        private void OnUnhandledAppDomainException(object sender, UnhandledExceptionEventArgs args)
        {
            var exception = args.ExceptionObject as Exception;
            // A fallback text is used when the thrown object is not an Exception; in that case
            // nothing is logged and ShowError gets a null exception.
            var message = exception != null ? exception.Message : Properties.Resources.UnknownErrorMessageText;
            if (exception != null && _logger != null)
            {
                _logger.Error(message, exception);
            }

            MessageService.ShowError(null, message, Properties.Resources.CopyExceptionDetailsButtonText, exception);
        }
        private void OnUnhandledDispatcherException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            if (args.Exception != null && _logger != null)
            {
                _logger.Error(args.Exception.Message, args.Exception);
            }
            MessageService.ShowError(null, args.Exception.Message, Properties.Resources.CopyExceptionDetailsButtonText, args.Exception);
            // Marking the exception handled lets the dispatcher keep running after the error is
            // shown, instead of letting it end the app.
            args.Handled = true;
        }

        /// <summary>
        /// Always refuses a close request.
        /// </summary>
        protected override bool CanClose()
        {
            // disable the option of closing the app
            return false;
        }

        
        private void CleanupOnClose()
        {
            // The null-conditional call covers the case where printer discovery was never started.
            _printerServicesWrapper?.StopGettingPrinterEnumerationHints();

            _printerServicesWrapper = null;
            PrinterServicesWrapper.StopPrinterDiscoveryServices();
            MonitoringEngineServiceClientFactory.ShutdownMonitoringEngine();
        }
        protected override bool Close()
        {
            CleanupOnClose();
            // Cleanup runs first, then the view model and the event viewer manager shut down, and
            // the base result is returned.
            _appViewModel.Shutdown();
            EventViewerRecordsServiceManager.Instance.Shutdown();
            return base.Close();
        }



        /// <summary>
        /// A property with the interface's own name lets code in this class write
        /// IShowApplicationViews.Member() to call the explicit implementations on this instance.
        /// </summary>
        IShowApplicationViews IShowApplicationViews => this; 

        void IShowApplicationViews.ShowEventViewer()
        {
            
        }

        void IShowApplicationViews.ShowEventViewerWithNewConnection()
        {
            // The async lambda runs as an async void Action on the UI dispatcher; exceptions from
            // the read are caught inside StartReadingRequiredEventLogsAndShowUI.
            MainWindow.Dispatcher.BeginInvoke(new Action(async () =>
            {
                await StartReadingRequiredEventLogsAndShowUI(true);
            }));            
        }

        void IShowApplicationViews.NavigateFromApplicationSettingsToEventViewer(bool cancel)
        {
        }

        void IShowApplicationViews.NavigateFromEventViewerToApplicationSettings()
        {
        }

        void IShowApplicationViews.ShowConnectingOverlay(string serverHostNameOrIpAddress)
        {
        }

        void IShowApplicationViews.ShowConnectionErrorOverlay(Exception exception)
        {
        }

        private async Task StartReadingRequiredEventLogsAndShowUI(bool startingUp = false)
        {
            try
            {
                var controller = EventViewerRecordsServiceManager.Instance;
                // Any exception from the read is logged through DaLogger and not rethrown, so a
                // failed connection leaves the app running.
                await controller.StartReadingErrogLogRecordsAndShowUI(_eventLogHostName);
            }
            catch (Exception e)
            {
                DaLogger.Instance.Error(e);
            }
        }
    }
}
