using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows;
using Ninject;
using TORVOVO.Common.Analytics;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Core.ServiceLocation;
using TORVOVO.Shell.Addins;
using TORVOVO.Shell.AppStore;
using TORVOVO.Shell.CommandLine;
using TORVOVO.Shell.FileManagement;
using TORVOVO.Shell.Instances;
using TORVOVO.Shell.Licensing;
using TORVOVO.Shell.NotificationCenter;
using TORVOVO.Shell.Packs;
using TORVOVO.Presentation;
using TORVOVO.Shell.Services.Host;

namespace TORVOVO.Shell
{
    /// <summary>
    /// The program's start: reads the command line, takes the single-instance signal (or hands the
    /// request to the instance already running), builds the product environment and the licence,
    /// app-store, add-in, pack and file managers, and shows the main window.
    /// </summary>
    public class App : Application
    {
        public static App Instance { get; private set; }

        public ProductEnvironment ProductEnvironment { get; private set; }

        internal UserAccountManager UserAccountManager { get; private set; }

        public MainWindow MainShellWindow { get; private set; }

        /// <summary>The enterprise edition is chosen by the "IsEnterpriseEdition" key of App.config.</summary>
        public bool IsEnterpriseEdition
        {
            get
            {
                // A missing or unparseable value leaves false.
                bool.TryParse(ConfigurationManager.AppSettings["IsEnterpriseEdition"], out var isEnterprise);
                return isEnterprise;
            }
        }

        public CultureInfo CurrentCulture { get; private set; }

        public CultureInfo CurrentCultureForHelp { get; set; }

        private InstanceManager _instanceManager;

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Set first so code run during startup can reach App.Instance.
            Instance = this;
            // Closing the main window ends the program even while other windows stay open.
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            var kernel = new StandardKernel();
            // The locator must be in place before any component is created. Bindings added below
            // exist only from the point they are added.
            BWServiceLocator.SetLocatorProvider(() => new VELMENIXNinjectServiceLocator(kernel));

            var options = CommandLineOptions.Load();

            _instanceManager = new InstanceManager();
            // A restart ("-restart") starts while the old shell is closing: it does not hand on to it.
            var signal = _instanceManager.TryRegisterSignal();
            // Only when the signal already exists for this user is the request handed on. If no
            // instance takes it, this shell starts normally.
            if (signal == RegisterSignalResult.OpenedForCurrentUser && !options.RestartVELMENIX && HandOnToOtherInstance(options))
            {
                Shutdown();
                return;
            }
            // Started only once handing on is ruled out, so a forwarding process never serves
            // automation requests.
            _instanceManager.StartAutomationServer();

            var splashScreen = new SplashScreen(typeof(App).Assembly.GetName().Version);
            splashScreen.Show();

            ProductEnvironment = new ProductEnvironment();
            // The environment must be initialized before its settings are bound and the culture is
            // read.
            ProductEnvironment.InitializeEnvironment();
            kernel.Bind<ProductEnvironment>().ToConstant(ProductEnvironment);
            kernel.Bind<AppSettingsManager>().ToConstant(ProductEnvironment.AppSettings);
            kernel.Bind<UserSettingsManager>().ToConstant(ProductEnvironment.UserSettings);
            kernel.Bind<InstanceManager>().ToConstant(_instanceManager);
            kernel.Bind<MessageService>().ToConstant(new MessageService(GoogleAnalyticsConstants.ShellAppName));
            // Analytics are on only when IsAnalyticsEnabled is exactly true; null counts as off.
            kernel.Bind<IAnalyticsService>().ToConstant(new WorkstationGoogleAnalyticsService(
                ProductEnvironment.GoogleAnalyticsMeasurementID, GoogleAnalyticsConstants.ShellAppName,
                typeof(App).Assembly.GetName().Version.ToString(), GoogleAnalyticsConstants.ActionCategoryShell,
                ProductEnvironment.IsAnalyticsEnabled == true, ProductEnvironment.AddinsCommonDataPath));

            // A blank culture name falls back to the system UI culture. A name the system does not
            // know throws CultureNotFoundException.
            CurrentCulture = string.IsNullOrWhiteSpace(ProductEnvironment.UserSettings.CultureName)
                ? CultureInfo.CurrentUICulture
                : new CultureInfo(ProductEnvironment.UserSettings.CultureName);
            // This also becomes the UI culture of threads started later.
            CultureInfo.DefaultThreadCurrentUICulture = CurrentCulture;
            CurrentCultureForHelp = ProductEnvironment.CurrentCultureForHelp;

            UserAccountManager = new UserAccountManager();

            var appStoreManager = new AppStoreManager();
            kernel.Bind<AppStoreManager>().ToConstant(appStoreManager);
            // Bundles are read from the app store each time the lambda runs, not here.
            var licenseManager = new LicenseManager(appId => new SoftwareUrls
            {
                AppId = appId,
                InstalledBundles = appStoreManager.GetAllBundlesFromAppStore()
            });
            kernel.Bind<LicenseManager>().ToConstant(licenseManager);

            // Needs CurrentCulture, so it must come after the culture is set.
            var addInManager = new AddInManager(ProductEnvironment.AppDataPath, ProductEnvironment.AddinsBinariesPath,
                appStoreManager, licenseManager, CurrentCulture.Name, UserAccountManager);
            kernel.Bind<AddInManager>().ToConstant(addInManager);
            kernel.Bind<PackManager>().ToConstant(new PackManager(ProductEnvironment));
            kernel.Bind<FileManager>().ToConstant(new FileManager(addInManager));
            kernel.Bind<NotificationService>().ToConstant(new NotificationService());

            if (options.RebuildAddinStore)
            {
                // Caches are rebuilt before the main window discovers the add-ins.
                addInManager.RebuildStoreCaches();
            }

            MainShellWindow = new MainWindow(addInManager);
            // This makes OnMainWindowClose apply to this window.
            MainWindow = MainShellWindow;
            // After the window's own Loaded handler has discovered the add-ins.
            MainShellWindow.Loaded += (sender, args) => MainShellWindow.RunCommandLine(options);
            MainShellWindow.Show();
            // Closed only after the main window is shown.
            splashScreen.Close();
        }

        /// <summary>
        /// Gives the file or packs of the command line to the instance already running, or brings
        /// it to the front. Returns false when no instance took the request.
        /// </summary>
        private bool HandOnToOtherInstance(CommandLineOptions options)
        {
            if (options.LoadFileFromCommandLine)
            {
                // For a file, the other instance's answer alone decides.
                return _instanceManager.OpenFileInOtherAppInstance(options.PathToFile);
            }
            if (options.InstallAppsPackageFromCommandLine)
            {
                var handedOn = false;
                foreach (var path in options.PathListToAppsPackages)
                {
                    // |= tries every package even after one is taken; the result is true if any
                    // was. An empty list gives false, so this shell starts itself.
                    handedOn |= _instanceManager.InstallPackageInOtherAppInstance(path);
                }
                return handedOn;
            }
            // With no file or package, the request always counts as handed on and this shell
            // exits.
            _instanceManager.ActivateFirstOtherInstance();
            return true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null if the program exits before OnStartup created the manager.
            _instanceManager?.Dispose();
            base.OnExit(e);
        }
    }
}
