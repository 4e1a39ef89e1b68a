/*
 * Base for add-in applications hosted by an IHost. Initialize must run once per process: it stores
 * the host, builds the environment from the host's product environment service, sets the WPF
 * default language to the current culture, loads application info from the assembly folder, sets
 * up the service locator and then sends an open event on a background task. Activate refreshes the
 * environment, and the shell's close paths shut down the calling thread's dispatcher and report
 * success.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.ServiceLocation;
using TORVOVO.ShellAppCommunication;
using TORVOVO.ShellAppCommunication.AddInView;
using Ninject;

namespace TORVOVO.Common.Components
{
    public abstract class ApplicationBase : IApplication
    {
        /// <summary>
        /// Assigned only by Initialize; Host and GetApplicationEnvironment read it, so both need
        /// Initialize to have run.
        /// </summary>
        private IHost _host;

        public abstract FrameworkElement MainWindow { get; }

        /// <summary>
        /// Static, so a second instance's Initialize in the same process fails on the check below.
        /// </summary>
        protected static ApplicationBase Instance
        {
            get;
            private set;
        }

        protected ApplicationInfo ApplicationInfo
        {
            get;
            private set;
        }

        public string Id
        {
            get;
            private set;
        }

        public IHost Host
        {
            get { return _host; }
        }

        public ApplicationEnvironment Environment
        {
            get;
            private set;
        }

        [Obsolete("Use BWServiceLocator.Current.GetAnalyticsService() instead to get IAnalyticsService instance.")]
        public virtual IAnalyticsService AnalyticsService
        {
            // Returns null by default, which makes the open-event code fall back to the service
            // locator.
            get { return null; }
        }

        protected ApplicationBase(string applicationId)
        {
            Id = applicationId;
        }

        /// <summary>
        /// Order matters: the host must be stored before the environment is read, and the locator
        /// must be set before analytics uses it.
        /// </summary>
        public virtual void Initialize(IHost host)
        {
            if (Instance != null)
            {
                throw new InvalidOperationException("Application already initialized");
            }

            _host = host;
            Instance = this;
            Environment = GetApplicationEnvironment();

            // WPF allows one metadata override per type, so repeating this would throw; the
            // Instance check prevents that.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // CodeBase is a URI, so it is turned into a local file path before taking the
            // directory.
            string assemblyDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            ApplicationInfo = ApplicationInfo.Load(assemblyDirectory, Thread.CurrentThread.CurrentUICulture.Name, true);

            ServiceLocatorInit();
            SendAnalyticsInfoOnAppOpen();
        }

        /// <summary>
        /// Rebuilds the environment from the host on each activation, so later host changes are
        /// picked up.
        /// </summary>
        public virtual void Activate()
        {
            Environment = GetApplicationEnvironment();
        }

        FrameworkElement IApplication.GetApplicationUI()
        {
            return MainWindow;
        }

        bool IApplication.CanClose()
        {
            return CanClose();
        }

        protected virtual bool CanClose()
        {
            // Shuts down the calling thread's dispatcher and still returns true, so closing is
            // never refused here.
            Shutdown();
            return true;
        }

        bool IApplication.Close()
        {
            return Close();
        }

        protected virtual bool Close()
        {
            Shutdown();
            return true;
        }

        public virtual void CloseApplication()
        {
            // Asks the host to go to its home view rather than closing anything itself.
            Host.GetIApplicationManagementService().NavigateHome();
        }

        public virtual object GetService(string serviceName)
        {
            return null;
        }

        protected virtual void ServiceLocatorInit()
        {
            // The provider is a factory; it creates a new kernel when the locator is resolved.
            BWServiceLocator.SetLocatorProvider(() => new VELMENIXNinjectServiceLocator(new StandardKernel()));
        }

        protected virtual void SendAnalyticsInfoOnAppOpen()
        {
            // Runs on a thread-pool task so opening the add-in does not wait for tracking; the
            // overridable AnalyticsService is tried first, then the locator's service, and the
            // event is sent at most once.
            var task = new Task(() =>
            {
                if (AnalyticsService != null)
                {
                    AnalyticsService.TrackEvent("Open application event", null, null);
                    return;
                }

                var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                if (analyticsService != null)
                {
                    analyticsService.TrackEvent("Open application event", null, null);
                }
            });
            task.Start();
        }

        private ApplicationEnvironment GetApplicationEnvironment()
        {
            IProductEnvironmentService environmentService = Host.GetProductEnvironmentService();
            // Takes every path and setting from the host's product environment service at call
            // time.
            return new ApplicationEnvironment(
                environmentService.GetProductEnvironmentProperies(),
                Id,
                environmentService.AddinsDataPath,
                environmentService.DocumentsPath,
                environmentService.LogsPath,
                environmentService.SharedComponentsPath,
                environmentService.AddinsCommonDataPath,
                environmentService.UnitOfMeasure,
                environmentService.ShowAllPrinters);
        }

        private void Shutdown()
        {
            // Shuts down the dispatcher of whichever thread calls this.
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }
    }
}
