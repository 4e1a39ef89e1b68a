/*
 * Backs the file open screens. It keeps local recent files, cloud recent files, cloud
 * classification results and LM5/LM6 label files in observable collections, filters them by
 * extension and search text, and opens the chosen file. CurrentScreen is the shared switch that
 * decides which selection OpenFile, IsCurrentFileLocked, the lock methods and SearchForFiles work
 * on. Local searches either set filter predicates on the grid controls or copy matches into a list
 * and hand the rest to a background thread. Cloud searches and paging go to the labels service
 * through PopulateMetadataFromCloud and the pagination view model. One of the Initialize overloads
 * must run before the commands, the metadata manager or the user interaction service are used, and
 * IsCloud should be set before it for cloud recents to load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml;
using log4net;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Common.Components.FileManager;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;
using PrintEngine.Common.Extensions;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.Open
{
    public class OpenControlsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved once for the type through the service locator when the class is first
        /// initialised, and shared by every instance.
        /// </summary>
        static readonly ILog _logger = BWServiceLocator.Current.GetLogger<ILog>();

        /// <summary>
        /// Workstation file extension
        /// </summary>
        public const string VELMENIX_File_Type = ".VELMENIX";
        /// <summary>
        /// Workstation template file extension
        /// </summary>
        public const string VELMENIX_Template_Type = ".BWT";

        /// <summary>
        /// Assigned by Initialize or by MetadataManager. It supplies local recents, LM folder scans
        /// and the application-id checks, and holds the recent-file list that OpenFileMetadata
        /// appends to.
        /// </summary>
        protected FileMetadataManager _fileMetadataManager;
        /// <summary>
        /// May stay null. Most cloud methods return early when it is, but SelectedPageChanged and
        /// the Classification branch of SearchForFiles use it directly.
        /// </summary>
        protected CloudMetadataManager _cloudMetadataManager;
        protected IUserInteractionService _uiService;
        /// <summary>
        /// Backing fields for the lazy LabelClient, AccessClient and UserProfile properties. Each
        /// is fetched from the service locator on first use and kept; a null result is looked up
        /// again on the next access.
        /// </summary>
        IEnterpriseLabelsClient _labelClient;
        IEnterpriseUserAccessClient _accessClient;
        IUser _userProfile;
        protected IAnalyticsService _analyticsService;

        /// <summary>
        /// Machine-wide application data folder. The four LM path fields below are built from it at
        /// type initialisation, and LMFiles reads settings files beneath it.
        /// </summary>
        static string userProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        //Initialize filepath for LM5 and Lm6
        public static string LM5FilePath = userProgramDataPath + "\\Contoso\\LabelMark\\Label Files";
        /// <summary>
        /// These path fields are static and writable. LMFiles may replace them with folders named
        /// in the installed settings files, so a change made through one instance is seen by all
        /// instances and by every later path test.
        /// </summary>
        public static string LM6FilePath = userProgramDataPath + "\\Contoso\\LabelMark6\\Label Files";

        /// <summary>
        /// Template folders. LMFiles scans them like the label folders and also uses them to decide
        /// which metadata entries belong in its list.
        /// </summary>
        public static string LM5TemplatePath = userProgramDataPath + "\\Contoso\\LabelMark\\Template Files";
        public static string LM6TemplatePath = userProgramDataPath + "\\Contoso\\LabelMark6\\Template Files";
        /// <summary>
        /// CloudLabelsClient instance.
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

        private IEnterpriseUserAccessClient AccessClient
        {
            get
            {
                if (_accessClient == null)
                {
                    _accessClient = BWServiceLocator.Current.GetEnterpriseUserAccessClient();
                }

                return _accessClient;
            }
        }


        /// <summary>
        /// Null when the locator has no profile. OpenFile uses that null to choose the standard
        /// message rather than the enterprise one when the template editor is missing.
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



        private ObservableCollection<IFileMetadata> _recentFiles = new ObservableCollection<IFileMetadata>();
        /// <summary>
        /// Local recent files for the recent grid. The setter notifies only when a different
        /// instance is given, while UpdateRecentFiles refills the existing collection, so bindings
        /// keep the same object.
        /// </summary>
        public ObservableCollection<IFileMetadata> RecentFiles
        {
            get { return _recentFiles; }
            set
            {
                if (_recentFiles != value)
                {
                    _recentFiles = value;
                    NotifyPropertyChanged("RecentFiles");
                }
            }
        }

        private ObservableCollection<IFileMetadata> _cloudRecentFiles = new ObservableCollection<IFileMetadata>();
        /// <summary>
        /// Cloud recent files. PopulateRecentMetadataFromCloud and SearchForFiles swap in new
        /// instances, while UpdateRecentFiles and SearchForFileAsync change the contents of the
        /// current one.
        /// </summary>
        public ObservableCollection<IFileMetadata> CloudRecentFiles
        {
            get { return _cloudRecentFiles; }
            set
            {
                if (_cloudRecentFiles != value)
                {
                    _cloudRecentFiles = value;
                    NotifyPropertyChanged("CloudRecentFiles");
                }
            }
        }

        /// <summary>
        /// Constant that defines the number of maximum recent files to save.
        /// </summary>
        private const int MAX_NUM_OF_RECENT_FILES = 15;

        /// <summary>
        /// Defines the height of the generated thumbnail and the default height used on the package browser thumbnail holder.
        /// </summary>
        private const int THUMBNAIL_HEIGHT = 153;
        /// <summary>
        /// Defines the width of the generated thumbnail and the default width used on the package browser thumbnail holder.
        /// </summary>
        private const int THUMBNAIL_WIDTH = 159;

        /// <summary>
        /// The lock last stored by OnSelectedFileLockChanged; null means the selected cloud label
        /// counts as unlocked.
        /// </summary>
        private LabelLock _currentLabelLock = null;
        /// <summary>
        /// Holds the most recent background search thread so that a new search can stop it.
        /// </summary>
        private Thread _asyncLoadThread;
        private bool _isCloud;

        /// <summary>
        /// Switches the view model to cloud mode. Recents then come from the cloud manager, and
        /// extension matching builds a name from FileName and IsTemplateFile instead of using
        /// FilePath. Set it before Initialize so that cloud recents are loaded there. The setter
        /// notifies even when the value is unchanged.
        /// </summary>
        public bool IsCloud
        {
            get { return _isCloud; }
            set
            {
                _isCloud = value;
                NotifyPropertyChanged(nameof(IsCloud));
            }
        }

        private int _pageSize = 20;

        /// <summary>
        /// Number of labels asked of the service per page, and the divisor for the page count.
        /// Zero, negative or unchanged values are ignored, so this setter can never make the
        /// divisor in PopulateMetadataFromCloud zero.
        /// </summary>
        public int PageSize
        {
            get => _pageSize;
            set
            {
                if (value != _pageSize && value > 0)
                {
                    _pageSize = value;
                    NotifyPropertyChanged(nameof(PageSize));
                }
            }
        }


        private DataPaginationViewModel _paginationViewModel;


        /// <summary>
        /// Paging state for cloud classification results. The constructor wires its
        /// SelectedIndexChanged event to SelectedPageChanged, and replacing the instance through
        /// this setter does not move that subscription.
        /// </summary>
        public DataPaginationViewModel PaginationViewModel
        {
            get { return _paginationViewModel; }
            set { _paginationViewModel = value; }
        }

        /// <summary>
        /// Grid control that receives filter predicates from SetCategoriesAndRecentFilter; it is
        /// assigned from outside after construction.
        /// </summary>
        public OpenRecentFiles RecentFilesControl { get; set; }

        public OpenCloudRecentFiles CloudRecentFilesControl { get; internal set; }

        public CategoriesControl CategoriesControl { get; internal set; }

        /// <summary>
        /// Null until one of the Initialize overloads creates it. It runs the parameterless
        /// OpenFile, which opens with isLastFileAdded set to true.
        /// </summary>
        public Prism.Commands.DelegateCommand OpenFileCommand { get; private set; }

        private Prism.Commands.DelegateCommand _searchForFilesCommand;
        /// <summary>
        /// Created by Initialize and bound to SearchForFiles. The protected setter notifies only
        /// when a new instance is given.
        /// </summary>
        public Prism.Commands.DelegateCommand SearchForFilesCommand
        {
            get { return _searchForFilesCommand; }
            protected set
            {
                if (_searchForFilesCommand != value)
                {
                    _searchForFilesCommand = value;
                    NotifyPropertyChanged("SearchForFilesCommand");
                }
            }
        }

        /// <summary>
        /// Sets the default extension filter to the workstation file type before anything filters.
        /// The SetCategoriesAndRecentFilter call here has no effect, because CategoriesControl is
        /// still null. Filters reach the controls only after the controls are assigned and the
        /// method is called again, as SearchForFiles does.
        /// </summary>
        public OpenControlsViewModel()
        {
            FileTypesFilters = new ObservableCollection<string>();

            _labelMarkFiles = new ObservableCollection<FileMetadata>();
            _paginationViewModel = new DataPaginationViewModel();
            SelectedFileTypeExtension = VELMENIX_File_Type;
            SetCategoriesAndRecentFilter(MatchesFileExtension, MatchesFileExtensionIncludingLMFiles);
            _paginationViewModel.SetPageNumbers(5);
            // Each page change in the pagination view model reloads the cloud results for that
            // page through SelectedPageChanged.
            _paginationViewModel.SelectedIndexChanged += SelectedPageChanged;
        }
        /// <summary>
        /// Initialize view model.
        /// </summary>
        /// <param name="sharedPartsComponentPath">Parts drive path on the current machine.</param>
        /// <param name="defaultLocation">Default location to browse.</param>
        /// <param name="metadataManager">Application file metadata manager.</param>
        public void Initialize(string sharedPartsComponentPath, string defaultLocation, FileMetadataManager metadataManager, IAnalyticsService analyticsService = null)
        {

            // This overload loads local recents straight from the metadata manager and fetches the
            // parts database. It never touches the cloud manager.
            UpdateDefaultLocation(defaultLocation);

            _fileMetadataManager = metadataManager;
            _analyticsService = analyticsService ?? BWServiceLocator.Current.GetAnalyticsService();

            OpenFileCommand = new Prism.Commands.DelegateCommand(OpenFile);
            SearchForFilesCommand = new Prism.Commands.DelegateCommand(SearchForFiles);
            // Copies the manager's recent list into a new collection, so later changes to the
            // manager's list are not seen until UpdateRecentFiles runs.
            RecentFiles = new ObservableCollection<IFileMetadata>(_fileMetadataManager.RecentFilesManager.RecentFilesMetadata);
            CloudRecentFiles = new ObservableCollection<IFileMetadata>();
            PartsDb = BWServiceLocator.Current.GetPartsDatabase();
            _uiService = BWServiceLocator.Current.GetUserInteractionService();
        }
        /// <summary>
        /// Initialize view model.
        /// </summary>
        /// <param name="defaultLocation">Default location to browse.</param>
        /// <param name="metadataManager">Application file metadata manager.</param>
        /// <param name="partsDb">Parts database</param>
        public void Initialize(string defaultLocation, FileMetadataManager metadataManager, PartsDatabase partsDb, IAnalyticsService analyticsService = null, CloudMetadataManager cloudMetadataManager = null)
        {

            // This overload also takes the cloud manager and refreshes whichever recent list
            // IsCloud selects. In cloud mode it reloads cloud recents from the labels service,
            // which does nothing unless the cloud manager is non-null.
            UpdateDefaultLocation(defaultLocation);
            _fileMetadataManager = metadataManager;
            _analyticsService = analyticsService ?? BWServiceLocator.Current.GetAnalyticsService();
            _cloudMetadataManager = cloudMetadataManager;
            OpenFileCommand = new Prism.Commands.DelegateCommand(OpenFile);
            SearchForFilesCommand = new Prism.Commands.DelegateCommand(SearchForFiles);
            UpdateRecentFiles();

            if (IsCloud)
            {
                PopulateRecentMetadataFromCloud();
            }
            _uiService = BWServiceLocator.Current.GetUserInteractionService();
        }


        /// <summary>
        /// This method is used to make sure the file types shown on the file grid is supported by the running application.
        /// It basically allows or disallows showing of a file.
        /// </summary>
        /// <param name="currentItem">Currently iterated item in the collection.</param>
        /// <returns>True if the Metadata is an accepted file type for the application.</returns>
        public virtual bool MatchesFileExtension(object currentItem)
        {
            // Object-typed wrapper so that the method can serve as a Predicate<object> for grid
            // filters. Any item that is not IFileMetadata, including null, is rejected.
            if (!(currentItem is IFileMetadata item))
            {
                return false;
            }

            return MatchesFileExtension(item);
        }
        /// <summary>
        /// This method is used to make sure the file types including LM5/L6 (if not supported by the current application) shown on the file grid is supported by the running application.
        /// It basically allows or disallows showing of a file.
        /// </summary>
        /// <param name="currentItem">Currently iterated item in the collection.</param>
        /// <returns>True if the Metadata is an accepted file type for the application.</returns>
        public bool MatchesFileExtensionIncludingLMFiles(object currentItem)
        {
            // Same wrapper for the recent grid's filter, which also admits LM5/LM6 files through
            // MatchesFileExtensionIncludeLMExtensions.
            if (!(currentItem is IFileMetadata item))
            {
                return false;
            }

            return MatchesFileExtensionIncludeLMExtensions(item);
        }


        /// <summary>
        /// This method is used to populate the usability of the recent files grid.
        /// </summary>
        public void UpdateRecentFiles()
        {
            // Only one list is refreshed: the cloud recents when IsCloud is set and a cloud
            // manager exists, otherwise the local recents. Both are refreshed by clearing and
            // refilling the existing collection. With no manager at all nothing changes.
            if (IsCloud && _cloudMetadataManager != null)
            {
                CloudRecentFiles.Clear();
                CloudRecentFiles.AddRange(_cloudMetadataManager.RecentFilesManager.RecentFilesMetadata);
            }
            else if (_fileMetadataManager != null)
            {
                RecentFiles.Clear();
                RecentFiles.AddRange(_fileMetadataManager.RecentFilesManager.RecentFilesMetadata);
            }

        }

        /// <summary>
        /// This method is used to populate the usability of the default location.
        /// </summary>
        public void UpdateDefaultLocation(string defaultLocation)
        {
            // Writes the static field behind DefaultLocation, so the value is shared by every
            // instance. Null is allowed and reads back as an empty string.
            _defaultFileLocation = defaultLocation;
        }

        /// <summary>
        /// This method is used to populate the usability of the categories grid.
        /// </summary>
        public void SetCategoriesAndRecentFilter(Predicate<object> predicate, Predicate<object> recentsPredicate = null)
        {
            // Nothing is applied until CategoriesControl is set; from then on RecentFilesControl
            // and CloudRecentFilesControl must be set as well. The recent grid gets
            // recentsPredicate when one is given, otherwise the main predicate. The cloud recent
            // grid always gets the main predicate. Passing null, as the Classification search
            // does, sets all three filters to null.
            if (CategoriesControl != null)
            {
                CategoriesControl.Filter = predicate;
                if (recentsPredicate != null)
                {
                    RecentFilesControl.Filter = recentsPredicate;
                }
                else
                {
                    RecentFilesControl.Filter = predicate;
                }

                CloudRecentFilesControl.Filter = predicate;
            }
        }

        /// <summary>
        /// Filters searchList in place by keyword and extension and returns the number of matches
        /// found synchronously. The list is copied, cleared and refilled with at most 20 matches.
        /// If the cap is reached before the copy ends, a background thread continues from the next
        /// index. Example: with 50 items and the 20th match at index 34, i ends at 35, so 20 is
        /// returned and the thread scans indexes 35 to 49. If the 20th match were at index 49, no
        /// thread would start.
        /// </summary>
        public int SearchForFileAsync(string keyword, ObservableCollection<IFileMetadata> searchList, System.Windows.Threading.Dispatcher dispatcher)
        {
            // A search still running in the background would keep appending to a list that this
            // call is about to clear, so it is aborted first.
            if (_asyncLoadThread != null && _asyncLoadThread.IsAlive)
            {
                _asyncLoadThread.Abort();
            }

            // The copy feeds both the foreground scan and the background pass, and searchList
            // itself becomes the result list. Each item is cast to FileMetadata, so the list must
            // hold FileMetadata instances.
            var copyList = new ObservableCollection<IFileMetadata>(searchList);
            searchList.Clear();

            // An empty keyword skips the scan and leaves the list empty, so 0 is returned.
            if (keyword != string.Empty)
            {
                // i counts items examined, not matches, so after a break it is the index of the
                // first item not yet examined.
                int i = 0;
                for (int index = 0; index < copyList.Count; index++)
                {
                    //check file containing the search keyword
                    i++;
                    if (IsProcedureContainsSubstring((FileMetadata)copyList[index], keyword, StringComparison.InvariantCultureIgnoreCase) && MatchesFileExtension((FileMetadata)copyList[index]))
                    {
                        searchList.Add(copyList[index]);
                        //load file in recent grid only 20 files 
                        if (searchList.Count == 20)
                        {
                            break;
                        }
                    }

                }
                // Both resource strings receive the keyword and the count. The singular text is
                // used only for exactly one match, so zero matches use the plural text.
                if (searchList.Count == 1)
                {
                    SearchResultText = string.Format(Resources.OpenFileSearchResultSingularText, keyword, searchList.Count);
                }
                else
                {
                    SearchResultText = string.Format(Resources.OpenFileSearchResultText, keyword, searchList.Count);
                }
                // When the scan already covered every item of the copied list, there is nothing
                // left for a background pass.
                if (i >= copyList.Count)
                {
                    return searchList.Count;
                }
                // The thread is a background thread so a pending load never keeps the application
                // from exiting. It resumes at index i of the copied list and appends further
                // matches to the same list.
                _asyncLoadThread = new Thread(LoadThumbnailItems) { IsBackground = true };
                _asyncLoadThread.Start(new { Filter = keyword, StartIndex = i, Dispatcher = dispatcher, SearchList = searchList, SourceList = copyList });

            }
            return searchList.Count;
        }

        /// <summary>
        /// Sends the selection of the cloud screens to the OpenInPrintPartner command, wrapped in
        /// an object array. Any other screen throws NotSupportedException, and with no selection
        /// nothing runs.
        /// </summary>
        internal void OpenFileInPrintPartner()
        {
            FileMetadata fileToOpen;
            switch (CurrentScreen)
            {
                case "Classification":
                    fileToOpen = SelectedClassificationFile;
                    break;
                case "CloudRecent":
                    fileToOpen = SelectedRecentFile;
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (fileToOpen != null)
            {
                object[] commParams = { fileToOpen };
                MenuCommands.OpenInPrintPartner.Execute(commParams, null);
            }
        }

        /// <summary>
        /// Target of OpenFileCommand.
        /// </summary>
        public void OpenFile()
        {
            OpenFile(true);
        }

        /// <summary>
        /// Calls the full overload without a forced exception. NotSupportedException is passed up,
        /// and any other exception is logged at debug level and rethrown.
        /// </summary>
        public virtual void OpenFile(bool isLastFileAdded)
        {
            try
            {
                OpenFile(isLastFileAdded, null);
            }
            catch (NotSupportedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
                throw;
            }
        }

        /// <summary>
        /// Resolves the file to open from CurrentScreen and hands it to OpenFileMetadata. A null
        /// result, for example after the user declines a warning, opens nothing. Failures are
        /// turned into messages by the catches below rather than thrown. A non-null shouldThrow is
        /// thrown at once, so callers can route a NotSupportedException subtype through the same
        /// messages.
        /// </summary>
        public void OpenFile(bool isLastFileAdded, NotSupportedException shouldThrow = null)
        {
            FileMetadata selectedFile = null;
            // Name shown in the corrupt-file message. It stays empty when the failure happens
            // before a screen case assigns it.
            string fileNameForError = string.Empty;

            try
            {
                if (shouldThrow != null)
                {
                    throw shouldThrow;
                }

                // Category, Recent and Classification use the grid selection, and CloudRecent uses
                // SelectedRecentFile. Browse reads the header of the file at BrowsePath, Labelmark
                // does so only when no LM file is selected, and Import builds metadata from the
                // path alone. An unknown screen throws NotSupportedException, which the catch
                // below shows with no message text.
                switch (CurrentScreen)
                {
                    case "Category":
                        selectedFile = SelectedCategoryFile;
                        break;
                    case "Recent":
                        selectedFile = SelectedRecentFile;

                        fileNameForError = selectedFile.FileName;

                        // In a universal application, a file saved by another application needs
                        // the user's consent, unless it is an LM5/LM6 file. With no application id
                        // the unknown-id warning is shown; for an application other than the two
                        // custom ones the warning names it. A false or null answer clears the
                        // selection.
                        if (_fileMetadataManager.AppIsUniversal() &&
                            _fileMetadataManager.ApplicationId != selectedFile.Application &&
                            !IsExtensionLabelmark(Path.GetExtension(selectedFile.FilePath)))
                        {
                            if (string.IsNullOrEmpty(selectedFile.Application))
                            {
                                if (!_uiService.ShowWarningWithResult(Resources.OpenFile_BrowseOpenInCustomUnknownId).GetValueOrDefault())
                                {
                                    selectedFile = null;
                                }
                            }
                            else if (selectedFile.Application != ApplicationConstants.CUSTOM_PRO_APP_NAME &&
                                     selectedFile.Application != ApplicationConstants.CUSTOM_LITE_APP_NAME)
                            {
                                if (!_uiService.ShowWarningWithResult(string.Format(Resources.OpenFile_BrowseOpenInCustomKnownId, selectedFile.Application)).GetValueOrDefault())
                                {
                                    selectedFile = null;
                                }
                            }
                        }

                        break;
                    case "Browse":
                        fileNameForError = BrowsePath;
                        selectedFile = OpenFileFromFilePath(true, BrowsePath);
                        break;
                    case "Import":
                        // Import never reads the file here, so header fields such as Author stay
                        // empty and no application check is made.
                        selectedFile = new FileMetadata { FilePath = BrowsePath, FileName = Path.GetFileNameWithoutExtension(BrowsePath) };
                        fileNameForError = selectedFile.FileName;
                        break;
                    case "Labelmark":
                        // A file picked from the LM grid opens as it is. Otherwise the file at
                        // BrowsePath is read, must pass the same application check as
                        // OpenFileFromFilePath, and then goes through the universal-application
                        // consent.
                        if (SelectedLMFile != null)
                        {
                            selectedFile = SelectedLMFile;
                            fileNameForError = selectedFile.FileName;
                        }
                        else
                        {
                            using (FileStream stream = new FileStream(BrowsePath, FileMode.Open, FileAccess.Read))
                            {
                                fileNameForError = BrowsePath;
                                selectedFile = GetMetadata(stream);
                                // Path and name come from BrowsePath after the read, replacing any
                                // Name taken from the header.
                                selectedFile.FilePath = BrowsePath;
                                selectedFile.FileName = Path.GetFileNameWithoutExtension(BrowsePath);
                            }

                            // A null ApplicationId, or a file the current application cannot open,
                            // shows an error and clears the selection; break skips the consent
                            // prompts.
                            if (_fileMetadataManager.ApplicationId == null ||
                                !_fileMetadataManager.CanOpenFileInCurrentApplication(selectedFile))
                            {
                                _uiService.ShowError(string.Format(Resources.OpenFile_BrowseAppError, selectedFile.FileName));
                                selectedFile = null;
                                break;
                            }

                            if (_fileMetadataManager.AppIsUniversal() &&
                                _fileMetadataManager.ApplicationId != selectedFile.Application &&
                                !IsExtensionLabelmark(Path.GetExtension(selectedFile.FilePath)))
                            {
                                if (string.IsNullOrEmpty(selectedFile.Application))
                                {
                                    if (!_uiService.ShowWarningWithResult(Resources.OpenFile_BrowseOpenInCustomUnknownId).GetValueOrDefault())
                                    {
                                        selectedFile = null;
                                    }
                                }
                                else if (selectedFile.Application != ApplicationConstants.CUSTOM_PRO_APP_NAME &&
                                         selectedFile.Application != ApplicationConstants.CUSTOM_LITE_APP_NAME)
                                {
                                    if (!_uiService.ShowWarningWithResult(string.Format(Resources.OpenFile_BrowseOpenInCustomKnownId, selectedFile.Application)).GetValueOrDefault())
                                    {
                                        selectedFile = null;
                                    }
                                }
                            }

                        }

                        break;
                    case "Classification":
                        selectedFile = SelectedClassificationFile;
                        break;
                    case "CloudRecent":
                        selectedFile = SelectedRecentFile;
                        break;
                    default:
                        throw new NotSupportedException();
                }

                OpenFileMetadata(selectedFile, isLastFileAdded);
            }
            catch (TemplateEditorNotInstalledException)
            {
                // A null profile selects the standard-edition message, and a present one selects
                // the enterprise message.
                if (UserProfile == null)
                {
                    _uiService.ShowError(Resources.OpenFileControl_ApplicationNotInstalledStandard_AppCenter, Resources.OpenFile_Error);
                }
                else
                {
                    _uiService.ShowError(Resources.OpenFileControl_ApplicationNotInstalledEnterprise, Resources.OpenFile_Error);
                }
            }
            catch (FileNotFoundException ex)
            {
                // FileNotFoundException and EndOfStreamException derive from IOException, so their
                // catches must stay ahead of the IOException catch for these messages to appear.
                // This message always names BrowsePath, whatever screen was active.
                string message = string.Format(Resources.ErrOpenLabelFile, BrowsePath);
                message += "\n" + ex.Message;
                _uiService.ShowError(message, Resources.OpenFile_Error);
            }
            catch (EndOfStreamException ex)
            {
                // A stream that ends early is reported as a corrupt file and logged only as a
                // warning.
                string errItemName = fileNameForError + " " + Resources.ErrFileIsCorrupt;
                _logger.Warn(ex.Message);
                _uiService.ShowError(errItemName, Resources.ErrFileIsCorruptTitle);
            }
            catch (IOException ex)
            {
                // Other I/O errors are reported as a locked file. When no file was selected, the
                // null path concatenates as empty and the message starts with a space.
                string errItemName = (selectedFile?.FilePath) + " " + Resources.ErrFileIsLocked;
                _logger.Warn(ex.Message);
                _uiService.ShowError(errItemName, Resources.ErrFileInUseTitle);
            }
            catch (NotSupportedException ex)
            {
                // Graphics-mode and line-mode errors get their own install messages, and a cancel
                // exception returns silently. Any other NotSupportedException, such as the
                // unknown-screen case, is shown with a null message under the not-supported title.
                string errorMessage = null;
                if (ex is GraphicsModeNotSupportedException)
                {
                    errorMessage = string.Format(Resources.OpenFile_TextLabelsInstallCustom, Resources.OpenFile_ApplicationRequired);
                }
                else if (ex is LineModeNotSupportedException)
                {
                    errorMessage = string.Format(Resources.OpenFile_CustomInstallTextLabels, Resources.OpenFile_ApplicationRequired);
                }
                else if (ex is CancelActionNotSupportedException)
                {
                    return;
                }
                _uiService.ShowError(errorMessage, Resources.ErrFileNotSupported);
            }
            catch (Exception ex)
            {
                // Anything else is logged at error level and shown as a corrupt file.
                string errItemName = fileNameForError + " " + Resources.ErrFileIsCorrupt;
                _logger.Error(errItemName, ex);
                _uiService.ShowError(errItemName, Resources.ErrFileIsCorruptTitle);
            }
        }

        /// <summary>
        /// This method is used to populate the usability of the labelmark files grid.
        /// </summary>

        private readonly ObservableCollection<FileMetadata> _labelMarkFiles;
        /// <summary>
        /// Lazily built list of LM5/LM6 label and template files. While the metadata manager is
        /// missing or still initialising, the cached collection is returned untouched. The first
        /// read with an empty collection resolves the four folders and asks the manager to scan
        /// those that exist. Every read then adds manager entries under those folders, skipping any
        /// FilePath already listed, so later reads pick up new entries without rescanning.
        /// </summary>
        public ObservableCollection<FileMetadata> LMFiles
        {
            get
            {

                if (_fileMetadataManager == null || _fileMetadataManager.IsInitializing)
                {
                    return _labelMarkFiles;
                }
                if (!_labelMarkFiles.Any())
                {

                    XmlDocument doc = new XmlDocument();
                    string keya = "";
                    // The default LM6 folder is missing, so the paths come from the LM6 settings
                    // file. In that file each child node's first attribute names the setting and
                    // its inner text holds the path. Any exception, for example from a missing
                    // file or a node without attributes, stops the reading and only writes a
                    // console line; paths already read are kept.
                    if (!Directory.Exists(LM6FilePath))
                    {
                        try
                        {
                            doc.Load(userProgramDataPath + "\\Contoso\\LabelMark6\\Settings\\LabelMark.SettingsModule.CommonApplicationSettings.xml");

                            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                            {
                                keya = node.Attributes.Item(0).Value;
                                if (keya == "LabelFilesPath")
                                {
                                    LM6FilePath = node.InnerText;
                                }
                                else if (keya == "TemplatesPath")
                                {
                                    LM6TemplatePath = node.InnerText;
                                }

                            }
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Labelmark6 installation not found");
                        }
                    }
                    // Same fallback for LM5, whose settings file stores the paths as elements
                    // named LABEL_FILES_PATH and TEMPLATE_FILES_PATH.
                    if (!Directory.Exists(LM5FilePath))
                    {
                        try
                        {
                            doc = new XmlDocument();
                            doc.Load(userProgramDataPath + "\\Contoso\\LabelMark\\Settings\\LabelMarkAllUsersSettings.xml");
                            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                            {
                                if (node.Name == "LABEL_FILES_PATH")
                                {
                                    LM5FilePath = node.InnerText;
                                }
                                else if (node.Name == "TEMPLATE_FILES_PATH")
                                {
                                    LM5TemplatePath = node.InnerText;
                                }
                            }

                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Labelmark5 installation not found");
                        }
                    }
                    // Each folder that exists after this resolution is scanned into the manager's
                    // metadata, and folders still missing are skipped.
                    if (Directory.Exists(LM5FilePath))
                    {
                        _fileMetadataManager.PopulateMetadataFromFolder(LM5FilePath);

                    }
                    if (Directory.Exists(LM6FilePath))
                    {
                        _fileMetadataManager.PopulateMetadataFromFolder(LM6FilePath);
                    }
                    if (Directory.Exists(LM5TemplatePath))
                    {
                        _fileMetadataManager.PopulateMetadataFromFolder(LM5TemplatePath);

                    }
                    if (Directory.Exists(LM6TemplatePath))
                    {
                        _fileMetadataManager.PopulateMetadataFromFolder(LM6TemplatePath);

                    }


                }
                // Matching is a case-sensitive substring test on FilePath, so an entry is kept
                // when any of the four folders appears anywhere in its path, including entries in
                // subfolders of them.
                foreach (var entry in _fileMetadataManager.AllMetadataList.OfType<FileMetadata>())
                {
                    if (entry.FilePath.Contains(LM6FilePath) || entry.FilePath.Contains(LM5FilePath) || entry.FilePath.Contains(LM6TemplatePath) || entry.FilePath.Contains(LM5TemplatePath))
                    {
                        if (!_labelMarkFiles.Any(item => item.FilePath == entry.FilePath))
                            _labelMarkFiles.Add(entry);
                    }

                }

                return _labelMarkFiles;

            }
        }

        private ObservableCollection<IFileMetadata> _categoryFiles;
        /// <summary>
        /// The setter notifies only when a new instance is given.
        /// </summary>
        public ObservableCollection<IFileMetadata> CategoryFiles
        {
            get { return _categoryFiles; }
            set
            {
                if (_categoryFiles != value)
                {
                    _categoryFiles = value;
                    NotifyPropertyChanged("CategoryFiles");
                }
            }
        }

        private ObservableCollection<IFileMetadata> _classificationFiles;
        /// <summary>
        /// Rebuilt from the cloud manager's list after each classification search or file-type
        /// change. It notifies only when a new instance is given.
        /// </summary>
        public ObservableCollection<IFileMetadata> ClassificationFiles
        {
            get { return _classificationFiles; }
            set
            {
                if (_classificationFiles != value)
                {
                    _classificationFiles = value;
                    NotifyPropertyChanged("ClassificationFiles");
                }
            }
        }

        private FileMetadata _selectedCategoryFile;
        /// <summary>
        /// Notifies on every assignment, even of the same value.
        /// </summary>
        public FileMetadata SelectedCategoryFile
        {
            get { return _selectedCategoryFile; }
            set
            {
                _selectedCategoryFile = value;
                NotifyPropertyChanged("SelectedCategoryFile");
            }
        }

        private FileMetadata _selectedRecentFile;
        /// <summary>
        /// Also notifies IsCurrentFileLocked, whose getter recomputes LockMessage, because this
        /// selection is the one checked for a lock on the CloudRecent screen.
        /// </summary>
        public FileMetadata SelectedRecentFile
        {
            get { return _selectedRecentFile; }
            set
            {
                _selectedRecentFile = value;
                NotifyPropertyChanged(nameof(SelectedRecentFile));
                NotifyPropertyChanged(nameof(IsCurrentFileLocked));
            }
        }

        private FileMetadata _selectedLMFile;
        public FileMetadata SelectedLMFile
        {
            get { return _selectedLMFile; }
            set
            {
                _selectedLMFile = value;
                NotifyPropertyChanged("SelectedLMFile");
            }
        }

        /// <summary>
        /// True only on the Classification or CloudRecent screen, when the selection is
        /// CloudFileMetadata and a lock is stored. Reading it also sets or clears LockMessage, so
        /// each notification for it refreshes the message. It uses the lock stored by
        /// OnSelectedFileLockChanged and does not query the service.
        /// </summary>
        public bool IsCurrentFileLocked
        {
            get
            {
                FileMetadata selectedFile = null;
                switch (CurrentScreen)
                {
                    case "Classification":
                        selectedFile = SelectedClassificationFile;
                        break;
                    case "CloudRecent":
                        selectedFile = SelectedRecentFile;
                        break;
                    default:
                        break;
                }
                if (selectedFile != null && selectedFile is CloudFileMetadata)
                {
                    if ((_currentLabelLock != null))
                    {
                        SetLockMessage(_currentLabelLock);
                    }
                    else
                    {
                        ResetLockMessage();
                    }
                    return (_currentLabelLock != null);
                }

                return false;

            }
        }


        private string _lockMessage;
        public string LockMessage
        {
            get => _lockMessage;
            set
            {
                _lockMessage = value;
                NotifyPropertyChanged(nameof(LockMessage));
            }
        }

        /// <summary>
        /// Formats the lock owner into the message only when LockedBy passes IsValid; otherwise
        /// LockMessage keeps its previous value.
        /// </summary>
        private void SetLockMessage(LabelLock labelLock)
        {
            if (labelLock == null)
            {
                return;
            }

            if (labelLock.LockedBy.IsValid())
            {
                LockMessage = string.Format(Properties.Resources.OpenControl_LockMessage, labelLock.LockedBy);
            }

        }

        private void ResetLockMessage()
        {
            LockMessage = string.Empty;
        }

        /// <summary>
        /// Name of the screen currently shown. Changing it clears the search text.
        /// </summary>
        private string _currentScreen;
        /// <summary>
        /// The notification is raised inside OnCurrentScreenChanged, so an override that skips the
        /// base call also drops the CurrentScreen notification. Screen names compared across the
        /// class are Category, Recent, Browse, Import, Labelmark, Classification and CloudRecent.
        /// </summary>
        public string CurrentScreen
        {
            get { return _currentScreen; }
            set
            {
                var previousCurrentScreen = _currentScreen;
                _currentScreen = value;
                if (_currentScreen != previousCurrentScreen)
                {
                    SearchText = string.Empty;
                    OnCurrentScreenChanged();
                }

            }
        }


        /// <summary>
        /// Get how many files are contained in the current search like "18 results for x". 
        /// </summary>
        private string _searchResultText;
        /// <summary>
        /// Set by SearchForFileAsync from the resource strings, and notifies on every assignment.
        /// </summary>
        public string SearchResultText
        {
            get { return _searchResultText; }
            set
            {
                _searchResultText = value;
                NotifyPropertyChanged("SearchResultText");
            }
        }

        /// <summary>
        /// Field that stores the input on the search text box.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// Used as the search term by SearchForFiles, the cloud searches and page changes. It
        /// notifies only on a real change.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    NotifyPropertyChanged("SearchText");
                }
            }
        }

        /// <summary>
        /// Path chosen in the file browser. The Browse, Import and Labelmark cases of OpenFile read
        /// it, and the file-not-found message always shows it.
        /// </summary>
        public string BrowsePath { get; set; }

        private PartsDatabase _partsDb;

        /// <summary>
        /// Fetched again from the service locator whenever the cached database is null or reports
        /// IsExpired, so an expired instance is replaced on the next read.
        /// </summary>
        public PartsDatabase PartsDb
        {
            get
            {
                if (_partsDb == null || _partsDb.IsExpired)
                {
                    _partsDb = BWServiceLocator.Current.GetPartsDatabase();
                }

                return _partsDb;
            }
            private set => _partsDb = value;
        }

        /// <summary>
        /// Writes the same field that Initialize assigns, so both routes share one manager.
        /// </summary>
        public FileMetadataManager MetadataManager { get => _fileMetadataManager; set { _fileMetadataManager = value; } }

        public CloudMetadataManager CloudMetadataManager { get => _cloudMetadataManager; set { _cloudMetadataManager = value; } }

        /// <summary>
        /// Classification chosen in the categories control. It is passed to
        /// PopulateMetadataFromCloud as the filter for cloud searches, file-type changes and page
        /// changes.
        /// </summary>
        internal string SelectedCategoryOrClassification { get; set; }

        private FileMetadata _selectedClassificationFile;
        /// <summary>
        /// Also notifies IsCurrentFileLocked, because this selection is the one checked for a lock
        /// on the Classification screen.
        /// </summary>
        public FileMetadata SelectedClassificationFile
        {
            get { return _selectedClassificationFile; }
            set
            {
                _selectedClassificationFile = value;
                NotifyPropertyChanged(nameof(SelectedClassificationFile));
                NotifyPropertyChanged(nameof(IsCurrentFileLocked));
            }
        }

        /// <summary>
        /// Static, so the default location is shared by every instance; a null field reads back as
        /// an empty string.
        /// </summary>
        private static string _defaultFileLocation;
        public static string DefaultLocation
        {
            get
            {
                if (_defaultFileLocation == null)
                {
                    return string.Empty;
                }

                return _defaultFileLocation;
            }
        }


        public virtual bool CanFilterFileTypes { get; set; }

        /// <summary>
        /// Get a userfriendly list of file extensions like ("VELMENIX", "LM5", "LMC"...)
        /// </summary>
        public ICollection<string> FileTypesFilters { get; set; }

        /// <summary>
        /// Get the short text for the selected file ext filter like "All Supported"
        /// </summary>
        public string FileTypeTextIndication { get; set; }

        /// <summary>
        /// Extension used by the file-type filters and sent to the labels service. It starts as the
        /// workstation file extension, and when empty every local file passes the extension test.
        /// Setting SelectedFileType does not change it here.
        /// </summary>
        protected string SelectedFileTypeExtension { get; set; }


        private string _selectedFileType;

        /// <summary>
        /// Text selected on the file types combobox. (translated to a Custom user friendly names)
        /// </summary>
        public string SelectedFileType
        {
            get { return _selectedFileType; }
            set
            {
                _selectedFileType = value;
                OnSelectedFileTypeChanged();
            }
        }

        /// <summary>
        /// Clears the search. On the Classification screen with a cloud manager, it also asks the
        /// service again for page 1 and rebuilds ClassificationFiles from the refreshed list.
        /// Overrides must call this method to keep the SelectedFileType notification.
        /// </summary>
        protected virtual void OnSelectedFileTypeChanged()
        {
            NotifyPropertyChanged(nameof(SelectedFileType));
            SearchText = string.Empty;
            if (CurrentScreen == "Classification" && CloudMetadataManager != null)
            {
                PopulateMetadataFromCloud(SearchText, SelectedCategoryOrClassification);
                ClassificationFiles = new ObservableCollection<IFileMetadata>(CloudMetadataManager.CloudMetadataList);
            }
        }

        protected virtual void OnCurrentScreenChanged()
        {
            NotifyPropertyChanged(nameof(CurrentScreen));
        }



        private Visibility _searchBarVisibility;
        public Visibility SearchBarVisibility
        {
            get { return _searchBarVisibility; }
            set
            {
                if (_searchBarVisibility != value)
                {
                    _searchBarVisibility = value;
                    NotifyPropertyChanged("SearchBarVisibility");
                }
            }
        }


        private bool _isPrintPartnerInstalled;
        public bool IsPrintPartnerInstalled
        {
            get { return _isPrintPartnerInstalled; }
            set
            {
                _isPrintPartnerInstalled = value;
                NotifyPropertyChanged("IsPrintPartnerInstalled");
            }
        }

        /// <summary>
        /// Stores the given lock first. When a cloud file with a valid LabelId is known and
        /// labelLockChecked is false, the lock is then replaced by the one returned by the labels
        /// service. With no fileMetadata, the selection of the Classification or CloudRecent screen
        /// is used. A service failure is logged and the lock passed in is kept. The closing
        /// notification makes the view read IsCurrentFileLocked again, which refreshes LockMessage.
        /// </summary>
        public void OnSelectedFileLockChanged(LabelLock labelLock = null, bool labelLockChecked = false, FileMetadata fileMetadata = null)
        {

            _currentLabelLock = labelLock;

            if (fileMetadata == null)
            {
                if (CurrentScreen == "Classification")
                {
                    fileMetadata = SelectedClassificationFile;
                }
                else if (CurrentScreen == "CloudRecent")
                {
                    fileMetadata = SelectedRecentFile;
                }
            }

            if (fileMetadata != null
                && !labelLockChecked
                && fileMetadata is CloudFileMetadata
                && ((CloudFileMetadata)fileMetadata).LabelId.IsValid())
            {
                try
                {
                    _currentLabelLock = LabelClient.RetrieveLock(((CloudFileMetadata)fileMetadata).LabelId);
                }
                catch (Exception e)
                {
                    _logger.Error(e.ToString());
                }
            }

            NotifyPropertyChanged(nameof(IsCurrentFileLocked));
        }

        /// <summary>
        /// Fills the cloud list with one page of the user's labels from the labels service. Results
        /// are filtered by application id, SelectedFileTypeExtension, classification and search
        /// term, and sorted by full name. Without a cloud manager it returns at once. Page numbers
        /// start at 1, while the pagination control uses a zero-based index.
        /// </summary>
        public void PopulateMetadataFromCloud(string searchTerm = null, string selectedClassification = null, int page = 1)
        {
            if (CloudMetadataManager == null)
            {
                return;
            }
            // A classification is searched on its own only when it is neither blank nor the
            // all-classifications label, compared case-insensitively. Otherwise the search spans
            // every classification the user has.
            Func<string, bool> pageable = str =>
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    return false;
                }

                if (string.Equals(str, Resources.CategoriesControl_AllClassifications, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                return true;
            };

            // Leaves the pager with one page and the first index selected, without raising
            // SelectedIndexChanged, so no reload is triggered.
            Action resetPage = () =>
            {
                PaginationViewModel.SetPageNumbers(1);
                PaginationViewModel.SetSelectedIndexNoNotify(0);
            };

            // The previous page is cleared with ClearWithDispose before any early return, so every
            // early return leaves the list empty.
            CloudMetadataManager?.CloudMetadataList?.ClearWithDispose();

            var allClassifications = CloudMetadataManager.AllClassificationsList;
            // With no classifications assigned there is nothing to search, so the list stays empty
            // and the pager is reset.
            if (allClassifications == null || !allClassifications.Any())
            {
                resetPage();
                return;
            }

            // Stop for classifications that the user doesn't have access to
            if (!string.IsNullOrWhiteSpace(selectedClassification)
                && !string.Equals(selectedClassification, Resources.CategoriesControl_AllClassifications, StringComparison.InvariantCultureIgnoreCase)
                && !allClassifications.Contains(selectedClassification, StringComparer.InvariantCultureIgnoreCase))
            {
                _logger.Debug($"The selected classification: {selectedClassification}, doesn't exist in {UserProfile?.Email ?? string.Empty} user's assigned classifications.");

                // The list was already cleared above, so a classification outside the user's list
                // shows an empty single page.
                resetPage();
                return;
            }

            // The using block disposes the wait state when the search finishes or throws.
            using (WaitStateManager.StartWaitState())
            {
                SearchResult<LabelMetadata> labelResults = null;

                if (pageable(selectedClassification)) // Pageable path for selected classification
                {
                    // Both branches ask for the same page and page size; they differ only in the
                    // classifications sent, either the selected one or all of the user's.
                    labelResults = LabelClient.Search(_fileMetadataManager.ApplicationId, SelectedFileTypeExtension, new[] { selectedClassification }, searchTerm, null, "FullName asc", page, PageSize);
                }
                else // Paginated path for all user accessable classifications
                {
                    labelResults = LabelClient.Search(_fileMetadataManager.ApplicationId, SelectedFileTypeExtension, allClassifications, searchTerm, null, "FullName asc", page, PageSize);
                }

                // Paginate
                PaginationViewModel.SetPageNumbers((int)Math.Ceiling((decimal)labelResults.TotalCount / PageSize));
                // The page count is the total divided by PageSize, rounded up: 45 labels with a
                // PageSize of 20 give 2.25, so 3 pages, and page 2 selects index 1.
                // SetSelectedIndexNoNotify keeps this from firing SelectedPageChanged again.
                PaginationViewModel.SetSelectedIndexNoNotify(page - 1); // adjust index since grid uses "page" logic

                if (labelResults?.Result != null)
                {
                    // Service results are mapped to local metadata and appended to the cleared
                    // list, and then the manager's change method is called.
                    var localMetadata = labelResults.Result.MapToLocalMetadata();

                    _cloudMetadataManager.CloudMetadataList.AddRange(localMetadata);
                    _cloudMetadataManager.OnCloudMetadataListChanged();

                }
                // The selection may now point at a different label, so its lock is checked again.
                OnSelectedFileLockChanged();
            }
        }

        /// <summary>
        /// Handler for the pager's SelectedIndexChanged event. It reloads the chosen page with the
        /// current search text and classification, and ignores events from any other sender.
        /// </summary>
        private void SelectedPageChanged(object sender, EventArgs e)
        {
            if (!(sender is DataPaginationViewModel paginationViewModel))
            {
                return;
            }

            _cloudMetadataManager.CloudMetadataList.ClearWithDispose();
            PopulateMetadataFromCloud(SearchText, SelectedCategoryOrClassification, paginationViewModel.SelectedPageNumber);
        }
        private bool _isSelectedFileLocked;
        public bool IsSelectedFileLocked
        {
            // Notifies only when the value actually changes.
            get => _isSelectedFileLocked;
            set
            {
                if (value == _isSelectedFileLocked)
                {
                    return;
                }

                _isSelectedFileLocked = value;
                NotifyPropertyChanged(nameof(IsSelectedFileLocked));
            }
        }

        /// <summary>
        /// Rebuilds the cloud recent list from the ids stored by the cloud recent-files manager.
        /// With no ids, both the manager's metadata and CloudRecentFiles are cleared. Otherwise the
        /// labels are fetched by id, the stored id list is replaced by the returned ids in the
        /// returned order, and both collections are replaced with the mapped metadata before the
        /// lock is checked again.
        /// </summary>
        public void PopulateRecentMetadataFromCloud()
        {
            if (CloudMetadataManager == null)
            {
                return;
            }

            // A missing manager or list anywhere along this chain counts as no ids.
            var recentFilesIds = CloudMetadataManager.RecentFilesManager?.RecentFileList?.Files;

            if (recentFilesIds == null || !recentFilesIds.Any())
            {
                CloudMetadataManager.RecentFilesManager?.RecentFilesMetadata?.ClearWithDispose();
                CloudRecentFiles?.ClearWithDispose();
                return;
            }

            var labelResults = LabelClient.GetByIds(recentFilesIds)
                .ToList();

            CloudMetadataManager.RecentFilesManager.RecentFileList.Files = new List<string>(labelResults.Select(m => m.Id));

            var localMetadata = labelResults.MapToLocalMetadata();

            CloudMetadataManager.RecentFilesManager.RecentFilesMetadata = new ObservableCollection<IFileMetadata>(localMetadata);
            CloudRecentFiles = new ObservableCollection<IFileMetadata>(CloudMetadataManager.RecentFilesManager.RecentFilesMetadata);

            OnSelectedFileLockChanged();
        }


        /// <summary>
        /// Logic for the open file command when file is opened from the file system module. Populates the selectedFile variable to be consumed later.
        /// This method is used only for opening files of the type .velmenix and .bwt.
        /// </summary>
        /// <param name="filePath">File Path</param>
        public FileMetadata OpenFileFromFilePath(bool isLastFileAdded, string filePath)
        {
            // Reads the header of the file at filePath and checks it against the current
            // application. It returns null when the file cannot be opened here, after showing an
            // error, or when the user declines the consent prompt.
            FileMetadata selectedFile = new FileMetadata();

            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                selectedFile = GetMetadata(stream);
                selectedFile.FilePath = filePath;
                selectedFile.FileName = Path.GetFileNameWithoutExtension(filePath);
            }

            // A missing ApplicationId or a refusal from CanOpenFileInCurrentApplication shows an
            // error and returns null before any prompt.
            if (_fileMetadataManager.ApplicationId == null || !_fileMetadataManager.CanOpenFileInCurrentApplication(selectedFile))
            {
                _uiService.ShowError(string.Format(Resources.OpenFile_BrowseAppError, selectedFile.FileName));
                selectedFile = null;
                return selectedFile;
            }

            if (_fileMetadataManager.AppIsUniversal() &&
                _fileMetadataManager.ApplicationId != selectedFile.Application &&
                !IsExtensionLabelmark(Path.GetExtension(filePath)))
            {
                if (string.IsNullOrEmpty(selectedFile.Application))
                {
                    if (!_uiService.ShowWarningWithResult(Resources.OpenFile_BrowseOpenInCustomUnknownId).GetValueOrDefault())
                    {
                        selectedFile = null;
                    }
                }
                else if (selectedFile.Application != ApplicationConstants.TEXTLABELS &&
                         selectedFile.Application != ApplicationConstants.CUSTOM_PRO_APP_NAME &&
                         selectedFile.Application != ApplicationConstants.CUSTOM_LITE_APP_NAME)
                {
                    if (!_uiService.ShowWarningWithResult(string.Format(Resources.OpenFile_BrowseOpenInCustomKnownId, selectedFile.Application)).GetValueOrDefault())
                    {
                        selectedFile = null;
                    }
                }
            }

            return selectedFile;
        }


        /// <summary>
        /// This method is used for opening labelmark extention file (.l5f and .l6f)
        /// </summary>
        public LabelDesignFile DeserializeLabelDesignFromPath(string filePath)
        {
            // Builds a LabelDesignFile straight from the path, without the header and application
            // checks that OpenFileFromFilePath makes.
            return new LabelDesignFile(filePath, true, false);
        }

        public bool IsLabelMarkTemplateFile(string filePath)
        {
            // Matches .l6t or .l5t in any letter case, since MatchesExtension compares
            // case-insensitively.
            return MatchesExtension(filePath, ".l6t".ToUpper()) || MatchesExtension(filePath, ".l5t".ToUpper());
        }
        /// <summary>
        /// Check if file metadata contains search keyword
        /// </summary>
        /// <param name="file"></param>
        /// <param name="stringComparison"></param>
        /// <returns></returns>
        protected virtual bool IsProcedureContainsSubstring(IFileMetadata file, string substring, StringComparison stringComparison)
        {
            file.FileName.IndexOf(substring, stringComparison);
            // Returns true at the first field that contains substring, checking FileName, Author,
            // Keywords, Site, Area, Category and Equipment in that order. FileName must not be
            // null, while other null fields are skipped. Example: with pump and Equipment Pump-12,
            // the case-insensitive comparison passed by callers finds a match.
            if (file.FileName.IndexOf(substring, stringComparison) >= 0)
            {
                return true;
            }
            else if (file.Author != null && file.Author.IndexOf(substring, stringComparison) >= 0)
            {
                return true;
            }
            else if (file.Keywords != null && file.Keywords.IndexOf(substring, stringComparison) >= 0)
            {
                return true;
            }
            else if (file.Site != null && file.Site.IndexOf(substring, stringComparison) >= 0)
            {
                return true;
            }
            else if (file.Area != null && file.Area.IndexOf(substring, stringComparison) >= 0)
            {
                return true;
            }
            else if (file.Category != null && file.Category.IndexOf(substring, stringComparison) >= 0)
            {
                return true;
            }
            else if (file.Equipment != null && file.Equipment.IndexOf(substring, stringComparison) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Search Procedure command behavior.
        /// </summary>
        protected void SearchForFiles()
        {

            // Both filters use the search text. predicate requires the selected extension exactly
            // and goes to the categories grid, while recieveSidePredicate also accepts LM5/LM6
            // files and goes to the recent grid. The lambdas read SearchText each time a grid
            // evaluates them, not a copy taken here.
            Predicate<object> predicate = fileMetadata =>
                fileMetadata is FileMetadata && IsProcedureContainsSubstring((FileMetadata)fileMetadata, SearchText, StringComparison.InvariantCultureIgnoreCase) && MatchesFileExtension((FileMetadata)fileMetadata);

            Predicate<object> recieveSidePredicate = fileMetadata =>
                fileMetadata is FileMetadata && IsProcedureContainsSubstring((FileMetadata)fileMetadata, SearchText, StringComparison.InvariantCultureIgnoreCase) && MatchesFileExtensionIncludingLMFiles(fileMetadata);
            // Category and Recent filter locally through the grid controls.
            if (CurrentScreen == "Category")
            {
                SetCategoriesAndRecentFilter(predicate, recieveSidePredicate);
            }
            else if (CurrentScreen == "Recent")
            {
                SetCategoriesAndRecentFilter(predicate, recieveSidePredicate);
            }
            else if (CurrentScreen == "CloudRecent")
            {
                // CloudRecent resets the grid filters to extension-only matching and restores the
                // full recent list from the cloud manager. When there is search text, that new
                // collection is narrowed in place by SearchForFileAsync, using the current
                // thread's dispatcher.
                SetCategoriesAndRecentFilter(MatchesFileExtension, MatchesFileExtension);

                if (_cloudMetadataManager == null)
                {
                    return;
                }

                CloudRecentFiles = new ObservableCollection<IFileMetadata>((_cloudMetadataManager.RecentFilesManager.RecentFilesMetadata));
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    return;
                }

                SearchForFileAsync(SearchText, CloudRecentFiles, System.Windows.Threading.Dispatcher.CurrentDispatcher);

            }
            else if (CurrentScreen == "Classification")
            {
                // Classification searches on the service instead: the grid filters are set to null
                // and the list is replaced with the returned first page.
                SetCategoriesAndRecentFilter(null, null);
                PopulateMetadataFromCloud(SearchText, SelectedCategoryOrClassification);
                ClassificationFiles = new ObservableCollection<IFileMetadata>((_cloudMetadataManager.CloudMetadataList));
            }
        }

        /// <summary>
        /// The base version tests for the workstation file extension, ignoring case.
        /// </summary>
        protected virtual bool IsSyranexWorkstationFile(string filePath)
        {
            return MatchesExtension(filePath, VELMENIX_File_Type);
        }

        /// <summary>
        /// Compares the extension returned by Path.GetExtension, dot included, ignoring case. A
        /// path with no extension gives an empty string and matches only an empty extension.
        /// </summary>
        protected static bool MatchesExtension(string filePath, string extension)
        {
            return string.Equals(Path.GetExtension(filePath), extension, StringComparison.InvariantCultureIgnoreCase);
        }

        protected bool IsLabelMarkFile(string filePath)
        {
            // This file-side LM set includes .MW, which IsExtensionLabelmark and the LM checks in
            // OpenFileMetadata do not.
            return MatchesExtension(filePath, ".MW") ||
            MatchesExtension(filePath, ".l5f") ||
            MatchesExtension(filePath, ".l6f");
        }

        /// <summary>
        /// The base version tests for the workstation template extension, ignoring case.
        /// </summary>
        protected virtual bool IsSyranexTemplateFile(string filePath)
        {
            return MatchesExtension(filePath, VELMENIX_Template_Type);
        }
        /// <summary>
        /// This method is used to make sure the file types shown on the file grid is supported by the running application.
        /// It basically allows or disallows showing of a file.
        /// </summary>
        /// <param name="metadata">Metadata of the grid item to evaluate.</param>
        /// <returns>True if the Metadata is an accepted file type for the application.</returns>
        protected virtual bool MatchesFileExtension(IFileMetadata metadata)
        {
            // Cloud metadata has no local path, so a name is built from FileName plus the template
            // or file extension. For example, a cloud template named Valve becomes Valve.BWT and
            // is rejected while .VELMENIX is selected. Locally the real FilePath is used: an empty
            // path is rejected, and an empty SelectedFileTypeExtension accepts everything else.
            // The final test is EndsWith, ignoring case.
            var filePath = metadata.FilePath;
            if (IsCloud)
            {
                filePath = metadata.FileName;
                if (metadata.IsTemplateFile)
                {
                    filePath += VELMENIX_Template_Type;
                }
                else
                {
                    filePath += VELMENIX_File_Type;
                }
            }

            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            if (string.IsNullOrEmpty(SelectedFileTypeExtension))
            {
                return true;
            }

            return filePath.EndsWith(SelectedFileTypeExtension, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// This method is used to make sure the file types shown on the file grid, including LM5/L6 (if not supported by the current application).
        /// It basically allows or disallows showing of a file.
        /// </summary>
        /// <param name="metadata">Metadata of the grid item to evaluate.</param>
        /// <returns>True if the Metadata is an accepted file type for the application.</returns>
        protected bool MatchesFileExtensionIncludeLMExtensions(IFileMetadata metadata)
        {
            // Same name building and empty checks as MatchesFileExtension. Example: Plant.l6f with
            // .VELMENIX selected fails EndsWith but passes IsLabelMarkFile, so it is shown.
            var filePath = metadata.FilePath;
            if (IsCloud)
            {
                filePath = metadata.FileName;
                if (metadata.IsTemplateFile)
                {
                    filePath += VELMENIX_Template_Type;
                }
                else
                {
                    filePath += VELMENIX_File_Type;
                }
            }

            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            if (string.IsNullOrEmpty(SelectedFileTypeExtension))
            {
                return true;
            }

            bool returnValue = filePath.EndsWith(SelectedFileTypeExtension, StringComparison.InvariantCultureIgnoreCase);

            // The selected type is compared exactly, so only ".VELMENIX" or ".BWT" in upper case adds
            // the LabelMark equivalents: .MW, .l5f and .l6f for files, and .l5t and .l6t for
            // templates.
            if (SelectedFileTypeExtension == VELMENIX_File_Type)
            {
                returnValue |= IsLabelMarkFile(filePath);
            }
            else if (SelectedFileTypeExtension == VELMENIX_Template_Type)
            {
                returnValue |= IsLabelMarkTemplateFile(filePath);
            }

            return returnValue;
        }

        /// <summary>
        /// Builds metadata from a design file's header, using a serializer chosen from the stream.
        /// Header entries are copied only when present, so missing keys leave fields unset, and
        /// callers then overwrite FilePath and FileName. AppName becomes Application, which drives
        /// the application checks in the open paths.
        /// </summary>
        protected FileMetadata GetMetadata(Stream stream)
        {

            var selectedFile = new FileMetadata();
            var serializer = DeserializationHelper.CreateSerializer(stream);
            var designData = serializer.GetHeaderData(stream);

            // UdfSerializer files carry a thumbnail. An empty one is replaced by the shared
            // not-available image when that image exists.
            if (serializer is UdfSerializer)
            {
                var designProperties = ((UdfSerializer)serializer).GetDesignTumbnail(stream);
                if ((designProperties.ThumbnailView == null || designProperties.ThumbnailView.Length == 0)
                    && LabelDesignFile.ThumbnailNotAvailableImage != null)
                {
                    selectedFile.LabelThumbnail = new MemoryStream(LabelDesignFile.ThumbnailNotAvailableImage);
                }
                else
                {
                    selectedFile.LabelThumbnail = designProperties.ThumbnailView;
                }
            }

            if (designData != null && designData.Count > 0)
            {
                if (designData.ContainsKey("Name"))
                {
                    selectedFile.FileName = designData["Name"];
                }

                if (designData.ContainsKey("Author"))
                {
                    selectedFile.Author = designData["Author"];
                }

                if (designData.ContainsKey("Keywords"))
                {
                    selectedFile.Keywords = designData["Keywords"];
                }

                if (designData.ContainsKey("Site"))
                {
                    selectedFile.Site = designData["Site"];
                }

                if (designData.ContainsKey("Area"))
                {
                    selectedFile.Area = designData["Area"];
                }

                if (designData.ContainsKey("Equipment"))
                {
                    selectedFile.Equipment = designData["Equipment"];
                }

                if (designData.ContainsKey("Category"))
                {
                    selectedFile.Category = designData["Category"];
                }

                if (designData.ContainsKey("AppName"))
                {
                    selectedFile.Application = designData["AppName"];
                }
            }

            return selectedFile;
        }

        /// <summary>
        /// A null file, as after a declined prompt, is ignored. An existing local file goes to the
        /// Import command on the Import screen and to the Open command elsewhere; each command
        /// receives the file, isLastFileAdded and the screen name. Only opens are added to recent
        /// files, and a Browse open is also tracked as an analytics event.
        /// </summary>
        private void OpenFileMetadata(FileMetadata selectedFile, bool isLastFileAdded)
        {
            if (selectedFile == null)
            {
                return;
            }

            if (File.Exists(selectedFile.FilePath))
            {
                object[] parameters = { selectedFile, isLastFileAdded, CurrentScreen };

                string extension = Path.GetExtension(selectedFile.FilePath);
                if (CurrentScreen == "Import")
                {
                    TORVOVO.Presentation.MenuCommands.Import.Execute(parameters, null);
                }
                else if (CurrentScreen != "Import")
                {
                    TORVOVO.Presentation.MenuCommands.Open.Execute(parameters, null);

                    MetadataManager.RecentFilesManager.AddFileToList(selectedFile, false);

                    if (_analyticsService != null && CurrentScreen == "Browse")
                    {
                        _analyticsService?.TrackEvent("Open page. Browse file event", null, null);
                    }
                }

                // For files other than .l5f, .l6f and LM templates, the containing folder is saved
                // as a file location titled with the folder's own name, except after a Browse
                // open. Example: a file in C:\Labels\Plant gives DirectoryPath C:\Labels\Plant and
                // Title Plant.
                if (extension != null && !MatchesExtension(selectedFile.FilePath, ".l5f") && !MatchesExtension(selectedFile.FilePath, ".l6f") && !IsLabelMarkTemplateFile(selectedFile.FilePath))
                {
                    //not labelmark, not cloud
                    if (CurrentScreen != "Browse")
                    {
                        // file browse should not add a file location.
                        FileLocation location = new FileLocation();

                        location.DirectoryPath = Path.GetDirectoryName(selectedFile.FilePath);
                        location.Title = (new DirectoryInfo(location.DirectoryPath)).Name;
                        MetadataManager.AddFileLocationInBackground(location);
                    }
                }
            }
            else
            {

                // With no local file, cloud metadata still opens through the Open command with the
                // same parameters, and anything else is reported as not found by name.
                if (selectedFile is ICloudFileMetadata)
                {
                    object[] parameters = { selectedFile, isLastFileAdded, CurrentScreen };
                    TORVOVO.Presentation.MenuCommands.Open.Execute(parameters, null);
                }
                else
                {
                    _uiService.ShowError(string.Format(TORVOVO.Common.Components.Properties.Resources.Common_ErrorMessages_FileNotFound, selectedFile.FileName));
                }
            }
        }

        /// <summary>
        /// Loads search result in async mode while the user is searching
        /// </summary>
        private void LoadThumbnailItems(object arg)
        {
            // Background half of SearchForFileAsync. It scans the copied list from StartIndex to
            // the end with the same keyword and extension tests, with no 20-item cap. Each match
            // is added through dispatcher.Invoke, so the result list, which the UI may be bound
            // to, changes on the dispatcher's thread and in order. Any exception, including the
            // abort issued by a newer search, ends the pass without a report.
            try
            {
                // The argument is the anonymous object built in SearchForFileAsync, so its members
                // are read by reflection. The names Filter, StartIndex, Dispatcher, SearchList and
                // SourceList must match that object exactly.
                var keyword = arg.GetType().GetProperty("Filter").GetValue(arg).ToString();
                var startIndex = Convert.ToInt32(arg.GetType().GetProperty("StartIndex").GetValue(arg));
                var dispatcher = (System.Windows.Threading.Dispatcher)arg.GetType().GetProperty("Dispatcher").GetValue(arg);
                var searchList = (ObservableCollection<IFileMetadata>)arg.GetType().GetProperty("SearchList").GetValue(arg);
                var sourceList = (ObservableCollection<IFileMetadata>)arg.GetType().GetProperty("SourceList").GetValue(arg);

                for (int i = startIndex; i < sourceList.Count; i++)
                {
                    IFileMetadata file = sourceList[i];
                    if (IsProcedureContainsSubstring(file, keyword, StringComparison.InvariantCultureIgnoreCase) && MatchesFileExtension(file))
                    {
                        dispatcher.Invoke(() =>
                        {
                            searchList.Add(file);
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Upper-cases with the invariant culture and compares with .L6F, .L5F, .L6T and .L5T; .MW
        /// is not in this set. Used to exempt these files from the universal-application prompt.
        /// </summary>
        private static bool IsExtensionLabelmark(string extension)
        {
            var fileExtension = extension.ToUpperInvariant();
            return fileExtension == ".L6F" ||
                   fileExtension == ".L5F" ||
                   fileExtension == ".L6T" ||
                   fileExtension == ".L5T";
        }
        #region NotifyProperties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached. The setters above
        /// pass either literal names or nameof.
        /// </summary>
        public virtual void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
