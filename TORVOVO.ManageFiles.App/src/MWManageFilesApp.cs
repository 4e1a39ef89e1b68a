/*
 * Hosts the file-management screen as a WPF user control. The constructor reads the gateway
 * setting, sets up enterprise clients and cloud metadata for a signed-in user, resolves shared
 * services, builds the ManageFilesControl with them, and wires the menu, help and routed file
 * events. The host then calls BuildModel to load files and SetupPrinterServices to refresh
 * printers; both finish their work on a background thread. File requests raised by child controls
 * bubble up as routed events and are handled here against the shared files model and the preview
 * holder. GetCustomExtensionsAppProperties is a static query over available applications and needs
 * no instance.
 */
using CommonServiceLocator.NinjectAdapter;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Client;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Enterprise.Logging;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;
using Ninject;
using PrintEngine.Common.Framework;
using PrintEngine.PrinterServices;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;

namespace TORVOVO.ManageFiles.App
{
    public partial class MWManageFilesApp : UserControl
    {
        #region Constants

        public const string CUSTOM_APP_NAME = "Custom";
        public const string TEMPLATE_APP_EXTENSION = ".BWT";
        public const string TEMPLATE_EDITOR_APP_NAME = "TemplateEditor";
        public const string PRINT_PARTNER_APP_NAME = "PrintStation";

        /// <summary>
        /// Resource key looked up in OnApplyTemplate; if the resource is missing the style is null,
        /// and that null then clears the style of each tab container.
        /// </summary>
        private const string CUSTOM_TAB_ITEM_STYLE_KEY = "CustomHeaderTabItemStyle";

        #endregion

        #region Fields

        private readonly FileMetadataManager _metadataManager;
        /// <summary>
        /// Stays null unless the user profile carries an access token; SetupUserProfile assigns it
        /// before the constructor passes it to ManageFilesControl.
        /// </summary>
        private CloudMetadataManager _cloudMetadataManager;
        private readonly IUserInteractionService _messageService;
        /// <summary>
        /// Read from the GatewayUrl app setting as the constructor's first step, because
        /// SetupUserProfile builds both enterprise clients from it.
        /// </summary>
        private readonly string _gatewayUrl;
        private IEnterpriseLabelsClient _labelsClient;
        private IEnterpriseUserAccessClient _userAccessClient;
        private IUser _userProfile;
        private readonly IApplicationManagementService _applicationManagementService;
        /// <summary>
        /// Taken from ManageFilesControl.Model, so the control and this class work on the same
        /// model instance.
        /// </summary>
        private ManageFilesModel _filesModel;

        #endregion

        #region Events

        #endregion

        #region Properties

        public WorkspaceView WorkspaceView => MainWorkspace;
        public ManageFilesControl ManageFilesControl { get; set; }

        #endregion

        #region Constructors
        public MWManageFilesApp()
        {
            // Must come before SetupUserProfile; otherwise the enterprise clients would be created
            // with a null gateway URL.
            _gatewayUrl = ConfigurationManager.AppSettings["GatewayUrl"];

            // Check the user ID and enterprise stuff
            var userProfile = ManageFilesApp.Current.Host.UserProfile;
            // Runs ahead of InitializeComponent and the service lookups, so the Ninject bindings
            // and _cloudMetadataManager exist before ManageFilesControl is constructed below.
            this.SetupUserProfile(userProfile);
         
            InitializeComponent();

            #region Model Creation  ...

            _metadataManager = BWServiceLocator.Current.GetInstance<FileMetadataManager>();
            _messageService = BWServiceLocator.Current.GetInstance<IUserInteractionService>();
            _applicationManagementService = BWServiceLocator.Current.GetInstance<IApplicationManagementService>();
            // _cloudMetadataManager is still null here when the profile had no access token.
            ManageFilesControl = new ManageFilesControl(_metadataManager, _messageService, _applicationManagementService, userProfile, _cloudMetadataManager);
            _filesModel = ManageFilesControl.Model;

            #endregion

         
            #region Command Bindings
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseHome, OnNavigateHome));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, OnNavigateHelp));
            CommandBindings.Add(new CommandBinding(MenuCommands.OpenMenu, this.OnOpenMenu));
            CommandBindings.Add(new CommandBinding(MenuCommands.CloseMenu, this.OnCloseMenu));

            #endregion

            #region Assign event handlers
            // Handlers are attached on this control, so events raised by the nested file control,
            // data grid and preview control reach them as they bubble up.
            this.AddHandler(ManageFilesControl.OpenSelectedFilesEvent, new RoutedEventHandler(OnOpenSelectedFiles));
            this.AddHandler(ManageFilesControl.DeleteSelectedFilesEvent, new RoutedEventHandler(OnDeleteSelectedFiles));
            this.AddHandler(ManageFilesDataGrid.PreviewFileEvent, new RoutedEventHandler(OnPreviewFile));
            this.AddHandler(PreviewFileControl.ClosePreviewFileEvent, new RoutedEventHandler(OnClosePreviewFile));
            #endregion

            // Help command derived from Menu; OnNavigateHelp opens the same HelpControl as a
            // popup.
            HelpControl.OpenHelpCommand = HelpControl.NewOpenCommandFrom(Menu);
        }

        #endregion

        #region Public Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Only a TabControl workspace content gets the custom tab style; any other content
            // keeps its default styling.
            if (this.MainWorkspace.Content is not TabControl tabControl)
                return;

            var style = this.TryFindResource(CUSTOM_TAB_ITEM_STYLE_KEY) as Style;

            // Every change to the tab items restyles each container that has been generated. Items
            // whose container does not exist yet return null and are skipped, so they can only be
            // styled on a later change.
            CollectionViewSource.GetDefaultView(tabControl.Items).CollectionChanged += (o, e) =>
            {
                var workspaceItems = tabControl.Items.OfType<WorkspaceItem>().ToArray();
                foreach (var item in workspaceItems)
                    if (tabControl.ItemContainerGenerator.ContainerFromItem(item) is TabItem content)
                        content.Style = style;
            };
        }

        /// <summary>
        /// Builds a list of installed custom extensions plus the print partner app when it is
        /// installed. getAllTheDetails chooses "AllDetails" or "DefaultDetails" in the request sent
        /// with the out-of-band arguments.
        /// </summary>
        public static List<AppModelExtended> GetCustomExtensionsAppProperties(bool getAllTheDetails)
        {
            var requestProperties = new Dictionary<string, object>
            {
                ["DesiredDetailLevel"] =
                    getAllTheDetails ? "AllDetails" : "DefaultDetails",
                ["DesiredApplicationTypes"] =
                    new[] { "Extension", "Application" },
                ["DesiredServices"] = new[]
                {
                    "IApplicationCustomExtensionService",
                    "IApplicationPrintStationExtensionService"
                }
            };

            // The using declaration keeps these arguments alive until the method returns, so both
            // queries below run within their scope.
            using var args = new
                GetApplicationPropertiesOutOfBandArguments().StartUsing(requestProperties,
                    ApplicationBase.FastApplicationPropertiesVersion);

            // Get available extensions...
            var availableApps = ApplicationBase.GetApplicationProperties(false);

            // Keeps entries whose Type is "Extension" and whose Services include the custom
            // extension service, then drops the ManageFiles app itself and any app not installed.
            // The casts assume each entry holds these keys with these value types; a missing
            // LicenseId becomes null.
            var appsList = availableApps.Where(x =>
                    (string)x.Value["Type"] == "Extension" &&
                    ((string[])x.Value["Services"])
                    .Contains("IApplicationCustomExtensionService"))
                .Select(x => new AppModelExtended
                {
                    Id = x.Key,
                    Name = (string)x.Value["Name"],
                    Icon = (byte[])x.Value["Icon"],
                    Description = (string)x.Value["Description"],
                    Tooltip = (string)x.Value["Tooltip"],
                    Installed = (bool)x.Value["Installed"],
                    Version = (string)x.Value["Version"],
                    ReleaseDate = (DateTime?)x.Value["ReleaseDate"],
                    LicenseId = x.Value.ContainsKey("LicenseId")
                        ? x.Value["LicenseId"].ToString() :
                        null
                }).Where(x => x.Id != "ManageFiles" && x.Installed)
                .ToList();

            // Looked up by key alone, so the print partner is included regardless of its Type or
            // Services. Its LicenseId becomes an empty string when missing, empty or "0"; for
            // example, a stored value of 0 gives "0" from ToString and therefore string.Empty.
            var printPartnerApp = availableApps.Where(x => x.Key == PRINT_PARTNER_APP_NAME)
                .Select(x => new AppModelExtended
                {
                    Id = x.Key,
                    Name = (string)x.Value["Name"],
                    Icon = (byte[])x.Value["Icon"],
                    Description = (string)x.Value["Description"],
                    Tooltip = (string)x.Value["Tooltip"],
                    Installed = (bool)x.Value["Installed"],
                    Version = (string)x.Value["Version"],
                    ReleaseDate = (DateTime?)x.Value["ReleaseDate"],
                    LicenseId = !x.Value.ContainsKey("LicenseId") ||
                                string.IsNullOrEmpty(x.Value["LicenseId"].ToString()) ||
                                x.Value["LicenseId"].ToString() == "0"
                        ? string.Empty
                        : x.Value["LicenseId"].ToString()
                }).FirstOrDefault();

            // Appended last, so it follows all extensions in the returned list.
            if (printPartnerApp is { Installed: true })
                appsList.Add(printPartnerApp);

            return appsList;
        }

        /// <summary>
        /// Because this is async void, the caller does not wait for the background step, while the
        /// steps before the await run synchronously on the calling thread. Location metadata and
        /// recent files are loaded before the control is initialized, so the control starts from a
        /// model that already holds them; the remaining files are added afterwards off the UI
        /// thread.
        /// </summary>
        public async void BuildModel()
        {
            // Setup the preview control...
            this.PreviewFileControlHolder.PreviewFileControl.InitializeControl(ManageFilesApp.Current
                .Environment.SharedPartsComponentPath);
            // Batch printing in the preview uses the same metadata manager as the rest of the app.
            this.PreviewFileControlHolder.PreviewFileControl.InitializeBatchPrint(this._metadataManager);

            // Run foreground tasks...
            this._filesModel.FileMetadataManager.PopulateFileLocationMetadata(true);
            this._filesModel.LoadRecentFiles();

            this.ManageFilesControl.InitializeControl(ManageFilesControl.Model, _messageService,
                BWServiceLocator.Current.GetAnalyticsService());
            // Opens the first tab of the file control.
            this.ManageFilesControl.manageFilesTabControl.SelectedIndex = 0;

            // Run background tasks...
            await Utilities.RunInBackgroundThread(this, () =>
            {
                this._filesModel.ContinueAddingFiles();
            });
        }

        public async void SetupPrinterServices()
        {
            await Utilities.RunInBackgroundThread(this, () =>
            {
                // The refresh of all printer connections runs synchronously inside the background
                // task, so UpdatePrinterFriendlyNames sees the refreshed printers.
                _filesModel.PrinterServicesWrapper.RefreshPrinterServicesWrapper(PrinterConnections.All,
                    RefreshInstalledPrintersMode.Sync, false);

                _filesModel.UpdatePrinterFriendlyNames();
            });
        }

        public void CheckBatchPrintApp()
        {
            // Returns quietly when the file control has not been created.
            if (ManageFilesControl == null)
                return;

            // Both the file control and the preview control recheck their batch print options.
            ManageFilesControl.CheckBatchPrintOptions();
            PreviewFileControlHolder.PreviewFileControl.CheckBatchPrintOptions();
        }

        public void RefreshFiles()
        {
            // Reloads location metadata, the label file collection and the current screen. Any
            // exception is swallowed, so callers such as the error path of OnClosePreviewFile
            // never see a failure from it.
            try
            {
                _filesModel.FileMetadataManager.PopulateFileLocationMetadata(true);
                _filesModel.RefreshLabelFileCollection();
                ManageFilesControl.RefreshSelectedScreen();
            }
            catch
            {
                // ignored
            }
        }

        public void Shutdown()
        {
            // The null check guards against a model that was never assigned.
            if (_filesModel != null)
                _filesModel.Shutdown();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Does nothing unless the profile has an access token, which leaves the clients, the
        /// stored profile and _cloudMetadataManager null. Otherwise it builds the labels and user
        /// access clients from the gateway URL and token, and registers them and the profile as
        /// constants in the Ninject kernel so later lookups return these instances. It then fills a
        /// new cloud metadata manager from the user's access rights.
        /// </summary>
        private void SetupUserProfile(IUser userProfile)
        {
            if (userProfile is { AccessToken: not null })
            {
                var enterpriseClientLogger = new EnterpriseClientLogger(BWServiceLocator
                    .Current.GetLogger<MWManageFilesApp>());

                _labelsClient
                    = new VelmenixEnterpriseLabelsClient(_gatewayUrl, userProfile.AccessToken, userProfile
                        .CompanyPermission.CompanyId, enterpriseClientLogger);
                _userAccessClient =
                    new VelmenixEnterpriseUserAccessClient(_gatewayUrl, userProfile.AccessToken,
                        new CredentialsFileCache(ApplicationBase.EnvironmentForSingleton.AddinsCommonDataPath), enterpriseClientLogger);

                _userProfile = userProfile;

                // Register for the services
                var ninjectServiceLocator = BWServiceLocator.Current as NinjectServiceLocator;
                // The locator is cast to NinjectServiceLocator and these bindings go straight into
                // its kernel.
                ninjectServiceLocator.Kernel.Bind<IEnterpriseLabelsClient>()
                    .ToConstant(_labelsClient);
                ninjectServiceLocator.Kernel.Bind<IEnterpriseUserAccessClient>()
                    .ToConstant(_userAccessClient);
                ninjectServiceLocator.Kernel.Bind<IUser>()
                    .ToConstant(_userProfile);
                
                // Get the configured write and read classifications for the user
                var userAccess = _userAccessClient.GetUserByEmail(userProfile.Email, false);
                var writeAccess = userAccess?.AccessRights?.GetWriteClassifications();
                var readAccess = userAccess?.AccessRights?.GetReadClassifications();


                // Created after the user lookup and filled with the write and read classifications
                // when they are present.
                _cloudMetadataManager = new CloudMetadataManager(ManageFilesApp.Current.Environment.DataPath, ManageFilesApp.Current.Id);

                if (writeAccess != null)
                    _cloudMetadataManager.WriteClassificationsList.AddRange(writeAccess);
                if (readAccess != null)
                    _cloudMetadataManager.ReadClassificationsList.AddRange(readAccess);

                var cloudLocations = userAccess?.AccessRights?.GetApps();
                // Cloud recent files are loaded only when the access rights list at least one app.
                if (cloudLocations != null && cloudLocations.Any())
                    LoadCloudRecentFiles(cloudLocations);
            }
        }

        private void OnNavigateHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // The popup is placed at the element that raised the help command.
            HelpControl.PlacementTarget = e.OriginalSource as UIElement;
            HelpControl.IsOpen = true;
        }

        private void OnNavigateHome(object sender, ExecutedRoutedEventArgs e)
        {
            // When there is no current app instance, Home does nothing.
            if (ManageFilesApp.Current == null)
                return;

            ManageFilesApp.Current.CloseApplication();
        }

        private void OnCloseMenu(object sender, ExecutedRoutedEventArgs e)
        {
            Menu.Visibility = Visibility.Collapsed;
        }

        private void OnOpenMenu(object sender, ExecutedRoutedEventArgs e)
        {
            Menu.Visibility = Visibility.Visible;
        }

        private string GetApplicationName(string application)
        {
            // An ordinal match on the custom name returns that constant; any other name comes back
            // as given.
            if (string.CompareOrdinal(application, CUSTOM_APP_NAME) == 0)
                return CUSTOM_APP_NAME;

            return application;
        }

        /// <summary>
        /// Picks the app that opens template files. Without the print partner flag, the given name
        /// is used. With the flag, an available print partner gives PRINT_PARTNER_APP_NAME, neither
        /// app available also gives PRINT_PARTNER_APP_NAME, and only the template editor available
        /// gives the given name back.
        /// </summary>
        private string GetApplicationNameToOpenTemplateFiles(string applicationName, bool openTemplateFilesInPrintPartner)
        {
            if (!openTemplateFilesInPrintPartner)
                return GetApplicationName(applicationName);

            if (!_filesModel.IsPrintPartnerAvailable)
            {
                if (!_filesModel.IsTemplateEditorAvailable)
                    return PRINT_PARTNER_APP_NAME;

                return applicationName;
            }

            return PRINT_PARTNER_APP_NAME;
        }

        // Handle when the 'Delete' button is pressed...
        private void OnDeleteSelectedFiles(object sender, RoutedEventArgs e)
        {
            // Marked handled first, so the event stops bubbling even when its arguments are of
            // another type.
            e.Handled = true;

            if (e is not DeleteSelectedFilesEventArgs args)
                return;

            // More than one file uses the plural confirmation; a single file gets the message
            // formatted with its file name.
            var msgConfirm = args.FilesToDelete.Count > 1 ? TORVOVO.Common.Components.Properties.Resources.DeleteFilesConfirmation : string.Format(TORVOVO.Common.Components.Properties.Resources.DeleteFileConfirmation, args.FilesToDelete[0].FileMetadata.FileName);

            var msgResult = _messageService.ShowYesNoQuestion(msgConfirm);

            if (!msgResult)
                return;

            // After deletion the preview is hidden and its entry cleared, whatever file it was
            // showing.
            this.ManageFilesControl.DeleteFiles(args.FilesToDelete);
            this.PreviewFileControlHolder.Visibility = Visibility.Collapsed;
            this.PreviewFileControlHolder.PreviewFileControl.ClearLabelFileEntryForPreview();
        }
        
        // ... Private event handler for when the preview button is pressed...
        private void OnPreviewFile(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if (e is not PreviewFileEventArgs args)
                return;
            
            // Categories are refreshed from the metadata manager before the file is set, and only
            // then is the holder shown.
            PreviewFileControlHolder.PreviewFileControl.RefreshCategories(_metadataManager.CategoryList);
            PreviewFileControlHolder.PreviewFileControl.SetLabelFileEntryForPreview(args.FileToPreview);
            PreviewFileControlHolder.Visibility = Visibility.Visible;

            // For files whose driver is a design-only printer, batch printing is disabled in the
            // preview and an analytics event is recorded.
            if (LabelDesignFile.IsDesignOnlyPrinter(args.FileToPreview.FileMetadata.DriverName))
            {
                PreviewFileControlHolder.PreviewFileControl.BatchPrintControl.IsEnabled = false;
                BWServiceLocator.Current.GetAnalyticsService()?.TrackEvent(
                    $"ManageFiles. Design only file use attempt", "TRUE");
            }
        }

        // ... Private event handler for when the preview is closed...
        private void OnClosePreviewFile(object sender, RoutedEventArgs e)
        {            
            e.Handled = true;

            if (e is not ClosePreviewFileEventArgs args)
                return;

            // When the close is not canceled, the file's keywords and category must be saved; if
            // UpdateFile returns false, the preview stays open. A canceled close skips the update.
            if (!args.Canceled && !_filesModel.UpdateFile(args.FileToUpdate, args.Keywords, args.Category))
                return;

            try
            {
                PreviewFileControlHolder.Visibility = Visibility.Collapsed;
                PreviewFileControlHolder.PreviewFileControl.ClearLabelFileEntryForPreview();
                // Reloads the current tab of the category view so the list reflects the closed
                // preview.
                ManageFilesViewModel viewModel = ManageFilesControl.CategoryFiles.ViewModel;
                viewModel.LoadFilesForTab(viewModel.CurrentScreen);
            }
            catch (Exception exception)
            {
                // On failure the error is logged and a full refresh is tried instead.
                BWServiceLocator.Current.GetLogger<MWManageFilesApp>()?.Error(exception.ToString());
                RefreshFiles();
            }
        }

        /// <summary>
        /// Maps app IDs from the user's access rights to data folders. Only IDs found among the
        /// available apps and marked installed contribute; for example, access to A and B with only
        /// A installed gives A's DataPath alone. The list goes to the cloud recent files manager
        /// with saving on.
        /// </summary>
        private void LoadCloudRecentFiles(IEnumerable<string> appsAccessList)
        {
            var availableApps = ApplicationBase.GetApplicationProperties(true);
            var cloudLocations = new List<string>();
            foreach (var item in appsAccessList)
            {
                var app = availableApps.Where(x => x.Key == item);
                if (app.Any() && (bool)app.First().Value["Installed"])
                {
                    cloudLocations.Add(app.First().Value["DataPath"].ToString());
                }
            }

            _cloudMetadataManager.RecentFilesManager.LoadFileNameList(cloudLocations, shouldSave: true);
        }

        /// <summary>
        /// True only when the unique list names the lite app and either the lite app is unavailable
        /// but the pro app is available, or the lite app is available but not installed while the
        /// pro app is available and installed. For example, a listed lite app that is installed
        /// returns false.
        /// </summary>
        private bool ShouldReplaceCustomLiteAppNameWithCustomPro(List<string> uniqueApplicationList, Dictionary<string, Dictionary<string, object>> availableApps)
        {
            return uniqueApplicationList.Contains(ApplicationConstants.CUSTOM_LITE_APP_NAME) && ((!availableApps.ContainsKey(ApplicationConstants.CUSTOM_LITE_APP_NAME) &&
                                                                                          availableApps.ContainsKey(ApplicationConstants.CUSTOM_PRO_APP_NAME)) || (availableApps.ContainsKey(ApplicationConstants.CUSTOM_LITE_APP_NAME) &&
                                                                                         !(bool)availableApps[ApplicationConstants.CUSTOM_LITE_APP_NAME]["Installed"] && availableApps.ContainsKey(ApplicationConstants.CUSTOM_PRO_APP_NAME) &&
                                                                                     (bool)availableApps[ApplicationConstants.CUSTOM_PRO_APP_NAME]["Installed"]));
        }
        #endregion
    }
}
