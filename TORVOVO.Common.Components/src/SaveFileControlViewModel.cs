/*
 * Backs a WPF save form: it copies the active tab's file metadata into editable fields (name,
 * author, keywords, a site → area → equipment cascade and a category) and, on save, writes the
 * trimmed fields back into a working FileMetadata, validates it and runs either the cloud SaveAs
 * or a local SaveAs/SaveAsPng into a chosen or browsed folder. InitializeControl must run first,
 * since it supplies the metadata manager, the optional cloud manager and the stored user settings
 * that most members dereference. LoadDefaults then attaches or detaches the location and metadata
 * event handlers according to IsVisible and refills the form through PopulateFileMetadata. In
 * cloud mode, labels are fetched one page at a time through the labels client, and the pagination
 * view model both shows the page count and triggers reloads when the page changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using Link360.Common;
using Microsoft.WindowsAPICodePack.Dialogs;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.LabelPartsDB;
using static TORVOVO.Common.Components.Extensions.EnterpriseServiceLocatorExtensions;
using static TORVOVO.Core.ServiceLocatorExtension;
using static TORVOVO.Core.UserInteractionServiceExtension;
using static TORVOVO.Presentation.UserInteractionMessagesExtensions;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Derives from DependencyObject only so SelectedCategory can be a dependency property; every
    /// other property raises PropertyChanged through NotifyPropertyChanged and compares against the
    /// old value first.
    /// </summary>
    public class SaveFileControlViewModel : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Placeholder name set by the constructor; PopulateFileMetadata treats a FileName equal to
        /// this text as not chosen yet and replaces it with the active file's name.
        /// </summary>
        private const string DEFAULT_FILENAME = "Default Filename";

        /// <summary>
        /// Resolved once for the type, when the class is first used, and shared by all instances.
        /// </summary>
        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<ILog>();

        /// <summary>
        /// Working copy that the form edits; PopulateFileMetadata replaces it with a new object
        /// each time, and ExecuteSaveCommand fills it from the form before validation.
        /// </summary>
        private FileMetadata _saveFileMetadata;
        private bool _isAreaComboBoxEnabled;
        private FileMetadataManager _fileMetadataManager;
        private IAnalyticsService _analyticsService;
        private CommonUserSettingsManager _commonSettings;
        /// <summary>
        /// Set only by SetFileName; once true, PopulateFileMetadata keeps the caller's name unless
        /// FileName is blank or still the placeholder.
        /// </summary>
        private bool _isCustomFilename;

        /// <summary>
        /// Labels requested per cloud page, and the divisor for the page count in
        /// PopulateMetadataFromCloud.
        /// </summary>
        private int _pageSize = 20;

        private DataPaginationViewModel _paginationViewModel;
        private IEnterpriseLabelsClient _labelsClient;
        private SaveFileControl _saveFileControl;
        private IUser _userProfile;
        private string _author;
        private string _categoryName;
        private string _keywords;
        private ObservableCollection<MemoryStream> _thumbnails;
        private ObservableCollection<FileMetadataSite> _sities;
        private ObservableCollection<FileMetadataArea> _areas;
        private ObservableCollection<string> _equipment;
        private bool _isTemplateFile;
        /// <summary>
        /// Chooses the branch ExecuteSaveCommand takes (cloud upload or local folder) and whether
        /// AllowSaveForWriteClassificationOnly restricts the save button.
        /// </summary>
        private bool _isCloudFileLocation;
        private bool _isSaveButtonEnabled;
        private string _selectedAreaName;
        private string _selectedEquipmentName;
        private FileMetadataArea _selectedArea;
        private string _fileName;
        private bool _isVisible;
        private FileLocation _currentFileLocation;
        private string _selectedSiteName;
        private FileMetadataSite _selectedSite;
        private bool _isEquipmentComboBoxEnabled;
        private FileLocationControl _fileLocationControl;
        private bool _isAuthorTextBoxEnabled;
        private string _selectedEquipment;
        private CloudMetadataManager _cloudMetadataManager;

        /// <summary>
        /// Registered with null metadata, so it has no default beyond null and no change callback;
        /// changes to it raise no PropertyChanged event from this class.
        /// </summary>
        public static readonly DependencyProperty SelectedCategoryProperty = DependencyProperty.Register("SelectedCategory", typeof(string), typeof(SaveFileControlViewModel), null);

        private FileMetadata _selectedCategoryFile;

        private bool _isBrowseButtonSelected;

        /// <summary>
        /// Holds the folder picked through Browse; while its DirectoryPath is non-empty,
        /// ExecuteSaveCommand saves there instead of into CurrentFileLocation.
        /// </summary>
        private FileLocation _browsedFileLocationControl;

        /// <summary>
        /// Static cache for ShowExportPngFile: null means the command line has not been scanned
        /// yet, and the result is shared by all instances.
        /// </summary>
        private static bool? _showExportPngFile = null;

        private int _selectedDpiIndex;

        private bool _saveAsPngFile;

        private ObservableCollection<string> _categoryList;

        private bool _includeCategoryNameInFileName = false;

        /// <summary>
        /// Builds empty site, area, equipment and category collections and a fresh working copy, so
        /// bindings have non-null lists before InitializeControl supplies any data. MetadataManager
        /// stays null until then, and the pager starts with five page numbers and reloads cloud
        /// labels through SelectedPageChanged.
        /// </summary>
        public SaveFileControlViewModel(SaveFileControl saveFileControl)
        {
            _saveFileControl = saveFileControl;
            _paginationViewModel = new DataPaginationViewModel();
            Sites = new ObservableCollection<FileMetadataSite>();
            Areas = new ObservableCollection<FileMetadataArea>();
            Equipment = new ObservableCollection<string>();
            _saveFileMetadata = new FileMetadata();
            _isAreaComboBoxEnabled = false;
            _isEquipmentComboBoxEnabled = false;
            CategoryList = new ObservableCollection<string>();
            _fileLocationControl = new FileLocationControl();
            _browsedFileLocationControl = new FileLocation();
            SelectedSite = null;
            _isSaveButtonEnabled = true;
            _fileLocationControl.FileLocationChanged += FileLocationChanged;
            FileName = DEFAULT_FILENAME;
            _paginationViewModel.SetPageNumbers(5);
            _paginationViewModel.SelectedIndexChanged += SelectedPageChanged;
        }

        /// <summary>
        /// Opens the help link on a thread-pool task that is not awaited, so the command returns at
        /// once and the UI thread does not wait for the link to open.
        /// </summary>
        private void ExecuteHelpCommand(object obj)
        {
            Task.Run(() =>
            {
                OpenHyperlinkHelper.OpenHelpLink(UnsupportedObjectsDialog.HelpTopic);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// True only when some command-line argument equals "/feature:ShowExportPngFile", compared
        /// ignoring case, so "/FEATURE:showexportpngfile" also matches. A null argument array or
        /// any exception gives false without caching it, so the next read scans again.
        /// </summary>
        public static bool ShowExportPngFile
        {
            get
            {
                try
                {
                    //if value is already calculated do not perform string comparison on each getter call.
                    if (_showExportPngFile.HasValue)
                    {
                        return _showExportPngFile.Value;
                    }
                    string[] args = Environment.GetCommandLineArgs();
                    if (args == null)
                    {
                        return false; ;
                    }
                    // Cached as false before the scan, so a run without the switch is not scanned
                    // a second time.
                    _showExportPngFile = false;
                    foreach (string arg in args)
                    {
                        if (string.Compare(arg, "/feature:ShowExportPngFile", true) == 0)
                        {
                            _showExportPngFile = true;
                            break;
                        }
                    }
                    return _showExportPngFile.Value;
                }
                catch
                {
                    return false;
                }

            }

        }
        public DataPaginationViewModel PaginationViewModel
        {
            get { return _paginationViewModel; }
            set
            {
                _paginationViewModel = value;
                NotifyPropertyChanged("PaginationViewModel");
            }
        }

        public FileMetadataManager MetadataManager
        {
            get
            {
                return _fileMetadataManager;
            }
            set
            {
                _fileMetadataManager = value;
                NotifyPropertyChanged("MetadataManager");
            }
        }
        public int SaveAsPngFileSelectedDpiIndex
        {
            get
            {
                return _selectedDpiIndex;
            }
            set
            {
                _selectedDpiIndex = value;
                NotifyPropertyChanged("SaveAsPngFileSelectedDpiIndex");
            }
        }
        public bool SaveAsPngFile
        {
            get
            {
                return _saveAsPngFile;
            }
            set
            {
                _saveAsPngFile = value;
                NotifyPropertyChanged("SaveAsPngFile");
            }
        }

        /// <summary>
        /// Zero, negative and unchanged values are ignored, so the page-count division in
        /// PopulateMetadataFromCloud never divides by zero.
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                if (value != _pageSize && value > 0)
                {
                    _pageSize = value;
                    NotifyPropertyChanged("PageSize");
                }
            }
        }

        public bool IsCloudFileLocation
        {
            get
            {
                return _isCloudFileLocation;
            }
            set
            {
                if (_isCloudFileLocation == value)
                {
                    return;
                }
                _isCloudFileLocation = value;
                NotifyPropertyChanged("IsCloudFileLocation");
            }
        }

        /// <summary>
        /// Resolves the user on every read and raises no change notification; a failed resolution
        /// counts as no user, and a user only counts when IsValidToken returns true.
        /// </summary>
        public bool IsEnterprise
        {
            get
            {
                IUser user;
                try
                {
                    user = BWServiceLocator.Current.GetInstance<IUser>();
                }
                catch
                {
                    user = null;
                }
                return user != null && user.IsValidToken();
            }
        }

        public FileLocationControl FileLocationControl
        {
            get
            {
                return _fileLocationControl;
            }
            set
            {
                _fileLocationControl = value;
                NotifyPropertyChanged("FileLocationControl");
            }
        }

        public FileLocation BrowsedFileLocationControl
        {
            get
            {
                return _browsedFileLocationControl;
            }
            set
            {
                _browsedFileLocationControl = value;
                NotifyPropertyChanged("BrowsedFileLocationControl");
            }
        }

        public ObservableCollection<string> CategoryList
        {
            get
            {
                return _categoryList;
            }
            set
            {
                if (_categoryList == value)
                {
                    return;
                }

                _categoryList = value;
                NotifyPropertyChanged("CategoryList");
            }
        }

        /// <summary>
        /// Resolved through the service locator on first use and then cached for the lifetime of
        /// this view model.
        /// </summary>
        private IEnterpriseLabelsClient LabelsClient
        {
            get { return _labelsClient ?? (_labelsClient = BWServiceLocator.Current.GetEnterpriseLabelsClient()); }
        }

        /// <summary>
        /// Lazily resolved and cached in the same way; only used to put the user's email into a
        /// debug log line.
        /// </summary>
        private IUser UserProfile
        {
            get { return _userProfile ?? (_userProfile = BWServiceLocator.Current.GetUserProfile()); }
        }

        public string Author
        {
            get => _author;
            set
            {
                if (_author == value)
                {
                    return;
                }

                _author = value;
                NotifyPropertyChanged("Author");
            }
        }

        public bool IsAuthorTextBoxEnabled
        {
            get { return _isAuthorTextBoxEnabled; }
            set
            {
                if (_isAuthorTextBoxEnabled == value)
                {
                    return;
                }

                _isAuthorTextBoxEnabled = value;
                NotifyPropertyChanged("IsAuthorTextBoxEnabled");
            }
        }

        public string CategoryName
        {
            get => _categoryName;
            set
            {
                if (_categoryName == value)
                {
                    return;
                }

                _categoryName = value;
                NotifyPropertyChanged("CategoryName");
            }
        }

        /// <summary>
        /// A change is written straight to the user settings and saved, so it relies on
        /// _commonSettings, which InitializeControl creates only when an ApplicationBase instance
        /// is found. Setting the current value again touches nothing.
        /// </summary>
        public bool IncludeCategoryNameInFileName
        {
            get => _includeCategoryNameInFileName;
            set
            {
                if (_includeCategoryNameInFileName != value)
                {
                    _includeCategoryNameInFileName = value;
                    _commonSettings.IncludeCategoryNameInFileName = value;
                    _commonSettings.SaveToStorage();
                    NotifyPropertyChanged("IncludeCategoryNameInFileName");
                }
            }
        }

        /// <summary>
        /// Read by ExecuteSaveCommand as the category (or, in cloud mode, the classification) and
        /// by SelectedPageChanged as the classification filter for the next page.
        /// </summary>
        public string SelectedCategory
        {
            get { return (string)GetValue(SelectedCategoryProperty); }
            set { SetValue(SelectedCategoryProperty, value); }
        }

        public bool IsBrowseButtonSelected
        {
            get { return _isBrowseButtonSelected; }
            set
            {
                if (_isBrowseButtonSelected == value)
                {
                    return;
                }

                _isBrowseButtonSelected = value;
                NotifyPropertyChanged("IsBrowseButtonSelected");
            }
        }

        /// <summary>
        /// Unlike the other setters, this raises PropertyChanged even when the value has not
        /// changed.
        /// </summary>
        public string Keywords
        {
            get => _keywords;
            set
            {
                _keywords = value;
                NotifyPropertyChanged("Keywords");
            }
        }

        public ObservableCollection<FileMetadataSite> Sites
        {
            get => _sities;
            set
            {
                if (_sities == value)
                {
                    return;
                }

                _sities = value;
                NotifyPropertyChanged("Sites");
            }
        }

        public ObservableCollection<FileMetadataArea> Areas
        {
            get => _areas;
            set
            {
                if (_areas == value)
                {
                    return;
                }

                _areas = value;
                NotifyPropertyChanged("Areas");
            }
        }

        public ObservableCollection<string> Equipment
        {
            get => _equipment;
            set
            {
                if (_equipment == value)
                {
                    return;
                }

                _equipment = value;
                NotifyPropertyChanged("Equipment");
            }
        }

        public bool IsTemplateFile
        {
            get { return _isTemplateFile; }
            set
            {
                if (_isTemplateFile == value)
                {
                    return;
                }
                _isTemplateFile = value;
                NotifyPropertyChanged("IsTemplateFile");
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        public bool IsSaveButtonEnabled
        {
            get { return _isSaveButtonEnabled; }
            set
            {
                if (_isSaveButtonEnabled == value)
                {
                    return;
                }
                _isSaveButtonEnabled = value;
                NotifyPropertyChanged("IsSaveButtonEnabled");
            }
        }

        /// <summary>
        /// Second step of the site → area → equipment cascade. A non-empty name is trimmed after
        /// the equality check, enables the equipment box and, when a site is selected, looks the
        /// area up in it, which refills Equipment; for example "Hall 1 " is stored as "Hall 1" and
        /// passed to GetArea. An empty name clears the equipment name and disables its box but
        /// leaves SelectedArea as it is.
        /// </summary>
        public string SelectedAreaName
        {
            get => _selectedAreaName;
            set
            {
                if (_selectedAreaName == value)
                {
                    return;
                }

                _selectedAreaName = value;

                if (!string.IsNullOrEmpty(_selectedAreaName))
                {
                    _selectedAreaName = _selectedAreaName.Trim();
                    IsEquipmentComboBoxEnabled = true;
                    if (SelectedSite != null)
                    {
                        SelectedArea = SelectedSite.GetArea(_selectedAreaName);
                    }
                }
                else
                {
                    SelectedEquipmentName = string.Empty;
                    IsEquipmentComboBoxEnabled = false;
                }
                NotifyPropertyChanged("SelectedAreaName");
            }
        }

        /// <summary>
        /// The name is copied to SelectedEquipment only while an area is selected; without one,
        /// SelectedEquipment keeps its earlier value.
        /// </summary>
        public string SelectedEquipmentName
        {
            get => _selectedEquipmentName;
            set
            {
                if (_selectedEquipmentName == value)
                {
                    return;
                }

                _selectedEquipmentName = value;

                if (SelectedArea != null)
                {
                    SelectedEquipment = _selectedEquipmentName;
                }
                NotifyPropertyChanged("SelectedEquipmentName");
            }
        }

        /// <summary>
        /// Each change clears the equipment name first and then rebuilds Equipment from the area's
        /// sorted list, or empties it when the area is null. Because the field is assigned before
        /// the name is cleared, SelectedEquipment is cleared too when the new area is not null.
        /// </summary>
        private FileMetadataArea SelectedArea
        {
            get => _selectedArea;
            set
            {
                if (_selectedArea == value)
                {
                    return;
                }

                _selectedArea = value;
                SelectedEquipmentName = string.Empty;
                if (_selectedArea == null)
                {
                    Equipment = new ObservableCollection<string>();
                }
                else
                {
                    Equipment = new ObservableCollection<string>(_selectedArea.GetSortedEquipmentList());
                }
                NotifyPropertyChanged("SelectedArea");
            }
        }

        public string SelectedEquipment
        {
            get => _selectedEquipment;
            set
            {
                if (_selectedEquipment == value)
                {
                    return;
                }

                _selectedEquipment = value;
                NotifyPropertyChanged("SelectedEquipment");
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName == value)
                {
                    return;
                }

                _fileName = value;
                NotifyPropertyChanged("FileName");
            }
        }

        public FileLocation CurrentFileLocation
        {
            get
            {
                return _currentFileLocation;
            }
            set
            {
                if (_currentFileLocation == value)
                {
                    return;
                }
                _currentFileLocation = value;
                NotifyPropertyChanged("CurrentFileLocation");
            }
        }

        /// <summary>
        /// First step of the cascade. Dereferences MetadataManager on every change, so it must not
        /// run before InitializeControl. An empty name clears the area name (and through it the
        /// equipment name) before the site is looked up and assigned.
        /// </summary>
        public string SelectedSiteName
        {
            get => _selectedSiteName;
            set
            {
                if (_selectedSiteName == value)
                {
                    return;
                }
                _selectedSiteName = value;

                if (!string.IsNullOrEmpty(_selectedSiteName))
                {
                    _selectedSiteName = _selectedSiteName.Trim();
                    IsAreaComboBoxEnabled = true;
                }
                else
                {
                    SelectedAreaName = string.Empty;
                    IsAreaComboBoxEnabled = false;
                }

                // The lookup also runs for an empty name, and its result replaces SelectedSite,
                // which in turn rebuilds Areas.
                SelectedSite = MetadataManager.GetSite(_selectedSiteName);
                NotifyPropertyChanged("SelectedSiteName");
            }
        }

        /// <summary>
        /// Each change clears the area name, which also clears the equipment name and disables the
        /// equipment box, and then rebuilds Areas from the site's sorted list, or empties it for
        /// null.
        /// </summary>
        public FileMetadataSite SelectedSite
        {
            get => _selectedSite;
            set
            {
                if (_selectedSite == value)
                {
                    return;
                }

                _selectedSite = value;
                SelectedAreaName = string.Empty;
                if (_selectedSite == null)
                {
                    Areas = new ObservableCollection<FileMetadataArea>();
                }
                else
                {
                    Areas = new ObservableCollection<FileMetadataArea>(_selectedSite.GetSortedAreaList());
                }
                NotifyPropertyChanged("SelectedSite");
            }
        }

        public bool IsEquipmentComboBoxEnabled
        {
            get => _isEquipmentComboBoxEnabled;
            set
            {
                if (_isEquipmentComboBoxEnabled == value)
                {
                    return;
                }

                _isEquipmentComboBoxEnabled = value;
                NotifyPropertyChanged("IsEquipmentComboBoxEnabled");
            }
        }

        public CloudMetadataManager CloudMetadataManager
        {
            get
            {
                return _cloudMetadataManager;
            }
            set
            {
                if (_cloudMetadataManager == value)
                {
                    return;
                }

                _cloudMetadataManager = value;
                NotifyPropertyChanged("CloudMetadataManager");
            }
        }

        public bool IsAreaComboBoxEnabled
        {
            get => _isAreaComboBoxEnabled;
            set
            {
                if (_isAreaComboBoxEnabled == value)
                {
                    return;
                }

                _isAreaComboBoxEnabled = value;
                NotifyPropertyChanged("IsAreaComboBoxEnabled");
            }
        }

        public FileMetadata SelectedCategoryFile
        {
            get
            {
                return _selectedCategoryFile;
            }
            set
            {
                if (_selectedCategoryFile == value)
                {
                    return;
                }
                _selectedCategoryFile = value;
                NotifyPropertyChanged("SelectedCategoryFile");
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand; the commands keep no state of their own, so
        /// separate instances behave the same.
        /// </summary>
        public ICommand UserControlLoadedCommand
        {
            get
            {
                return new RelayCommand(ExecuteUserControlLoadedCommand);
            }
        }
        public ICommand HelpCommand
        {
            get
            {
                return new RelayCommand(ExecuteHelpCommand);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return new RelayCommand(ExecuteSaveCommand);
            }
        }

        public ICommand SetSaveFileNameFocusCommand
        {
            get
            {
                return new RelayCommand(ExecuteSetSaveFileNameFocusCommand);
            }
        }

        public ICommand FileLocationChangedCommand
        {
            get
            {
                return new RelayCommand(ExecuteFileLocationChangedCommand);
            }
        }

        public ICommand AddFileLocationCommand
        {
            get
            {
                return new RelayCommand(ExecuteAddFileLocationCommand);
            }
        }

        public ICommand BrowseFileLocationCommand
        {
            get
            {
                return new RelayCommand(ExecuteBrowseFileLocationCommand);
            }
        }

        /// <summary>
        /// When visible, each handler is removed before it is added, so repeated calls (and the
        /// subscription made in InitializeControl) leave a single subscription per handler instead
        /// of stacking them. The category list is rebuilt only for local locations with a manager,
        /// the cloud write check runs, and the form is refilled from the active tab. When hidden,
        /// both handlers are detached.
        /// </summary>
        public void LoadDefaults()
        {
            var metadataListNull = MetadataManager == null;
            if (IsVisible)
            {
                _fileLocationControl.FileLocationChanged -= FileLocationChanged;
                _fileLocationControl.FileLocationChanged += FileLocationChanged;

                if (!metadataListNull)
                {
                    _fileMetadataManager.PropertyChanged -= MetadataManager_PropertyChanged;
                    _fileMetadataManager.PropertyChanged += MetadataManager_PropertyChanged;
                }

                if (!IsCloudFileLocation && !metadataListNull)
                {
                    CategoryList = CreateCategoryList();
                }

                AllowSaveForWriteClassificationOnly();
                PopulateFileMetadata();
            }
            else
            {
                _fileLocationControl.FileLocationChanged -= FileLocationChanged;
                _fileMetadataManager.PropertyChanged -= MetadataManager_PropertyChanged;
            }
        }

        /// <summary>
        /// True when the driver of the file being saved has print engine support and the active
        /// tab's file holds a refreshable date/time object; it reads the working copy made by the
        /// last PopulateFileMetadata.
        /// </summary>
        internal bool IsShowUnsupportedObjectsInfo
        {
            get
            {
                return PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.HasPrintEngineSupport(_saveFileMetadata.DriverName) &&
                    MetadataManager.ActiveTabFileHasRefreshableDateTimeObject;
            }
        }

        #region Private Functions

        /// <summary>
        /// Copies the manager's category list and drops the "all categories" entry, since that
        /// entry is a filter choice and not a category a file can be saved under; Remove drops only
        /// its first occurrence.
        /// </summary>
        private ObservableCollection<string> CreateCategoryList()
        {
            var categoryList = new ObservableCollection<string>(MetadataManager.GetSafeCategoryList());
            if (categoryList.Contains(Resources.CategoriesControl_AllCategories))
            {
                categoryList.Remove(Resources.CategoriesControl_AllCategories);
            }
            return categoryList;
        }

        /// <summary>
        /// Writes the name into both the working copy and the bound FileName and marks it as
        /// custom, so a later PopulateFileMetadata keeps it; for example after
        /// SetFileName("Pump-01") a repopulate still shows "Pump-01".
        /// </summary>
        public void SetFileName(string fileName)
        {
            _saveFileMetadata.FileName = fileName;
            FileName = fileName;
            _isCustomFilename = true;
        }

        public void SelectFileLocation(string fileLocationPath)
        {
            _fileLocationControl.SelectFileLocation(fileLocationPath);
        }

        public void SelectFileLocationByTitle(string title)
        {
            _fileLocationControl.SelectFileLocationByTitle(title);
        }

        /// <summary>
        /// Does nothing without a cloud manager. The current cloud list is cleared and disposed
        /// first, so old labels disappear even when the search is skipped. An empty classification
        /// list, or a named classification the user is not assigned (compared ignoring case),
        /// resets the pager to one page and leaves the list empty; otherwise one page of labels,
        /// sorted by full name, is searched under a wait state.
        /// </summary>
        public void PopulateMetadataFromCloud(string searchTerm = null, string selectedClassification = null, int page = 1)
        {
            if (CloudMetadataManager == null)
            {
                return;
            }

            // False for null, blank or the "all classifications" entry (ignoring case), in which
            // case the search below covers every assigned classification.
            bool IsSpecificClassification(string classification)
            {
                if (string.IsNullOrWhiteSpace(classification))
                {
                    return false;
                }

                if (string.Equals(classification, Resources.CategoriesControl_AllClassifications, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                return true;
            }

            // Resets the pager without raising its change event, so SelectedPageChanged does not
            // start another load.
            void ClearLabels()
            {
                _paginationViewModel.SetPageNumbers(1);
                _paginationViewModel.SetSelectedIndexNoNotify(0);
            }

            CloudMetadataManager.CloudMetadataList?.ClearWithDispose();
            var allClassificationsList = CloudMetadataManager.AllClassificationsList;
            if (allClassificationsList == null || !allClassificationsList.Any())
            {
                ClearLabels();
                return;
            }

            // The "all classifications" entry and a blank value skip this membership check,
            // because they mean no specific filter.
            if (!string.IsNullOrWhiteSpace(selectedClassification) && !string.Equals(selectedClassification, Resources.CategoriesControl_AllClassifications, StringComparison.InvariantCultureIgnoreCase) && !allClassificationsList.Contains(selectedClassification, StringComparer.InvariantCultureIgnoreCase))
            {
                _logger.Debug($"The selected classification: {selectedClassification}, doesn't exist in {UserProfile?.Email ?? string.Empty} user's assigned classifications.");
                ClearLabels();
                return;
            }

            using (WaitStateManager.StartWaitState())
            {
                SearchResult<LabelMetadata> labelsCloud = null;
                if (IsSpecificClassification(selectedClassification))
                {
                    labelsCloud = LabelsClient.Search(_fileMetadataManager.ApplicationId, null, new[] { selectedClassification }, searchTerm, null, "FullName asc", page, PageSize);
                }
                else
                {
                    labelsCloud = LabelsClient.Search(_fileMetadataManager.ApplicationId, null, allClassificationsList, searchTerm, null, "FullName asc", page, PageSize);
                }
                // The decimal cast keeps the fraction before rounding up: 45 results with PageSize
                // 20 give 2.25, so 3 pages, and a total of 0 gives 0 pages.
                _paginationViewModel.SetPageNumbers((int)Math.Ceiling((decimal)labelsCloud.TotalCount / PageSize));
                // Pages are 1-based and the pager index is 0-based, so page 3 selects index 2; the
                // no-notify setter keeps SelectedPageChanged from reloading the page again.
                _paginationViewModel.SetSelectedIndexNoNotify(page - 1);
                // The list is extended and its change event raised only when the page has results;
                // otherwise it stays as cleared above.
                if (labelsCloud?.Result != null && labelsCloud.Result.Any())
                {
                    var metadataList = labelsCloud.Result.MapToLocalMetadata();
                    CloudMetadataManager.CloudMetadataList.AddRange(metadataList);
                    CloudMetadataManager.OnCloudMetadataListChanged();
                }
            }
        }

        /// <summary>
        /// Must be called before LoadDefaults or any save, because it supplies the metadata manager
        /// that most members dereference. Passing a cloud manager switches the control to cloud
        /// mode, and a missing analytics service falls back to the one from the service locator.
        /// </summary>
        public void InitializeControl(
            FileMetadataManager metadataManager,
            IAnalyticsService analyticsService = null,
            CloudMetadataManager cloudMetadataManager = null)
        {
            _fileMetadataManager = metadataManager;
            _cloudMetadataManager = cloudMetadataManager;
            Sites = new ObservableCollection<FileMetadataSite>(MetadataManager.GetSortedSiteList());
            // Subscribed without a prior removal; LoadDefaults removes before adding, so its later
            // calls do not double this subscription.
            _fileMetadataManager.PropertyChanged += MetadataManager_PropertyChanged;
            _fileLocationControl.Initialize(_fileMetadataManager);
            _analyticsService = analyticsService ?? BWServiceLocator.Current.GetAnalyticsService();
            if (cloudMetadataManager != null)
            {
                IsCloudFileLocation = true;
            }
            ApplicationBase application = BWServiceLocator.Current.GetInstance<ApplicationBase>();
            if (application != null)
            {
                // User settings are keyed by the application id and stored under the add-ins
                // common data path, then loaded before they are read below.
                _commonSettings = new CommonUserSettingsManager(application.Id,
               application.Environment.AddinsCommonDataPath);
                _commonSettings.LoadFromStorage();
            }
            if (_commonSettings != null)
            {
                // Restores the location last chosen (FileLocationChanged stores its title) and the
                // category-in-file-name flag from the stored settings.
                SelectFileLocationByTitle(_commonSettings.FileLocation);
                IncludeCategoryNameInFileName = _commonSettings.IncludeCategoryNameInFileName;
            }


        }

        /// <summary>
        /// Reacts to two property names of the manager: "SiteList" refreshes the site cascade and
        /// "CategaryList" rebuilds the category list. The name comparison is case-sensitive.
        /// </summary>
        private void MetadataManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "SiteList") == 0
                )
            {

                Sites = new ObservableCollection<FileMetadataSite>(MetadataManager.GetSortedSiteList());
                // The setters ignore a value equal to the current one, so each selection is set to
                // null and then back to force Areas and Equipment to be rebuilt; those setters
                // also clear the area and equipment name text along the way.
                var tmpSite = SelectedSite;
                SelectedSite = null;
                SelectedSite = tmpSite;
                var tmpArea = SelectedArea;
                SelectedArea = null;
                SelectedArea = tmpArea;
            }
            else if (string.Compare(e.PropertyName, "CategaryList") == 0)
            {
                CategoryList = CreateCategoryList();
            }
        }

        /// <summary>
        /// Records the new location and switches the author and save-button rules. For a cloud
        /// location with a valid-token user, the author becomes the user's email, its box is locked
        /// and saving depends on write classifications; without such a user these fields are left
        /// unchanged. A local location restores the working copy's author when it has one and
        /// unlocks author and save.
        /// </summary>
        private void FileLocationChanged(object sender, FileLocationChangedEventArgs e)
        {
            CurrentFileLocation = e.FileLocation;

            if (e.IsCloudFileLocation)
            {
                IUser user;
                try
                {
                    user = BWServiceLocator.Current.GetInstance<IUser>();
                }
                catch
                {
                    user = null;
                }
                IsCloudFileLocation = true;
                if (user != null && user.IsValidToken())
                {
                    Author = user.Email;
                    IsAuthorTextBoxEnabled = false;
                    AllowSaveForWriteClassificationOnly();
                }
            }
            else
            {
                if (_saveFileMetadata != null && !string.IsNullOrEmpty(_saveFileMetadata.Author))
                {
                    Author = _saveFileMetadata.Author;
                }
                IsCloudFileLocation = false;
                IsAuthorTextBoxEnabled = true;
                IsSaveButtonEnabled = true;
            }

            // The settings are reloaded before the title is written, so values saved elsewhere
            // since the last load (such as the category-in-name flag) are not overwritten with
            // stale ones.
            if (_commonSettings != null)
            {
                _commonSettings.LoadFromStorage();
                _commonSettings.FileLocation = CurrentFileLocation.Title.ToString();
                _commonSettings.SaveToStorage();
            }
        }

        #endregion

        #region Command Methods
        /// <summary>
        /// Same attach/detach rule as LoadDefaults, but the form is repopulated in both branches;
        /// both branches dereference _fileMetadataManager, so InitializeControl must have run.
        /// </summary>
        private void ExecuteSaveFileControlIsVisibleCommand(object obj)
        {
            if (IsVisible)
            {
                _fileLocationControl.FileLocationChanged -= FileLocationChanged;
                _fileMetadataManager.PropertyChanged -= MetadataManager_PropertyChanged;

                _fileLocationControl.FileLocationChanged += FileLocationChanged;
                _fileMetadataManager.PropertyChanged += MetadataManager_PropertyChanged;

                AllowSaveForWriteClassificationOnly();
            }
            else
            {
                _fileLocationControl.FileLocationChanged -= FileLocationChanged;
                _fileMetadataManager.PropertyChanged -= MetadataManager_PropertyChanged;
            }
            PopulateFileMetadata();
        }

        /// <summary>
        /// Expects the name TextBox as the parameter and ignores anything else; selecting all text
        /// lets the user type over the suggested name.
        /// </summary>
        private void ExecuteSetSaveFileNameFocusCommand(object obj)
        {
            var textBox = obj as TextBox;
            if (textBox != null)
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        /// <summary>
        /// The parameter must be a FileLocationControl; it replaces the current one, receives the
        /// current location and gets the change handler attached.
        /// </summary>
        private void ExecuteFileLocationChangedCommand(object obj)
        {
            _fileLocationControl = obj as FileLocationControl;
            _fileLocationControl.SelectedFileLocation = CurrentFileLocation;
            _fileLocationControl.FileLocationChanged += FileLocationChanged;
        }

        /// <summary>
        /// Shows the folder picker owned by the process main window. On OK the folder's full path
        /// becomes DirectoryPath and its last segment the Title, for example C:\Labels\Plant gives
        /// the title Plant; the manager's returned location is selected only when it is not null.
        /// Resetting the browse flag first keeps later saves on the location list.
        /// </summary>
        private void ExecuteAddFileLocationCommand(object obj)
        {
            var process = Process.GetCurrentProcess();

            IsBrowseButtonSelected = false;
            var result = GetFolderBrowserModel();
            if (result.ShowDialog(process.MainWindowHandle) == CommonFileDialogResult.Ok)
            {
                var dirInfo = new DirectoryInfo(result.FileName);
                var fileLocation = new FileLocation
                {
                    DirectoryPath = result.FileName,
                    Title = dirInfo.Name
                };

                var location = MetadataManager.AddFileLocation(fileLocation);
                if (location != null)
                {
                    _fileLocationControl.SelectedFileLocation = location;
                }
            }
        }

        /// <summary>
        /// Single-folder picker limited to existing file-system paths.
        /// </summary>
        private CommonOpenFileDialog GetFolderBrowserModel()
        {
            var dialog = new CommonOpenFileDialog
            {
                Title = "Select Folder",
                IsFolderPicker = true,
                AddToMostRecentlyUsedList = true,
                AllowNonFileSystemItems = false,
                EnsureFileExists = false,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true
            };
            return dialog;
        }

        /// <summary>
        /// Resets the browse flag, then shows a save dialog; on OK the chosen file name fills
        /// FileName, the folder becomes the browsed location, and the save runs at once with the
        /// browse flag set. The flag makes ExecuteSaveCommand skip its lookup in the location list,
        /// which a browsed folder need not belong to.
        /// </summary>
        private void ExecuteBrowseFileLocationCommand(object obj)
        {
            IsBrowseButtonSelected = false;
            var result = GetSaveFileDialogModel();
            if (result.ShowDialog() == CommonFileDialogResult.Ok)
            {
                var fileLocation = new FileLocation();
                var dirInfo = new DirectoryInfo(result.FileName);
                // The chosen path is split into folder and last segment. For example,
                // C:\Labels\pipe.velmenix gives the folder C:\Labels and the name pipe.velmenix.
                fileLocation.DirectoryPath = dirInfo.Parent.FullName;
                fileLocation.Title = dirInfo.Name;
                FileName = dirInfo.Name;
                if (fileLocation != null)
                {
                    BrowsedFileLocationControl = fileLocation;
                }
                IsBrowseButtonSelected = true;
                ExecuteSaveCommand(null);
                BrowsedFileLocationControl.DirectoryPath = null;
                _analyticsService?.TrackEvent("Save As page. Browse action", "true");
            }
        }

        /// <summary>
        /// Suggests the current FileName as the dialog's default name.
        /// </summary>
        private CommonSaveFileDialog GetSaveFileDialogModel()
        {
            var dialog = new CommonSaveFileDialog();
            dialog.DefaultFileName = FileName;
            // Templates are filtered to BWT files and labels to VELMENIX files.
            if (_saveFileMetadata.IsTemplateFile)
            {
                dialog.Filters.Add(new CommonFileDialogFilter(Resources.PreprintedGraphics_ConfirmDownloadPrePrintedGraphicsCaption, "*.BWT"));
            }
            else
            {
                dialog.Filters.Add(new CommonFileDialogFilter(Resources.PreprintedGraphics_ConfirmDownloadPrePrintedGraphicsCaption, "*.VELMENIX"));
            }

            return dialog;
        }

        /// <summary>
        /// Copies the form into the working copy (TrimString turns null or blank fields into empty
        /// strings; FileName itself must not be null) and validates it, showing any message through
        /// the control's UI service. Cloud saves then go through their own branch; local saves
        /// resolve a folder, build the file path, save, and report analytics.
        /// </summary>
        private void ExecuteSaveCommand(object obj)
        {
            if (_saveFileMetadata != null)
            {
                _saveFileMetadata.FileName = FileName.Trim();
                _saveFileMetadata.Author = TrimString(Author);
                _saveFileMetadata.Keywords = TrimString(Keywords);
                _saveFileMetadata.Site = TrimString(SelectedSiteName);
                _saveFileMetadata.Area = TrimString(SelectedAreaName);
                _saveFileMetadata.Equipment = TrimString(SelectedEquipmentName);
                _saveFileMetadata.Category = TrimString(SelectedCategory);
            }


            if (!FileNameValidator.IsValidWithMessage(_saveFileControl.GetUiService(), _saveFileMetadata, IsCloudFileLocation))
            {
                return;
            }

            if (IsCloudFileLocation)
            {
                // For the cloud, the form's category is sent as the classification while the
                // file's category is fixed to the "my labels" resource; the copy is validated
                // again with those values before SaveAs runs, and the method returns without
                // touching local paths, PNG export or analytics.
                var file = new CloudFileMetadata(_saveFileMetadata)
                {
                    Category = Resources.CategoryControl_MyLabelsCategory,
                    Classification = _saveFileMetadata.Category
                };

                if (FileNameValidator.IsValidWithMessage(_saveFileControl.GetUiService(), file, IsCloudFileLocation))
                {
                    MenuCommands.SaveAs.Execute(file, _saveFileControl);
                }
                return;
            }

            //Check if location is available
            FileLocation fileLocation;

            // A path picked through Browse takes priority over the selected location. It is reset
            // once the save command has run, so the next save uses the location list again. Saves
            // that return before this point are reset by the Browse command after the save.
            if (!string.IsNullOrEmpty(BrowsedFileLocationControl.DirectoryPath))
            {
                fileLocation = BrowsedFileLocationControl;
            }
            else
            {
                fileLocation = CurrentFileLocation;
            }

            // A folder that can neither be found nor created aborts the save with a warning.
            if (!FileMetadataManager.TryCreateStorageFolder(fileLocation.DirectoryPath))
            {
                _saveFileControl.GetUiService().ShowWarning(Resources.SaveControl_LocationNotAvailable);
                return;
            }

            // The category is passed to the name builders only when the flag is set; templates and
            // labels use different builders, and Path.Combine joins the result to the chosen
            // folder.
            if (IncludeCategoryNameInFileName)
            {
                if (_saveFileMetadata.IsTemplateFile)
                {
                    _saveFileMetadata.FilePath = Path.Combine(fileLocation.DirectoryPath, MetadataManager.BuildTemplateEditorFileName(_saveFileMetadata.FileName, _saveFileMetadata.Category));
                }
                else
                {
                    _saveFileMetadata.FilePath = Path.Combine(fileLocation.DirectoryPath, MetadataManager.BuildFileName(_saveFileMetadata.FileName, _saveFileMetadata.Category));
                }
            }
            else
            {
                if (_saveFileMetadata.IsTemplateFile)
                {
                    _saveFileMetadata.FilePath = Path.Combine(fileLocation.DirectoryPath, MetadataManager.BuildTemplateEditorFileName(_saveFileMetadata.FileName));
                }
                else
                {
                    _saveFileMetadata.FilePath = Path.Combine(fileLocation.DirectoryPath, MetadataManager.BuildFileName(_saveFileMetadata.FileName));
                }
            }
            // The PNG export replaces the normal save; only one of the two runs for a given save.
            if (SaveAsPngFile)
            {
                MenuCommands.SaveAsPng.Execute(_saveFileMetadata, _saveFileControl);
            }
            else
            {
                MenuCommands.SaveAs.Execute(_saveFileMetadata, _saveFileControl);
            }

            // Cleared after either save, so the next save falls back to the selected location.
            BrowsedFileLocationControl.DirectoryPath = null;

            if (_analyticsService != null
                && _saveFileMetadata.FilePath != null
                && !string.IsNullOrWhiteSpace(_saveFileMetadata.FilePath))
            {
                // Builds a space-separated list of filled fields, for example "Site Author " when
                // only site and author are set; it stays null when none are filled, and then no
                // event is sent.
                string usedMetadata = null;
                if (!string.IsNullOrWhiteSpace(_saveFileMetadata.Site))
                    usedMetadata += "Site ";
                if (!string.IsNullOrWhiteSpace(_saveFileMetadata.Area))
                    usedMetadata += "Area ";
                if (!string.IsNullOrWhiteSpace(_saveFileMetadata.Equipment))
                    usedMetadata += "Equipment ";
                if (!string.IsNullOrWhiteSpace(_saveFileMetadata.Author))
                    usedMetadata += "Author ";
                if (!string.IsNullOrWhiteSpace(_saveFileMetadata.Keywords))
                    usedMetadata += "Keywords";

                if (!string.IsNullOrWhiteSpace(usedMetadata))
                {
                    _analyticsService.TrackEvent("Save As page. Metadata used event", string.Format("Used metadata: {0}", usedMetadata));
                }

                // Looks up the location entry whose folder equals the saved file's folder while
                // holding the manager's ResourceLock; Single needs exactly one such entry, which
                // is why browsed saves skip this step.
                if (!IsBrowseButtonSelected)
                {
                    lock (_fileMetadataManager.ResourceLock)
                    {
                        var dbFileLoc = _fileMetadataManager.FileLocationList.Single(x => x.DirectoryPath.IsPathEqual(Path.GetDirectoryName(_saveFileMetadata.FilePath))).DefaultDocumentsLocation;
                        if (!dbFileLoc)
                        {
                            _analyticsService.TrackEvent("Save As page. Not default location is used");
                        }
                        _analyticsService.TrackEvent("Save As page. Category included in file name", IncludeCategoryNameInFileName.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the working copy with a copy of the active tab's metadata and fills the form
        /// from it. Site, area and equipment are set in that order because the site setter clears
        /// the area and the area setter clears the equipment. Category falls back from the file's
        /// own trimmed category to the templates category for templates and to the manager's
        /// default for labels.
        /// </summary>
        private void PopulateFileMetadata()
        {
            _saveFileMetadata = new FileMetadata();
            MetadataManager.CopyFileMetadata(MetadataManager.ActiveTabFileMetadata, _saveFileMetadata);

            // A name from SetFileName survives unless it is blank or still the placeholder;
            // without a custom name the active file's name always wins.
            if (string.IsNullOrWhiteSpace(FileName)
                || FileName == DEFAULT_FILENAME
                || !_isCustomFilename)
            {
                FileName = _saveFileMetadata.FileName;
            }
            Author = _saveFileMetadata.Author;
            Keywords = _saveFileMetadata.Keywords;
            SelectedSiteName = _saveFileMetadata.Site;
            SelectedAreaName = _saveFileMetadata.Area;
            SelectedEquipmentName = _saveFileMetadata.Equipment;

            if (!string.IsNullOrWhiteSpace(_saveFileMetadata.Category))
            {
                SelectedCategory = _saveFileMetadata.Category.Trim();
            }
            else if (_saveFileMetadata.IsTemplateFile)
            {
                SelectedCategory = Resources.CategoryControl_MyTemplatesCategory;
            }
            else
            {
                SelectedCategory = MetadataManager.DefaultCategory;
            }

            IsTemplateFile = _saveFileMetadata.IsTemplateFile;
        }

        private void ExecuteUserControlLoadedCommand(object obj)
        {
        }

        /// <summary>
        /// Null or whitespace becomes an empty string; anything else is trimmed, so " Pump A "
        /// becomes "Pump A".
        /// </summary>
        private static string TrimString(string source)
        {
            return !string.IsNullOrWhiteSpace(source) ? source.Trim() : string.Empty;
        }

        #endregion

        /// <summary>
        /// Only affects cloud locations: saving is enabled when the cloud manager lists at least
        /// one write classification, and disabled when the list is null or empty. Local locations
        /// leave the button as it is.
        /// </summary>
        private void AllowSaveForWriteClassificationOnly()
        {
            if (!IsCloudFileLocation)
            {
                return;
            }

            IsSaveButtonEnabled = CloudMetadataManager.WriteClassificationsList != null && CloudMetadataManager.WriteClassificationsList.Any();
        }

        /// <summary>
        /// Raised by the pager when the selected page changes; loads that page for SelectedCategory
        /// with no search term, after clearing the current cloud list.
        /// </summary>
        private void SelectedPageChanged(object sender, EventArgs e)
        {
            if (!(sender is DataPaginationViewModel viewModel))
            {
                return;
            }
            CloudMetadataManager?.CloudMetadataList.ClearWithDispose();
            PopulateMetadataFromCloud(null, SelectedCategory, viewModel.SelectedPageNumber);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; with no subscribers nothing happens. Names
        /// are passed as literal strings, so they must match the property names exactly.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
