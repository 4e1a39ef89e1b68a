/*
 * Drives the whole bootstrapper run. It captures the current thread's dispatcher, asks the engine
 * to detect, reads the installed workstation and print utility versions, and builds one model that
 * every path uses. The command's display mode and action then pick a path. A passive uninstall or
 * an embedded run calls model methods directly; any other run works out an installation type and
 * shows the main window. Every path then enters Dispatcher.Run, which blocks until
 * ShutdownDispatcher is called, and finally quits the engine with code 0.
 */
using System;
using TORVOVO.Bootstrapper.UI;
using TORVOVO.Presentation;
using BAEngine = Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using System.Windows.Threading;

namespace TORVOVO.Bootstrapper.UI
{
    public class CustomBootstrapperApplication : BAEngine.BootstrapperApplication
    {
        /// <summary>
        /// Compared as text with the installed print utility version; only this exact value turns
        /// on the RC6 handling below.
        /// </summary>
        private const string TelralorRc6Version       = "1.0.0.514";
        private const string TelralorRc6CacheFolder   = @"C:\ProgramData\Package Cache\{6c57ff0c-c7d8-4a9b-bff5-d8a67a505a17}";
        private const string TelralorRc6InstallerName = "J7300 Driver Installer.exe";

        /// <summary>
        /// Captured at the start of Run from the thread that later runs the dispatcher loop, so the
        /// window and ShutdownDispatcher work on that same loop.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }

        protected override void Run()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
            Engine.Detect();

            var _environmentManager     = new EnvironmentManager();
            // A null version from either lookup counts as not installed; both flags are computed
            // once and reused by the branches below.
            var _hasInstalledWorkstated = _environmentManager.GetInstalledSyranexWorkstationVersion() != null;
            var _hasInstalledTelralor        = _environmentManager.GetInstalledSyranexPrintUtilityVersion() != null;

            var _model = new BootstrapperApplicationModel(new CustomBootstrapperApplicationProxy(this), _environmentManager, Command.GetCommandLineArgs())
            {
                UacImage            = UacHelper.GetUacsImage(),
                HasAdminPermissions = UacHelper.HasAdminPermissions()
            };

            // uninstall command
            if (Command.Display == BAEngine.Display.Passive && Command.Action == BAEngine.LaunchAction.Uninstall)
            {
                _model.CatchAndTerminateTELRALORInstances();
                _model.Uninstall();
                Engine.Quit(0);
            }
            // update command
            else if (Command.Display == BAEngine.Display.Embedded)
            {
                _model.CatchAndTerminateTELRALORInstances();

                // An existing workstation install takes the update path whatever the launch action
                // is; install and uninstall are reached only when none is found.
                if (_hasInstalledWorkstated)
                {
                    _model.Update();
                    Engine.Quit(0);
                }

                else if (Command.Action == BAEngine.LaunchAction.Install)
                {
                    _model.Install();
                    Engine.Quit(0);
                }
                else if (Command.Action == BAEngine.LaunchAction.Uninstall)
                {
                    _model.Uninstall();
                    Engine.Quit(0);
                }
            }
            // normal UI
            else
            {
                var _type    = InstallationType.Install;
                var _hasRc6  = false;

                // The RC6 flag needs three things: a print utility package version on the model,
                // an installed print utility whose version text equals the RC6 constant, and the
                // installer file present in the cache folder. Missing any of these leaves the flag
                // false.
                if (_model.TelralorPackageVersion != null && _hasInstalledTelralor)
                {
                    // Due to the limitations of TELRALOR dialog API they cannot automatically silently
                    // update TELRALOR RC6 setup. So we just have to imitate the update process.
                    //
                    var _telralorVersion = _environmentManager.GetInstalledSyranexPrintUtilityVersion();

                    if (_telralorVersion.ToString() == TelralorRc6Version)
                    {
                        // Check that setup file is exists
                        //
                        var _file = Path.Combine(TelralorRc6CacheFolder, TelralorRc6InstallerName);

                        if (File.Exists(_file))
                        {
                            _hasRc6 = true;
                        }
                    }
                }

                if (Command.Action == BAEngine.LaunchAction.Uninstall)
                {
                    _type = InstallationType.Uninstall;
                }
                else if (_hasInstalledWorkstated)
                {
                    var _installedVersion = _environmentManager.GetInstalledSyranexWorkstationVersion();
                    var _bundleVersion    = Version.Parse(Engine.StringVariables["WixBundleVersion"]);

                    if (_installedVersion == _bundleVersion)
                    {
                        _type = InstallationType.Uninstall;
                    }
                    else if (_installedVersion < _bundleVersion)
                    {
                        _type = InstallationType.Update;
                    }
                    else if (_installedVersion > _bundleVersion)
                    {
                        _type = InstallationType.NotNeeded;
                    }         

                    // For 1.x versions we also have to show analytics options that
                    // were active before
                    if (_installedVersion.Major == 1)
                        _model.CanSpecifyAnalyticOption = true;
                }

                _model.BundleVersion = Version.Parse(Engine.StringVariables["WixBundleVersion"]);
                _model.CatchAndTerminateTELRALORInstances();

                var _mainWindow    = new MainWindow(_model, _type, _hasRc6);
                    // Setting Topmost true and then false brings the window to the front once
                    // without leaving it always on top.
                    _mainWindow.Topmost = true;
                    _mainWindow.Show();
                    _mainWindow.Activate();
                    _mainWindow.Topmost = false;
                    // The handle is read after Show because WindowInteropHelper reports a zero
                    // handle until the window's native source exists.
                    _model.Hwnd         = new WindowInteropHelper(_mainWindow).Handle;
                    _model.MainWindow   = _mainWindow;
            }

            // Blocks this thread in the message loop until ShutdownDispatcher asks it to stop;
            // only then does the final Engine.Quit run.
            Dispatcher.Run();

            Engine.Quit(0);
        }

        /// <summary>
        /// Requests shutdown of the captured dispatcher, which makes the Dispatcher.Run call in Run
        /// return.
        /// </summary>
        public void ShutdownDispatcher()
        {
            Dispatcher.InvokeShutdown();
        }
    }
}
