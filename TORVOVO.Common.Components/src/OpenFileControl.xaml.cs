/*
 * Code-behind for a WPF open-file panel that lets the user reach labels from local recent files,
 * categories, a browse dialog, LabelMark files and Markware import, or, when signed in, from cloud
 * recent files and cloud classifications. The constructor picks cloud or local mode from the user
 * profile's token, hands child controls to the OpenControlsViewModel held as grdMainGrid's
 * DataContext, and subscribes to routed selection events from the recent and classification lists.
 * Tab mouse-up handlers build an OpenFileDialogViewModel, show it through the UI service, push
 * each chosen path through ViewModel.BrowsePath and ViewModel.OpenFile, then switch back to the
 * recent tab. The three dialog handlers share _openDialog and _openDialogTab, so a dialog built by
 * one tab is rebuilt when another tab opens a dialog. Selecting a cloud item looks up its lock and
 * decides whether the file counts as locked and whether the PrintPartner open button shows.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Syranex.GS1;
using LabelPreview;
using TORVOVO.Common.Components.Controls.OpenControl;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Common.Components.Open;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.ShellAppCommunication.AddInView;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Logic;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Logic for OpenFileControl.xaml
    /// </summary>
    public partial class OpenFileControl : VELMENIXUserControl, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Set to true by the constructor only when the user profile has a valid token; the
        /// workstation InitializeControl overload reads it to choose between classification and
        /// category initialization.
        /// </summary>
        public static readonly DependencyProperty IsEnterpriseProperty = DependencyProperty.Register(nameof(IsEnterprise), typeof(bool), typeof(OpenFileControl), new PropertyMetadata(false));

        /// <summary>
        /// Kept in step with ViewModel.IsCloud. While true, openTabControl_SelectionChanged ignores
        /// local tab changes, and only then does EnterpriseTabControl_SelectionChanged act.
        /// </summary>
        public static readonly DependencyProperty IsCloudProperty = DependencyProperty.Register(nameof(IsCloud), typeof(bool), typeof(OpenFileControl), new PropertyMetadata(false));

        /// <summary>
        /// Turned on when the cloud files tab is selected and off when the cloud recent tab is
        /// selected.
        /// </summary>
        public static readonly DependencyProperty ShowPaginationControlProperty = DependencyProperty.Register(nameof(ShowPaginationControl), typeof(bool), typeof(OpenFileControl), new PropertyMetadata(false));
        public bool IsEnterprise
        {
            get => (bool)GetValue(IsEnterpriseProperty);
            set => SetValue(IsEnterpriseProperty, value);
        }

        public bool IsCloud
        {
            get => (bool)GetValue(IsCloudProperty);
            set => SetValue(IsCloudProperty, value);
        }

        public bool ShowPaginationControl
        {
            get => (bool)GetValue(ShowPaginationControlProperty);
            set => SetValue(ShowPaginationControlProperty, value);
        }
        /// <summary>
        /// After a location change this is always the inverse of IsCloud; the constructor sets it
        /// only when no valid token is found.
        /// </summary>
        public static readonly DependencyProperty IsLocalDriveProperty = DependencyProperty.Register(nameof(IsLocalDrive), typeof(bool), typeof(OpenFileControl), new PropertyMetadata(false));
        public bool IsLocalDrive
        {
            get => (bool)GetValue(IsLocalDriveProperty);
            set => SetValue(IsLocalDriveProperty, value);
        }
        #region Private Members

        /// <summary>
        /// Together with ProductFolderName, this is joined under the common documents folder as the
        /// Browse dialog's fallback start folder.
        /// </summary>
        private const string ManufacturerFolderName = "Sample Manufacturer";
        private const string ProductFolderName = "Sample Label Studio";
        /// <summary>
        /// Semicolon-separated patterns passed as the selected filter extensions when no template
        /// filter text is set; the next constant adds the template extensions.
        /// </summary>
        private const string VELMENIX_LMF_FileExt = "*.VELMENIX;*.L6F;*.L5F";
        private const string VELMENIX_LMF_FileExt_IncludingTemplateFiles = "*.VELMENIX;*.BWT;*.L6F;*.L6T;*.L5F;*.L5T";

        /// <summary>
        /// The last folder used when browsing for LabelMark files
        /// </summary>
        private string LastLMInitialDirectory
        {
            // Kept in the control's resource dictionary, whose indexer yields null until the first
            // assignment, so LMMouseUp falls back to the desktop until a LabelMark pick has been
            // made.
            get { return (string)Resources["LastLMInitialDirectory"]; }
            set { Resources["LastLMInitialDirectory"] = value; }
        }

        /// <summary>
        /// Open file dialog view model for browsing for files.
        /// </summary>
        private OpenFileDialogViewModel _openDialog;

        /// <summary>
        /// The tab that built _openDialog: "Browse", "Labelmark" or "Import".
        /// </summary>
        private string _openDialogTab;

        /// <summary>
        /// Collapsed by default.
        /// </summary>
        private static readonly DependencyProperty ImportTabVisibilityProperty = DependencyProperty.Register(
            nameof(ImportTabVisibility), typeof(Visibility), typeof(OpenFileControl),
            new UIPropertyMetadata(Visibility.Collapsed));

        public Visibility ImportTabVisibility
        {
            get => (Visibility) GetValue(ImportTabVisibilityProperty);
            set => SetValue(ImportTabVisibilityProperty, value);
        }

        private static readonly DependencyProperty LMFileTabVisibilityProperty = DependencyProperty.Register(
            nameof(LMFileTabVisibility), typeof(Visibility), typeof(OpenFileControl),
            new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility LMFileTabVisibility
        {
            get => (Visibility) GetValue(LMFileTabVisibilityProperty);
            set => SetValue(LMFileTabVisibilityProperty, value);
        }

        /// <summary>
        /// Plain property with no change notification; it is read only when the Browse dialog is
        /// rebuilt, to choose the filter that also lists LabelMark 5 and 6 files.
        /// </summary>
        public bool ShowLabelMarkExtensions { get; set; }

        /// <summary>
        /// Decides whether the Markware import dialog also offers the Markware template filter.
        /// </summary>
        private static readonly DependencyProperty IsTemplateEditorInstalledProperty = DependencyProperty.Register(
           nameof(IsTemplateEditorInstalled), typeof(bool), typeof(OpenFileControl),
           new UIPropertyMetadata(false));

        public bool IsTemplateEditorInstalled
        {
            get => (bool)GetValue(IsTemplateEditorInstalledProperty);
            set => SetValue(IsTemplateEditorInstalledProperty, value);
        }
        #endregion


        #endregion


        #region Public Access Methods



        /// <summary>
        /// The getter casts the grid's DataContext. The setter reads the current view model first,
        /// so a view model must already be in place. When the current one has a categories control,
        /// the three child controls wired by the constructor are copied onto the replacement,
        /// keeping them attached.
        /// </summary>
        public OpenControlsViewModel ViewModel
        {
            get
            {
                return (OpenControlsViewModel)grdMainGrid.DataContext;
            }
            set
            {
                if (ViewModel.CategoriesControl != null)
                {
                    value.CategoriesControl = ViewModel.CategoriesControl;
                    value.RecentFilesControl = ViewModel.RecentFilesControl;
                    value.CloudRecentFilesControl = ViewModel.CloudRecentFilesControl;
                }
                grdMainGrid.DataContext = value;
            }
        }

        /// <summary>
        /// Only whether this is empty matters: a non-empty value switches the Browse dialog to the
        /// template filter set.
        /// </summary>
        public string TemplateFilesFilterText { get; set; }

        public string LabelMarkTemplateFilesFilterText { get; set; }


        #endregion

        #region Automation Peer Override
        /// <summary>
        /// Supplies the control's own automation peer for UI automation clients.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new OpenControlAutomationPeer(this);
        }
        #endregion

        /// <summary>
        /// InitializeComponent has to run first because ViewModel reads grdMainGrid.DataContext.
        /// The control then becomes its own DataContext for bindings to its dependency properties,
        /// while the grid keeps the view model it was given.
        /// </summary>
        public OpenFileControl()
        {
            InitializeComponent();
            ViewModel.CurrentScreen = "Recent";
            this.DataContext = this;

            // A profile with a valid token puts the control into enterprise and cloud mode;
            // otherwise only IsLocalDrive is set and both other flags stay false.
            var user = BWServiceLocator.Current.GetUserProfile();
            if (user != null && user.IsValidToken())
            {
                IsEnterprise = true;
                IsCloud = true;
                ViewModel.IsCloud = true;
            }
            else
            {
                this.IsLocalDrive = true;
            }

            this.tabClassificationControl.classificationControl.CategoryChanged += CategoryControl_ClassificationChanged;
            ViewModel.RecentFilesControl = recentFilesControl;
            ViewModel.CloudRecentFilesControl = cloudRecentFilesControl;
            ViewModel.CategoriesControl = tabCategoriesContent.categoryControl;
            // All three routed events go to one handler, and it acts only when the event's
            // original source is a CloudFileMetadata.
            this.AddHandler(OpenRecentFiles.RecentItemChangedEvent, new RoutedEventHandler(OnSelectedClassificationItemChanged));
            this.AddHandler(OpenCloudRecentFiles.RecentItemChangedEvent, new RoutedEventHandler(OnSelectedClassificationItemChanged));
            this.AddHandler(OpenClassifications.ClassificationItemChangedEvent, new RoutedEventHandler(OnSelectedClassificationItemChanged));
            this.CloudOrFileSelector.ViewModel.FileLocationChanged += FileSelector_FileLocationChanged;
            // The Loaded handler removes itself after its first run, so the PrintPartner check
            // happens once.
            this.Loaded += OpenFileControl_Loaded;
        }

        /// <summary>
        /// Runs the parameterless constructor first, then copies the two layout options onto the
        /// preview controls of the cloud recent, local recent and categories tabs.
        /// </summary>
        public OpenFileControl(bool isLayoutAcrossTerminalStripZones, bool isMatchZoneHeightForContinuousParts)
            : this()
        {
            cloudRecentFilesControl.openPreviewControl.previewControl.IsLayoutAcrossTerminalStripZones =
                isLayoutAcrossTerminalStripZones;
            cloudRecentFilesControl.openPreviewControl.previewControl.IsMatchZoneHeightForContinuousParts =
                isMatchZoneHeightForContinuousParts;

            recentFilesControl.openPreviewControl.previewControl.IsLayoutAcrossTerminalStripZones =
                isLayoutAcrossTerminalStripZones;
            recentFilesControl.openPreviewControl.previewControl.IsMatchZoneHeightForContinuousParts =
                isMatchZoneHeightForContinuousParts;

            tabCategoriesContent.openPreviewControl.previewControl.IsLayoutAcrossTerminalStripZones =
                isLayoutAcrossTerminalStripZones;
            tabCategoriesContent.openPreviewControl.previewControl.IsMatchZoneHeightForContinuousParts =
                isMatchZoneHeightForContinuousParts;

        }

        /// <summary>
        /// Initialize the control for Certificates
        /// </summary>
        /// <param name="sharedPartsComponentPath"></param>
        /// <param name="defaultLocation">The path to initialize to for local files</param>
        /// <param name="fileMetadataManager"></param>
        /// <param name="analyticsService"> service for acccessing telemetry</param>
        public void InitializeControl(string sharedPartsComponentPath, string defaultLocation, FileMetadataManager fileMetadataManager, IAnalyticsService analyticsService = null)
        {
            // This overload initializes the category control whatever the value of IsEnterprise.
            ViewModel.Initialize(sharedPartsComponentPath, defaultLocation, fileMetadataManager, analyticsService);

            tabCategoriesContent.categoryControl.Initialize(fileMetadataManager);
        }

        /// <summary>
        /// Initialize the control for WorkStation
        /// </summary>
        /// <param name="defaultLocation">The path to initialize to for local files</param>
        /// <param name="fileMetadataManager"></param>
        /// <param name="analyticsService"> service for acccessing telemetry</param>
        /// <param name="cloudMetadataManager"> manage cloud metadata</param>
        public void InitializeControl(string defaultLocation, FileMetadataManager fileMetadataManager, PartsDatabase partsDb, IAnalyticsService analyticsService = null, CloudMetadataManager cloudMetadataManager = null)
        {
            ViewModel.Initialize(defaultLocation, fileMetadataManager, partsDb, analyticsService, cloudMetadataManager);
            // IsEnterprise is fixed by the constructor, so signed-in users get the classification
            // control initialized instead of the category control.
            if (!IsEnterprise)
            {
                tabCategoriesContent.categoryControl.Initialize(fileMetadataManager);
            }
            else
            {
                tabClassificationControl.Initialize();
            }
        }

        public void UpdateDefaultLocation(string defaultLocation)
        {
            ViewModel.UpdateDefaultLocation(defaultLocation);
        }

        /// <summary>
        /// Get the category control for more options relating to category display
        /// </summary>
        /// <returns></returns>
        public CategoriesControl GetCategoryControl()
        {
            // Returns null while the categories tab element does not exist.
            if (this.tabCategoriesContent != null)
            {
                return this.tabCategoriesContent.categoryControl;
            }

            return null;
        }

        /// <summary>
        /// These mouse-up handlers only set the CurrentScreen key; the same strings are compared by
        /// the dialog handlers and the selection-change handlers.
        /// </summary>
        private void TabCategoriesMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.CurrentScreen = "Category";
        }
        private void TabCloudRecentMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.CurrentScreen = "CloudRecent";
        }
        private void TabLocalRecentMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.CurrentScreen = "Recent";
        }
        private void TabClassificationsMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.CurrentScreen = "Classification";
        }

        /// <summary>
        /// Acts only when the Browse tab is already selected at mouse-up.
        /// </summary>
        private void TabBrowseMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (tabBrowse.IsSelected)
            {
                string selectedFilterExtensions = Properties.Resources.FileExtension_VELMENIX;

                // The dialog is rebuilt while nothing has been picked with it or when another tab
                // built it. After a pick, the same dialog is reused and starts in the folder of the
                // last chosen file.
                if (_openDialog == null || _openDialogTab != "Browse" || string.IsNullOrEmpty(_openDialog.FileName))
                {
                    //default to workstation files and all files
                    string fileFilter;

                    // The filter is built in steps. First comes a base workstation filter, with or
                    // without LabelMark 5 and 6. When template text is set, that base is replaced
                    // by a template list. Last, a combined entry is prepended.
                    if (ShowLabelMarkExtensions)
                    {
                        fileFilter = Properties.Resources
                            .FileDialogFilter_SyranexWorkstationFiles_LabelMark5And6;
                    }
                    else
                    {
                        fileFilter = Properties.Resources
                            .FileDialogFilter_SyranexWorkstationFiles;
                    }

                    // Example: with ShowLabelMarkExtensions true and template text set, fileFilter
                    // becomes the workstation templates, then the LabelMark templates, then all
                    // files. The base filter chosen above is discarded.
                    if (!string.IsNullOrEmpty(TemplateFilesFilterText))
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat("{0}", Properties.Resources.FileDialogFilter_SyranexWorkstationFilesTemplates);
                        if (ShowLabelMarkExtensions)
                        {
                            sb.AppendFormat("|{0}", Properties.Resources.FileDialogFilter_LabelMarkFilesTemplates);
                        }
                        sb.AppendFormat("|{0}", Properties.Resources.FileDIalogFilter_AllFiles);

                        fileFilter = sb.ToString();
                    }

                    // Inserting at index 0 puts the combined entry at the front of the filter
                    // string. selectedFilterExtensions is set to the matching pattern list.
                    if (!string.IsNullOrEmpty(TemplateFilesFilterText))
                    {
                        //set the filter to show it in the dialog
                        fileFilter = fileFilter.Insert(0, Properties.Resources.FileDialogFilter_SyranexWorkstationFiles_LabelMarkFilesIncludingTemplateFiles);
                        //files of this extension will be shown in the dialog
                        selectedFilterExtensions = VELMENIX_LMF_FileExt_IncludingTemplateFiles;
                    }
                    else
                    {
                        //set the filter to show it in the dialog
                        fileFilter = fileFilter.Insert(0, Properties.Resources.FileDialogFilter_SyranexWorkstationFiles_LabelMarkFiles);
                        //files of this extension will be shown in the dialog
                        selectedFilterExtensions = VELMENIX_LMF_FileExt;
                    }


                    // The tab tag is stored with the dialog so the LabelMark and Import handlers
                    // know to build their own.
                    _openDialog = new OpenFileDialogViewModel(fileFilter, selectedFilterExtensions);
                    _openDialogTab = "Browse";

                    // The fallback path under common documents is not checked for existence before
                    // use.
                    if (Directory.Exists(OpenControlsViewModel.DefaultLocation))
                    {
                        _openDialog.InitialDirectory = OpenControlsViewModel.DefaultLocation;
                    }
                    else
                    {
                        //default to the shared documents folder
                        _openDialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ManufacturerFolderName, ProductFolderName);
                    }
                }
                else
                {
                    // When we already have the Open Dialog and have a file selection, use last selected path setting
                    var selectedPath = Path.GetDirectoryName(_openDialog.FileName);
                    // Example: a previous pick of C:\Labels\a.lbl makes the dialog start in
                    // C:\Labels.
                    _openDialog.InitialDirectory = selectedPath;
                }

                // Reapplied on every show, because a reused dialog may still carry the Import
                // tab's single-select setting.
                _openDialog.Multiselect = true;
                // Show returns true only when the user confirms a selection.
                if (this.GetUiService().Show(_openDialog))
                {
                    //Allows for multiple files to be selected
                    using (WaitStateManager.StartWaitState())
                    {
                        // Only the final file passes true to OpenFile. Example: three picks give
                        // indices 0, 1 and 2 with last = 2, so the calls are OpenFile(false),
                        // OpenFile(false), OpenFile(true).
                        var last = _openDialog.FileNames.Count() - 1;
                        for (int i = 0; i < _openDialog.FileNames.Count(); i++)
                        {
                            var workingFile = _openDialog.FileNames.ElementAt(i);
                            bool openLast = (i == last);
                            ViewModel.BrowsePath = workingFile;
                            ViewModel.OpenFile(openLast);
                        }
                    }
                }


                // This runs whether the dialog was confirmed or cancelled. The screen is reset
                // only if it is still "Browse", as set by the selection-change handler.
                if (ViewModel.CurrentScreen == "Browse")
                {
                    ViewModel.CurrentScreen = "Recent";
                }
                // Changing the selected tab raises openTabControl_SelectionChanged, which outside
                // cloud mode sets "Recent" and refreshes the recent list.
                openTabControl.SelectedItem = tabRecentFiles;
            }
        }

        /// <summary>
        /// Once ViewModel.LMFiles holds any entry, clicking the tab no longer opens a dialog.
        /// </summary>
        private void LMMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel.LMFiles.Count > 0)
            {
                return;
            }

            if (tabLMFiles.IsSelected)
            {
                // Unlike Browse, the start folder is reassigned below whether or not the dialog
                // was reused.
                if (_openDialog == null || _openDialogTab != "Labelmark" || string.IsNullOrEmpty(_openDialog.FileName))
                {
                    _openDialog = new OpenFileDialogViewModel(Properties.Resources.FileDialogFilter_LabelMarkFiles, Properties.Resources.FileExtension_L6F);
                    _openDialogTab = "Labelmark";
                }

                // Starts at the desktop and is overridden by the remembered LabelMark folder when
                // one is stored.
                _openDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop); //default to the user's desktop
                if (!string.IsNullOrEmpty(LastLMInitialDirectory))
                {
                    _openDialog.InitialDirectory = LastLMInitialDirectory;
                }

                _openDialog.Multiselect = true;

                if (this.GetUiService().Show(_openDialog))
                {
                    //Allows for multiple files to be selected
                    string lastFolder = string.Empty;
                    bool isLast;
                    int i;
                    // isLast is true only at the final index, and that file's folder is
                    // remembered. Example: picking D:\LM\a.l6f and D:\LM\b.l6f stores D:\LM. With
                    // no file names, an empty string is stored and the next visit starts at the
                    // desktop.
                    for (i = 0; i < _openDialog.FileNames.Count(); i++)
                    {
                        var workingfile = _openDialog.FileNames.ElementAt(i);
                        isLast = (i == _openDialog.FileNames.Count() - 1);
                        ViewModel.BrowsePath = workingfile;
                        ViewModel.OpenFile(isLast);
                        if (isLast)
                        {
                            lastFolder = Path.GetDirectoryName(workingfile);
                        }
                    }

                    LastLMInitialDirectory = lastFolder;
                }


                // As with Browse, the screen returns to "Recent" and the recent tab is selected
                // again after the dialog closes.
                if (ViewModel.CurrentScreen == "Labelmark")
                {
                    ViewModel.CurrentScreen = "Recent";
                }
                openTabControl.SelectedItem = tabRecentFiles;
            }
        }

        /// <summary>
        /// Always builds a new single-select dialog and tags it "Import", so the Browse and
        /// LabelMark handlers rebuild theirs on their next use.
        /// </summary>
        private void tabImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (tabImport.IsSelected)
            {
                // When the template editor is installed, the Markware template filter is added as
                // a second entry after the Markware files filter.
                if (IsTemplateEditorInstalled)
                {
                    //default to Markware Files and All Files

                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(Properties.Resources.FileDialogFilter_MarkwareFiles);
                    sb.AppendFormat("|{0}", Properties.Resources.FileDialogFilter_MarkwareTemplateFiles);

                    _openDialog = new OpenFileDialogViewModel(sb.ToString(), Properties.Resources.FileExtension_MW);
                }
                else
                {
                    _openDialog = new OpenFileDialogViewModel(Properties.Resources.FileDialogFilter_MarkwareFiles, Properties.Resources.FileExtension_MW);
                }
                
                _openDialog.Multiselect = false;
                _openDialogTab = "Import";

                // One file at most; OpenFile(true) is called for it.
                if (this.GetUiService().Show(_openDialog))
                {
                    ViewModel.BrowsePath = _openDialog.FileName;
                    ViewModel.OpenFile(true);
                }

                if (ViewModel.CurrentScreen == "Browse")
                {
                    ViewModel.CurrentScreen = "Recent";
                }
                openTabControl.SelectedItem = tabRecentFiles;
            }
        }

        /// <summary>
        /// In cloud mode local tab changes are ignored. SelectionChanged is a bubbling routed
        /// event, so selection changes from lists or combo boxes inside a tab also arrive here; the
        /// Source check keeps only changes raised by a TabControl.
        /// </summary>
        private void openTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsCloud)
                return;
            if (!(e?.Source is TabControl))
            {
                return;
            }
            // Every local tab switch clears the search text.
            ViewModel.SearchText = string.Empty;
            // The null checks guard against this event firing during InitializeComponent, before
            // all named elements are connected.
            if (tabCategories != null && tabCategories.IsSelected)
            {
                ViewModel.CurrentScreen = "Category";
                ViewModel.SearchBarVisibility = Visibility.Visible;
            }
            else if (tabRecentFiles.IsSelected)
            {
                ViewModel.CurrentScreen = "Recent";
                // Only the recent tab refreshes its list on selection; the LabelMark tab also
                // hides the search bar.
                ViewModel.UpdateRecentFiles();
                ViewModel.SearchBarVisibility = Visibility.Visible;
            }
            else if (tabBrowse.IsSelected)
            {
                ViewModel.CurrentScreen = "Browse";
            }
            else if (tabImport.IsSelected)
            {
                ViewModel.CurrentScreen = "Import";
            }
            else if (tabLMFiles.IsSelected)
            {
                ViewModel.CurrentScreen = "Labelmark";
                ViewModel.SearchBarVisibility = Visibility.Collapsed;
            }
            if (btnOpen != null)
            {
                // Forces the Open button to re-render after the screen changes.
                btnOpen.InvalidateVisual();
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Opens with OpenFile's default argument, unlike the dialog handlers, which pass an
            // explicit last-file flag.
            ViewModel.OpenFile();
        }

        private bool _isShowPrintPartnerOpenButton;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged. Because the
        /// control is its own DataContext, XAML bindings to it update.
        /// </summary>
        public bool IsShowPrintPartnerOpenButton
        {
            get { return _isShowPrintPartnerOpenButton; }
            set
            {
                _isShowPrintPartnerOpenButton = value;
                this.NotifyPropertyChanged(nameof(IsShowPrintPartnerOpenButton));
            }
        }
        private void btnOpenPrintPartner_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.OpenFileInPrintPartner();
        }

        /// <summary>
        /// When the enabled state of the button changes, clear the previews that have no selected file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpen_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each tab whose view model selection is null has its preview cleared, so a disabled
            // Open button never sits beside a stale preview.
            if (ViewModel.SelectedCategoryFile == null)
            {
                tabCategoriesContent.openPreviewControl.ClearLayout();
            }

            if (ViewModel.SelectedRecentFile == null)
            {
                recentFilesControl.openPreviewControl.ClearLayout();
            }

            if (ViewModel.SelectedClassificationFile == null)
            {
                tabClassificationControl.openPreviewControl.ClearLayout();
            }
        }

        /// <summary>
        /// Updates the recent file data grid when the user switches between the local and cloud file selector or
        /// change the cloud selection from classifications to projects
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileSelector_FileLocationChanged(object sender, EventArgs e)
        {
            // Hands the view model's own two extension predicates back to it, so categories and
            // recent lists are refiltered for the new location.
            ViewModel.SetCategoriesAndRecentFilter(ViewModel.MatchesFileExtension, ViewModel.MatchesFileExtensionIncludingLMFiles);
            IsCloud = CloudOrFileSelector.ViewModel.IsCloud;
            ViewModel.IsCloud = CloudOrFileSelector.ViewModel.IsCloud;
            IsLocalDrive = !CloudOrFileSelector.ViewModel.IsCloud;

            if (IsLocalDrive)
            {
                // In local mode the PrintPartner button is always hidden.
                IsShowPrintPartnerOpenButton = false;
                if (tabRecentFiles.IsSelected)
                {
                    ViewModel.CurrentScreen = "Recent";
                }
                else if (tabCategories.IsSelected)
                {
                    ViewModel.CurrentScreen = "Category";
                }
                else if (tabLMFiles.IsSelected)
                {
                    ViewModel.CurrentScreen = "Labelmark";
                }
            }
            else if (cloudtabRecentFiles.IsSelected)
            {
                ViewModel.CurrentScreen = "CloudRecent";
            }
            else if (cloudtabFiles.IsSelected)
            {
                ViewModel.CurrentScreen = "Classification";
            }

            ViewModel.UpdateRecentFiles();
            // Passing no lock, false and no metadata matches the call made after a classification
            // change and clears any lock shown for the previous selection.
            ViewModel.OnSelectedFileLockChanged(null, false, null);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propName)
        {

            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));

        }
        private void EnterpriseTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only in cloud mode: the classification files list shows the pagination control,
            // and the cloud recent list hides it.
            if (cloudtabFiles != null && cloudtabFiles.IsSelected && IsCloud)
            {
                ShowPaginationControl = true;
                ViewModel.CurrentScreen = "Classification";
                ViewModel.SearchBarVisibility = Visibility.Visible;
            }
            else if (cloudtabRecentFiles != null && cloudtabRecentFiles.IsSelected & IsCloud)
            {
                ShowPaginationControl = false;
                ViewModel.CurrentScreen = "CloudRecent";
                ViewModel.SearchBarVisibility = Visibility.Visible;
            }

            if (btnOpen != null)
            {
                btnOpen.InvalidateVisual();
            }
        }

        /// <summary>
        /// The lock is queried each time a cloud item is selected. It counts as locked when held by
        /// another email, compared without case, or when any lock exists and the profile has no
        /// email; no lock means unlocked.
        /// </summary>
        public void OnSelectedClassificationItemChanged(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as CloudFileMetadata) is CloudFileMetadata metaData)
            {
                bool isFileLocked = false;
                var lockLabel = this.LabelClient.RetrieveLock(metaData.LabelId);
                if (lockLabel != null)
                {
                    if (!string.IsNullOrWhiteSpace(this.UserProfile?.Email))
                    {
                        if (!lockLabel.LockedBy.Equals(UserProfile.Email, StringComparison.InvariantCultureIgnoreCase))
                        {
                            isFileLocked = true;
                        }
                    }
                    else
                    {
                        isFileLocked = true;
                    }

                }
                // The result: IsSelectedFileLocked is true only for a writable file locked by
                // someone else. Read-only files are never marked locked and show the PrintPartner
                // button. Writable files hide it.
                if (isFileLocked)
                {
                    if (metaData.CanWrite)
                    {
                        IsShowPrintPartnerOpenButton = false;
                        ViewModel.IsSelectedFileLocked = true;
                    }
                    else
                    {
                        IsShowPrintPartnerOpenButton = true;
                        ViewModel.IsSelectedFileLocked = false;
                    }
                }
                else
                {
                    if (metaData.CanWrite)
                    {
                        IsShowPrintPartnerOpenButton = false;
                        ViewModel.IsSelectedFileLocked = false;
                    }
                    else
                    {
                        IsShowPrintPartnerOpenButton = true;
                        ViewModel.IsSelectedFileLocked = false;
                    }

                }
                // The lock, a true flag and the metadata are passed on so the view model can react
                // to the new selection.
                ViewModel.OnSelectedFileLockChanged(lockLabel, true, metaData);
            }
        }
        /// <summary>
        /// Resolved from the service locator on first use and cached; a null result is looked up
        /// again on the next access.
        /// </summary>
        private IEnterpriseLabelsClient LabelClient
        {
            get
            {
                if (_labelClient == null)
                {
                    _labelClient = BWServiceLocator.Current.GetEnterpriseLabelsClient();
                }

                return _labelClient;
            }
        }

        private IUser _userProfile;
        /// <summary>
        /// Cached the same way as LabelClient; a null profile is requested again on each access.
        /// </summary>
        private IUser UserProfile
        {
            get
            {
                if (_userProfile == null)
                {
                    _userProfile = BWServiceLocator.Current.GetUserProfile();
                }
                return _userProfile;
            }
        }
        /// <summary>
        /// Backing field for LabelClient.
        /// </summary>
        private IEnterpriseLabelsClient _labelClient;


        /// <summary>
        /// When a different cloud category or classification is selected, clear the search text and
        /// reload the labels for the new selection, then reset the lock state of the selected file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CategoryControl_ClassificationChanged(object sender, CategoryChangedEventArgs e)
        {
            if (ViewModel.SelectedCategoryOrClassification != e.Category && IsCloud && e.Category != null)
            {
                ViewModel.SelectedCategoryOrClassification = e.Category;
                ViewModel.SearchText = string.Empty;
                ViewModel.PopulateMetadataFromCloud(ViewModel.SearchText, e.Category, 1);
            }
            ViewModel.OnSelectedFileLockChanged(null, false, null);
        }

        /// <summary>
        /// Each time the control becomes visible, recent files are refreshed and categories are
        /// filled if the list is null or empty. In cloud mode, page 1 of the current selection is
        /// reloaded with no search text, together with the cloud recent list.
        /// </summary>
        private void OpenFileControl_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.ViewModel.UpdateRecentFiles();

                if (this.ViewModel.CategoriesControl.CategoriesOrClassifications == null || !this.ViewModel.CategoriesControl.CategoriesOrClassifications.Any())
                {
                    this.ViewModel.CategoriesControl.PopulateCategories();
                }
                if (this.ViewModel.IsCloud)
                {
                    this.ViewModel.PopulateMetadataFromCloud(null, this.ViewModel.SelectedCategoryOrClassification, 1);
                    this.ViewModel.PopulateRecentMetadataFromCloud();
                }
            }
        }

        /// <summary>
        /// The install check runs off the UI thread; after the await, the result is written to the
        /// view model and the handler detaches itself.
        /// </summary>
        private async void OpenFileControl_Loaded(object sender, RoutedEventArgs e)
        {
            bool isFound = await this.CheckIfPrintPartnerIsInstalled();
            this.ViewModel.IsPrintPartnerInstalled = isFound;
            this.Loaded -= this.OpenFileControl_Loaded;
        }

        /// <summary>
        /// Installed means an application property entry keyed by the PRINTSTATION constant exists
        /// and the first such entry's "Installed" value is true; with no entry the result is false.
        /// </summary>
        private async Task<bool> CheckIfPrintPartnerIsInstalled()
        {
            return await Task.Run(() =>
            {
                var result = ApplicationBase.GetApplicationProperties(true).Where(x => x.Key == ApplicationConstants.PRINTSTATION);
                return result.Any() && (bool)result.First().Value["Installed"];
            });

        }
    }
}
