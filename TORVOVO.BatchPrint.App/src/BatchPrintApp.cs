/*
 * Hosts the batch print application inside a shell as an add-in, creating its main control and the
 * two services the shell can ask for by name. Setup runs in stages: Initialize builds the UI and
 * services, the first Activate calls ServiceLocatorInit, and later activations only refresh
 * installed-app and file data. The lazy *Init factories registered with the Ninject kernel keep
 * each created object in a field, so every resolution returns the same instance. CanClose and
 * Close run the same cleanup once closing is allowed, and shutdown stops the printer services only
 * if they were started.
 */
using TORVOVO.Common.Components;
using System;
using System.AddIn;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using TORVOVO.ShellAppCommunication.AddInView;
using TORVOVO.Common.Analytics;
using CommonServiceLocator.NinjectAdapter;
using ME.MonitoringEngineShared;
using TORVOVO.Presentation;
using Ninject;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.Renderers;
using PrintEngine.Common.Framework;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Common;
using PrintEngine.UDF.Databinding;

using TORVOVO.Core;
using TORVOVO.Core.Application;

namespace TORVOVO.BatchPrint.App
{
    [AddIn(ApplicationId, Version = "1.0.0.0")]
    public class BatchPrintApp : ApplicationBaseWithErrorHandling
    {
        /// <summary>
        /// Makes ServiceLocatorInit two-staged: false on the first call, which only sets up the
        /// base locator and analytics; true afterwards, when the remaining bindings are registered.
        /// </summary>
        private bool _isServiceLocatorCreated;
        /// <summary>
        /// Set to true at the end of the first Activate; the first activation sets up services,
        /// while any later one only refreshes data.
        /// </summary>
        public bool IsActivated { get; set; }
        public const string ApplicationId = "BatchPrint";
        private IAnalyticsService _analyticService;
        private FileMetadataManager _fileMetadataManager;
        private PrinterServicesWrapper _printerServicesWrapper;
        private PartsDatabase _partsDb;
        private LabelLengthsDatabase _labelLengthsDb;
        private IApplicationManagementService _applicationManagementService;
        /// <summary>
        /// Cache shared by InstalledAppsInfoInit and Activate; reassigning it on reactivation
        /// changes what later resolutions of the named binding return.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> _installedAppsInfo;
        private MessageService _messageService;
        private BatchPrintApplicationSendToService _batchPrintService;
        private BatchPrintApplicationFileService _batchPrintFileService;

        private MainControl _mainControl;

        /// <summary>
        /// Casts the base class's single Instance, so it is only valid once this add-in has been
        /// constructed.
        /// </summary>
        public static BatchPrintApp Current => (BatchPrintApp)Instance;

        /// <summary>
        /// Null until Initialize has created the control.
        /// </summary>
        public override FrameworkElement MainWindow => _mainControl;

        public BatchPrintApp() :
            base(typeof(BatchPrintApp), ApplicationId)
        { }

        public override void Initialize(IHost host)
        {
            base.Initialize(host);

            _mainControl = new MainControl();

            // The file service gets the send-to service, so the send-to service must be built
            // first; both share the one main control.
            _batchPrintService = new BatchPrintApplicationSendToService(_mainControl);
            _batchPrintFileService = new BatchPrintApplicationFileService(_mainControl, _batchPrintService);

         
            RendererFactory.GetRenderer(new Guid("9CA4BBBE-7CF5-441B-984D-BF378F122262"));
             
            string directoryName = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            // Points the data-binding factory at Databinding\DataAdapters.xml beside the executing
            // assembly; Path.GetDirectoryName returns null for a root path, and then the relative
            // path is used instead.
            DataBindingFactory.DataAdapterConfigPath = ((directoryName == null) ? "Databinding\\DataAdapters.xml" : Path.Combine(directoryName, "Databinding\\DataAdapters.xml"));


            ModalDialogHelper.Init(Host.MainWindowHandle);
        }

        public override void Activate()
        {
            base.Activate();

            if (!IsActivated)
            {
                ServiceLocatorInit();
                _batchPrintService.RefreshData();
            }
            else
            {
                _installedAppsInfo = BWServiceLocator.Current.GetInstance<IApplicationManagementService>().GetApplicationsProperties();
                RefreshFileMetadata();
            }

            _mainControl.Activate();

            IsActivated = true;
        }

        protected override void ServiceLocatorInit()
        {
            // Only the first call lands here: it binds the analytics service created just before
            // and returns without registering anything else.
            if (!_isServiceLocatorCreated)
            {
                base.ServiceLocatorInit();

                AnalyticsServiceInit();

                var kernel = ((NinjectServiceLocator)BWServiceLocator.Current).Kernel;
                kernel.Bind<IAnalyticsService>().ToConstant(_analyticService);

                _isServiceLocatorCreated = true;
                return;
            }

            var serviceLocator = (NinjectServiceLocator)BWServiceLocator.Current;

            // The inkjet folder is created before InkjetPrintQualityModeDatabases reads it;
            // CreateDirectory does nothing if the folder already exists.
            InkjetPrintQualityFileHelper.InkjetPrintQualityPath = Path.Combine(Current.Environment.SharedPartsComponentPath,
                "Inkjet");
            //make sure the folder is there
            Directory.CreateDirectory(InkjetPrintQualityFileHelper.InkjetPrintQualityPath);
            var inkjetPrintQualityModeDatabases = new InkjetPrintQualityModeDatabases(InkjetPrintQualityFileHelper.InkjetPrintQualityPath);
            

            // One factory combines the shared parts, the optimized parts in the data folder and
            // the custom parts; the bindings below return its properties, so every resolution gets
            // the same database objects.
            var partsDBFactory = new PartsDBFactory(
            Path.Combine(Current.Environment.SharedPartsComponentPath, "SyranexMWParts.xml"),
            Path.Combine(Environment.DataPath,PartsDatabase.DefaultOptimizedPartsDbFilename),
            Path.Combine(Environment.SharedPartsComponentPath, "CustomParts.xml"));

            //we want a single instance of this object per App
            serviceLocator.Kernel.Bind<PartsDatabase>().ToMethod(x => partsDBFactory.CombinedPartsDB);
            serviceLocator.Kernel.Bind<CustomPartsDatabase>().ToMethod(x => partsDBFactory.CustomPartsDB);
            serviceLocator.Kernel.Bind<DefaultPrinterPartAdjustmentsDatabase>().ToMethod(x => partsDBFactory.DefaultPPAdjustmentsDatabase);

            // PartsDB is fetched through BWServiceLocator.Current, which is why this runs after
            // the parts bindings above.
            var ppAdjExtensions = new PrinterPartAdjustmentsExtensions(Current.Environment.SharedPartsComponentPath, PartsDB.Parts);
            ppAdjExtensions.Load();
            serviceLocator.Kernel.Bind<PrinterPartAdjustmentsExtensions>().ToConstant(ppAdjExtensions);

            // Ninject resolves ToMethod bindings afresh each time by default, so each factory
            // bound here caches its result in a field to hand out a single instance.
            serviceLocator.Kernel.Bind<PrinterServicesWrapper>().ToMethod(PrinterServicesWrapperInit);

            serviceLocator.Kernel.Bind<IApplicationManagementService>().ToMethod(ApplicationManagementServiceInit);
            serviceLocator.Kernel.Bind<LabelLengthsDatabase>().ToMethod(LabelLengthsDbInit);
            serviceLocator.Kernel.Bind<FileMetadataManager>().ToMethod(FileMetadataManagerInit);

            // The name must match the one LoadFiles uses when it resolves the dictionary.
            serviceLocator.Kernel.Bind<Dictionary<string, Dictionary<string, object>>>().ToMethod(InstalledAppsInfoInit).Named("InstalledApplications");

            serviceLocator.Kernel.Bind<MessageService>().ToMethod(MessageServiceInit);

            // No constant or caching here, so each resolution of IFileObservable gets a new
            // FileObservable.
            serviceLocator.Kernel.Bind<IFileObservable>().To<FileObservable>();
            serviceLocator.Kernel.Bind<StandardWinDialogsService>().ToConstant(StandardWinDialogsService.CreateForApp(Host.MainWindowHandle));

            serviceLocator.Kernel.Bind<InkjetPrintQualityModeDatabases>().ToConstant(inkjetPrintQualityModeDatabases);
     
            // Runs after all bindings exist, because LoadFiles resolves one of them.
            LoadFilesAsync();
        }

        private void LoadFiles()
        {
            var installedAppsDict = BWServiceLocator.Current.GetInstance<Dictionary<string, Dictionary<string, object>>>("InstalledApplications");
        }

        private void LoadFilesAsync()
        {
            // The task is started but not awaited, so ServiceLocatorInit returns at once and
            // exceptions thrown inside it are not observed here.
            var t = new Task(LoadFiles);
            t.Start();
        }

        private MessageService MessageServiceInit(Ninject.Activation.IContext arg)
        {
            if (_messageService != null)
            {
                return _messageService;
            }

            _messageService = new MessageService(ApplicationInfo.Title, Host.MainWindowHandle);

            return _messageService;
        }

        private Dictionary<string, Dictionary<string, object>> InstalledAppsInfoInit(Ninject.Activation.IContext arg)
        {
            if (_installedAppsInfo != null)
            {
                return _installedAppsInfo;
            }

            var service = BWServiceLocator.Current.GetInstance<IApplicationManagementService>();
            _installedAppsInfo = service.GetApplicationsProperties();
            return _installedAppsInfo;
        }

        private FileMetadataManager FileMetadataManagerInit(Ninject.Activation.IContext arg)
        {
            if (_fileMetadataManager != null)
            {
                return _fileMetadataManager;
            }

            // The same resource is read twice: in en-US here and in the current UI culture below,
            // so the manager receives both forms of the default category name.
            string defaultCategory = Properties.Resources.ResourceManager.GetString("CategoryControl_DefaultCategory", new CultureInfo("en-US"));
            _fileMetadataManager = new FileMetadataManager(Current.Environment.DocumentsPath, Current.Environment.DataPath, Current.Environment.AddinsCommonDataPath, ApplicationId,
                                                            Properties.Resources.CategoryControl_DefaultCategory, defaultCategory, null, null);

            _fileMetadataManager.ExtensionsToWorkWith.Add("BWJ");

            // The field is set before this call, so RefreshFileMetadata uses it directly instead
            // of resolving the manager again.
            RefreshFileMetadata();

            return _fileMetadataManager;
        }

        private LabelLengthsDatabase LabelLengthsDbInit(Ninject.Activation.IContext arg)
        {
            if (_labelLengthsDb != null)
            {
                return _labelLengthsDb;
            }

            _labelLengthsDb = new LabelLengthsDatabase();
            _labelLengthsDb.Load(Path.Combine(Current.Environment.SharedPartsComponentPath, "PrinterLengthInfoDB.xml"));

            return _labelLengthsDb;
        }

        private IApplicationManagementService ApplicationManagementServiceInit(Ninject.Activation.IContext arg)
        {
            if (_applicationManagementService != null)
            {
                return _applicationManagementService;
            }

            _applicationManagementService = Host.GetIApplicationManagementService();

            return _applicationManagementService;
        }

        private PrinterServicesWrapper PrinterServicesWrapperInit(Ninject.Activation.IContext arg)
        {
            if (_printerServicesWrapper != null)
            {
                return _printerServicesWrapper;
            }

            // Discovery starts before the wrapper is built and hints start after; ShutdownServices
            // stops both only when this wrapper exists.
            PrinterServicesWrapper.StartPrinterDiscoveryServices(null);
            _printerServicesWrapper = new PrinterServicesWrapper(Current.Environment.SharedPartsComponentPath, PartsDB, IgnoreDriversWithDirectPrintSupport.NoDirectPrintCapable, "SupportedPrinters.xml", false);

            _printerServicesWrapper.StartGettingPrinterEnumerationHints();

            return _printerServicesWrapper;

        }

        private PartsDatabase PartsDB
        {
            get
            {
                // Fetches the database again whenever the cached one reports itself expired, so
                // callers never keep an expired copy.
                if (_partsDb == null || _partsDb.IsExpired)
                {
                    _partsDb = BWServiceLocator.Current.GetPartsDatabase();
                }

                return _partsDb;
            }
        }

        private void AnalyticsServiceInit()
        {
            var version = typeof(BatchPrintApp).Assembly.GetName().Version.ToString();
            const string ApplicationName = "Batch Print";
            _analyticService = new WorkstationGoogleAnalyticsService(Current.Environment.GoogleAnalyticsTrackingID, "Batch Print", version, ApplicationName,
                Current.Environment.IsAnalyticsEnabled, Current.Environment.AddinsCommonDataPath);
        }

        /// <summary>
        /// Shared by CanClose and Close, and runs only after the main control has agreed to close.
        /// </summary>
        private void CleanupOnClose()
        {
            MonitoringEngineServiceClientFactory.ShutdownMonitoringEngine();
            ChmRunHelper.CloseChmHelp();
            BWServiceLocator.Current.GetLogger<BatchPrintApp>().Info($"{ApplicationId} cleaned up on close.");
        }

        public void RefreshFileMetadata()
        {
            // The lookup runs FileMetadataManagerInit, which stores the manager in the field, so
            // the field is set for the lines below.
            if (_fileMetadataManager == null) BWServiceLocator.Current.GetInstance<FileMetadataManager>();

            _fileMetadataManager.UpdateLocations(Current.Environment.DocumentsPath, true);
            _fileMetadataManager.PopulateFileLocationMetadata(true);
        }


        protected override void OnBeforeApplicationBaseShutdown()
        {
            ShutdownServices();
        }

        protected override bool CanClose()
        {
            // Cleanup and the base call run only if every open item in the main control agrees to
            // close.
            var canClose = _mainControl.CanCloseAll();
            if (canClose)
            {
                CleanupOnClose();
                base.CanClose();
            }

            return canClose;
        }

        private void ShutdownServices()
        {
            JobViewModel.Shutdown();
            if (_printerServicesWrapper != null)
            {
                _printerServicesWrapper.StopGettingPrinterEnumerationHints();
                PrinterServicesWrapper.StopPrinterDiscoveryServices();
            }
        }

        protected override bool Close()
        {
            bool result;

            // When the shell demands a forced close, everything is closed without asking and the
            // result is treated as success.
            if (ShouldForceCloseApplication(ApplicationId))
            {
                _mainControl.ForceCloseAll();
                result = true;
            }
            else
            {
                result = _mainControl.CloseAll();
            }

            if (result)
            {
                CleanupOnClose();

                base.Close();
            }

            return result;
        }

        public override object GetService(string serviceName)
        {
            // The plain interface name is answered, and so is the name with a leading space under
            // which the service was first offered.
            if (serviceName == "IBatchPrintService" || serviceName == " IBatchPrintService")
            {
                return _batchPrintService;
            }

            // The file service is answered under a single name; any other name falls through to
            // the base class.
            if (serviceName == "IApplicationFileService")
            {
                return _batchPrintFileService;
            }

            return base.GetService(serviceName);
        }

        /// <summary>
        /// Requests the Shell to navigate to the App Home (Installed Apps) page.
        /// </summary>
        public void NavigateHome()
        {
            Current.CloseApplication();
        }
    }
}
