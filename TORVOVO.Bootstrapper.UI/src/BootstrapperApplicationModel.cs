/*
 * Wraps the WiX burn engine proxy as a bindable model for the installer UI. Most settings live in
 * engine string variables, so the bundle sees them when it plans and applies. The constructor
 * fills defaults from the environment helper (bitness, install folder, language, shortcuts), then
 * applies command-line overrides, then subscribes to engine events. Install, Uninstall, Update and
 * Repair each plan and then apply. The engine callbacks report progress, answer Cancel once
 * IsCanceled is set, and end in a completed or failed event. Before an install, licenses found in
 * the registry are decrypted, and bundle licenses get a manifest, a license file and a metadata
 * entry written under the common app-data folder.
 */
using com.softwarekey.Client.Encryption;
using com.softwarekey.Client.Utils;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using TORVOVO.Bootstrapper.UI.Properties;
using TORVOVO.Presentation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml;
using TORVOVO.Bootstrapper.UI.Models;
using File = System.IO.File;

namespace TORVOVO.Bootstrapper.UI
{
    /// <summary>
    /// Changes to most settings go straight to engine variables, and only CurrenPackage,
    /// CurrenProgress, BundleVersion and AllowChangeInstallationType raise property-change
    /// notifications.
    /// </summary>
    public class BootstrapperApplicationModel : ViewModelBase
    {
        #region Events

        /// <summary>
        /// Raised from the ApplyComplete handler when the engine reports status 0.
        /// </summary>
        public event EventHandler InstallationCompleted;
        public event EventHandler InstallationCanceled;
        /// <summary>
        /// Raised by OnInstallationFailed for any nonzero apply status, after the details have been
        /// written to the engine log.
        /// </summary>
        public event EventHandler InstallationFailed;

        #endregion

        #region Constants

        /// <summary>
        /// Process name used by CatchAndTerminateTELRALORInstances; every process with this name
        /// except the current one is killed.
        /// </summary>
        private const string _telralorProcessName = "Syranex Print Utility";
        /// <summary>
        /// Inserted as the NavigateUri of the hyperlink in the bad-version warning.
        /// </summary>
        private const string _driverInstallKBaseUrl = "https://support.example/s/article/How-to-Find-Windows-Printer-Drivers";

        #endregion

        #region Fields

        /// <summary>
        /// Static, so every instance and every DecryptLicense call share the same key object.
        /// </summary>
        static readonly AuthorEncryptionKey EncryptionKey = new AuthorEncryptionKey("ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_KEY_DATA_PLACEHOLDER", false);
        /// <summary>
        /// Set once in the constructor by Version.TryParse, so it stays null when the engine
        /// variable is missing or cannot be parsed.
        /// </summary>
        private Version _telralorPackageVersion;
        private string _currenPackage;
        /// <summary>
        /// The progress handlers write this only when the incoming ProgressPercentage is greater
        /// than the current value.
        /// </summary>
        private int _currenProgress;
        private Version _bundleVersion;
        private bool _allowChangeInstallationType;

        #endregion

        #region Properties

        /// <summary>
        /// Set once in the constructor; every engine variable in this class is read and written
        /// through its string indexer.
        /// </summary>
        public IBootstrapperApplicationProxy BootstrapperApplication { get; private set; }
        public IEnvironmentManager InstallerHelper { get; set; }
        /// <summary>
        /// Passed to EngineApply; it stays IntPtr.Zero until the UI assigns a window handle.
        /// </summary>
        public IntPtr Hwnd { get; set; }
        public MainWindow MainWindow { get; set; }
        public bool IsBonjourInstalled { get; private set; }
        /// <summary>
        /// True from ApplyBegin until ApplyComplete.
        /// </summary>
        public bool IsInstalling { get; private set; }
        /// <summary>
        /// Checked by every progress and message handler, so cancelling takes effect at the
        /// engine's next callback, when that handler returns Result.Cancel.
        /// </summary>
        public bool IsCanceled { get; set; }
        public bool IsSuspended { get; set; }
        public bool CanSpecifyAnalyticOption { get; set; }
        public string Default32BitInstallDir { get; private set; }
        public string Default64BitInstallDir { get; private set; }
        /// <summary>
        /// Set only by the /AUTORUN command-line argument; nothing here clears it.
        /// </summary>
        public bool Autorun { get; set; }
        public MessageService MessageService { get; private set; }
        public bool IsLastScreen { get; set; }
        public bool HasAdminPermissions { get; set; }
        public System.Windows.Media.ImageSource UacImage { get; set; }

        public Version TelralorPackageVersion
        {
            get
            {
                return _telralorPackageVersion;
            }
        }

        public string CurrenPackage
        {
            get
            {
                return _currenPackage;
            }
            set
            {
                _currenPackage = value;
                OnPropertyChanged(nameof(CurrenPackage));
            }
        }

        public int CurrenProgress
        {
            get
            {
                return _currenProgress;
            }
            set
            {
                _currenProgress = value;
                OnPropertyChanged(nameof(CurrenProgress));
            }
        }

        public Version BundleVersion
        {
            get
            {
                return _bundleVersion;
            }
            set
            {
                _bundleVersion = value;
                OnPropertyChanged(nameof(BundleVersion));
            }
        }

        public bool AllowChangeInstallationType
        {
            get
            {
                return _allowChangeInstallationType;
            }
            set
            {
                _allowChangeInstallationType = value;
                OnPropertyChanged(nameof(AllowChangeInstallationType));
            }
        }

        /// <summary>
        /// Stored only in the INSTALLDIR engine variable, with no change notification, so bound
        /// controls do not refresh when the constructor or the command line changes it.
        /// </summary>
        public string InstallDir
        {
            get
            {
                return BootstrapperApplication["INSTALLDIR"];
            }
            set
            {
                BootstrapperApplication["INSTALLDIR"] = value;
            }
        }

        public string InstallerLocalization { get; set; }

        /// <summary>
        /// The getter returns an empty string when the engine has no LOCALIZATION variable. The
        /// setter also keeps ISLOCALIZED in step: with DefaultLanguage "en-US", setting "de-DE"
        /// writes "true", while "en-US" or "" writes "false".
        /// </summary>
        public string Localization
        {
            get
            {
                if (BootstrapperApplication.EngineContainsStringVariable("LOCALIZATION"))
                    return BootstrapperApplication["LOCALIZATION"];
                return string.Empty;
            }
            set
            {
                BootstrapperApplication["LOCALIZATION"] = value;
                if (!String.IsNullOrEmpty(value) && value != this.DefaultLanguage)
                    BootstrapperApplication["ISLOCALIZED"] = "true";
                else
                    BootstrapperApplication["ISLOCALIZED"] = "false";
            }
        }

        private CountryName _currentCountry;
        /// <summary>
        /// The setter writes value.IsoCode before storing the field, so a null value throws and
        /// leaves the field unchanged.
        /// </summary>
        public CountryName CurrentCountry
        {
            get => _currentCountry;
            set
            {
                BootstrapperApplication["COUNTRYCODE"] = value.IsoCode;
                _currentCountry = value;
            }
        }

        /// <summary>
        /// Booleans here are stored as the strings "true" and "false", and a missing variable reads
        /// as false; IsPersonallyIdentifyingInfoEnabled and AllowAppStore follow the same pattern.
        /// </summary>
        public bool Is64Bit
        {
            get
            {
                if (BootstrapperApplication.EngineContainsStringVariable("IS64BIT"))
                    return BootstrapperApplication["IS64BIT"] == "true";

                return false;
            }
            set
            {
                BootstrapperApplication["IS64BIT"] = value ? "true" : "false";
            }
        }

        /// <summary>
        /// The shortcut flags use "1" and "0" instead of "true" and "false", and the getter counts
        /// only an exact "1" as set.
        /// </summary>
        public bool ShortcutDesktop
        {
            get
            {
                return (BootstrapperApplication["CMD_SHORTCUT_DESKTOP"] == "1");
            }
            set
            {
                BootstrapperApplication["CMD_SHORTCUT_DESKTOP"] = (value ? "1" : "0");
            }
        }

        public bool ShortcutStartMenu
        {
            get
            {
                return (BootstrapperApplication["CMD_SHORTCUT_PROGRAMMENU"] == "1");
            }
            set
            {
                BootstrapperApplication["CMD_SHORTCUT_PROGRAMMENU"] = (value ? "1" : "0");
            }
        }

        public bool IsPersonallyIdentifyingInfoEnabled
        {
            get
            {
                if (BootstrapperApplication.EngineContainsStringVariable("ISPIIENABLED"))
                    return BootstrapperApplication["ISPIIENABLED"] == "true";

                return false;
            }
            set
            {
                BootstrapperApplication["ISPIIENABLED"] = value ? "true" : "false";
            }
        }

        public string EmailAddress
        {
            get => BootstrapperApplication["EMAILADDRESS"];
            set => BootstrapperApplication["EMAILADDRESS"] = value;
        }

        public bool AllowAppStore
        {
            get
            {
                if (BootstrapperApplication.EngineContainsStringVariable("ALLOWAPPSTORE"))
                    return BootstrapperApplication["ALLOWAPPSTORE"] == "true";

                return false;
            }
            set
            {
                BootstrapperApplication["ALLOWAPPSTORE"] = value ? "true" : "false";
            }
        }

        public string DefaultLanguage
        {
            get
            {
                return BootstrapperApplication["DefaultLanguage"];
            }
        }

        /// <summary>
        /// The engine holds the list as one '+'-separated string, so "en-US+de-DE" gives two
        /// entries.
        /// </summary>
        public string[] SupportedLanguages
        {
            get
            {
                return BootstrapperApplication["SupportedLanguages"].Split('+');
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters: BootstrapperApplication must be set before LanguageModel.Initialize reads
        /// SupportedLanguages, and the language model must be ready before GetUICultureName
        /// normalizes through it. Defaults are written before the command line is parsed so
        /// arguments can override them. Events are subscribed last.
        /// </summary>
        public BootstrapperApplicationModel(IBootstrapperApplicationProxy bootstrapperApplication, IEnvironmentManager installerHelper, string[] commandLineArgs = null)
        {
            Hwnd = IntPtr.Zero;
            BootstrapperApplication = bootstrapperApplication;
            LanguageModel.Initialize(SupportedLanguages);
            InstallerHelper = installerHelper;

            // Written as "true" when the helper reports either the 32-bit or the 64-bit component
            // installed.
            BootstrapperApplication["IS_ADE_INSTALLED"] = (this.InstallerHelper.IsAde32Installed() || this.InstallerHelper.IsAde64Installed()) ? "true" : "false";

            this.ShortcutDesktop = true;
            this.ShortcutStartMenu = true;
            this.IsPersonallyIdentifyingInfoEnabled = false;
            this.AllowAppStore = true;
            // InstallerLocalization keeps this starting language even after Localization is later
            // changed by /LOC or by the UI.
            this.Localization = GetUICultureName();
            this.InstallerLocalization = this.Localization;

            string manufacturer = BootstrapperApplication["ManufacturerInstallDir"];
            string productName = BootstrapperApplication["WixBundleName"];

            Version.TryParse(BootstrapperApplication["TELRALOR_PackageVersion"], out _telralorPackageVersion);

            // Both post-install options start disabled on every run, whatever an earlier run left
            // in the engine.
            BootstrapperApplication["LAUNCH_TELRALOR_AFTER_INSTALL"] = "0";
            BootstrapperApplication["ADD_TELRALOR_TO_STARTUP"] = "0";

            //Set initial values for platform-appropriate variables
            Is64Bit = this.Is64BitDefault();
            // Uses the bitness chosen on the line above, so this assignment must come after
            // Is64Bit is set.
            InstallDir = this.GetDefaultInstallDirFromBit(this.Is64Bit, manufacturer, productName);
            this.IsBonjourInstalled = InstallerHelper.IsBonjourInstalled;
            // Both defaults are kept so the UI can switch the folder when the user changes
            // bitness.
            Default64BitInstallDir = this.GetDefaultInstallDirFromBit(true, manufacturer, productName);
            Default32BitInstallDir = this.GetDefaultInstallDirFromBit(false, manufacturer, productName);

            // Without arguments the environment-based defaults above stay as they are.
            if (commandLineArgs != null)
            {
                this.InitializeWithCommandLine(commandLineArgs);
            }

            // Events are hooked only after all variables are initialized, so no handler runs
            // against a half-built model.
            BootstrapperApplication.ExecutePackageBegin += OnBootstrapperApplicationExecutePackageBegin;
            BootstrapperApplication.Progress += OnBootstrapperApplicationProgress;
            BootstrapperApplication.ExecuteProgress += OnBootstrapperApplicationExecuteProgress;
            BootstrapperApplication.ExecuteMsiMessage += OnBootstrapperApplicationExecuteMsiMessage;
            BootstrapperApplication.CacheAcquireProgress += OnBootstrapperApplicationCacheAcquireProgress;
            BootstrapperApplication.Error += OnBootstrapperApplicationError;
            BootstrapperApplication.ApplyBegin += OnBootstrapperApplicationApplyBegin;
            BootstrapperApplication.ApplyComplete += OnBootstrapperApplicationApplyComplete;
            BootstrapperApplication.ExecuteFilesInUse += OnBootstrapperApplicationExecuteFilesInUse;
            MessageService = new MessageService(Resources.InstallerHeader);
    }

        #endregion

        #region Public methods

        /// <summary>
        /// TRANSFORMATION is computed here, not in the constructor, so bitness and language changes
        /// made in the UI are included; for example 64-bit "de-DE" gives ":64-de-DE.mst".
        /// GenerateBundleFilesOnInstall logs its own errors rather than throwing, so planning
        /// always follows it.
        /// </summary>
        public void Install()
        {
            BootstrapperApplication["TRANSFORMATION"] = this.FormatTransformation(Is64Bit, Localization);
            this.GenerateBundleFilesOnInstall();
            BootstrapperApplication.EnginePlan(LaunchAction.Install);
            BootstrapperApplication.EngineApply(Hwnd);
        }

        public void Uninstall()
        {
            BootstrapperApplication.EnginePlan(LaunchAction.Uninstall);
            BootstrapperApplication.EngineApply(Hwnd);
        }

        /// <summary>
        /// Plans the same action as Install but does not refresh TRANSFORMATION or write bundle
        /// files.
        /// </summary>
        public void Update()
        {
            BootstrapperApplication.EnginePlan(LaunchAction.Install);
            BootstrapperApplication.EngineApply(Hwnd);
        }

        public void Repair()
        {
            BootstrapperApplication.EnginePlan(LaunchAction.Repair);
            BootstrapperApplication.EngineApply(Hwnd);
        }

        /// <summary>
        /// EngineQuit(0) gives the engine a zero exit code before the UI shuts down.
        /// </summary>
        public void Exit()
        {
            BootstrapperApplication.EngineQuit(0);
            BootstrapperApplication.Shutdown();
        }

        /// <summary>
        /// Builds the executable path from the helper's install path plus the ProductExeFile engine
        /// variable. The first attempt starts it directly, or with "-restart" when forceRestart is
        /// set. Any exception is logged and followed by one retry with the "runas" verb. A failure
        /// of that retry is only logged, so this method does not throw from Process.Start.
        /// </summary>
        public void Launch(bool forceRestart = false)
        {
            string path = InstallerHelper.SyranexWorkstationInstallPath();
            string workstationExe = Path.Combine(path, BootstrapperApplication["ProductExeFile"]);

            bool launchUsingIExplorer = false;
            try
            {
                if (!forceRestart)
                {
                    Process.Start(workstationExe);
                }
                else
                {
                    // UseShellExecute with WorkingDirectory set to InstallDir makes the restarted
                    // program run from the install folder.
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(workstationExe)
                    {
                        Arguments = "-restart",
                        FileName = workstationExe,
                        UseShellExecute = true,
                        WorkingDirectory = this.InstallDir
                    };

                    Process.Start(processStartInfo);
                }
            }
            catch (Exception ex)
            {
                BootstrapperApplication.EngineLog(LogLevel.Error, $"Launch now: path: {workstationExe}, message: {ex.Message}");
                launchUsingIExplorer = true;
            }

            if (launchUsingIExplorer)
            {
                try
                {
                    // The "runas" verb asks the shell to start the program elevated, so the user
                    // may see a UAC prompt.
                    var processInfo = new ProcessStartInfo(workstationExe)
                    {
                        Verb = "runas",
                        UseShellExecute = true,
                        WorkingDirectory = InstallDir
                    };

                    Process.Start(processInfo);
                }
                catch (Exception ex2)
                {
                    BootstrapperApplication.EngineLog(LogLevel.Error, "Launch now: FATAL: " + ex2.Message);
                }
            }
        }

        /// <summary>
        /// Prefers the language of an already installed product, then the current thread's culture
        /// (not its UI culture). The result is matched against the supported languages, and
        /// DefaultLanguage is used when there is no match.
        /// </summary>
        public string GetUICultureName()
        {
            string result = InstallerHelper.GetInstalledSyranexWorkstationLanguageName() ?? Thread.CurrentThread.CurrentCulture.Name;
            return LanguageModel.GetNormalizedSupportedLanguage(result) ?? this.DefaultLanguage;
        }

        /// <summary>
        /// The checks run in priority order. A 32-bit OS always gives false, and an installed
        /// Link360 desktop forces 32-bit. Otherwise an existing 64-bit or 32-bit install keeps its
        /// bitness. With none of these, the final branch returns the OS flag, which is true at that
        /// point.
        /// </summary>
        public bool Is64BitDefault()
        {
            if (!InstallerHelper.Is64BitOperatingSystem)
            {
                return false;
            }
            else if (InstallerHelper.IsLink360DesktopInstalled)
            {
                return false;
            }
            else if (InstallerHelper.Is64SyranexWorkstationInstalled)
            {
                return true;
            }
            else if (InstallerHelper.Is32SyranexWorkstationInstalled)
            {
                return false;
            }
            else
                return InstallerHelper.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Chooses the Program Files root for the requested bitness. If a 32-bit process receives
        /// "C:\Program Files (x86)" from ProgramFilesPath, a 64-bit request strips " (x86)" to get
        /// "C:\Program Files". Manufacturer and product name are then appended as subfolders.
        /// </summary>
        public string GetDefaultInstallDirFromBit(bool is64Bit, string manufacturer, string productName)
        {
            string programFiles;

            if (is64Bit && InstallerHelper.Is64BitProcess)
                programFiles = InstallerHelper.ProgramFilesPath;
            else if (is64Bit && !InstallerHelper.Is64BitProcess)
                programFiles = InstallerHelper.ProgramFilesPath.Replace(" (x86)", "");
            else
                programFiles = InstallerHelper.ProgramFilesX86Path;

            programFiles = Path.Combine(programFiles, manufacturer, productName);
            return programFiles;
        }

        /// <summary>
        /// Returns empty for an empty or default language, so the install uses no transform.
        /// Otherwise (true, "fr-FR") gives ":64-fr-FR.mst" and (false, "fr-FR") gives
        /// ":32-fr-FR.mst".
        /// </summary>
        public string FormatTransformation(bool is64Bit, string localization)
        {
            if (string.IsNullOrEmpty(localization) || localization == this.DefaultLanguage)
            {
                return string.Empty;
            }
            else
                return $":{(is64Bit ? 64 : 32)}-{localization}.mst";
        }

        public void CatchAndTerminateTELRALORInstances()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] telralorProcesses = Process.GetProcessesByName(_telralorProcessName);
            // Excluding the current process id keeps the installer from killing itself if its own
            // process has the same name.
            List<Process> processExceptCurrent = telralorProcesses.Where(p => p.Id != currentProcess.Id).ToList();

            foreach (Process process in processExceptCurrent)
            {
                process.Kill();
            }
        }

        #endregion

        #region Protected methods

        protected virtual void OnInstallationCompleted(EventArgs e)
        {
            InstallationCompleted?.Invoke(this, e);
        }

        protected virtual void OnInstallationCanceled(EventArgs e)
        {
            InstallationCanceled?.Invoke(this, e);
        }

        /// <summary>
        /// For apply results, the log line adds the Result and the status in hexadecimal, so status
        /// 1 is written as "0x1". Any other EventArgs logs only the fixed message. Listeners are
        /// notified after logging.
        /// </summary>
        protected virtual void OnInstallationFailed(EventArgs e)
        {
            string errorDetails = string.Empty;
            string message = "OnInstallationFailed: Installation completed with failure.";

            if (e is ApplyCompleteEventArgs applyCompleteEventArgs)
            {
                var statusCodeHex = $"0x{applyCompleteEventArgs.Status:X}";
                errorDetails = $"{message}" +
                               $"Result: {applyCompleteEventArgs.Result}" +
                               $" Status code: {statusCodeHex}";
            }
            else
            {
                errorDetails = message;
            }

            this.BootstrapperApplication.EngineLog(LogLevel.Error, errorDetails);

            InstallationFailed?.Invoke(this, e);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each argument is matched by a case-insensitive prefix. /BIT and /LOC take the text after
        /// the last ':'. /DIR takes everything after the first ':', so "/DIR:'C:\Apps\X'" keeps its
        /// drive colon and becomes C:\Apps\X once the quotes are stripped. /BIT rewrites
        /// InstallDir, so a /DIR given before it is overwritten and one given after it wins. Values
        /// other than X64 and X86 are ignored. Exceptions are swallowed per argument, so one bad
        /// argument does not stop the others.
        /// </summary>
        private void InitializeWithCommandLine(string[] commandLineArgs)
        {
            foreach (string arg in commandLineArgs)
            {
                try
                {
                    if (arg.ToUpper().StartsWith("/BIT"))
                    {
                        string selectedBit = arg.Split(':').Last().ToUpper();
                        string manufacturer = BootstrapperApplication["ManufacturerInstallDir"];
                        string productName = BootstrapperApplication["WixBundleName"];

                        if (selectedBit == "X64")
                        {
                            Is64Bit = true;
                            InstallDir = this.GetDefaultInstallDirFromBit(this.Is64Bit, manufacturer, productName);
                        }

                        if (selectedBit == "X86")
                        {
                            Is64Bit = false;
                            InstallDir = this.GetDefaultInstallDirFromBit(this.Is64Bit, manufacturer, productName);
                        }

                    }

                    if (arg.ToUpper().StartsWith("/LOC"))
                    {
                        // The culture name is stored as written (e.g. "de-DE"), so that it
                        // matches DefaultLanguage and names its transform.
                        string selectedLocalization = arg.Split(':').Last();
                        // Goes through the Localization setter, so ISLOCALIZED is updated as well.
                        Localization = selectedLocalization;
                    }

                    if (arg.ToUpper().StartsWith("/DIR"))
                    {
                        int index = arg.IndexOf(":", System.StringComparison.InvariantCulture);
                        string installDir = arg.Substring(index + 1, arg.Length - index - 1).Replace("\"", "").Replace("'", "");

                        InstallDir = installDir;
                    }

                    if (arg.ToUpper().StartsWith("/AUTORUN"))
                    {
                        Autorun = true;
                    }
                }
                catch { }

            }
        }

        void OnBootstrapperApplicationApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            IsInstalling = true;
        }

        /// <summary>
        /// IsInstalling is cleared before listeners run. Status 0 counts as success, and any other
        /// value is reported as a failure.
        /// </summary>
        void OnBootstrapperApplicationApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            IsInstalling = false;

            if (e.Status == 0)
            {
                OnInstallationCompleted(EventArgs.Empty);
            }
            else
            {
                OnInstallationFailed(e);
            }
        }

        void OnBootstrapperApplicationError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            // 1602 is the Windows Installer code for a user-cancelled install and gets a fixed
            // message; other errors show the engine's own text. Dispatcher.Invoke runs the box on
            // the UI thread and blocks the engine callback until the user closes it.
            if (e.ErrorCode == 1602)
                CustomBootstrapperApplication.Dispatcher.Invoke(() => MessageService.Show(this.MainWindow, Resources.Error_UserCancelledInstallation, Resources.InstallerHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning));
            else
                CustomBootstrapperApplication.Dispatcher.Invoke(() => MessageService.Show(this.MainWindow, e.ErrorMessage, Resources.InstallerHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning));
        }

        void OnBootstrapperApplicationProgress(object sender, ProgressEventArgs e)
        {
            if (CurrenProgress < e.ProgressPercentage)
            {
                CurrenProgress = e.OverallPercentage;
            }

            // Setting Result on each callback is how the engine learns of a cancellation.
            e.Result = IsCanceled ? Result.Cancel : Result.Ok;
            BootstrapperApplication.EngineLog(LogLevel.Verbose, $"OnBootstrapperApplicationProgress: OverallPercentage: {e.OverallPercentage} ProgressPercentage: {e.ProgressPercentage} Result: {e.Result}");
        }

        void OnBootstrapperApplicationExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            if (CurrenProgress < e.ProgressPercentage)
            {
                CurrenProgress = e.ProgressPercentage;
            }

            e.Result = IsCanceled ? Result.Cancel : Result.Ok;
            BootstrapperApplication.EngineLog(LogLevel.Verbose, $"OnBootstrapperApplicationExecuteProgress: OverallPercentage: {e.OverallPercentage} ProgressPercentage: {e.ProgressPercentage} Result: {e.Result} PackageId: {e.PackageId}");
        }

        void OnBootstrapperApplicationExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            e.Result = IsCanceled ? Result.Cancel : Result.Ok;
            BootstrapperApplication.EngineLog(LogLevel.Verbose, $"OnBootstrapperApplicationExecuteMsiMessage: Message: {e.Message} MessageType: {e.MessageType} PackageId: {e.PackageId} Result: {e.Result}");
        }

        void OnBootstrapperApplicationCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            e.Result = IsCanceled ? Result.Cancel : Result.Ok;
            BootstrapperApplication.EngineLog(LogLevel.Verbose, $"OnBootstrapperApplicationCacheAcquireProgress: OverallPercentage: {e.OverallPercentage} Result: {e.Result}");
        }

        void OnBootstrapperApplicationExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            // The package id is used as a resource key in the current UI culture; an id with no
            // matching resource leaves CurrenPackage null.
            CurrenPackage = Resources.ResourceManager.GetString(e.PackageId, Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// After the warning closes, the engine is always told to cancel, so a files-in-use
        /// condition ends the install instead of retrying or ignoring.
        /// </summary>
        void OnBootstrapperApplicationExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            CustomBootstrapperApplication.Dispatcher.Invoke(() => MessageService.Show(this.MainWindow, string.Format(Resources.Wizard_FileInUseError, Resources.ProductName), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning));
            e.Result = Result.Cancel;
        }

        /// <summary>
        /// The resource text carries a bare "&lt;Hyperlink&gt;" opening tag, which is replaced with
        /// one that has a NavigateUri before the message is shown on the UI thread.
        /// </summary>
        public void OnBootstrapperApplicationDetectBadTELRALORVersion()
        {
            string errorPrefix = "<Hyperlink NavigateUri=\"" + _driverInstallKBaseUrl + "\">";
            var msgWithHyperlink = Resources.TELRALORVersionWarning.Replace("<Hyperlink>", errorPrefix);
            CustomBootstrapperApplication.Dispatcher.Invoke(() => MessageService.Show(MainWindow, msgWithHyperlink, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error));
        }

        /// <summary>
        /// Opens HKLM in the registry view that matches the chosen bitness and reads each subkey of
        /// a fixed CLSID key. Each subkey's "Version" value is treated as a license. Any exception
        /// ends the whole scan and is logged to the engine, so install planning goes on.
        /// </summary>
        private void GenerateBundleFilesOnInstall()
        {
            try
            {
                string registryBundleCacheKeyPath = @"SOFTWARE\Classes\CLSID\{59FBB674-493C-4767-A960-D07255D34E85}";
                RegistryKey key;

                if (this.Is64Bit)
                {
                    key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                // A missing key means there are no licenses to process, and nothing is written.
                key = key?.OpenSubKey(registryBundleCacheKeyPath);

                // Searching the Syranex Workstation Bundle License
                if (key == null)
                {
                    return;
                }

                string[] registrySubKeys = key.GetSubKeyNames();

                if (registrySubKeys == null)
                {
                    return;
                }

                string bundleLicense;
                foreach (string subkeyName in registrySubKeys)
                {
                    bundleLicense = key.OpenSubKey(subkeyName).GetValue("Version").ToString();

                    // Bundle registry "Version" might be an empty escaped string "". In this case, we should ignore, otherwise DecryptLicense(input) will resolve to exception
                    if (string.IsNullOrWhiteSpace(bundleLicense))
                    {
                        continue;
                    }

                    // Attempt to decrypt a sub key Versiononly with binary license (normal license) will resolve null decrypted license.
                    var decryptedLicense = DecryptLicense(bundleLicense);
                    // Values that do not decrypt to text are skipped rather than parsed.
                    if (string.IsNullOrWhiteSpace(decryptedLicense))
                    {
                        continue;
                    }

                    // The encrypted form is parsed too, because that document is what gets written
                    // to license.lf.
                    XmlDocument xmlEncryptedLicense = new XmlDocument();
                    xmlEncryptedLicense.LoadXml(bundleLicense);

                    XmlDocument xmlDecryptedLicense = new XmlDocument();
                    xmlDecryptedLicense.LoadXml(decryptedLicense);

                    // The product code from UserDefinedString2 names the bundle folder, the
                    // embedded manifest resource and the metadata entry.
                    string productCode = xmlDecryptedLicense.GetElementsByTagName("UserDefinedString2")[0].InnerText;
                    XmlNodeList isPackTagList = xmlDecryptedLicense.GetElementsByTagName("UserDefinedString6");

                    string productType = "";
                    if (isPackTagList != null && isPackTagList.Count > 0)
                    {
                        productType = isPackTagList[0].InnerText;
                    }

                    // Only licenses whose UserDefinedString6 is exactly "Bundle" produce files; a
                    // missing tag leaves productType empty and the license is skipped.
                    if (productType == "Bundle")
                    {
                        this.WriteBundleManifestToDisk(productCode);
                        this.WriteBundleRegistryLicenseToDisk(productCode, xmlEncryptedLicense);
                        XmlDocument packMetadata = new XmlDocument();
                        string packMetadataFilePath = GetProgramDataPath() + "InstalledPacksMetadata.xml";

                        // The first time, an empty document with an XML declaration and a Pack
                        // root is created, so the Load below has a root to append to.
                        if (!File.Exists(packMetadataFilePath))
                        {
                            XmlDocument newDocument = new XmlDocument();
                            newDocument.AppendChild(newDocument.CreateXmlDeclaration("1.0", "utf-8", null));
                            newDocument.AppendChild(newDocument.CreateElement("Pack"));
                            newDocument.Save(packMetadataFilePath);
                        }

                        packMetadata.Load(packMetadataFilePath);
                        XmlNodeList elements = packMetadata.GetElementsByTagName(productCode);

                        if (elements.Count == 0)
                        {
                            XmlNode newElement = packMetadata.CreateNode(XmlNodeType.Element, "Item", null);
                            XmlAttribute typeAttr = packMetadata.CreateAttribute("Type"); typeAttr.Value = productType;
                            XmlAttribute nameAttr = packMetadata.CreateAttribute("Name"); nameAttr.Value = productCode;
                            XmlAttribute entryAttr = packMetadata.CreateAttribute("Entry"); entryAttr.Value = productCode;
                            XmlAttribute versionAttr = packMetadata.CreateAttribute("Version"); versionAttr.Value = "0.0.0.0";
                            XmlAttribute alwaysInstallAttr = packMetadata.CreateAttribute("AlwaysInstall"); alwaysInstallAttr.Value = "false";
                            XmlAttribute isGenerateBundleAttr = packMetadata.CreateAttribute("IsGeneratedBundle"); isGenerateBundleAttr.Value = "true";

                            newElement.Attributes.Append(typeAttr);
                            newElement.Attributes.Append(nameAttr);
                            newElement.Attributes.Append(entryAttr);
                            newElement.Attributes.Append(versionAttr);
                            newElement.Attributes.Append(alwaysInstallAttr);
                            newElement.Attributes.Append(isGenerateBundleAttr);
                            packMetadata.GetElementsByTagName("Pack")[0].AppendChild(newElement);

                            packMetadata.Save(packMetadataFilePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.BootstrapperApplication.EngineLog(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Runs an RSA XML decryption with VerifyWithBothKeys enabled and returns the output
        /// document string; the caller treats a null or blank result as a license that cannot be
        /// used.
        /// </summary>
        private static string DecryptLicense(string input)
        {
            XmlRsaDecryption xmlDecryptor = new XmlRsaDecryption(EncryptionKey, input);
            xmlDecryptor.VerifyWithBothKeys = true;
            xmlDecryptor.Process();
            var decryptedResult = xmlDecryptor.OutputDocumentString;
            return decryptedResult;
        }

        /// <summary>
        /// Any trailing backslashes are trimmed and one is added back, so the result always ends in
        /// exactly one separator. For example, "C:\ProgramData\" gives "C:\ProgramData\Syranex
        /// Corp\Syranex Workstation\".
        /// </summary>
        private string GetProgramDataPath()
        {
            // Any trailing backslashes are trimmed and one is added back, so the result always
            // ends in exactly one separator. For example, "C:\ProgramData\" gives
            // "C:\ProgramData\Syranex Corp\Syranex Workstation\".
            string result = BootstrapperApplication["CommonAppDataFolder"].TrimEnd("\\".ToCharArray()) + "\\";
            result += @"Syranex Corp\Syranex Workstation\";
            return result;
        }

        /// <summary>
        /// The resource name is built from the product code, so code "ABC" gives
        /// "TORVOVO.Bootstrapper.UI.Bundles.ABC.MWBundle.xml". If no such resource is embedded, the
        /// stream is null and CopyTo throws, which the caller's catch logs.
        /// </summary>
        private bool WriteBundleManifestToDisk(string folder)
        {
            // The resource name is built from the product code, for example code "ABC" gives
            // "TORVOVO.Bootstrapper.UI.Bundles.ABC.MWBundle.xml". If no such resource is embedded the
            // stream is null and CopyTo throws, which the caller's catch logs.
            using (Stream stream = GetType().Assembly.GetManifestResourceStream("TORVOVO.Bootstrapper.UI.Bundles." + folder + ".MWBundle.xml"))
            {
                string path = GetProgramDataPath() + "Bundles\\" + folder;
                Directory.CreateDirectory(path);

                // An existing manifest is left untouched and false is returned; the folder is
                // still created first.
                if (File.Exists(path + "\\MWBundle.xml"))
                {
                    return false;
                }

                using (var fileStream = new FileStream(path + "\\MWBundle.xml", FileMode.Create))
                {
                    stream.CopyTo(fileStream);
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the still-encrypted license XML to license.lf in the bundle folder. It returns
        /// false and keeps an existing file, so a rerun never replaces a license already on disk.
        /// </summary>
        private bool WriteBundleRegistryLicenseToDisk(string folder, XmlDocument encryptedLicense)
        {
            string path = GetProgramDataPath() + "Bundles\\" + folder;
            Directory.CreateDirectory(path);

            if (!File.Exists(path + "\\license.lf"))
            {
                XmlWriter writer = XmlWriter.Create(path + "\\license.lf");
                encryptedLicense.WriteContentTo(writer);
                writer.Close();
                return true;
            }

            return false;
        }

        #endregion
    }
}
