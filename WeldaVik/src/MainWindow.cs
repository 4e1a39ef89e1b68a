using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using AppStoreServiceDtos;
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Base.Wpf;
using TORVOVO.Shell.Addins;
using TORVOVO.Shell.AppStore;
using TORVOVO.Shell.CommandLine;
using TORVOVO.Shell.Dialogs.FeedbackDialog;
using TORVOVO.Shell.FileManagement;
using TORVOVO.Shell.Licensing;
using TORVOVO.Shell.NotificationCenter;
using TORVOVO.Shell.Packs;
using TORVOVO.ShellAppCommunication.HostView;

namespace TORVOVO.Shell
{
    /// <summary>
    /// The shell's main window, in its plainest form: a home screen listing the add-ins that the
    /// AddInManager discovers (a click launches one) with the recent files beside it, and the
    /// launched add-in's UI or the app store in place of the home screen; Settings, Feedback,
    /// Notifications and licence-transfer buttons open their windows.
    /// </summary>
    public class MainWindow : Window
    {
        /// <summary>Trial days left of the apps in their trial period, by app id.</summary>
        public static Dictionary<string, int> AppsInTrialPeriodInfo = new Dictionary<string, int>();

        private readonly AddInManager _addInManager;
        private readonly Dictionary<string, bool> _licenseCheckedApps = new Dictionary<string, bool>();
        private readonly ContentControl _content = new ContentControl();
        private readonly Grid _homeScreen = new Grid();
        private readonly ListBox _addinsList = new ListBox();
        private AppStorePage _appStorePage;

        public Button btnHome { get; private set; }

        public EnterpriseLoginControl loginControl { get; private set; }

        public RecentFilesList recentFiles { get; private set; }

        /// <summary>True while the apps (home or a launched app) are shown rather than the app store.</summary>
        public bool IsAppScreen { get; set; }

        public MainWindow(AddInManager addInManager)
        {
            _addInManager = addInManager;
            Title = "WeldaVik";
            Width = 1024;
            Height = 720;

            btnHome = new Button { Content = "Home", Margin = new Thickness(4) };
            btnHome.Click += (s, e) => ShowMainWindow();
            loginControl = new EnterpriseLoginControl { Visibility = Visibility.Collapsed };
            recentFiles = new RecentFilesList();
            recentFiles.FileOpenRequested += path => BWServiceLocator.Current.GetInstance<FileManager>().OpenFile(path);

            _addinsList.DisplayMemberPath = nameof(AddInViewModel.Title);
            _addinsList.MouseDoubleClick += (s, e) =>
            {
                if (_addinsList.SelectedItem is AddInViewModel addIn)
                {
                    LaunchApp(addIn.Id);
                }
            };
            _homeScreen.ColumnDefinitions.Add(new ColumnDefinition());
            _homeScreen.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
            _homeScreen.Children.Add(_addinsList);
            Grid.SetColumn(recentFiles, 1);
            _homeScreen.Children.Add(recentFiles);

            var feedbackButton = new Button { Content = "Feedback", Margin = new Thickness(4) };
            feedbackButton.Click += (s, e) => new FeedbackDialog { Owner = this }.ShowDialog();
            var settingsButton = new Button { Content = "Settings", Margin = new Thickness(4) };
            settingsButton.Click += (s, e) =>
                new ModalDialogWindow("Settings", new SettingsControl(_addInManager.AllAppInfos)) { Owner = this }.ShowDialog();
            var notificationsButton = new Button { Content = "Notifications", Margin = new Thickness(4) };
            notificationsButton.Click += (s, e) => new NotificationCenterWindow { Owner = this }.Show();
            var storeButton = new Button { Content = "Store", Margin = new Thickness(4) };
            storeButton.Click += (s, e) => ShowAppStore();
            var transferButton = new Button { Content = "Transfer licences", Margin = new Thickness(4) };
            transferButton.Click += (s, e) => TransferLicenses();
            var toolbar = new StackPanel { Orientation = Orientation.Horizontal };
            toolbar.Children.Add(btnHome);
            toolbar.Children.Add(storeButton);
            toolbar.Children.Add(settingsButton);
            toolbar.Children.Add(feedbackButton);
            toolbar.Children.Add(notificationsButton);
            toolbar.Children.Add(transferButton);

            var root = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Top);
            DockPanel.SetDock(loginControl, Dock.Top);
            root.Children.Add(toolbar);
            root.Children.Add(loginControl);
            root.Children.Add(_content);
            Content = root;

            addInManager.Host.GetHostFileService().FileChanged += OnRecentFileChanged;
            var licenseManager = BWServiceLocator.Current.GetInstance<LicenseManager>();
            licenseManager.LicenseCheckCompleted += (s, e) => FilterAddin(e.AppName);
            // The list follows each licence change; after a transfer the licence manager then re-filters each app
            // (NotifyLicensesChanged, which does so only while the event has a subscriber).
            licenseManager.LicensesChanged += (s, e) => RefreshAddinsList();
            addInManager.GateServicesByLicense(licenseManager, _licenseCheckedApps);
            // An install (app store, command line or another instance) adds its apps; the running ones keep their proxies.
            BWServiceLocator.Current.GetInstance<PackManager>().InstallationCompleted += (s, e) => Dispatcher.Invoke(() =>
            {
                addInManager.DiscoverAddinsAfterInstallation();
                FilterAllAddins();
            });
            SourceInitialized += (s, e) => addInManager.Host.MainWindowHandle = new WindowInteropHelper(this).Handle;
            Loaded += async (s, e) =>
            {
                addInManager.DiscoverAddins();
                ShowMainWindow();
                // The notifications load in the background; an unseen first-priority one opens the notification center.
                var notificationService = BWServiceLocator.Current.GetInstance<NotificationService>();
                await notificationService.LoadNotificationsAsync();
                if (notificationService.ShouldForceOpenNotificationCenterWindow())
                {
                    new NotificationCenterWindow { Owner = this }.Show();
                }
            };
            Closing += (s, e) => e.Cancel = !addInManager.CloseAllGroups();
        }

        /// <summary>Shows the home screen: drops the add-ins their licence hides and lists the rest.</summary>
        public void ShowMainWindow()
        {
            FilterAllAddins();
            IsAppScreen = true;
            _content.Content = _homeScreen;
            if (App.Instance.IsEnterpriseEdition && !App.Instance.UserAccountManager.IsValidToken())
            {
                loginControl.Visibility = Visibility.Visible;
            }
            Activate();
        }

        /// <summary>Shows the app store in place of the home screen; the page loads its catalogue when shown.</summary>
        public void ShowAppStore()
        {
            if (_appStorePage == null)
            {
                _appStorePage = new AppStorePage { MainForm = this };
            }
            IsAppScreen = false;
            _content.Content = _appStorePage;
        }

        /// <summary>Opens the licence transfer dialog for the discovered apps and their bundles.</summary>
        public void TransferLicenses()
        {
            var licenseManager = BWServiceLocator.Current.GetInstance<LicenseManager>();
            var apps = _addInManager.AllAppInfos;
            licenseManager.TransferLicense(licenseManager.GetLicensesInformationForApps().ToList(),
                apps.SelectMany(a => _addInManager.GetBundleInfo(a.Id)).Distinct().ToList(),
                apps.ToDictionary(a => a.Id, a => a.Title), App.Instance.CurrentCulture);
        }

        public void ShowWelcomeWindow()
        {
            IsAppScreen = true;
            _content.Content = new EnterpriseWelcomeWindow();
        }

        public void FilterAllAddins()
        {
            _addInManager.FilterAllAddins(BWServiceLocator.Current.GetInstance<LicenseManager>());
            RefreshAddinsList();
        }

        public void FilterAddin(string applicationId)
        {
            _addInManager.FilterAddin(BWServiceLocator.Current.GetInstance<LicenseManager>(), applicationId);
            RefreshAddinsList();
        }

        private void RefreshAddinsList()
        {
            _addinsList.ItemsSource = _addInManager.AllAppInfos
                .Where(a => a.ApplicationType != "Extension")
                .Select(a => new AddInViewModel(a))
                .ToList();
        }

        /// <summary>
        /// Checks the app's licence, activates it and shows its UI. A refused app with a licence
        /// gets the activation wizard (start or continue its trial, or activate), and is checked
        /// again as a known app when the wizard returns true. False when the licence refuses or
        /// the add-in does not load. bringToFront also activates the window.
        /// </summary>
        public bool LaunchApp(string appName, bool bringToFront = false)
        {
            var licenseManager = BWServiceLocator.Current.GetInstance<LicenseManager>();
            var check = licenseManager.CheckLicense(appName, _licenseCheckedApps.ContainsKey(appName));
            if (!check.Item1 && (check.Item2 == null || !licenseManager.DisplayActivationWizard(appName) ||
                !licenseManager.CheckLicense(appName, true).Item1))
            {
                return false;
            }
            _licenseCheckedApps[appName] = true;

            var ui = _addInManager.GetAddinUiControl(appName);
            if (ui == null)
            {
                BWServiceLocator.Current.GetInstance<MessageService>().ShowError(this, Properties.Resources.Error_LaunchApp);
                return false;
            }
            _addInManager.ActivateAddin(appName);
            _content.Content = ui;
            IsAppScreen = true;
            if (bringToFront)
            {
                Activate();
            }
            return true;
        }

        /// <summary>Launches the app of the group that is open now, or the named app; appName becomes the launched one.</summary>
        public bool LaunchActiveApp(ref string appName)
        {
            var group = _addInManager.GetApplicationGroupByExtensibility(appName);
            if (group?.ActiveAppId != null)
            {
                appName = group.ActiveAppId;
            }
            return LaunchApp(appName);
        }

        public bool IsApplicationInstalled(string appId) => IsInstalled(appId, "Application");

        public bool IsToolInstalled(string appId) => IsInstalled(appId, "Tool");

        public bool IsExtensionInstalled(string appId) => IsInstalled(appId, "Extension");

        public bool IsAppInstalled(string appId) => _addInManager.AllAppInfos.Any(a => a.Id == appId);

        private bool IsInstalled(string appId, string applicationType)
        {
            return _addInManager.AllAppInfos.Any(a => a.Id == appId && a.ApplicationType == applicationType);
        }

        /// <summary>Downloads the given packs from the app store and installs them.</summary>
        public bool InstallPackUpdates(List<ProductDto> products, List<LayoutPackDto> layoutPacks, List<BundleDto> bundles,
            List<ComponentDto> components)
        {
            var appStoreManager = BWServiceLocator.Current.GetInstance<AppStoreManager>();
            var streams = new List<Stream>();
            if (products != null)
            {
                streams.AddRange(appStoreManager.DownloadZipAppsPacks(products));
            }
            if (bundles != null)
            {
                streams.AddRange(appStoreManager.DownloadZipAppsPacks(bundles));
            }
            if (layoutPacks != null)
            {
                streams.AddRange(appStoreManager.DownloadZipLayoutPacks(layoutPacks));
            }
            if (components != null)
            {
                streams.AddRange(appStoreManager.DownloadZipComponentsPacks(components));
            }
            var installed = BWServiceLocator.Current.GetInstance<PackManager>().InstallPackages(streams);
            if (installed)
            {
                ShowMainWindow();
            }
            return installed;
        }

        /// <summary>Carries out what the command line asks: install packs, download an app, open a file.</summary>
        internal void RunCommandLine(CommandLineOptions options)
        {
            if (options.InstallAppsPackageFromCommandLine)
            {
                foreach (var path in options.PathListToAppsPackages)
                {
                    BWServiceLocator.Current.GetInstance<PackManager>().InstallPackageFromFileSystem(path);
                }
            }
            if (options.DownloadAndInstallAppFromId)
            {
                // The store's app list is otherwise filled only by the app store page.
                var appStoreManager = BWServiceLocator.Current.GetInstance<AppStoreManager>();
                appStoreManager.SetAllAppInfos(true);
                var product = appStoreManager.GetAllAppsFromAppStore()
                    .FirstOrDefault(p => p.Id == options.AppIdToDownloadAndInstall);
                if (product != null)
                {
                    InstallPackUpdates(new List<ProductDto> { product }, null, null, null);
                }
            }
            if (options.LoadFileFromCommandLine)
            {
                BWServiceLocator.Current.GetInstance<FileManager>().OpenFile(options.PathToFile);
            }
        }

        /// <summary>Asks the user to restart now; a yes restarts the shell.</summary>
        public void RequestRestart()
        {
            if (MessageBox.Show(this, Properties.Resources.ResourceManager.GetString("RestartRequired") ?? "Restart WeldaVik now?",
                    Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ForceRestart(string.Empty);
            }
        }

        /// <summary>Starts a new shell with "-restart" and the given arguments, then closes this one.</summary>
        public void ForceRestart(string commandLineArgs)
        {
            Process.Start(Assembly.GetEntryAssembly().Location, ("-restart " + commandLineArgs).Trim());
            Application.Current.Shutdown();
        }

        private void OnRecentFileChanged(object sender, FileChangedAppEventArgs e)
        {
            switch (e.Action)
            {
                case FileAction.Added:
                case FileAction.Updated:
                    recentFiles.AddFile(e.FilePath);
                    break;
                case FileAction.Deleted:
                    recentFiles.DeleteFile(e.FilePath);
                    break;
            }
            recentFiles.RedrawRecentFileList();
        }
    }
}
