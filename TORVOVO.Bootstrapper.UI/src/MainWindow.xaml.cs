/*
 * Drives the installer's wizard window. The constructor wires the shared engine model's completed,
 * canceled and failed events, applies the model's culture and shows the start page. Pages are
 * addressed by string name through NavigateTo and GetPage, with a stack of names that Back walks.
 * Command handlers copy choices from each page's model into the shared
 * BootstrapperApplicationModel, and DoInstallation then starts the engine action that matches
 * _installationType. On completion the window sends analytics events, may send an email capture
 * request, writes the PII choice into user settings files, and then launches, shows a final page
 * or exits.
 */
using TORVOVO.Bootstrapper.UI.Models;
using TORVOVO.Bootstrapper.UI.Properties;
using TORVOVO.Bootstrapper.UI.Wizard;
using TORVOVO.Common.Analytics;
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVOVO.Bootstrapper.UI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Backing store for CurrentPage. Because it is a WPF dependency property, each assignment
        /// notifies bindings on the window, so swapping the UserControl here is what changes the
        /// visible wizard step.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(UserControl), typeof(MainWindow));

        /// <summary>
        /// Holds the names of pages left by NavigateTo, with the most recent on top. NavigateBack
        /// pops from it. Only names are kept, so each step back rebuilds the page fresh.
        /// </summary>
        private readonly Stack<string> _navigationHistory = new Stack<string>();
        /// <summary>
        /// Null only before the first NavigateTo, which is why the first navigation pushes nothing
        /// onto the history.
        /// </summary>
        private string _currentPageName;
        /// <summary>
        /// Set by IsLastScreenBeforeInstall on each navigation and read by GetPage when it builds
        /// the terms pages, so it has to be set before GetPage runs.
        /// </summary>
        private bool _isLastScreen;
        /// <summary>
        /// The header text is read at field initialization, which runs before the constructor
        /// applies the model's culture.
        /// </summary>
        private MessageService MessageService = new MessageService(Properties.Resources.InstallerHeader);
        /// <summary>
        /// Given at construction and used to pick the start screen, the engine action in
        /// DoInstallation and the completion page. OnRepairExecuted overwrites it with Repair.
        /// </summary>
        private InstallationType _installationType;
        /// <summary>
        /// Becomes true only when an update starts from a version that IsVersionBeforePIIChange
        /// reports as old. It gates the opt-in/out analytics and the settings sync for updates.
        /// </summary>
        private bool _showPIIOptions;
        /// <summary>
        /// Null until BuildAnalyticsService runs on installation completion. Each use sits after
        /// that call or inside a catch-all try.
        /// </summary>
        private IAnalyticsService AnalyticsService { get; set; }
        private const string GoogleAnalyticsMeasurementId = "GA_MEASUREMENT_ID";
        private const string ShellAppName = "Syranex Workstation";
        private const string UserOptsInDuringVELMENIXInstall = "Opts in to PII during VELMENIX install";
        private const string UserOptsOutDuringVELMENIXInstall = "Opts out of PII during VELMENIX install";
        /// <summary>
        /// Query parameter names and fixed values for the GET request built in
        /// SendEmailCaptureToEloqua.
        /// </summary>
        private const string EloquaFormNameHeader = "elqFormName";
        private const string EloquaSiteIDHeader = "elqSiteID";
        private const string EloquaEmailHeader = "emailAddress";
        private const string EloquaRegionHeader = "Region";
        private const string EloquaSoftwareHeader = "SoftwareName";
        private const string EloquaUserIDHeader = "SyranexWorkstationUserID";
        private const string EloquaTrackingUrl = "https://tracking.marketing.example/e/f2.aspx";
        private const string EloquaFormNameValue = "BNASyranexSoftwareSignup";
        private const string EloquaSiteIDValue = "ELOQUA_SITE_ID";
        private const string EloquaSoftwareValue = "velmenix";
        /// <summary>
        /// Event name tracked after completion with Yes or No, recording whether the email capture
        /// request was attempted.
        /// </summary>
        private const string IsEmailSentToEloqua = "Is_Email_Sent_To_Eloqua";
        private const string Yes = "Yes";
        private const string No = "No";
        /// <summary>
        /// Set by the constructor and not changed here. When true it diverts update, repair and any
        /// navigation to SelectInstallType to the failure page.
        /// </summary>
        private bool _badTelralorVersionDetected;

        /// <summary>
        /// Stores the arguments, makes the model the window's DataContext and subscribes to its
        /// three outcome events. It then applies the model's localization as the thread culture
        /// before the first page is built, and finally shows StartScreen, which GetStartScreen
        /// resolves by installation type.
        /// </summary>
        public MainWindow(BootstrapperApplicationModel bootstrapperApplicationModel, InstallationType installationType, bool badTelralorVersionDetected)
        {
            _installationType = installationType;
            _showPIIOptions = false;
            _badTelralorVersionDetected = badTelralorVersionDetected;
            BootstrapperApplicationModel = bootstrapperApplicationModel;
            DataContext = BootstrapperApplicationModel;

            InitializeComponent();

            BootstrapperApplicationModel.InstallationCompleted += OnInstallationCompleted;
            BootstrapperApplicationModel.InstallationCanceled += OnInstallationCanceled;
            BootstrapperApplicationModel.InstallationFailed += BootstrapperApplicationModel_InstallationFailed;

            SetCurrentUICulture(new CultureInfo(BootstrapperApplicationModel.Localization));

            NavigateTo("StartScreen");
        }

        /// <summary>
        /// Dispatcher.Invoke runs the navigation on the window's thread, which WPF requires for
        /// setting CurrentPage. Activate brings the window forward so the failure page is seen.
        /// </summary>
        private void BootstrapperApplicationModel_InstallationFailed(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                NavigateTo(nameof(InstallationFailed));
                Activate();
            });
        }

        /// <summary>
        /// True on the three pages that end the wizard. OnCancelCommandExecuted uses it to close
        /// without the confirmation prompt.
        /// </summary>
        public bool IsFinalWizardPage { get { return _currentPageName == nameof(InstallationCompleted) || _currentPageName == nameof(UninstallationCompleted) || _currentPageName == nameof(InstallationFailed); } }

        private UserControl CurrentPage
        {
            get { return (UserControl)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// Shared state for the whole wizard: page handlers write user choices into it, and engine
        /// actions, launch and exit all go through it.
        /// </summary>
        private BootstrapperApplicationModel BootstrapperApplicationModel { get; }

        /// <summary>
        /// Completion work runs in order: build analytics, send the opt-in/out events and sync
        /// settings, send the email capture if an email was given, and track whether that happened.
        /// It then finishes with an autorun launch, a completion page or an exit.
        /// </summary>
        private void OnInstallationCompleted(object sender, EventArgs e)
        {
            // In the condition below, && binds tighter than ||, so it reads Install || (Update &&
            // _showPIIOptions). A fresh install always qualifies, an update only when the PII
            // terms page was shown, and repair or uninstall never do.
            Dispatcher.Invoke(() =>
            {
                // Comes first because the opt-in events, the client id in the email request and
                // the Yes/No event all use the service.
                BuildAnalyticsService();

                // Only sent opt in/out events if installation type is install or update (and show PII options)
                // For PII selection changes use the "Settings and Defaults -> Application -> Privacy" screen
                if (_installationType == InstallationType.Install || _installationType == InstallationType.Update && _showPIIOptions)
                {
                    // Send GA events for Opt In/Out
                    SendOptInOptOutEventsToGA();
                    // Sync PII selection with user settings
                    SyncPIISelectionWithUserSettings();
                }

                // Send an email to marketing team only if the user opted in to PII during VELMENIX install
                // It is associated with BNA tool
                string isPIIOptIn;
                // EmailAddress is filled from the Syranex terms page in
                // OnAcceptTermsOfServiceExecuted. A null, empty or whitespace value records No and
                // sends nothing.
                if (!String.IsNullOrWhiteSpace(BootstrapperApplicationModel.EmailAddress))
                {
                    SendEmailCaptureToEloqua();
                    isPIIOptIn = Yes;
                }
                else
                {
                    isPIIOptIn = No;
                }

                // Send event for Analytics
                try
                {
                    // The catch-all keeps a tracking failure from blocking the rest of completion,
                    // including launch and the final page.
                    AnalyticsService.TrackEvent(IsEmailSentToEloqua, isPIIOptIn);
                }
                catch { }

                // Autorun launches the product and exits straight away, so no completion page is
                // shown and external packs are not applied on this path.
                if (BootstrapperApplicationModel.Autorun)
                {
                    // Launch is told whether this was an update: Update gives true, while Install
                    // or Repair gives false.
                    var isUpdate = _installationType == InstallationType.Update;
                    BootstrapperApplicationModel.Launch(isUpdate);
                    BootstrapperApplicationModel.Exit();
                }
                else if (_installationType == InstallationType.Install ||
                         _installationType == InstallationType.Repair ||
                         _installationType == InstallationType.Update)
                {
                    // External packs are applied only on this interactive path, before the
                    // completion page appears.
                    ExternalPacksManager.ApplyExternalPacks(BootstrapperApplicationModel.InstallerHelper, BootstrapperApplicationModel.BootstrapperApplication);
                    NavigateTo(nameof(InstallationCompleted));
                    Activate();
                    Focus();
                    // Makes WPF re-query CanExecute so the buttons on the new final page reflect
                    // the finished state at once.
                    CommandManager.InvalidateRequerySuggested();
                }
                else if (_installationType == InstallationType.Uninstall)
                {
                    NavigateTo(nameof(UninstallationCompleted));
                    Activate();
                    Focus();
                    CommandManager.InvalidateRequerySuggested();
                }
                else
                {
                    // Any other type, such as NotNeeded, ends the bootstrapper without a final
                    // page.
                    BootstrapperApplicationModel.Exit();
                }
            });
        }

        /// <summary>
        /// Builds a GET URL by merging form fields into the tracking URL's query string, then sends
        /// it. The email is lowercased and the region is the country's English name. The user id
        /// comes from AnalyticsService, so BuildAnalyticsService must have run first. Any failure,
        /// including a null service or no network, is swallowed.
        /// </summary>
        private void SendEmailCaptureToEloqua()
        {
            try
            {
                // Building target Uri
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                var uriBuilder = new UriBuilder(EloquaTrackingUrl);
                // The collection from ParseQueryString URL-encodes its values in ToString, so the
                // query assigned back is encoded; for example, an "@" in the email becomes "%40".
                var queryParams = HttpUtility.ParseQueryString(uriBuilder.Query);
                queryParams[EloquaFormNameHeader] = EloquaFormNameValue;
                queryParams[EloquaSiteIDHeader] = EloquaSiteIDValue;
                queryParams[EloquaEmailHeader] = BootstrapperApplicationModel.EmailAddress.ToLower();
                queryParams[EloquaRegionHeader] = BootstrapperApplicationModel.CurrentCountry.EnglishName;
                queryParams[EloquaSoftwareHeader] = EloquaSoftwareValue;
                queryParams[EloquaUserIDHeader] = AnalyticsService.GetClientId();
                uriBuilder.Query = queryParams.ToString();
                var httpRequestTargetUrl = uriBuilder.ToString();

                // Sending request
                using (var client = new HttpClient())
                {
                    // .Result waits for the response, and a failed request surfaces as an
                    // exception caught below. The response itself is not inspected, so any status
                    // code counts as done.
                    var response = client.GetAsync(httpRequestTargetUrl).Result;
                }
            }
            catch
            {
                // Exception is expected, when internet connection is unavailable
                // Don't do anything, because user don't have to know, about it, and it doesn't affect product functionality
            }
        }

        /// <summary>
        /// Closing the window leads to OnClosed, which exits the engine model and stops the
        /// dispatcher.
        /// </summary>
        private void OnInstallationCanceled(object sender, EventArgs e)
        {
            Dispatcher.Invoke(Close);
        }

        /// <summary>
        /// Requests the engine exit first, then stops CustomBootstrapperApplication's dispatcher
        /// loop.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            BootstrapperApplicationModel.Exit();
            CustomBootstrapperApplication.Dispatcher.InvokeShutdown();
        }

        private void OnUpdateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A bad TELRALOR version blocks update and repair. The engine is notified, and the user
            // sees the failure page instead of any install step.
            if (_badTelralorVersionDetected)
            {
                BootstrapperApplicationModel.OnBootstrapperApplicationDetectBadTELRALORVersion();
                NavigateTo(nameof(InstallationFailed));
            }
            else
            {
                // With Bonjour present, installs older than 4.16.1 or of unknown version first
                // pass the Syranex terms page to make a PII choice, and newer ones update at once.
                // Without Bonjour, the Bonjour terms page comes first.
                if (BootstrapperApplicationModel.IsBonjourInstalled)
                {
                    var environmentManager = new EnvironmentManager();

                    // A null version from the getter counts as old, so the terms page is shown.
                    if (IsVersionBeforePIIChange(environmentManager?.GetInstalledSyranexWorkstationVersion()))
                    {
                        _showPIIOptions = true;
                        NavigateTo("SyranexTermsOfService");
                    }
                    else
                        DoInstallation();
                }
                else
                    NavigateTo(nameof(BonjourTermsOfService));
            }
        }

        /// <summary>
        /// Uses the same bad-version gate as update. Otherwise the type is switched to Repair
        /// before DoInstallation, so the engine runs a repair and completion shows
        /// InstallationCompleted.
        /// </summary>
        private void OnRepairExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (_badTelralorVersionDetected)
            {
                BootstrapperApplicationModel.OnBootstrapperApplicationDetectBadTELRALORVersion();
                NavigateTo(nameof(InstallationFailed));
            }
            else
            {
                _installationType = InstallationType.Repair;
                DoInstallation();
            }
        }

        /// <summary>
        /// Relies on _installationType as set at construction; Uninstall there leads to the
        /// uninstalling page and the engine's uninstall.
        /// </summary>
        private void OnUninstallCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DoInstallation();
        }

        /// <summary>
        /// There are three cases. On a final page the window closes at once. During installation a
        /// Yes only sets IsCanceled, leaving the window open until the engine raises
        /// InstallationCanceled. Otherwise a Yes closes the window.
        /// </summary>
        private void OnCancelCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsFinalWizardPage)
            {
                Close();
            }
            else if (BootstrapperApplicationModel.IsInstalling)
            {
                if (MessageService.Show(this, string.Format(Properties.Resources.CancelInstallationConfirmation, Properties.Resources.ProductName), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    BootstrapperApplicationModel.IsCanceled = true;
                }
            }
            else
            {
                if (MessageService.Show(this, string.Format(Properties.Resources.CancelInstallationConfirmation, Properties.Resources.ProductName), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Copies the Customize page's choices into the shared model, then navigates to the page
        /// named by the command parameter. The current page's DataContext has to be a
        /// SettingsModel, or the cast throws.
        /// </summary>
        private void OnApplyAndNavigateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var settings = (SettingsModel)CurrentPage.DataContext;
            BootstrapperApplicationModel.Is64Bit = settings.Is64Bit;
            BootstrapperApplicationModel.InstallDir = settings.InstallDir;
            BootstrapperApplicationModel.ShortcutDesktop = settings.ShortcutDesktop;
            BootstrapperApplicationModel.AllowAppStore = settings.AllowAppStore;
            BootstrapperApplicationModel.ShortcutStartMenu = settings.ShortcutStartMenu;
            BootstrapperApplicationModel.AllowChangeInstallationType = settings.AllowChangeInstallationType;
            BootstrapperApplicationModel.Localization = settings.LanguageName;

            NavigateTo((string)e.Parameter);
        }

        /// <summary>
        /// Parameter "Syranex" stores the PII choice (an unset choice is read as false) and the
        /// email, then installs, or goes to the Bonjour terms first if Bonjour is missing.
        /// "Bonjour" installs straight away. Any other value does nothing.
        /// </summary>
        private void OnAcceptTermsOfServiceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if ((string)e.Parameter == "Syranex")
            {
                var data = (TermsOfServiceModel)CurrentPage.DataContext;
                BootstrapperApplicationModel.IsPersonallyIdentifyingInfoEnabled = data.IsPersonallyIdentifyingInfoEnabled.HasValue ? data.IsPersonallyIdentifyingInfoEnabled.Value : false;
                BootstrapperApplicationModel.EmailAddress = data.EmailAddress;

                if (BootstrapperApplicationModel.IsBonjourInstalled)
                    DoInstallation();
                else
                    NavigateTo("BonjourTermsOfService");
            }
            else if ((string)e.Parameter == "Bonjour")
                DoInstallation();
        }

        /// <summary>
        /// Sets the defaults for threads created later as well as the current thread, so both
        /// format values and look up resources in the same culture.
        /// </summary>
        private void SetCurrentUICulture(CultureInfo cultureInfo)
        {
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            // Re-read after the culture change, because resource lookups use the current UI
            // culture, so the title follows the chosen language.
            Title = Properties.Resources.InstallerHeader;
        }

        private void OnCompleteInstallationCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            BootstrapperApplicationModel.Exit();
        }

        /// <summary>
        /// Launch gets true only for Update; Install and Repair pass false.
        /// </summary>
        private void OnCompleteAndLaunchInstallationCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            bool isUpdate = _installationType == InstallationType.Update;
            BootstrapperApplicationModel.Launch(isUpdate);
            BootstrapperApplicationModel.Exit();
        }

        /// <summary>
        /// When nothing is installing, the close goes ahead and OnClosed finishes the shutdown.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (BootstrapperApplicationModel.IsInstalling)
            {
                if (MessageService.Show(this, string.Format(Properties.Resources.CancelInstallationConfirmation, Properties.Resources.ProductName), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    BootstrapperApplicationModel.IsCanceled = true;
                }
                // Cancelling the close keeps the window open while the engine rolls back. The
                // InstallationCanceled handler closes it later. Answering No keeps it open too,
                // and the installation goes on.
                e.Cancel = true;
            }
        }

        private void OnNavigateExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateTo((string)e.Parameter);
        }

        private void OnBackExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateBack();
        }

        /// <summary>
        /// If another Windows Installer session is running, the user is told and the window closes.
        /// Otherwise the installation type picks both the progress page and the engine action.
        /// NotNeeded, or any other value, throws NotSupportedException.
        /// </summary>
        private void DoInstallation()
        {
            if (GetIsMsiRunning())
            {
                MessageService.Show(this, Properties.Resources.Error_AnotherInstallationIsInProgress, Properties.Resources.InstallerHeader, MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
                return;
            }

            switch (_installationType)
            {
                case InstallationType.Install:
                    NavigateTo(nameof(InstallingPage));
                    BootstrapperApplicationModel.Install();
                    break;
                case InstallationType.Update:
                    NavigateTo(nameof(InstallingPage));
                    BootstrapperApplicationModel.Update();
                    break;
                case InstallationType.Uninstall:
                    NavigateTo(nameof(UninstallingPage));
                    BootstrapperApplicationModel.Uninstall();
                    break;
                case InstallationType.Repair:
                    NavigateTo(nameof(InstallingPage));
                    BootstrapperApplicationModel.Repair();
                    break;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Windows Installer holds the global named mutex _MSIExecute while it runs an
        /// installation, so opening it succeeds only then. If the mutex does not exist OpenExisting
        /// throws, and that or any other exception reads as not running.
        /// </summary>
        private bool GetIsMsiRunning()
        {
            bool result = false;
            try
            {
                using (Mutex.OpenExisting("Global\\_MSIExecute"))
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Pushes the page being left, then resolves and shows the new one. The bad-version
        /// redirect swaps SelectInstallType for InstallationFailed after the push and notifies the
        /// engine, so Back from the failure page returns to the page before it.
        /// </summary>
        private void NavigateTo(string name)
        {
            if (_currentPageName != null)
                _navigationHistory.Push(_currentPageName);

            _currentPageName = name;

            // We want to make sure we don't navigate them to the
            // install page when we know they're running a BAD telralor
            // version. Redirect them to an error.
            if (_currentPageName == "SelectInstallType" && _badTelralorVersionDetected)
            {
                BootstrapperApplicationModel.OnBootstrapperApplicationDetectBadTELRALORVersion();
                _currentPageName = "InstallationFailed";
            }

            // Runs before GetPage because the terms page models copy _isLastScreen when they are
            // built.
            IsLastScreenBeforeInstall(_currentPageName);

            CurrentPage = GetPage(_currentPageName);
        }

        /// <summary>
        /// Despite its name it returns nothing: it sets _isLastScreen, and when true also the
        /// model's IsLastScreen. It is true for the start screen and the Bonjour terms, and for the
        /// Syranex terms only when Bonjour is already present, since otherwise the Bonjour terms
        /// still follow.
        /// </summary>
        private void IsLastScreenBeforeInstall(string name)
        {
            switch (name)
            {
                case "StartScreen":
                    _isLastScreen = BootstrapperApplicationModel.IsLastScreen = true;
                    break;
                case nameof(BonjourTermsOfService):
                    _isLastScreen = BootstrapperApplicationModel.IsLastScreen = true;
                    break;
                case "SyranexTermsOfService":
                    if (BootstrapperApplicationModel.IsBonjourInstalled)
                        _isLastScreen = BootstrapperApplicationModel.IsLastScreen = true;
                    else
                        _isLastScreen = false;
                    break;
                default:
                    _isLastScreen = false;
                    break;
            }
        }

        /// <summary>
        /// Stack.Pop throws InvalidOperationException on an empty history, so Back needs at least
        /// one earlier forward navigation. Unlike NavigateTo, it pushes nothing and skips the
        /// bad-version redirect.
        /// </summary>
        private void NavigateBack()
        {
            var prev = _navigationHistory.Pop();
            _currentPageName = prev;

            IsLastScreenBeforeInstall(prev);

            CurrentPage = GetPage(prev);
        }

        /// <summary>
        /// Builds a new page instance on each call. Pages that edit choices get a fresh model
        /// seeded from the shared model, while the others bind to the shared model directly.
        /// Unknown names return null, which leaves CurrentPage empty.
        /// </summary>
        private UserControl GetPage(string name)
        {
            switch (name)
            {
                case "StartScreen": return GetStartScreen();
                case nameof(SelectInstallType): return new SelectInstallType { DataContext = BootstrapperApplicationModel };
                case "Customize":
                    // The Settings page edits a copy, and nothing reaches the shared model until
                    // OnApplyAndNavigateCommandExecuted copies it back. 64-bit choices are offered
                    // only on a 64-bit OS; on a 32-bit OS both CanSelect64Bit and
                    // AllowChangeInstallationType are false.
                    return new Wizard.Settings
                    {
                        DataContext = new SettingsModel
                        {
                            Is64Bit = BootstrapperApplicationModel.Is64Bit,
                            Is32Bit = !BootstrapperApplicationModel.Is64Bit,
                            InstallDir = BootstrapperApplicationModel.InstallDir,
                            LanguageName = BootstrapperApplicationModel.Localization,
                            ShortcutDesktop = BootstrapperApplicationModel.ShortcutDesktop,
                            AllowAppStore = BootstrapperApplicationModel.AllowAppStore,
                            ShortcutStartMenu = BootstrapperApplicationModel.ShortcutStartMenu,
                            CanSelect64Bit = Environment.Is64BitOperatingSystem,
                            AllowChangeInstallationType = Environment.Is64BitOperatingSystem && BootstrapperApplicationModel.AllowChangeInstallationType,
                            Default32BitInstallDir = BootstrapperApplicationModel.Default32BitInstallDir,
                            Default64BitInstallDir = BootstrapperApplicationModel.Default64BitInstallDir
                        }
                    };
                case "SyranexTermsOfService":
                    // IsLastScreen is copied from _isLastScreen at build time, and only this page
                    // also receives the installation type.
                    return new TermsOfService
                    {
                        DataContext = new TermsOfServiceModel(Properties.Resources.LicenseFileName, BootstrapperApplicationModel.CurrentCountry)
                        {
                            HasAdminPermissions = UacHelper.HasAdminPermissions(),
                            UacImage = UacHelper.GetUacsImage(),
                            IsLastScreen = _isLastScreen,
                            InstallType = _installationType,

                        }
                    };
                case nameof(BonjourTermsOfService):
                    return new BonjourTermsOfService
                    {
                        DataContext = new TermsOfServiceModel(Properties.Resources.BonjourLicenseFileName)
                        {
                            HasAdminPermissions = UacHelper.HasAdminPermissions(),
                            UacImage = UacHelper.GetUacsImage(),
                            IsLastScreen = _isLastScreen


                        }
                    };
                case nameof(InstallingPage): return new InstallingPage { DataContext = BootstrapperApplicationModel };
                case nameof(UninstallingPage): return new UninstallingPage { DataContext = BootstrapperApplicationModel };
                case nameof(AboutBonjour): return new AboutBonjour
                {
                    DataContext = new TermsOfServiceModel(Properties.Resources.AboutBonjourFileName)

                };
                case nameof(InstallationFailed): return new InstallationFailed { };
                case nameof(InstallationCompleted): return new InstallationCompleted { };
                case nameof(UninstallationCompleted): return new UninstallationCompleted { };
                default: return null;
            }
        }

        /// <summary>
        /// Only Install gets the language selection page, with its own model seeded from the
        /// installer localization and country. Uninstall and Update first store admin rights on the
        /// shared model and bind to it, and NotNeeded binds to it as is. Repair, or any other
        /// value, throws NotSupportedException.
        /// </summary>
        private UserControl GetStartScreen()
        {
            if (_installationType == InstallationType.Install)
            {
                return new StartScreenSelectLanguage
                {
                    DataContext = new SelectLanguageModel(BootstrapperApplicationModel.InstallerLocalization, BootstrapperApplicationModel.CurrentCountry)
                    {
                        HasAdminPermissions = UacHelper.HasAdminPermissions()
                    }
                };
            }
            else if (_installationType == InstallationType.Uninstall)
            {
                BootstrapperApplicationModel.HasAdminPermissions = UacHelper.HasAdminPermissions();

                return new StartScreenUninstall
                {
                    DataContext = BootstrapperApplicationModel
                };
            }
            else if (_installationType == InstallationType.Update)
            {
                BootstrapperApplicationModel.HasAdminPermissions = UacHelper.HasAdminPermissions();

                return new StartScreenUpdate
                {
                    DataContext = BootstrapperApplicationModel
                };
            }
            else if (_installationType == InstallationType.NotNeeded)
            {
                return new StartScreenNewerInstalled
                {
                    DataContext = BootstrapperApplicationModel
                };
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// After a Yes, unlocks the installation type choice on the Settings page model. It reaches
        /// the shared model only when Apply copies it back.
        /// </summary>
        private void OnChangeInstallationTypeCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageService.Show(this, Properties.Resources.Wizard_Settings_InstallationTypeChangingWarning, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var settingsModel = (SettingsModel)CurrentPage.DataContext;
                settingsModel.AllowChangeInstallationType = true;
            }
        }

        /// <summary>
        /// Applies the selected language to the threads at once, so pages built afterwards use it.
        /// It stores the language as both installer and product localization, and stores the
        /// country, which later seeds the terms page and the email's region.
        /// </summary>
        private void SetInstallerUILanguageAndNavigateExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var data = (SelectLanguageModel)CurrentPage.DataContext;
            SetCurrentUICulture(new CultureInfo(data.SelectedLanguage));
            BootstrapperApplicationModel.InstallerLocalization = data.SelectedLanguage;
            BootstrapperApplicationModel.Localization = data.SelectedLanguage;
            BootstrapperApplicationModel.CurrentCountry = data.SelectedCountry;

            NavigateTo((string)e.Parameter);
        }

        /// <summary>
        /// Starts as false. The Bonjour terms page enables it by name. Any terms page whose model
        /// has a PII choice made (true or false) and the terms accepted also enables it, so a
        /// Syranex terms page with PII left unset stays disabled even once accepted.
        /// </summary>
        private void AcceptTermsOfService_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (_currentPageName == "BonjourTermsOfService") e.CanExecute = true;

            var acceptanceModel = CurrentPage.DataContext as TermsOfServiceModel;
            if (acceptanceModel != null && acceptanceModel.IsPersonallyIdentifyingInfoEnabled.HasValue && acceptanceModel.IsAccepted)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Needs BuildAnalyticsService to have run; a null service or a failed tracking call is
        /// swallowed.
        /// </summary>
        private void SendOptInOptOutEventsToGA()
        {
            if (BootstrapperApplicationModel != null)
            {
                try
                {
                    if (BootstrapperApplicationModel.IsPersonallyIdentifyingInfoEnabled)
                    {
                        AnalyticsService.TrackEvent(UserOptsInDuringVELMENIXInstall);
                    }
                    else
                    {
                        AnalyticsService.TrackEvent(UserOptsOutDuringVELMENIXInstall);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Creates the service only once, and later calls keep the first instance. Its settings
        /// live under CommonApplicationData in Syranex Corp\Syranex Workstation\CommonData, the
        /// same root whose Users Settings folder SyncPIISelectionWithUserSettings edits.
        /// </summary>
        private void BuildAnalyticsService()
        {
            var settingsBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syranex Corp", ShellAppName, "CommonData");
            if (AnalyticsService == null)
                AnalyticsService = new WorkstationGoogleAnalyticsService(GoogleAnalyticsMeasurementId, ShellAppName, BootstrapperApplicationModel.BundleVersion.ToString(), ShellAppName, true, settingsBasePath);
        }

        /// <summary>
        /// Compares the version against 4.16.1. Null or a major below 4 gives true; with major 4, a
        /// minor below 16, or 16 with a build below 1, gives true. For example, 4.16.0 gives true,
        /// while 4.16.1 and 5.0 give false. Version.Build is -1 when only two parts are given, so
        /// 4.16 also counts as before.
        /// </summary>
        private bool IsVersionBeforePIIChange(Version version)
        {
            if (version == null)
                return true;

            var major = version.Major;
            var minor = version.Minor;
            var build = version.Build;

            if (major < 4)
                return true;

            if (major == 4 && (minor < 16 || (minor == 16 && build < 1)))
                return true;

            return false;
        }

        /// <summary>
        /// Writes the installer's PII choice as IsPIIEnabled into each matching settings file,
        /// loading and saving each one in turn. A missing folder does nothing, and any failure ends
        /// the loop silently, leaving later files unchanged.
        /// </summary>
        private void SyncPIISelectionWithUserSettings()
        {
            try
            {
                // Get all user settings files
                var dirPath = Path.Combine(new string[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Syranex Corp",
                ShellAppName,
                "CommonData",
                "Users Settings"
            });

                if (!Directory.Exists(dirPath))
                    return;

                var dir = new DirectoryInfo(dirPath);

                // The search pattern checks this folder only, without subfolders, and matches
                // names ending in .Settings.xml.
                var files = dir.GetFiles("*.Settings.xml");

                foreach (FileInfo file in files)
                {
                    // Load settings
                    var settings = new SettingsHelper();
                    settings.StoragePath = file.FullName;
                    settings.LoadFromStorage();

                    // The same boolean goes into every file, so each user's setting follows the
                    // choice made during this installation.
                    settings.SetByKey("IsPIIEnabled", BootstrapperApplicationModel.IsPersonallyIdentifyingInfoEnabled);

                    settings.SaveToStorage();
                }
            }
            catch
            {
            }
        }
    }
}
