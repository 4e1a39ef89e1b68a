using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using log4net;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.NetworkPrinters.App.Properties;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Helpers;

namespace TORVOVO.NetworkPrinters.App
{
    /// <summary>
    /// Interaction logic for MWNetworkPrintersApp.xaml
    /// </summary>
    public partial class MWNetworkPrintersApp
    {
        #region private members

        private const string SUPPORTED_PRINTERS_FILE = "SupportedPrinters.xml";
		private readonly IAnalyticsService _analyticsService;
        // Logger
        private readonly ILog _logger;
		private readonly IUserInteractionService _userInteraction;
        private PrinterServicesWrapper _printerServicesWrapper;
        private NetworkPrintersViewModel _networkPrintersViewModel;
		private UsbPrintersViewModel _usbPrintersViewModel;
        #endregion

        #region IWorkspace members

        /// <summary>
        /// The WorkspaceViewModel for the view this module contributes to the shell.
        /// </summary>
        public IWorkspaceService WorkspaceService { get; private set; }

        /// <summary>
        /// The access to the WorkspaceView for the view to add it's controls to the workspace.
        /// </summary>
        public WorkspaceView WorkspaceView
        {
            get { return MainWorkspace; }
        }

        #endregion

        public MWNetworkPrintersApp()
        {
            // This must be set before ActivateNetworkPrintersUtility is first called, so that the
            // first activation skips the refresh.
            _isFirstLoad = true;
            InitializeComponent();
            var constructorTimer = DateTime.Now;
            _logger = BWServiceLocator.Current.GetLogger<NetworkPrintersApp>();
			_analyticsService = BWServiceLocator.Current.GetAnalyticsService();
            var parts = BWServiceLocator.Current.GetPartsDatabase();
            _userInteraction = BWServiceLocator.Current.GetUserInteractionService();

            _logger.Info("STARTING NEWORK PRINTERS APP");

            WorkspaceService = new WorkspaceViewModel(WorkspaceView);

            // Only the manual provider is given arguments. The USB and Bonjour providers get an
            // empty argument string.
            var allSupportedDirectPrintProviders = 
                new Dictionary<string, string> 
                {
                    { PrintersDiscovery.Constants.DIRECT_PRINT_PROVIDER_MANUAL,@"<Arguments> <Argument Name=""CheckAvailability"">False</Argument> <Argument Name=""IsIncludeMetadataPrinters"">True</Argument> </Arguments>"},
                    { PrintersDiscovery.Constants.DIRECT_PRINT_PROVIDER_USB, "" },
                    { PrintersDiscovery.Constants.DIRECT_PRINT_PROVIDER_BONJOUR, "" }
                };
            // starting the services
            // - for network printers
            //  - SDTool

            // - for USB printers
            var monitoringEnginePath = Path.Combine(ApplicationBase.EnvironmentForSingleton.SharedComponentsPath,
                "MonitoringEngine");
            // The monitoring engine starts only when its folder exists under the shared components
            // path. The message it returns is not used.
            if (Directory.Exists(monitoringEnginePath))
            {
                string message;
                MonitoringEngineServiceEvents.StartMonitoringEngine(
                    ApplicationBase.EnvironmentForSingleton.SharedComponentsPath,
                    ApplicationBase.EnvironmentForSingleton.LogsPath, 
                    "custom", 
                    "monitoring", out message);
            }
            // Discovery services must be started before the wrapper is built and before
            // enumeration hints are requested.
            PrinterServicesWrapper.StartPrinterDiscoveryServices(allSupportedDirectPrintProviders);
            // init the Wrapper
            _logger.Info("INITIALIZING PRINTER SERVICES WRAPPER");
            _printerServicesWrapper = new PrinterServicesWrapper(
                NetworkPrintersApp.Current.Environment.SharedPartsComponentPath, 
                parts,
                PrintEngine.Common.Framework.IgnoreDriversWithDirectPrintSupport.ignoreDriversWithDirectPrintSupport_false,
                NetworkPrintersApp.Current.Environment.ShowAllPrinters ? null :
                SUPPORTED_PRINTERS_FILE,
                true);

			// do our best effort to track analytics for all supported printers, before and after
			_ = Task.Run(() => _printerServicesWrapper.TrackAnalyticEvents());

			_logger.Info("INITIALIZING NETWORK PRINTERS VIEW");

			// init the view model
            _networkPrintersViewModel = new NetworkPrintersViewModel(_printerServicesWrapper);

            // bind the view to the view model
            NetworkPrintersView.DataContext = _networkPrintersViewModel;

            // The scrim shares the network view model so it can bind to the same busy state.
            ScrimLayer.DataContext = _networkPrintersViewModel;

            _printerServicesWrapper.StartGettingPrinterEnumerationHints();

            // unsubscribe from printer list changes, shows busy indicator to the user while initializing printer list
            // all subsequent printer enumeration list changes (updates) wont show the busy indicator
            _networkPrintersViewModel.UnSubscribeFromPrinterListChanged();

			_logger.Info("INITIALIZING USB PRINTERS VIEW");

			// init the view model
			_usbPrintersViewModel = new UsbPrintersViewModel(_printerServicesWrapper);

			// bind the view to the view model
			USBPrintersView.DataContext = _usbPrintersViewModel;
	        // The network subscription is turned back on only after the USB view model exists, so
	        // list changes during setup do not reach the network view.
	        _networkPrintersViewModel.SubscribeToPrinterListChanged();

			// bind the command to the close command
			CommandBindings.Add(
                new CommandBinding(NavigationCommands.BrowseHome, OnNavigateHome));

	        // The Help command opens the help popup, and the Home command closes the app.
	        CommandBindings.Add(
		        new CommandBinding(ApplicationCommands.Help, OnNavigateHelp));

			HelpControl.OpenHelpCommand = HelpControl.NewOpenCommandFrom(Menu);

			var eotTimer = DateTime.Now.Subtract(constructorTimer).TotalMilliseconds;
            _logger.Info($"Network Printer App startup time: {(int)eotTimer}ms");

        }

        private bool _isFirstLoad;


        public void Shutdown()
        {
            // stop discovery in PrinterServices
	        _printerServicesWrapper?.StopGettingPrinterEnumerationHints();
	        // Every subscription is removed before discovery services stop. The null checks cover
	        // a constructor that threw partway through.
	        _networkPrintersViewModel?.UnSubscribeFromPrinterListChanged();
	        _usbPrintersViewModel?.UnSubscribeFromPrinterListChanged();

			PrinterServicesWrapper.StopPrinterDiscoveryServices();
        }

        /// <summary>
        /// Refresh the printer list when you come into the Network Printer app
        /// </summary>
        internal void ActivateNetworkPrintersUtility()
        {
            // NOTE: 
            // this is never true when NPU first loads (app source is app landing page when app launches)
            // this is always true when you move away from app, then go back in using app landing page.
            if (_isFirstLoad)
            {
                // ignore first load since it already pulls printer info on load (due to SP code initialization). 
                _isFirstLoad = false;
            }
            else
            {
                // turning off subscription for printer list changed for USB printers
                // this prevents the previous USB printer refreshes that were interrupted by custom USB mode prior
                // from coming up in Custom mode
                _usbPrintersViewModel.UnSubscribeFromPrinterListChanged();
                
                // Execute network refresh
                _networkPrintersViewModel.RefreshCommand.Execute(null);

                // The network subscription is paused while the USB refresh runs and is restored
                // afterwards.
                _networkPrintersViewModel.UnSubscribeFromPrinterListChanged();
                
                // force USB refresh
                _usbPrintersViewModel.SubscribeToPrinterListChanged();
				_usbPrintersViewModel.RefreshCommand.Execute(null);
                
				// turning back on for network printers
				_networkPrintersViewModel.SubscribeToPrinterListChanged();
            }
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            // The DPI is kept for the splash screen helper. The base implementation is not called.
            SplashScreenHelper.CurrentDpiScale = newDpi;
        }

        private void OnNavigateHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // give the log file helper the proximity of where this command is fired through visual tree
            HelpControl.PlacementTarget = e.OriginalSource as UIElement;
            HelpControl.IsOpen = true;
        }

        /// <summary>
        /// Triggers the application shutdown behaviour when the user clicks the home button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNavigateHome(object sender, ExecutedRoutedEventArgs e)
        {
            // Home does nothing when no app instance exists.
            if (NetworkPrintersApp.Current != null)
            {
                NetworkPrintersApp.Current.CloseApplication();
            }
        }
    }
}
