// Written for the build: the add-in entry of the network-printers app. The shell activates it through the
// add-in contract by the name "NetworkPrinters" (the id in MWApp.xml); its main control is MWNetworkPrintersApp.
using System.AddIn;
using System.IO;
using System.Windows;
using CommonServiceLocator.NinjectAdapter;
using Ninject;
using PrintEngine.LabelPartsDB;
using TORVOVO.Common.Analytics;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.NetworkPrinters.App
{
    [AddIn(ApplicationId, Version = "1.0.0.0")]
    public class NetworkPrintersApp : ApplicationBaseWithErrorHandling
    {
        public const string ApplicationId = "NetworkPrinters";

        private MWNetworkPrintersApp _mainControl;

        public NetworkPrintersApp()
            : base(typeof(NetworkPrintersApp), ApplicationId)
        {
        }

        /// <summary>The running app; null before the shell initialises it.</summary>
        public static NetworkPrintersApp Current => Instance as NetworkPrintersApp;

        public override FrameworkElement MainWindow => _mainControl;

        public override void Initialize(IHost host)
        {
            base.Initialize(host);

            ModalDialogHelper.Init(Host.MainWindowHandle);

            // The control starts discovery and the printer services in its constructor, so the
            // services it resolves are bound first (ServiceLocatorInit, run by the base).
            _mainControl = new MWNetworkPrintersApp();
        }

        public override void Activate()
        {
            base.Activate();
            _mainControl.ActivateNetworkPrintersUtility();
        }

        protected override void ServiceLocatorInit()
        {
            base.ServiceLocatorInit();

            var kernel = ((NinjectServiceLocator)BWServiceLocator.Current).Kernel;

            kernel.Bind<IAnalyticsService>().ToConstant(new WorkstationGoogleAnalyticsService(
                Environment.GoogleAnalyticsTrackingID, "Network Printers", typeof(NetworkPrintersApp).Assembly.GetName().Version.ToString(),
                "Network Printers", Environment.IsAnalyticsEnabled, Environment.AddinsCommonDataPath));

            var partsDbFactory = new PartsDBFactory(
                Path.Combine(Environment.SharedPartsComponentPath, "SyranexMWParts.xml"),
                Path.Combine(Environment.DataPath, PartsDatabase.DefaultOptimizedPartsDbFilename),
                Path.Combine(Environment.SharedPartsComponentPath, "CustomParts.xml"));
            kernel.Bind<PartsDatabase>().ToMethod(_ => partsDbFactory.PartsDB);

            // The shell's settings (app-store address) and the printers' firmware records, both kept in the
            // common data folder that the shell writes them to.
            var appSettings = new AppSettingsManager("Shell", Environment.AddinsCommonDataPath);
            appSettings.LoadFromStorage();
            kernel.Bind<AppSettingsManager>().ToConstant(appSettings);

            var printerVersionSettings = new PrinterVersionSettings(Environment.AddinsCommonDataPath);
            printerVersionSettings.LoadFromStorage();
            kernel.Bind<PrinterVersionSettings>().ToConstant(printerVersionSettings);
        }

        /// <summary>Discovery and the printer services stop with the app.</summary>
        protected override bool Close()
        {
            _mainControl?.Shutdown();
            return base.Close();
        }
    }
}
