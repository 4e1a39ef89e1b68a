using System;
using System.AddIn;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommonServiceLocator.NinjectAdapter;
using log4net;
using Ninject;
using Prism.Commands;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using TORVOVO.Common.Analytics;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Packages;
using TORVOVO.Core.UI;
using TORVOVO.ManageParts;
using TORVOVO.ManageParts.App;
using TORVOVO.ManageParts.App.Services;
using TORVOVO.ManageParts.App.SharedControls;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;
using ME.MonitoringEngineShared;

namespace TORVOVO.ManageParts.App
{
	/// <summary>
	/// An implementation of the TORVOVO IApplication interface
	/// </summary>
    [AddIn("ManageParts", Version = "1.0.0.0")] 
    public class ManagePartsApp : ApplicationBaseWithErrorHandling
    {
        public const string APPLICATION_ID = "ManageParts";

        private IHostFileService _hostFileService;
        private ApplicationFileService _fileService;
	    private ApplicationSettings _settings;
        private ManagePartsAppUI _mainControl;
        private const string CUSTOM_PARTS_FILE_NAME = "CustomParts.xml";
        private IAnalyticsService _analyticsService;
        private CommandBindingCollection _commandBindings;
        private bool isFirstActivation = true;

        /// <summary>
        /// Standard constructor
        /// </summary>
        public ManagePartsApp() 
            : base(typeof(ManagePartsApp), APPLICATION_ID)
        {
        }

        /// <summary>
        /// Gets a reference to the current application instance.
        /// </summary>
        /// <value>The current.</value>
        public static ManagePartsApp Current
        {
            // Returns null when the shared instance is not a ManagePartsApp; the cast does not
            // throw in that case, so callers such as Initialize test for null.
            get { return (ManagePartsApp)ApplicationBase.Instance; }
        }

		/// <summary>
		/// Gets the main window.
		/// </summary>
		/// <value>The main window.</value>
		public override FrameworkElement MainWindow
		{
			get { return _mainControl; }
		}

        /// <summary>
        /// Gets the add in directory.
        /// </summary>
        /// <value>The add in directory.</value>
        public string AddInDirectory { get; private set; }

        /// <summary>
        /// Gets the workspace service.
        /// </summary>
        /// <value>The workspace service.</value>
        public IWorkspaceService WorkspaceService { get; private set; }

		/// <summary>
		/// Exposes support for receiving usage tracking messages.
		/// </summary>
        [System.Obsolete]
        public override IAnalyticsService AnalyticsService
        {
            // The service is created lazily on first read. Initialize binds the _analyticsService
            // field directly and never reads this property, so the bound constant and the one
            // handed to ApplicationFileService stay null unless something has read the property
            // before Initialize runs.
            get
            {
                if (_analyticsService == null)
                {
                    _analyticsService = new WorkstationGoogleAnalyticsService(Environment.GoogleAnalyticsTrackingID, "Manage Parts", typeof(ManagePartsApp).Assembly.GetName().Version.ToString(), "Manage Parts", Environment.IsAnalyticsEnabled, Environment.AddinsCommonDataPath);
                }
                return _analyticsService;
            }
        }

        /// <summary>
        /// The application level command bindings
        /// Centralizing command bindings in the AddIn allows us to know which commands are bound and who binds, to each command.
        /// </summary>
        /// <value>The command bindings.</value>
        public CommandBindingCollection CommandBindings
        {
            get { return _commandBindings; }
        }

        /// <summary>
        /// Gets the application message service.
        /// </summary>
        /// <value>The message service.</value>
        public IApplicationMessageService MessageService { get; private set; }

        /// <summary>
        /// Gets the parts list manager.
        /// </summary>
        /// <value>The user part list manager.</value>
        public PartListsManager PartListManager { get; private set; }

        /// <summary>
        /// Shows the tab.
        /// </summary>
        /// <param name="name">The name.</param>
        public void ShowTab(string name)
        {
            _mainControl.ShowTab(name);
        }

        public void ReturnToMainMenu()
        {
            _mainControl.ShowMenuAsNew();
        }


        /// <summary>
        /// Initializes the specified host.
        /// </summary>
        /// <param name="host">The host.</param>
        public override void Initialize(IHost host)
        {
            base.Initialize(host);

            // Built first because the printer adjustments, the parts database bindings and the
            // printer services wrapper all take their data from this factory.
            PartsDBFactory partsDBFactory = new PartsDBFactory(Path.Combine(ManagePartsApp.Current.Environment.SharedPartsComponentPath, @"SyranexMWParts.xml"), Path.Combine(Environment.DataPath, PartsDatabase.DefaultOptimizedPartsDbFilename), Path.Combine(Environment.SharedPartsComponentPath, CUSTOM_PARTS_FILE_NAME));
			
			// disabling LabelEditor errors
			ShapeBase.ErrorColorForHandlesOn = false;
			ShapeBase.ErrorColorOn = false;

			var path = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			AddInDirectory = Path.GetDirectoryName(path);
  
            // Reads the shared instance again rather than using this object; if the instance is
            // not a ManagePartsApp, _hostFileService stays null and ApplicationFileService
            // receives null.
            if (ManagePartsApp.Current != null)
            {
                _hostFileService = ManagePartsApp.Current.Host.GetHostFileService();
            }

            _settings = new ApplicationSettings(APPLICATION_ID) { SharedImageLibraryComponentPath = Environment.SharedImageLibraryComponentPath };
            // Load runs before AutoSave is switched on and before the values below are assigned,
            // so that loading does not trigger a save and the stored values do not overwrite the
            // environment values that follow.
            _settings.Load();
            _settings.AutoSave = true;
            _settings.UnitOfMeasure = GetUnitOfMeasure();
            _settings.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            _settings.SharedPartsComponentPath = Environment.SharedPartsComponentPath;
            _settings.UserDocumentsFolder = Environment.DocumentsPath;
            _settings.AppDataDirectory = Environment.DataPath;
            _settings.HelpCulture = Environment.CurrentCultureForHelp;

            _settings.SyranexPartsFilePath = Path.Combine(Environment.SharedPartsComponentPath, @"SyranexMWParts.xml");

            NinjectServiceLocator locator = (NinjectServiceLocator)BWServiceLocator.Current;
            var userSettingsManager = new UserSettingsManager(ManagePartsApp.Current);
            userSettingsManager.LoadFromStorage();

            // Created before the kernel bindings because it is bound as a constant just below and
            // also passed to ApplicationFileService.
            MessageService = new LocalMessageService(new MessageService(ApplicationInfo.Title, Host.MainWindowHandle));

            locator.Kernel.Bind<ILog>().ToConstant(LogManager.GetLogger(GetType()));
            locator.Kernel.Bind<IApplicationMessageService>().ToConstant(MessageService);
            locator.Kernel.Bind<IModalDialog<ValidationControl>>().To<ModalDialog<ValidationControl>>();
            locator.Kernel.Bind<IModalDialog<ImportProgressDialog>>().To<ModalDialog<ImportProgressDialog>>();  //for the import progress dialog
            locator.Kernel.Bind<IAnalyticsService>().ToConstant(_analyticsService);
            locator.Kernel.Bind<StandardWinDialogsService>().ToConstant(StandardWinDialogsService.CreateForApp(Host.MainWindowHandle));
            locator.Kernel.Bind<ApplicationSettings>().ToConstant(_settings);
            locator.Kernel.Bind<IApplicationManagementService>().ToConstant(Host.GetIApplicationManagementService());
            locator.Kernel.Bind<UserSettingsManager>().ToConstant(userSettingsManager);

            PartListManager = new PartListsManager(Environment.AddinsCommonDataPath);

            //load printer adjustments
            var printerPartAdjustments = new PrinterPartAdjustmentsExtensions(ManagePartsApp.Current.Environment.SharedPartsComponentPath, partsDBFactory.PartsDB.Parts);
            printerPartAdjustments.Load();

            // Bound with ToMethod rather than ToConstant so each resolve reads the factory's
            // current PartsDB and CustomPartsDB instead of a snapshot taken at startup.
            locator.Kernel.Bind<PartsDatabase>().ToMethod(_ => partsDBFactory.PartsDB);

            locator.Kernel.Bind<PartListsManager>().ToConstant(PartListManager);

            locator.Kernel.Bind<CustomPartsDatabase>().ToMethod(_ => partsDBFactory.CustomPartsDB);

            // Must run after the parts databases are built, because the wrapper is constructed
            // from the combined parts database.
            var printerServicesWrapper = StartPrinterServicesWrapper(partsDBFactory, _settings.SharedPartsComponentPath);
            locator.Kernel.Bind<PrinterServicesWrapper>().ToConstant(printerServicesWrapper);

            _fileService = new ApplicationFileService(ManagePartsApp.Current, _settings, _hostFileService, MessageService, _analyticsService);
            // The main control is created only after every binding it may resolve is registered;
            // the Dispatcher and IWorkspaceService bindings come after it because they are taken
            // from the control.
            _mainControl = new ManagePartsAppUI(_fileService);

			// Apply unit of measure and units-dependent settings
			_mainControl.UnitOfMeasure = _settings.UnitOfMeasure;
			UnitsDependentControl.SetUnitOfMeasure(_mainControl, _settings.UnitOfMeasure);

            locator.Kernel.Bind<Dispatcher>().ToConstant(_mainControl.Dispatcher);

            WorkspaceService = _mainControl.WorkspaceService;
            _fileService.WorkspaceService = WorkspaceService;
            locator.Kernel.Bind<IWorkspaceService>().ToConstant(this.WorkspaceService);

            // When the last open item closes, the view goes back to the main menu and then to the
            // custom parts list, so the user never sees an empty workspace.
            this.WorkspaceService.LastItemClosed += (a, b) =>
            {
                _mainControl.ReturnToMainMenu();
                _mainControl.NavigateToCustomParts();
            };

            WorkspaceService.SelectionChanged += OnSelectedTabChanged;

            // Command bindings and commands reference _mainControl and WorkspaceService, so they
            // must be set up after both exist.
            InitializeCommandBindings();
			InitializeCommands();

		    _mainControl.NavigateToCustomParts();
        }

        private PrinterServicesWrapper StartPrinterServicesWrapper(PartsDBFactory partsDBFactory, string sharedPartsComponentPath)
        {
            //start DP Services separately as it propagated through other labelprinter applications. 
            var enableDirectPrintSettings = new Dictionary<string, string>
            {
                {
                    "DIRECT_PRINT.Manual",
                    "<Arguments> <Argument Name=\"CheckAvailability\">False</Argument> <Argument Name=\"IsIncludeMetadataPrinters\">False</Argument> </Arguments>"
                },
                { "DIRECT_PRINT.USB", string.Empty },
                { "DIRECT_PRINT.Bonjour", string.Empty }
            };
            PrinterServicesWrapper.StartPrinterDiscoveryServices(enableDirectPrintSettings);

            //create new PrinterServicesWrapper so it properly setted up for manageparts. it is used for printermodel enumeration hints
            PrinterServicesWrapper printerServicesWrapper = new PrinterServicesWrapper(partsDBFactory.CombinedPartsDB, sharedPartsComponentPath, IgnoreDriversWithDirectPrintSupport.ManageParts, "SupportedPrinters.xml");
            
            //request driver information to check for new printers
            printerServicesWrapper.StartGettingPrinterEnumerationHints();

            return printerServicesWrapper;
        }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        public override void Activate()
        {
            // The first activation only loads part list metadata, because Initialize has just
            // built the parts view. Later activations also reassign the parts database and reload
            // the parts, so changes made while the app was inactive show up.
            if (isFirstActivation)
            {
                isFirstActivation = false;

                // When metadata cannot be loaded, an empty root is put in its place so later code
                // never sees a missing part list root.
                if (!PartListManager.LoadMetadata())
                {
                    PartListManager.CurrentPrinterPartListsRoot = new PrinterPartListsRoot();
                }
            }
            else
            {
                if (PartListManager != null)
                {
                    if (!PartListManager.LoadMetadata())
                    {
                        PartListManager.CurrentPrinterPartListsRoot = new PrinterPartListsRoot();
                    }
                    
                    _mainControl.ReAssignPartsDB();
                    _mainControl.LoadParts();
                }
            }
        }

		private RulerUnit GetUnitOfMeasure()
		{
			RulerUnit result;
			// When the environment value is missing or does not name a RulerUnit, TryParse leaves
			// result at default(RulerUnit), the enum member whose value is zero.
			Enum.TryParse(Environment.UnitOfMeasure, out result);

			return result;
		}

		private void InitializeCommandBindings()
		{
			_commandBindings = new CommandBindingCollection();
			CommandBindings.Add(new CommandBinding(MenuCommands.New, NavigateToPartAdjustments));
			CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseHome, OnNavigateHome));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, NavigateToHelp));

            RegisterShortCuts();
		}

        private void RegisterShortCuts()
        {
            // Gestures are added to shared static commands, so every call appends another copy of
            // the same gesture; this path runs only from Initialize.
            MenuCommands.Save.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            MenuCommands.New.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
            MenuCommands.ShowOpenControl.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
        }

		/// <summary>
		/// Initializes the commands.
		/// </summary>
		private void InitializeCommands()
		{
		    _mainControl.NavigateHomeCommand = new DelegateCommand(NavigateHomeExecute);
		    _mainControl.CloseMenuCommand = new DelegateCommand(CloseMenuCommandExecute);
		}

		/// <summary>
		/// Called when [selected tab changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnSelectedTabChanged(object sender, EventArgs e)
		{
			var current = WorkspaceService.GetSelectedWorkspace();
			if (current != null)
			{
				_mainControl.ShowTab(current.Name);
				current.Refresh();
			}
		}

        private void NavigateHomeExecute()
		{
            CloseApplication();
		}

        private void OnNavigateHome(object sender, ExecutedRoutedEventArgs e)
		{
            CloseApplication();
		}

		private void CloseMenuCommandExecute()
		{
			CloseMenu();
		}

		/// <summary>
		/// Handle navigation to the Help menu
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void NavigateToHelp(object sender, ExecutedRoutedEventArgs e)
		{
		    _mainControl.ShowHelp();
		}

		/// <summary>
		/// Closes the menu.
		/// </summary>
		private void CloseMenu()
		{
		    _mainControl.ShowWorkspace();
			ActivateSelectedItem();
		}

		/// <summary>
		/// Activates the selected item.
		/// </summary>
		private void ActivateSelectedItem()
		{
            if (WorkspaceService.SelectedItem != null)
			{
                WorkspaceService.SelectedItem.Refresh();
			}
		}

        private void NavigateToPartAdjustments(object sender, ExecutedRoutedEventArgs e)
        {
            _mainControl.NavigateToPartAdjustments();
        }


		/// <summary>
		/// Runs cleanup code (no confirmation required)
		/// Mainly used only when app is being closed.
		/// </summary>
		private void CleanupOnClose()
		{
			MonitoringEngineServiceClientFactory.ShutdownMonitoringEngine();

			BWServiceLocator.Current.GetLogger<ManagePartsApp>().Info(String.Format("{0} cleaned up on close.", APPLICATION_ID));
		}

		protected override void OnBeforeApplicationBaseShutdown()
		{
			// The wrapper is looked up through the locator because it was bound as a constant
			// during Initialize. The null check covers shutdown before that binding exists.
			PrinterServicesWrapper printerServicesWrapper = BWServiceLocator.Current.GetInstance<PrinterServicesWrapper>();
			if (printerServicesWrapper != null)
			{
				//stop getting the enumeration hints for printer models
				printerServicesWrapper.StopGettingPrinterEnumerationHints();
			}

			//stop the printer discovery services when being closed by the shell. 
			PrinterServicesWrapper.StopPrinterDiscoveryServices();
		}

		/// <summary>
		/// Determines whether the Manage Parts app can close...
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance can close; otherwise, <c>false</c>.
		/// </returns>
		protected override bool CanClose()
		{
            // Cleanup runs only when every workspace item agrees to close; if any item refuses,
            // nothing is shut down and false is returned.
            if (WorkspaceService.Items.All(i => i.CanClose()))
			{
                CleanupOnClose();

                // The base result is ignored, so this method returns true whenever all the items
                // can close.
                base.CanClose();
                return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Closes this instance.
		/// </summary>
		/// <remarks>
		/// At this time (Store 3.18) we are not catching any errors...
		/// </remarks>
		protected override bool Close()
		{
			if (ShouldForceCloseApplication(APPLICATION_ID))
            {
                // Each loop walks a copy made with ToArray because closing an item can remove it
                // from Items during the loop.
                foreach (var item in WorkspaceService.Items.ToArray())
                {
                    item.ForceClose();
                }
			}
			else
			{
                foreach (var item in WorkspaceService.Items.ToArray())
                {
                    // The first item that refuses to close stops the loop and returns false. Items
                    // already closed stay closed, and cleanup does not run.
                    if (!item.TryClose())
                    {
                        return false;
                    }
                }
			}

			CleanupOnClose();

			base.Close();

			return true;
		}
    }
}
