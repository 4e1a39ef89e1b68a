// Written for the build: the Manage Files add-in's entry class, which the shell activates through the
// add-in contract (AddInManager finds it by the id of its MWApp.xml).
using System;
using System.AddIn;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using CommonServiceLocator.NinjectAdapter;
using log4net;
using Ninject;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF.Databinding;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Schemes;
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// The Manage Files application: builds its services and its main control on Initialize, loads
    /// the file lists on first activation and refreshes them on each later one.
    /// </summary>
    [AddIn(APPLICATION_ID, Version = "1.0.0.0")]
    public class ManageFilesApp : ApplicationBaseWithErrorHandling
    {
        public const string APPLICATION_ID = "ManageFiles";

        private MWManageFilesApp _mainControl;
        private bool _isActivated;

        public ManageFilesApp()
            : base(typeof(ManageFilesApp), APPLICATION_ID)
        {
        }

        /// <summary>The running instance; null before Initialize.</summary>
        public static ManageFilesApp Current => Instance as ManageFilesApp;

        public override FrameworkElement MainWindow => _mainControl;

        /// <summary>The icons of the installed applications, by application id.</summary>
        public Dictionary<string, byte[]> AppIcons { get; } = new Dictionary<string, byte[]>();

        /// <summary>The data schemes list, which shows the same application icons.</summary>
        public LoadSchemeViewModel SchemesTab { get; } = new LoadSchemeViewModel();

        /// <summary>The icon of an application, or null when it has none.</summary>
        public static byte[] GetIcon(string applicationName)
        {
            var icons = Current?.AppIcons;
            byte[] icon;
            return applicationName != null && icons != null && icons.TryGetValue(applicationName, out icon) ? icon : null;
        }

        public override void Initialize(IHost host)
        {
            base.Initialize(host);

            var kernel = ((NinjectServiceLocator)BWServiceLocator.Current).Kernel;
            var partsDbFactory = new PartsDBFactory(
                Path.Combine(Environment.SharedPartsComponentPath, "SyranexMWParts.xml"),
                Path.Combine(Environment.DataPath, PartsDatabase.DefaultOptimizedPartsDbFilename),
                Path.Combine(Environment.SharedPartsComponentPath, "CustomParts.xml"));
            kernel.Bind<PartsDatabase>().ToMethod(_ => partsDbFactory.CombinedPartsDB);
            kernel.Bind<ILog>().ToConstant(LogManager.GetLogger(GetType()));
            kernel.Bind<IApplicationManagementService>().ToConstant(Host.GetIApplicationManagementService());
            kernel.Bind<FileMetadataManager>().ToConstant(new FileMetadataManager(
                Environment.DocumentsPath, Environment.DataPath, Environment.AddinsCommonDataPath, APPLICATION_ID));

            // Labels with data schemes are opened here too (keywords and category are saved into the file),
            // so the data adapters are looked up in the catalogue beside the add-in, as Batch Print does.
            string directoryName = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            DataBindingFactory.DataAdapterConfigPath = ((directoryName == null) ? "Databinding\\DataAdapters.xml" : Path.Combine(directoryName, "Databinding\\DataAdapters.xml"));

            _mainControl = new MWManageFilesApp();
            // The file tabs are the one item of the app's workspace.
            new WorkspaceViewModel(_mainControl.WorkspaceView).Add(_mainControl.ManageFilesControl);
        }

        public override void Activate()
        {
            base.Activate();

            if (!_isActivated)
            {
                _isActivated = true;
                _mainControl.BuildModel();
                _mainControl.SetupPrinterServices();
            }
            else
            {
                _mainControl.RefreshFiles();
            }

            _mainControl.CheckBatchPrintApp();
        }

        protected override void OnBeforeApplicationBaseShutdown()
        {
            _mainControl?.Shutdown();
            base.OnBeforeApplicationBaseShutdown();
        }
    }
}
