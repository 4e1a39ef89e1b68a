namespace TORVOVO.Common.Components
{
    using TORVOVO.ShellAppCommunication;
    using TORVOVO.ShellAppCommunication.AddInView;
    using Ninject;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;

    using TORVOVO.Core;
    using CommonServiceLocator.NinjectAdapter;
    using TORVOVO.Core.Application;   
    using TORVOVO.Core.ServiceLocation;
    using TORVOVO.Core.Services;

    /// <summary>The application base.</summary>
    public abstract class ApplicationBase : IApplication
    {
        /// <summary>
        /// Property name definition for Environment customizations v2
        /// </summary>
        private const string EnvironmentFastApplicationPropertiesVersion = "Environment.FastApplicationPropertiesVersion";

        /// <summary>The host.</summary>
        private IHost _host;

        /// <summary>The user interaction service.</summary>
        private IUserInteractionService _userInteractionService;

        /// <summary>
        /// The fast application properties version provided by the environment.
        /// </summary>
        private int? _fastApplicationPropertiesVersion;

        /// <summary>The application management service.</summary>
        private IApplicationManagementService _applicationManagementService;

        /// <summary>
        /// Gets the main window.
        /// </summary>
        /// <returns>MainWindow</returns>
        public abstract FrameworkElement MainWindow { get; }

        /// <summary>Gets the instance.</summary>
        protected static ApplicationBase Instance { get; private set; }

        /// <summary>Gets the id.</summary>
        public string Id { get; private set; }

        /// <summary>Gets the host.</summary>
        public IHost Host
        {
            get { return this._host; }
        }

        /// <summary>Gets the environment for singleton.</summary>
        public static ApplicationEnvironment EnvironmentForSingleton
        {
            get
            {
                // Before Initialize there is no instance, so this returns null instead of
                // throwing.
                if (Instance == null)
                {
                    return null;
                }

                return Instance.Environment;
            }
        }

        /// <summary>Gets the environment.</summary>
        public ApplicationEnvironment Environment { get; private set; }

        /// <summary>Gets the application dir.</summary>
        public string ApplicationDir { get; private set; }

        /// <summary>Gets the application info.</summary>
        public ApplicationInfo ApplicationInfo { get; private set; }

        /// <summary>Gets the version for FastApplicationPropertiesVersion</summary>
        /// <value>
        /// The version for FastApplicationPropertiesVersion feature.
        /// </value>
        public static int? FastApplicationPropertiesVersion
        {
            get
            {
                // This has no null guard, unlike EnvironmentForSingleton, so Initialize must have
                // run first. Null means the environment gave no parseable version.
                return Instance._fastApplicationPropertiesVersion;
            }
        }

        /// <summary>Gets the MainWindowHandle for singleton instance of the ApplicationBase.</summary>
        public static IntPtr MainWindowHandleForSingleton
        {
            get
            {
                // Like FastApplicationPropertiesVersion, this needs Initialize to have run first.
                return Instance.Host.MainWindowHandle;
            }
        }

        /// <summary>
        /// Gets the analytics service.
        /// </summary>
        /// <value>
        /// The analytics service.
        /// </value>
        [Obsolete("Use BWServiceLocator.Current.GetAnalyticsService() instead to get IAnalyticsService instance.")]
        public virtual IAnalyticsService AnalyticsService
        {
            // This base always returns null. SendAnalyticsInfoOnAppOpen then uses the service
            // locator's analytics service.
            get { return null; }
        }

        /// <summary>Initializes a new instance of the <see cref="ApplicationBase" /> class.</summary>
        /// <param name="applicationId">The application id.</param>
        protected ApplicationBase(string applicationId)
        {
            this.Id = applicationId;

            // Threads created later, such as the thread-pool thread that sends analytics, start
            // with this culture. The UI culture is also taken from CurrentCulture rather than
            // CurrentUICulture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture;

            // This runs in the constructor, before Initialize, so it happens even if
            // initialization later fails.
            DisableWPFTabletStylusSupport();
        }
        
        /// <summary>The initialize.</summary>
        /// <param name="host">The host.</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the application has already been initialized.
        /// </exception>
        public virtual void Initialize(IHost host)
        {
            // Instance is static, so only one application can be initialized per AppDomain. A
            // second call throws, even from a different subclass instance.
            if (Instance != null)
            {
                throw new InvalidOperationException("Application already initialized");
            }

            this._host = host;
            // Instance is set before the remaining steps. If a later step throws, Instance stays
            // set and any retry of Initialize throws.
            Instance = this;

            this.Environment = this.GetApplicationEnvironment();
            // WPF allows this metadata override only once per type per AppDomain. Without it,
            // bindings format numbers and dates as en-US instead of the current culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            var path = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            this.ApplicationDir = Path.GetDirectoryName(path);

            this.ApplicationInfo = ApplicationInfo.Load(
                this.ApplicationDir,
                Thread.CurrentThread.CurrentUICulture.Name,
                true);

            // This order matters. ApplicationInfo must be loaded before the user interaction
            // service is resolved, and the service locator must exist before the overridable hooks
            // and the analytics call resolve services through it.
            this.ServiceLocatorInit();
            this.ConfigureLogging();
            this.SetupGlobalExceptionHandler();

            this.SendAnalyticsInfoOnAppOpen();
        }

        /// <summary>
        /// Called when application is activated.
        /// </summary>
        public virtual void Activate()
        {
            // This re-reads the environment on every activation. The stored properties version is
            // only overwritten when a parseable value arrives; it is never cleared.
            this.Environment = GetApplicationEnvironment();
        }

        /// <summary>
        /// Gets the application UI.
        /// </summary>
        /// <returns></returns>
        FrameworkElement IApplication.GetApplicationUI()
        {
            return this.MainWindow;
        }

        /// <summary>
        /// Determines whether this instance can close.
        /// </summary>
        /// <returns></returns>
        bool IApplication.CanClose()
        {
            return this.CanClose();
        }

        /// <summary>
        /// Determines whether this instance can close.
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanClose()
        {
            // This shuts the dispatcher down and then agrees to close. If the host calls both
            // CanClose and Close, Shutdown runs twice.
            this.Shutdown();
            return true;
        }
        
        /// <summary>
        /// Close the app
        /// </summary>
        /// <returns>true</returns>
        bool IApplication.Close()
        {
            return this.Close();
        }

        /// <summary>
        /// Close the app
        /// </summary>
        /// <returns>true</returns>
        protected virtual bool Close()
        {
            this.Shutdown();
            return true;
        }

        /// <summary>
        /// Closes the application.
        /// </summary>
        public virtual void CloseApplication()
        {
            // Unlike Close, this does not shut anything down; it only asks the host to navigate
            // home.
            this.Host.GetIApplicationManagementService().NavigateHome();
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns>null</returns>
        public virtual object GetService(string serviceName)
        {
            return null;
        }

        /// <summary>
        /// Initialize service locator
        /// </summary>
        protected virtual void ServiceLocatorInit()
        {
            // The cast below depends on VELMENIXNinjectServiceLocator being a NinjectServiceLocator;
            // otherwise it throws InvalidCastException.
            BWServiceLocator.SetLocatorProvider(() => new VELMENIXNinjectServiceLocator(new StandardKernel()));

            NinjectServiceLocator standardKernel = (NinjectServiceLocator)BWServiceLocator.Current;

            // Binding by method defers creation until the first resolve, when
            // Host.MainWindowHandle is available.
            standardKernel.Kernel.Bind<IUserInteractionService>().ToMethod(this.GetUserInteractionService);
            standardKernel.Kernel.Bind<IHost>().ToConstant(this.Host);
            standardKernel.Kernel.Bind<ApplicationBase>().ToConstant(this);
        }

        /// <summary>
        /// Gets the user interaction service.
        /// </summary>
        /// <param name="arg">The arg</param>
        /// <returns>IUserInteractionService</returns>
        protected IUserInteractionService GetUserInteractionService(Ninject.Activation.IContext arg)
        {
            // The service is created on first request and cached, so every resolve returns the
            // same instance. It captures the window handle and title as they are at that moment.
            return this._userInteractionService ?? (this._userInteractionService = new UserInteractionService(this.Host.MainWindowHandle, this.ApplicationInfo.Title));
        }

        /// <summary>
        /// Sends the analytics information on application open.
        /// </summary>
        protected virtual void SendAnalyticsInfoOnAppOpen()
        {
            // This is computed on the calling thread because it reads
            // Thread.CurrentThread.CurrentUICulture. Inside the task, that would read the
            // thread-pool thread's culture instead.
            string currentLanguageSupport = this.CheckCurrentCultureSupport();
            // Fire-and-forget: Initialize does not wait for the task, and nothing observes its
            // exceptions.
            Task task = new Task(() =>
            {
#pragma warning disable 0618
                if (this.AnalyticsService != null)
                {
                    this.AnalyticsService.TrackEvent("Open application event", currentLanguageSupport, null);
                }
                else
                {
                    var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                    if (analyticsService != null)
                    {
                        analyticsService.TrackEvent("Open application event", currentLanguageSupport, null);
                    }
                }
#pragma warning restore 0618
            });
            task.Start();
        }

        /// <summary>
        /// Configures the logging.
        /// </summary>
        protected virtual void ConfigureLogging()
        {
        }

        /// <summary>
        /// Setups the global exception handler.
        /// </summary>
        protected virtual void SetupGlobalExceptionHandler()
        {
        }

        /// <summary>
        /// Checks the current culture support.
        /// </summary>
        private string CheckCurrentCultureSupport()
        {
            bool isLanguageSupported;
            // With a null or empty localization list, only "en-US" counts as supported.
            if (this.ApplicationInfo.Localizations != null && this.ApplicationInfo.Localizations.Any())
            {
                // Culture names must match exactly, so "de" does not match "de-DE". An unknown
                // name in the list makes GetCultureInfo throw.
                isLanguageSupported = this.ApplicationInfo.Localizations.Select(CultureInfo.GetCultureInfo).ToList().Exists(ci => ci.Name == Thread.CurrentThread.CurrentUICulture.Name);
            }
            else
            {
                isLanguageSupported = Thread.CurrentThread.CurrentUICulture.Name == "en-US";
            }

            if (isLanguageSupported == false)
            {
                // For example, this gives "Selected language: French (France), Used: English
                // (United States)".
                return $"Selected language: {CultureInfo.GetCultureInfo(Thread.CurrentThread.CurrentUICulture.Name).EnglishName}, Used: {CultureInfo.GetCultureInfo("en-US").EnglishName}";
            }

            return $"Used language: {CultureInfo.GetCultureInfo(Thread.CurrentThread.CurrentUICulture.Name).EnglishName}";
        }

        /// <summary>
        /// Gets the application environment.
        /// </summary>
        private ApplicationEnvironment GetApplicationEnvironment()
        {
            var productEnvironmentService = this.Host.GetProductEnvironmentService();
            Dictionary<string, string> productEnviromentProperties = productEnvironmentService.GetProductEnvironmentProperies();

            int fastAppPropertiesVersion;

            // go for the latest version if the environment tells us to
            // and we actually have any value
            if (productEnviromentProperties != null && 
                productEnviromentProperties.ContainsKey(EnvironmentFastApplicationPropertiesVersion) &&
                int.TryParse(productEnviromentProperties[EnvironmentFastApplicationPropertiesVersion], out fastAppPropertiesVersion))
            {
                // If the key is missing or not an integer, the field keeps its previous value
                // (null on first use).
                this._fastApplicationPropertiesVersion = fastAppPropertiesVersion;
            }

            return new ApplicationEnvironment(
                productEnviromentProperties,
                this.Id,
                productEnvironmentService.AddinsDataPath, 
                productEnvironmentService.DocumentsPath,
                productEnvironmentService.LogsPath,
                productEnvironmentService.SharedComponentsPath,
                productEnvironmentService.AddinsCommonDataPath,
                productEnvironmentService.UnitOfMeasure,
                productEnvironmentService.ShowAllPrinters);
        }

        /// <summary>
        /// Gets application properties.
        /// </summary>
        public static Dictionary<string, Dictionary<string, object>> GetApplicationProperties(bool cached = false)
        {
            // resolve by calling shell services directly without this helpers
            if (Instance._fastApplicationPropertiesVersion.HasValue && !cached)
            {
                // When a version is present and cached is false, the host is asked for a
                // management service on every call, bypassing the cached field.
                return Instance.Host.GetIApplicationManagementService().GetApplicationsProperties();
            }

            // Like the other static helpers, this needs Initialize to have run first.
            if (Instance._applicationManagementService == null)
            {
                Instance._applicationManagementService = Instance.Host.GetIApplicationManagementService();
            }

            return Instance._applicationManagementService.GetApplicationsProperties();
        }

        /// <summary>
        /// Return the management service from addin-view.
        /// </summary>
        public static IApplicationManagementService GetApplicationManagementService()
        {
            if (Instance._applicationManagementService == null)
            {
                Instance._applicationManagementService = Instance.Host.GetIApplicationManagementService();
            }

            return Instance._applicationManagementService;
        }

        /// <summary>Invoked at the start of the ApplicationBase.Shutdown method.</summary>
        protected virtual void OnBeforeApplicationBaseShutdown()
        {
        }

        /// <summary>Invoked at the end of the ApplicationBase.Shutdown method.</summary>
        protected virtual void OnAfterApplicationBaseShutdown()
        {
        }

        /// <summary>The shutdown.</summary>
        private void Shutdown()
        {
            try
            {
                this.OnBeforeApplicationBaseShutdown();
            }
            finally
            {
                // The finally block runs even if the hook throws, so the calling thread's
                // dispatcher is always shut down. The hook's exception still propagates after
                // OnAfterApplicationBaseShutdown.
                Dispatcher.CurrentDispatcher.InvokeShutdown();
                GC.Collect();
                // Finalizers are forced to complete before the after-shutdown hook runs.
                GC.WaitForPendingFinalizers();
                this.OnAfterApplicationBaseShutdown();
            }
        }

        /// <summary>
        /// Disable the Stylus support for WPF.
        /// </summary>
        private static void DisableWPFTabletStylusSupport()
        {
            var tabletDevices = Tablet.TabletDevices;

            if (tabletDevices.Count > 0)
            {
                // StylusLogic and OnTabletRemoved are internal WPF members reached by reflection.
                // If they are absent, InvokeMember throws MissingMemberException.
                object inputManager = typeof(InputManager).InvokeMember(
                    "StylusLogic",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty,
                    null,
                    InputManager.Current,
                    null);

                if (inputManager != null)
                {
                    Type inputManagerType = inputManager.GetType();

                    // This always removes the device at index 0. The loop only ends if each call
                    // shrinks TabletDevices.
                    while (tabletDevices.Count > 0)
                    {
                        inputManagerType.InvokeMember(
                            "OnTabletRemoved",
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                            null,
                            inputManager,
                            new object[] { (uint)0 });
                    }
                }
            }
        }
    }
}
