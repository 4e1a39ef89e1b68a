/*
 * Backs a settings dialog that loads user and application settings into its controls, records
 * which groups of settings the user changes, and on save writes back only the changed groups. The
 * constructor resolves the shared services and builds both culture lists before
 * InitializeComponent, because OnInitialized reads them to fill and preselect the controls. Change
 * handlers are attached only after the initial values are set, so loading does not mark anything
 * as changed. Save validates the documents path first, then applies changed groups, persists both
 * settings stores and raises Closed. If a restart-relevant setting changed, it finally offers to
 * relaunch the application.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Text;
using System.Text.RegularExpressions;
using TORVOVO.Shell.Instances;
using TORVOVO.Shell.Properties;

using TORVOVO.Common;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Presentation;

using PE.Logging;

using Prism.Commands;

namespace TORVOVO.Shell
{
    public partial class SettingsControl : ICloseableDialogContent
    {
        /// <summary>
        /// The supported cultures.
        /// </summary>
        public List<CultureViewModel> SupportedCultures { get; private set; }

        /// <summary>
        /// The supported cultures.
        /// </summary>
        public List<CultureViewModel> SupportedCulturesForHelp { get; private set; }

        /// <summary>
        /// The English culture.
        /// </summary>
        public System.Globalization.CultureInfo EnglishCulture { get; private set; }

        /// <summary>
        /// Source of the Localizations and HelpLocalizations that both culture lists are built
        /// from; both builders enumerate it with foreach, so it must not be null when the
        /// constructor runs.
        /// </summary>
        public List<ApplicationInfo> AllAppInfos { get; set; }     

        /// <summary>
        /// The save command.
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }

        /// <summary>
        /// The cancel command.
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Returns a value indicating whether app store is disabled from app settings
        /// </summary>
        public bool IsAppStoreDisabled
        {
            get
            {
                // Read from the app settings on every access and raises no change notification, so
                // a binding sees only the value present when it was evaluated.
                return _appSettings.IsAppStoreDisabled;
            }
        }

        /// <summary>
        /// Set by unit of measure, default template app and UI language changes, but not by a help
        /// language change; Save checks it last to decide whether to offer a restart.
        /// </summary>
        private bool _restartRequired;

        /// <summary>
        /// This and the next three flags are set by the SelectionChanged and Checked handlers
        /// attached in OnInitialized; Save applies only the groups whose flag is true.
        /// </summary>
        private bool _cultureSettingsChanged;

        private bool _cultureForHelpSettingsChanged;

        private bool _unitOfMeasureChanged;

        private bool _defaultTemplateAppChanged;

        private MessageService _messageService;

        public ProductEnvironment _productEnvironment;

        private IAnalyticsService _analyticService;

        private UserSettingsManager _userSettings;

        private AppSettingsManager _appSettings;

        #region User control

        /// <summary>
        /// Services are resolved before the culture lists are built because both builders read
        /// _userSettings and _appSettings. Lists and commands exist before InitializeComponent,
        /// which triggers OnInitialized.
        /// </summary>
        public SettingsControl(List<ApplicationInfo> allAppInfos)
        {
            // English is both a guaranteed entry in each culture list and the fallback selection
            // when the stored culture is not found.
            this.EnglishCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");         

            this.AllAppInfos = allAppInfos;
            this._productEnvironment = BWServiceLocator.Current.GetInstance<ProductEnvironment>();
            this._analyticService = BWServiceLocator.Current.GetAnalyticsService();
            this._userSettings = BWServiceLocator.Current.GetInstance<UserSettingsManager>();
            this._appSettings = BWServiceLocator.Current.GetInstance<AppSettingsManager>();
            this._messageService = BWServiceLocator.Current.GetInstance<MessageService>();
            
            this.InitializeSupportedCultures();
            this.InitializeSupportedLocalizationsForHelp();

            // Commands.
            this.CancelCommand = new DelegateCommand(this.Cancel);
            this.SaveCommand = new DelegateCommand(this.Save);
            this.ChangeDocumentsFolderCommand = new DelegateCommand(this.ChangeDocumentsFolder);

            this.InitializeComponent();

            // Backslash is dropped from the invalid file name characters so folder separators pass
            // the per-character scan in ValidateDocumentsPath; a path such as C:\Docs\Work would
            // otherwise be rejected.
            forbiddenFilenameChars = Path.GetInvalidFileNameChars().Where(single => single != '\\');
        }
        #endregion 
        
        private void Cancel()
        {
            // Closes without applying anything; the change flags and control values are simply
            // discarded.
            this.Closed?.Invoke(this, new CloseableDialogContentEventArgs { IsCompleted = true });
        }

        #region Inilitialize Controls
        /// <summary>
        /// Initialize the supported cultures list.
        /// </summary>
        private void InitializeSupportedCultures()
        {
            // Gathers every application's UI localizations; duplicates are skipped by
            // CultureViewModel equality, so two apps both offering de-DE yield one entry.
            var defaultCultures = new List<CultureViewModel>();
            foreach (var appInfo in this.AllAppInfos)
            {
                if (appInfo.Localizations != null && appInfo.Localizations.Any())
                {
                    foreach (var culture in appInfo.Localizations)
                    {
                        var cVm = CultureHelper.GetCultureViewModel(culture);
                        if (!defaultCultures.Exists((c => c.Equals(cVm))))
                        {
                            defaultCultures.Add(cVm);
                        }
                    }
                }
            }

            // Adds English even when no application lists it, so the fallback selection in
            // OnInitialized has an entry to find.
            if (!defaultCultures.Exists(c => c.Name == this.EnglishCulture.Name))
            {
                defaultCultures.Add(CultureHelper.GetCultureViewModel(this.EnglishCulture.Name));
            }

            // Adds the user's stored culture if no application offers it, so the current choice
            // can still be shown as selected.
            if (!defaultCultures.Exists(c => c.Name == _userSettings.CultureName))
            {
                defaultCultures.Add(CultureHelper.GetCultureViewModel(_userSettings.CultureName));
            }
           
           // Sorted by DisplayName for the combo box, so the order follows display text, not
           // culture codes.
           this.SupportedCultures = new List<CultureViewModel>((from culture in defaultCultures
                                                           orderby culture.DisplayName
                                                           select culture).ToList());
        }

        /// <summary>
        /// Initialize the list of available PS help localizations.
        /// </summary>
        private void InitializeSupportedLocalizationsForHelp()
        {
            // Same gathering as for UI cultures, but using each application's HelpLocalizations.
            var defaultCultures = new List<CultureViewModel>();
            foreach (var appInfo in this.AllAppInfos)
            {
                if (appInfo.HelpLocalizations != null && appInfo.HelpLocalizations.Any())
                {
                    foreach (var culture in appInfo.HelpLocalizations)
                    {
                        var cVm = CultureHelper.GetCultureViewModel(culture);
                        if (!defaultCultures.Exists(c => c.Equals(cVm)))
                        {
                            defaultCultures.Add(cVm);
                        }
                    }
                }
            }

            if (!defaultCultures.Exists(c => c.Name == this.EnglishCulture.Name))
            {
                defaultCultures.Add(CultureHelper.GetCultureViewModel(this.EnglishCulture.Name));
            }

            // Keeps the stored help culture selectable even when no application lists it.
            if (!defaultCultures.Exists(c => c.Name == _userSettings.CultureNameForHelp))
            {
                defaultCultures.Add(CultureHelper.GetCultureViewModel(_userSettings.CultureNameForHelp));
            }

            // Removal uses CultureViewModel equality and drops Korean from the gathered list only;
            // the stored help culture added above is removed too if it is one of these, and either
            // can return through AvailableCulturesForHelp below.
            defaultCultures.Remove(CultureHelper.GetCultureViewModel("ko"));
            defaultCultures.Remove(CultureHelper.GetCultureViewModel("ko-KR"));

            // AvailableCulturesForHelp is a comma-separated list, e.g. "de-DE,fr-FR" gives two
            // entries; items are passed on exactly as split, without trimming.
            var availableUserLicenseHelpLocalizations = _appSettings.AvailableCulturesForHelp.Split(new[] { ',' })
                .Select(CultureHelper.GetCultureViewModel).ToList();

            this.SupportedCulturesForHelp = new List<CultureViewModel>((from culture in defaultCultures
                                                                        orderby culture.DisplayName
                                                                        select culture).ToList());
            
           // These entries are appended after the sorted block, so they stay unsorted at the end.
           // Distinct keeps the first occurrence, so a culture already in the sorted block remains
           // there and its later copy is dropped.
           this.SupportedCulturesForHelp.AddRange(availableUserLicenseHelpLocalizations);
           this.SupportedCulturesForHelp = this.SupportedCulturesForHelp.Distinct().ToList();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.CulturesCombobox.ItemsSource = this.SupportedCultures;
            this.CulturesForHelpCombobox.ItemsSource = this.SupportedCulturesForHelp;

            // SingleOrDefault throws if two entries share a Name. If neither the stored culture
            // nor English is found, nothing is selected.
            this.CulturesCombobox.SelectedItem = this.SupportedCultures.SingleOrDefault(culture => culture.Name == _userSettings.CultureName)
                                                  ?? this.SupportedCultures.SingleOrDefault(culture => culture.Name == this.EnglishCulture.Name);

            // Attached after the initial selection so loading does not count as a change; any
            // later selection sets the flag, even one back to the original culture.
            this.CulturesCombobox.SelectionChanged += (s, args) => { this._cultureSettingsChanged = true; };


            this.CulturesForHelpCombobox.SelectedItem = this.SupportedCulturesForHelp.SingleOrDefault(culture => culture.Name == _userSettings.CultureNameForHelp)
                                                   ?? this.SupportedCulturesForHelp.SingleOrDefault(culture => culture.Name == this.EnglishCulture.Name);

            this.CulturesForHelpCombobox.SelectionChanged += (s, args) => { this._cultureForHelpSettingsChanged = true; };

            // An unrecognised non-empty unit leaves both radio buttons unchecked, while empty or
            // null defaults to inches.
            if (_userSettings.UnitOfMeasure == "Millimeter")
            {
                this.UnitOfMeasureMillimetersRadioButton.IsChecked = true;
            }
            if(_userSettings.UnitOfMeasure == "Inch" || string.IsNullOrEmpty(_userSettings.UnitOfMeasure))
            {
                this.UnitOfMeasureInchesRadioButton.IsChecked = true;
            }
            // Handlers are attached after the initial check so only user changes set the flag;
            // unchecking fires no handler, but checking the other button does.
            UnitOfMeasureInchesRadioButton.Checked += (s, args) => { _unitOfMeasureChanged = true; };
            UnitOfMeasureMillimetersRadioButton.Checked += (s, args) => { _unitOfMeasureChanged = true; };

            // Any value other than PRINTSTATION, including null, shows the default editor as
            // selected.
            if (_userSettings.DefaultAppToOpenTemplates == ApplicationConstants.PRINTSTATION)
            {
                PrintPartnerAppRadioButton.IsChecked = true;
            }
            else
            {
                DefaultEditorAppRadioButton.IsChecked = true;
            }
            PrintPartnerAppRadioButton.Checked += (s, args) => { _defaultTemplateAppChanged = true; };
            DefaultEditorAppRadioButton.Checked += (s, args) => { _defaultTemplateAppChanged = true; };

            // An empty stored folder falls back to the environment's documents path. The chosen
            // value is kept so ValidateDocumentsPath can restore it after some invalid entries.
            this.sourceDefaultLocation = string.IsNullOrEmpty(_appSettings.DocumentsFolder) ?
                _productEnvironment.DocumentsPath :
                _appSettings.DocumentsFolder;

            this.DocumentPathTextBox.Text = sourceDefaultLocation;

            this.CheckForUpdatesCheckBox.IsChecked = _userSettings.CheckForUpdatesOnStartup;

            // Loaded into the dependency property bound by the view; SetAnalyticsSettings later
            // compares it with the environment's current value.
            this.IsPersonalIdentifyingInfoEnabled = _userSettings.IsPersonallyIdentifyingInfoEnabled;
        }

        #endregion

        #region Save Settings

        /// <summary>
        /// The save.
        /// </summary>
        private void Save()
        {
            // A failed validation leaves the dialog open and saves nothing. A successful one has
            // already written the normalised path into the app settings and product environment.
            if (!this.ValidateDocumentsPath())
            {
                return;
            }

            // IsChecked is nullable; an indeterminate state keeps the stored value. This setting
            // is saved on every Save, with no change flag.
            if (this.CheckForUpdatesCheckBox.IsChecked != null)
            {
                _userSettings.CheckForUpdatesOnStartup = this.CheckForUpdatesCheckBox.IsChecked.Value;
            }

            // Apply settings.
            if (this._unitOfMeasureChanged)
            {
                this.ApplyUnitOfMeasureSettings();
            }
            if (this. _defaultTemplateAppChanged)
            {
                this.ApplyDefaultTemplateAppSettings();
            }
            if (this._cultureSettingsChanged)
            {
                this.ApplyCultureChanges();
            }
            if(this._cultureForHelpSettingsChanged)
            {
                this.ApplyCultureForHelpChanges();
            }

            // The PII choice is set in the user settings before both settings stores are saved.
            SetAnalyticsSettings();
            // Both stores are persisted only after every Apply step and SetAnalyticsSettings, so
            // they contain all of this save's changes.
            _userSettings.SaveToStorage();
            _appSettings.SaveToStorage();

            try
            {
                // Writes modified entries of the executable's configuration file and reloads
                // appSettings; any failure is swallowed so the dialog still closes.
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch 
            {
                // ignore
            }

            // Closed is raised before the restart prompt, so the dialog closes whether or not the
            // user accepts the restart.
            this.Closed?.Invoke(this, new CloseableDialogContentEventArgs { IsCompleted = true });

            if (this._restartRequired)
            {
                this.RequestRestart();
            }
        }

        /// <summary>
        /// Sends an analytics event only when the PII choice differs from the environment's current
        /// value; a failure while sending is ignored so saving continues. The new choice is then
        /// copied to the environment and from there into the user settings.
        /// </summary>
        private void SetAnalyticsSettings()
        {
            bool isPiiStateChanged = this._productEnvironment.IsPersonallyIdentifyingInfoEnabled != IsPersonalIdentifyingInfoEnabled;
            if (isPiiStateChanged)
            {
                try
                {
                    SendOptInOptOutEventsToGA();
                }
                catch
                {
                    // Ignore
                }
            }

            this._productEnvironment.IsPersonallyIdentifyingInfoEnabled = IsPersonalIdentifyingInfoEnabled;
            _userSettings.IsPersonallyIdentifyingInfoEnabled = (bool)_productEnvironment.IsPersonallyIdentifyingInfoEnabled;
        }

        private void SendOptInOptOutEventsToGA()
        {
            // The event reports the new state: checked means opted in.
            if (IsPersonalIdentifyingInfoEnabled)
            {                
               _analyticService?.TrackEvent("Opts in to PII via Shell settings", null);
            }
            else
            {                
                _analyticService?.TrackEvent("Opts out of PII via Shell settings", null);
            }
        }

        #region Language

        /// <summary>
        /// Defaults to false; OnInitialized overwrites it with the stored user choice.
        /// </summary>
        public static readonly DependencyProperty IsPersonalIdentifyingInfoEnabledProperty = DependencyProperty.Register(
            "IsPersonalIdentifyingInfoEnabled",
            typeof(bool),
            typeof(SettingsControl),
            new PropertyMetadata(false));

        public bool IsPersonalIdentifyingInfoEnabled
        {
            get => (bool)GetValue(IsPersonalIdentifyingInfoEnabledProperty);
            set => SetValue(IsPersonalIdentifyingInfoEnabledProperty, value);
        }

        #endregion

        #region Documents path

        /// <summary>
        /// The open documents folder command.
        /// </summary>
        public DelegateCommand ChangeDocumentsFolderCommand { get; private set; }

        private IEnumerable<char> forbiddenFilenameChars;
        private string sourceDefaultLocation;

        /// <summary>
        /// The change the default documents folder.
        /// </summary>
        private void ChangeDocumentsFolder()
        {
            // The WinForms dialog is disposed by the using block and opens on the path currently
            // in the text box. The chosen path is not validated here; that happens in Save.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = Properties.Resources.MainShell_SettingsDialog_SelectFolderMessage;
                dialog.SelectedPath = this.DocumentPathTextBox.Text;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (this.DocumentPathTextBox.Text != dialog.SelectedPath)
                    {
                        // Tracked only when the chosen folder differs from the text box content.
                        _analyticService.TrackEvent("Settings. Default location path changed", null);
                    }
                    this.DocumentPathTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        #endregion

        #region Unit of measure

        /// <summary>
        /// Whichever radio button is checked wins. A restart is requested even if the user ends up
        /// reselecting the original unit.
        /// </summary>
        private void ApplyUnitOfMeasureSettings()
        {
            if (this.UnitOfMeasureInchesRadioButton.IsChecked != null)
            {
                if (this.UnitOfMeasureInchesRadioButton.IsChecked.Value)
                {
                    _userSettings.UnitOfMeasure = "Inch";
                }
            }
            if (this.UnitOfMeasureMillimetersRadioButton.IsChecked != null)
            {
                if (this.UnitOfMeasureMillimetersRadioButton.IsChecked.Value)
                {
                    _userSettings.UnitOfMeasure = "Millimeter";
                }
            }

            _restartRequired = true;
        }
        #endregion

        #region Default template app

        /// <summary>
        /// Stores PRINTSTATION or "Default" depending on the checked button, and requests a restart
        /// as unit changes do.
        /// </summary>
        private void ApplyDefaultTemplateAppSettings()
        {
            if (this.PrintPartnerAppRadioButton.IsChecked != null)
            {
                if (this.PrintPartnerAppRadioButton.IsChecked.Value)
                {
                    _userSettings.DefaultAppToOpenTemplates = ApplicationConstants.PRINTSTATION;
                }
            }
            if (this.DefaultEditorAppRadioButton.IsChecked != null)
            {
                if (this.DefaultEditorAppRadioButton.IsChecked.Value)
                {
                    _userSettings.DefaultAppToOpenTemplates = "Default";
                }
            }

            _restartRequired = true;
        }
        #endregion

        /// <summary>
        /// The help culture takes effect immediately in the app and the product environment,
        /// without a restart. The redirect looks in SupportedCultures, not the help list.
        /// </summary>
        private void ApplyCultureForHelpChanges()
        {
            var selectedCultureForHelp = (CultureViewModel)this.CulturesForHelpCombobox.SelectedItem;
            selectedCultureForHelp = this.RedirectCulture(selectedCultureForHelp);
	
            _userSettings.CultureNameForHelp = selectedCultureForHelp.Name;

            App.Instance.CurrentCultureForHelp = selectedCultureForHelp.CultureInfo;

            _productEnvironment.CurrentCultureForHelp = App.Instance.CurrentCultureForHelp;
        }

        /// <summary>
        /// Only stores the redirected UI culture and marks a restart as needed; the running UI is
        /// not switched here.
        /// </summary>
        private void ApplyCultureChanges()
        {
            var selectedCulture = (CultureViewModel)this.CulturesCombobox.SelectedItem;
            selectedCulture = this.RedirectCulture(selectedCulture);
            
            _analyticService.TrackEvent("Settings. Language changed", selectedCulture.Name);

            _userSettings.CultureName = selectedCulture.Name;
            _restartRequired = true;
        }

        /// <summary>
        /// Choosing No leaves the application running with the new settings saved, taking effect at
        /// the next start. Choosing Yes disposes the instance manager, closes the dialog and the
        /// main window, and relaunches once the window has closed.
        /// </summary>
        private void RequestRestart()
        {
            var window = System.Windows.Application.Current.MainWindow;

            if (this._messageService.Show(
                    null,
                    Properties.Resources.MainShell_SettingsDialog_ChangeLanguageConfirmationMessage,
                    window.Title,
                    MessageBoxButton.YesNo)
                == MessageBoxResult.No)
            {
                return;
            }
            
            var instanceManager = BWServiceLocator.Current.GetInstance<InstanceManager>();
            instanceManager.Dispose();

            this.Closed?.Invoke(this, new CloseableDialogContentEventArgs { IsCompleted = true });
            // Removing before adding keeps a single subscription if this runs more than once, so
            // only one new process is started.
            window.Closed -= ApplicationRestartHandler;
            window.Closed += ApplicationRestartHandler;
            window.Close();
        }

        private void ApplicationRestartHandler(object sender, EventArgs e)
        {
            // Starts a new process from the executing assembly's file, the relaunch step of the
            // restart.
            new Process { StartInfo = { FileName = System.Reflection.Assembly.GetExecutingAssembly().Location } }.Start();
        }

        /// <summary>
        /// Maps fr-CA, es-MX and pt-BR, compared ignoring case, to fr-FR, es-ES and pt-PT, but only
        /// when that target is in SupportedCultures. For example pt-BR becomes the pt-PT entry; if
        /// pt-PT is absent, FirstOrDefault yields null and the original culture is returned.
        /// </summary>
        private CultureViewModel RedirectCulture(CultureViewModel culture)
        {
            CultureViewModel newCulture = culture;

            if (string.Compare(newCulture.Name, "fr-CA", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                newCulture = this.SupportedCultures.FirstOrDefault(x => x.Name == "fr-FR");
            }
            else if (string.Compare(newCulture.Name, "es-MX", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                newCulture = this.SupportedCultures.FirstOrDefault(x => x.Name == "es-ES");
            }
            else if (string.Compare(newCulture.Name, "pt-BR", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                newCulture = this.SupportedCultures.FirstOrDefault(x => x.Name == "pt-PT");
            }
            return newCulture ?? culture;
        }

        #endregion

        #region Documents path

        /// <summary>
        /// Accepts only drive-rooted paths. For example D:\Docs passes, D: fails the length check,
        /// and \\server\share fails the drive letter check. The text box is reset to the original
        /// location only for these first two failures.
        /// </summary>
        private bool ValidateDocumentsPath()
        {
            string path = DocumentPathTextBox.Text;

            if (string.IsNullOrWhiteSpace(path) || path.Length < 3)
            {
                _messageService.Show(
                   null,
                   Properties.Resources.MainShell_SettingsDialog_InvalidPathMessage,
                   Properties.Resources.MainShell_SettingsDialog_InvalidPathHeader,
                   MessageBoxButton.OK,
                   MessageBoxImage.Asterisk);
                DocumentPathTextBox.Text = sourceDefaultLocation;
                return false;
            }

            char partition = path[0];
            if (!Regex.IsMatch(partition.ToString(), @"[A-Za-z]") || path[1] != ':' || path[2] != '\\')
            {
                _messageService.Show(
                   null,
                   Properties.Resources.MainShell_SettingsDialog_InvalidPathMessage,
                   Properties.Resources.MainShell_SettingsDialog_InvalidPathHeader,
                   MessageBoxButton.OK,
                   MessageBoxImage.Asterisk);
                DocumentPathTextBox.Text = sourceDefaultLocation;
                return false;
            }


            var forbiddenCharsFound = new List<char>();
            // Scanning starts after the "X:\" prefix; each forbidden character is collected once,
            // so C:\a?b? reports a single '?'.
            for (int i = 3; i < path.Length; i++)
            {
                if (forbiddenFilenameChars.Contains(path[i]) && !forbiddenCharsFound.Contains(path[i]))
                {
                    forbiddenCharsFound.Add(path[i]);
                }
            }

            if (forbiddenCharsFound.Any())
            {
                var messageBuilder = new StringBuilder(Properties.Resources.MainShell_SettingsDialog_ForbiddenCharsMessage);
                // Appends a space and the character for each one found, after the resource message
                // text.
                foreach (var ch in forbiddenCharsFound) { messageBuilder.Append($"{" "}{ch}"); }

                _messageService.Show(
                   null,
                   messageBuilder.ToString(),
                   Properties.Resources.MainShell_SettingsDialog_InvalidPathHeader,
                   MessageBoxButton.OK,
                   MessageBoxImage.Asterisk);
                return false;
            }

            try
            {
                // GetFullPath normalises the path, e.g. C:\a\..\b becomes C:\b. Any exception is
                // reported as an invalid path.
                path = Path.GetFullPath(path);
            }
            catch (Exception)
            {
                _messageService.Show(
                    null,
                    Properties.Resources.MainShell_SettingsDialog_InvalidPathMessage,
                    Properties.Resources.MainShell_SettingsDialog_InvalidPathHeader,
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                return false;
            }

            // A missing folder is created now; if creation fails, for example because access is
            // denied, the path is rejected.
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                    _messageService.Show(
                     null,
                     Properties.Resources.MainShell_SettingsDialog_InvalidPathMessage,
                     Properties.Resources.MainShell_SettingsDialog_InvalidPathHeader,
                     MessageBoxButton.OK,
                     MessageBoxImage.Asterisk);
                    return false;
                }
            }

            // The chained assignment stores the normalised path in both the app settings and the
            // environment. The app settings are written to storage later in Save.
            this._productEnvironment.DocumentsPath = _appSettings.DocumentsFolder = path;

            return true;
        }

        #endregion
        /// <summary>
        /// Opens the link's URL through the shell and marks the event handled. It then records the
        /// click with the link address, if an analytics service is available.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;

            BWServiceLocator.Current.GetAnalyticsService()?.TrackEvent("Privacy_Link_Clicked", e.Uri.AbsoluteUri);
        }

        /// <summary>
        /// Raised by Cancel, by Save, and again by RequestRestart when the user accepts a restart.
        /// </summary>
        public event EventHandler<CloseableDialogContentEventArgs> Closed;
    }
}
