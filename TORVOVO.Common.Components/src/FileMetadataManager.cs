/*
 * Tracks metadata for label design, job and scheme files found in a list of user folders, and
 * keeps category, site and recent-file lists in step with it. Normal startup calls
 * InitializeManagerInBackground. That step loads recent files, categories, the saved folder list
 * and the XML cache, then harvests every folder on a background task, and IsInitializing reports
 * when the task is done. PopulateMetadataFromFolder scans one folder: it drops entries whose files
 * are gone and sends new files through ProcessFile and ProcessMetadata into AllMetadataList,
 * FileMetadataList and the category and site lists. The shared lists are guarded by ResourceLock,
 * and changes are written back to FileLocationList.xml and FileMetaDataCache.xml in the add-ins
 * data folder. Edits to the category list raise CollectionChanged, which mirrors them into the
 * category repository and commits it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Syranex.GS1;
using Ionic.Zip;
using Link360.Common;
using TORVOVO.Common.Components.Categories;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Common.Components.Open;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core.Application;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.LabelPartsDB;
using Application = TORVOVO.Core.Application;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Raises PropertyChanged with list names such as "FileLocationList", "CategoryList" and
    /// "SiteList" so that bound views re-read them. Dispose empties the collections it holds.
    /// </summary>
    public class FileMetadataManager : INotifyPropertyChanged, IDisposable
    {
        //Set max file location directories to 2 billion
        public const int MaxFileLocationListLength = int.MaxValue;

        /// <summary>
        /// The dot-less extension constants are joined to names with "." by the Build*Name methods.
        /// ProcessFile compares them, ignoring case, with a file's extension after its dot is
        /// removed.
        /// </summary>
        public const string DocumentsExtension = "VELMENIX";

        public const string DotLabelFileExtension = ".VELMENIX";

        /// <summary>
        /// Used by BuildTemplateEditorFileName, so "Pipe" becomes "Pipe.BWT".
        /// </summary>
        public const string TemplateEditorDocumentsExtension = "BWT";
        public const string DotTemplateFileExtension = ".BWT";
        /// <summary>
        /// Files with this extension are read as zip archives, and their metadata comes from the
        /// JobMetadataFile entry inside them.
        /// </summary>
        public const string JobsExtension = "BWJ";
        public const string L6JobExtenstion = "LMJ";
        public const string LM5FileExtension = ".l5f";
        public const string LM6FileExtension = ".l6f";
        public const string LM5TemplateExtension = ".l5t";
        public const string LM6TemplateEtension = ".l6t";
        public const string VELMENIXSchemeExtension = ".BWAI";
        public const string VELMENIXSequenceSchemeExtension = ".BWAS";
        public const string LMSchemeExtension = ".lmd";
        public const string LMSequenceSchemeExtension = ".lms";
        public const string MarkwareFileExtension = ".MW";
        /// <summary>
        /// Matches the only task number that WaitFor understands, which stands for
        /// InitMetadataTask.
        /// </summary>
        public const int INIT_METADATA = 1;

        private static readonly log4net.ILog _logger = TORVOVO.Core.ServiceLocatorExtension.GetLogger<FileMetadataManager>(TORVOVO.Core.BWServiceLocator.Current);

        /// <summary>
        /// Name of the XML entry that ProcessFile reads from a job archive and that
        /// UpdateDocumentCategory writes back into it.
        /// </summary>
        private const string JobMetadataFile = "Metadata.xml";
        /// <summary>
        /// Lives in _addinsCommonDataPath. LoadFileMetadataCache reads it and
        /// SerializeSavedFileMetadataCacheToFile replaces it.
        /// </summary>
        private const string FileMetadataFile = "FileMetaDataCache.xml";

        /// <summary>
        /// Passed to the RecentFileManager constructor in InitializeProperties.
        /// </summary>
        private const int MAX_NUM_OF_RECENT_FILES = 15;

        // File Metadata

        private FileMetadata _activeTabFileMetadata;
        /// <summary>
        /// Folder that holds the category repository, FileLocationList.xml and the metadata cache
        /// file.
        /// </summary>
        private readonly string _addinsCommonDataPath;
        /// <summary>
        /// The background initialization fails when this is null. ProcessMetadata treats a null id
        /// as accepting every file, while CanOpenFileInCurrentApplication returns false for it.
        /// </summary>
        private readonly string _applicationId;
        /// <summary>
        /// Set only in OnCollectionChanged on a Remove. UpdateLocalRepositoryWithNewitems reads it
        /// so that a single removed default category can hand its English name to the next added
        /// name.
        /// </summary>
        private IList _categoriesRemoved;
        /// <summary>
        /// English name given to a newly created default category.
        /// UpdateLocalRepositoryWithNewitems turns a null value into an empty string before using
        /// it.
        /// </summary>
        private string _defaultEnglishCategoryValue;
        private bool _disposed;
        private ObservableCollection<FileLocation> _fileLocationList;
        /// <summary>
        /// Managed id of the thread that ran the constructor. IsInMainThread compares against it,
        /// and that result decides whether failures are logged or rethrown and whether processing
        /// is skipped during initialization.
        /// </summary>
        private int _uiThreadId;

        /// <summary>
        /// Dot-less extensions that ProcessFile accepts. A list passed to a constructor or to the
        /// initializer replaces this list whole; it is not merged.
        /// </summary>
        private List<string> _extensionsToWorkWith = new List<string> { FileMetadataManager.DocumentsExtension, FileMetadataManager.JobsExtension };

        /// <summary>
        /// Each entry is compared, ignoring case, with a file's extension after its dot is removed.
        /// An entry that still carries its dot never matches.
        /// </summary>
        private List<string> _schemeExtensions = new List<string>();
        /// <summary>
        /// Culture used to look up the localized "All categories" label in AddCategory and
        /// UpdateCategories.
        /// </summary>
        public CultureInfo CurrentCulture { get; set; } = new CultureInfo("en-US");

        /// <summary>
        /// ProcessMetadata treats a file as openable when both the file's application and this
        /// manager's id appear in this list.
        /// </summary>
        private List<string> _relatedApplications = new List<string>()
        {
            ApplicationConstants.CUSTOM_LITE_APP_NAME,
            ApplicationConstants.CUSTOM_PRO_APP_NAME
        };

        // Category Management
        private CategoryRepository _localCategoryRepository;
        /// <summary>
        /// Backs CategoryList. Its CollectionChanged handler is attached only after the initial
        /// fill, so names loaded from the repository are not written back into it.
        /// </summary>
        private ObservableCollection<string> _allCategories;

        // subsequent thread can wait for this task rather than start new thread
        private Dictionary<string, Task> _addFileLocationTasks = new Dictionary<string, Task>();

        /// <summary>
        /// The Locker
        /// </summary>
        public readonly object ResourceLock = new object();

        /// <summary>
        /// Gets or sets the task that's responsible for initialization
        /// Set Privately and should be manipulated only through InitializeManager()
        /// </summary>
        private Task InitMetadataTask { get; set; }

        /// <summary>
        /// Gets a value indicating whether background initialization (InitMetadataTask) is still in progress or not
        /// </summary>
        public bool IsInitializing
        {
            // Reading this property has side effects: it logs a faulted task and, once the task is
            // complete, sets it to null. Example: it reads true while harvesting runs; the first
            // read after the task completes reads false, logs any fault and drops the task; later
            // reads return false without logging.
            get
            {
                bool result = false;

                if (InitMetadataTask != null)
                {
                    if (InitMetadataTask.IsFaulted)
                    {
                        // Task.Exception is an AggregateException; its InnerException is the first
                        // exception thrown during initialization, such as the
                        // ArgumentNullException raised for a missing application id.
                        _logger.Error($"InitializeFileMetadataManagerAsync encountered an error.", InitMetadataTask.Exception.InnerException);
                    }

                    result = !InitMetadataTask.IsCompleted;

                    if (!result)
                    {
                        // After this line, WaitFor(1) returns at once, because it checks
                        // InitMetadataTask for null.
                        InitMetadataTask = null;
                    }
                }
                return result;
            }
        }

        //When new default category is created by User. this param should be set to false. and after new category file is wrote to xml then this flags should be set to true.
        public bool IsAddAllCategories
        {
            get { return _isAddAllCategories; }
            set { _isAddAllCategories = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the caller runs on the thread that created this manager.
        /// </summary>
        public bool IsInMainThread
        {
            // True only on the thread that constructed the manager. Work started through Task.Run
            // or continued after ConfigureAwait(false) sees false.
            get { return _uiThreadId == Thread.CurrentThread.ManagedThreadId; }
        }

        #region File Metadata

        /// <summary>
        /// Gets a list of file extensions that have been deemed safe for this single manager instance to process.  These
        /// types should be based on what type of printer(s) this instance pertains to.  For instance ".l5f" or ".l6f".
        /// </summary>
        public List<string> SchemeExtensions
        {
            get
            {
                // Returns the live list rather than a copy, so changes made by callers affect
                // ProcessFile and GetFileMetadata.
                return _schemeExtensions;
            }
        }

        /// <summary>
        /// Gets or sets the instance of _recentFiles.
        /// </summary>
        public FileManager.RecentFileManager RecentFilesManager { get; set; }

        /// <summary>
        /// Name of every file in each user-selectable path
        /// </summary>
        private ObservableCollection<string> FileNameList { get; set; }

        /// <summary>
        /// Gets or sets a list of LocalFileMetadata. The list only contains the metadata for the local .velmenix files edited by
        /// this application.
        /// </summary>
        public ObservableCollection<FileMetadata> FileMetadataList
        {
            get;
            private set;
        }

        /// <summary>
        /// Read-only list of FileMetadata. Unlike FileMetadataList, this list contains documents that this application
        /// cannot edit.
        /// </summary>
        public ObservableCollection<FileMetadata> FullFileMetadataList
        {
            get
            {
                // Builds a new collection on each call from the FileMetadata entries of
                // AllMetadataList. Adding to or clearing the result leaves the manager's lists
                // unchanged, and the getter takes no lock itself.
                return new ObservableCollection<FileMetadata>(AllMetadataList.Where(x => x is FileMetadata).Select(x => x as FileMetadata));
            }
        }

        /// <summary>
        /// Gets the readable JobMetadataList.
        /// </summary>
        /// <value>JobMetadataList.</value>
        public ObservableCollection<JobMetadata> JobMetadataList
        {
            get
            {
                // Same approach as FullFileMetadataList: a new collection on each call, holding
                // the JobMetadata entries of AllMetadataList.
                return new ObservableCollection<JobMetadata>(AllMetadataList.Where(x => x is JobMetadata).Select(x => x as JobMetadata));
            }
        }
        /// <summary>
        /// Master list holding at most one entry per exact FilePath, for files of every
        /// application. FileMetadataList holds only the files this application may open, plus
        /// scheme files.
        /// </summary>
        public ObservableCollection<MetadataBase> AllMetadataList
        {
            get;
            private set;
        }

        #endregion File Metadata

        #region File Location

        /// <summary>
        /// Index 0 holds the default documents location: CreateNewDefaultLocation and
        /// UpdateExistingLocationAsDefault put it there, and AddFileLocation inserts other
        /// locations at index 1.
        /// </summary>
        public ObservableCollection<FileLocation> FileLocationList
        {
            get { return _fileLocationList; }
            private set { _fileLocationList = value; }
        }

        /// <summary>
        /// Returns a snapshot taken under ResourceLock, so callers can loop over it while other
        /// threads add or move locations.
        /// </summary>
        public List<FileLocation> GetSafeFileLocationList()
        {
            lock (ResourceLock)
            {
                return _fileLocationList.ToList();
            }
        }

        /// <summary>
        /// Replaces the contents in place, so views bound to the existing collection see the new
        /// entries without a property change.
        /// </summary>
        public void UpdateFileLocationList(List<FileLocation> value)
        {
            // Does nothing when no list has been created yet.
            if (_fileLocationList == null) return;

            lock (ResourceLock)
            {
                _fileLocationList.Clear();
                _fileLocationList.AddRange(value);
            }
        }

        #endregion File Location

        #region File Metadata

        private ObservableCollection<string> AuthorList { get; set; }

        #endregion File Metadata

        #region Category Management

        /// <summary>
        /// Holds every category name seen, whether from the repository or from any application's
        /// files, plus the localized "All categories" entry. CurrentAppCategoryList holds only
        /// names added without the detected-only flag.
        /// </summary>
        public ObservableCollection<string> CategoryList
        {
            get
            {
                return this._allCategories;
            }

            set
            {
                this._allCategories = value;
            }
        }

        /// <summary>
        /// Snapshot under ResourceLock, for the same reason as GetSafeFileLocationList.
        /// </summary>
        public List<string> GetSafeCategoryList()
        {
            lock (ResourceLock)
            {
                return _allCategories.ToList();
            }
        }

        /// <summary>
        /// Reads the repository currently held. That repository is replaced by InitializeCategories
        /// and UpdateCategories, and is not set until one of them has run.
        /// </summary>
        public IEnumerable<CategoryMetadata> GetCategoryMetadata()
        {
            return _localCategoryRepository.FindAll();
        }

        #endregion Category Management

        #region Keyword Management

        private ObservableCollection<string> KeywordsList { get; set; }

        #endregion Keyword Management

        #region Site Management

        /// <summary>
        /// One FileMetadataSite per site, found by building a new FileMetadataSite from the name
        /// and calling Contains or IndexOf, so matching depends on that type's equality.
        /// </summary>
        public ObservableCollection<FileMetadataSite> SiteList { get; private set; }

        #endregion Site Management

        /// <summary>
        /// Plain list, not observable: changes made by AddCategory or RenameCategory raise no
        /// notification for it.
        /// </summary>
        public List<string> CurrentAppCategoryList { get; private set; }

        public string ApplicationId
        {
            get { return _applicationId; }
        }

        public bool ActiveTabFileHasRefreshableDateTimeObject { get; set; }

        public FileMetadata ActiveTabFileMetadata
        {
            get { return _activeTabFileMetadata; }
            set
            {
                // Compares with ==, so assigning the object already held raises no
                // PropertyChanged.
                if (_activeTabFileMetadata == value) return;

                _activeTabFileMetadata = value;
                OnPropertyChanged("ActiveTabFileMetadata");
            }
        }

        /// <summary>
        /// Static, so one setting covers every manager in the process. When true, ProcessMetadata
        /// and PopulateRecentFilesList accept files of any application.
        /// </summary>
        public static bool CanOpenAllFiles = false;

        /// <summary>
        /// Gets or sets a file metadata only for the scheme files (LM.LMD files)
        /// </summary>
        public ObservableCollection<FileMetadata> SchemeFilesMetadata { get; set; }

        /// <summary>
        /// Gets or sets the default category
        /// </summary>
        public string DefaultCategory { get; set; }

        /// <summary>
        /// Loaded from the repository's default categories. UpdateLocalRepositoryWithNewitems
        /// searches it for the English name of a removed default category.
        /// </summary>
        public List<CategoryMetadata> DefaultCategories { get; set; }

        private bool _isAddAllCategories = true;

        public List<string> ExtensionsToWorkWith
        {
            get { return _extensionsToWorkWith; }
        }

        /// <summary>
        /// Does the recent-file and category setup synchronously on the calling thread. It reads
        /// neither the saved folder list nor the cache, and it does not require an application id.
        /// </summary>
        [Obsolete("Replaced by FileMetadataManager(string addinsCommonDataPath, string applicationId = null)")]
        public FileMetadataManager(
            string defaultLocationPath,
            string appDataPath,
            string addinsCommonDataPath,
            string applicationId = null,
            string defaultCategory = null,
            string defaultCategoryEnglishValue = null,
            List<string> extensionsToWorkWith = null,
            List<string> schemeExtensions = null)
        {
            // Must run first: it creates the collections that the following calls fill, including
            // _allCategories and RecentFilesManager.
            InitializeProperties();

            _addinsCommonDataPath = addinsCommonDataPath;
            _applicationId = applicationId;
            _defaultEnglishCategoryValue = defaultCategoryEnglishValue;

            if (extensionsToWorkWith != null)
            {
                _extensionsToWorkWith = extensionsToWorkWith;
            }

            if (schemeExtensions != null)
            {
                _schemeExtensions = schemeExtensions;
            }

            // Grabbing the recent files list just looks for file existence
            RecentFilesManager.LoadFileNameList(appDataPath, applicationId);

            // Creates _localCategoryRepository, which AddDefaultCategory queries, and attaches the
            // CollectionChanged handler, so the default category added next is written to the
            // repository.
            InitializeCategories();
            if (defaultCategory != null)
            {
                // When no default category is given, DefaultCategory stays null and no name is
                // added here.
                AddDefaultCategory(defaultCategory, defaultCategoryEnglishValue);
            }

            // Runs after AddDefaultCategory so that DefaultCategories includes an entry the
            // handler has just created.
            LoadCategoriesFromMetadataFile();
            OnPropertyChanged("FileLocationList");
        }

        /// <summary>
        /// Only creates empty collections and stores the paths. Categories, locations and metadata
        /// stay empty until InitializeManagerInBackground runs, and that call fails unless
        /// applicationId is non-null.
        /// </summary>
        public FileMetadataManager(string addinsCommonDataPath, string applicationId = null)
        {
            InitializeProperties();
            _addinsCommonDataPath = addinsCommonDataPath;
            _applicationId = applicationId;
        }

        /// <summary>
        /// Loads the categories synchronously, but adds no default category and reads no saved
        /// locations.
        /// </summary>
        public FileMetadataManager(string defaultLocationPath,
            string addinsCommonDataPath,
            List<string> extensionsToWorkWith = null,
            List<string> schemeExtensions = null,
            string applicationId = null)
        {
            InitializeProperties();
            _addinsCommonDataPath = addinsCommonDataPath;
            _allCategories = new ObservableCollection<string>();

            if (extensionsToWorkWith != null)
            {
                _extensionsToWorkWith = extensionsToWorkWith;
            }

            if (schemeExtensions != null)
            {
                _schemeExtensions = schemeExtensions;
            }
            _applicationId = applicationId;
            // Called after _applicationId and the extension lists are set, although it depends
            // only on _addinsCommonDataPath and _allCategories.
            InitializeCategories();
            OnPropertyChanged("FileLocationList");
        }

        /// <summary>
        /// Waits till specified task is completed
        /// Task: 1 -> InitMetadataTask
        /// </summary>
        public void WaitFor(int task)
        {
            // Blocks the caller. If the task faulted, Task.Wait throws an AggregateException. If
            // IsInitializing has already dropped the finished task, the method returns at once.
            if (task == 1 && InitMetadataTask != null)
            {
                InitMetadataTask.Wait();
            }
        }

        /// <summary>
        /// Returns as soon as the first await in the initializer yields, and the rest continues on
        /// thread-pool threads.
        /// </summary>
        public void InitializeManagerInBackground(string defaultLocationPath, string appDataPath, string defaultCategory = null, string defaultCategoryEnglishValue = null, List<string> extensionsToWorkWith = null, List<string> schemeExtensions = null)
        {
            // InitMetadataTask is assigned only after the async method hands back its task. The
            // code before the first await (the id check and LoadFileNameList) runs here while
            // IsInitializing still reads false, and an exception thrown there is stored in the
            // task rather than thrown by this call.
            InitMetadataTask = InitializeFileMetadataManagerAsync(defaultLocationPath, appDataPath, defaultCategory, defaultCategoryEnglishValue, extensionsToWorkWith, schemeExtensions);
        }

        /// <summary>
        /// Order matters: recent files, then categories and the default category, then the saved
        /// location list with the default folder, then cached metadata, and finally a harvest of
        /// every location.
        /// </summary>
        private async Task InitializeFileMetadataManagerAsync(string defaultLocationPath, string appDataPath, string defaultCategory = null, string defaultCategoryEnglishValue = null, List<string> extensionsToWorkWith = null, List<string> schemeExtensions = null)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            _logger.Info($"Tracking - Starts InitializeFileMetadataManagerAsync()");

            // An async method stores this exception in its task, so it reaches callers only
            // through WaitFor or the error that IsInitializing logs.
            if (_applicationId == null)
            {
                throw new ArgumentNullException("Initialize ApplicationID in FileMetadataManager Constructor");
            }

            // Stored before InitializeCategories hooks the handler, which reads this value when it
            // creates the default category.
            _defaultEnglishCategoryValue = defaultCategoryEnglishValue;

            if (extensionsToWorkWith != null)
            {
                _extensionsToWorkWith = extensionsToWorkWith;
            }

            if (schemeExtensions != null)
            {
                _schemeExtensions = schemeExtensions;
            }

            // Grabbing the recent files list just looks for file existence
            RecentFilesManager.LoadFileNameList(appDataPath, _applicationId);
            // With ConfigureAwait(false) everything after this line runs on a thread-pool thread.
            // There IsInMainThread is false, so ProcessFile and ProcessMetadata are not skipped,
            // and failures are logged instead of rethrown.
            await LoadRecentFilesAsync().ConfigureAwait(false);

            // Runs after the recent files are loaded, so PopulateRecentFilesList reaches
            // AddCategory only through ProcessMetadata paths that come later.
            InitializeCategories();
            if (defaultCategory != null)
            {
                AddDefaultCategory(defaultCategory, defaultCategoryEnglishValue);
            }

            LoadCategoriesFromMetadataFile();
            // Passing false stops UpdateLocations from saving the cache. At this point
            // AllMetadataList holds at most the default folder's files, and saving would replace
            // FileMetaDataCache.xml before the next step reads it.
            UpdateLocations(defaultLocationPath, false);
            // Cached entries are placed in AllMetadataList before harvesting. Every location read
            // from XML is marked unharvested, but FindNewFilesOnDisk skips files already listed,
            // so only files missing from the cache are parsed. Job entries are left out of the
            // cache load and are read again from their archives.
            AddCacheItemsToLocalFiles(LoadFileMetadataCache());
            // Scans every location still marked unharvested, then saves the folder list and the
            // cache.
            await PopFileLocationAsync().ConfigureAwait(false);
            OnPropertyChanged("FileLocationList");
            OnPropertyChanged("CategoryList");

            // ElapsedMilliseconds / 1000 is integer division, so 2500 ms is logged as 2sec.
            _logger.Info($"Tracking - Ends  InitializeFileMetadataManagerAsync(), completed in {(timer.ElapsedMilliseconds / 1000)}sec.");
        }

        /// <summary>
        /// Starts at most one task per DirectoryPath. Keys are compared exactly, so "C:\A" and
        /// "c:\a" each start a task. The dictionary is not locked, and an entry stays after its
        /// task completes, so a later call for the same path starts nothing.
        /// </summary>
        public void AddFileLocationInBackground(FileLocation newFileLocation)
        {
            //if the fileLocation already has harvested metadata don't bother
            if (newFileLocation.FileMetadataHarvested)
            {
                return;
            }

            //if the dictionary of tasks doesn't contain the location add the location
            if (newFileLocation.DirectoryPath != null && !_addFileLocationTasks.ContainsKey(newFileLocation.DirectoryPath))
            {
                // Nothing awaits the stored task here, so exceptions thrown by AddFileLocation
                // stay in that task.
                _addFileLocationTasks[newFileLocation.DirectoryPath] = AddFileLocationAsync(newFileLocation);
            }
        }

        private async Task AddFileLocationAsync(FileLocation newFileLocation)
        {
            LoggingUtilities.TraceMethodStarts(nameof(AddFileLocationAsync));
            // Runs AddFileLocation on a thread-pool thread, where IsInMainThread is false.
            await Task.Run(() => AddFileLocation(newFileLocation));
            LoggingUtilities.TraceMethodEnds(nameof(AddFileLocationAsync));
        }

        public async Task LoadRecentFilesAsync()
        {
            LoggingUtilities.TraceMethodStarts(nameof(LoadRecentFilesAsync));
            // PopulateRecentFilesList runs on a pool thread, so its errors are logged, not
            // rethrown.
            await Task.Run(new Action(() => PopulateRecentFilesList()));
            LoggingUtilities.TraceMethodEnds(nameof(LoadRecentFilesAsync));
        }

        public async Task PopFileLocationAsync(bool forceHarvest = false)
        {
            LoggingUtilities.TraceMethodStarts(nameof(PopFileLocationAsync));
            // PopulateFileLocationMetadata runs on a pool thread, so its errors are logged and it
            // returns normally.
            await Task.Run(new Action(() => PopulateFileLocationMetadata(forceHarvest)));
            LoggingUtilities.TraceMethodEnds(nameof(PopFileLocationAsync));
        }

        public IEnumerable<FileMetadataSite> GetSortedSiteList()
        {
            // OrderBy is deferred and takes no lock: the sort runs when the caller enumerates the
            // result and sees SiteList as it is at that moment.
            return SiteList.OrderBy(single => single.Name);
        }

        /// <summary>
        /// Brings one folder's entries in line with the disk. Example: the lists hold A and B for
        /// the folder and the disk has B and C. A is removed, C is parsed, and B is left as it is
        /// even if the file changed. A failure on one file is logged at debug level and the scan
        /// goes on; a failure of the whole step is logged and swallowed.
        /// </summary>
        public void PopulateMetadataFromFolder(string labelFilePath)
        {
            try
            {
                // Uri.LocalPath accepts both a plain path and a file URI. A relative path makes
                // the Uri constructor throw, and the outer catch logs that.
                if (!Directory.Exists(new Uri(labelFilePath).LocalPath))
                {
                    return;
                }

                // Removing first means that a file renamed on disk is dropped under its old path
                // and then found as new under its new name.
                List<FileMetadata> missingFileMetadata = FindMissingFileMetadata(labelFilePath);

                // Removes the stale entries from FileMetadataList and AllMetadataList only.
                // SiteList, CategoryList and SchemeFilesMetadata keep whatever they already hold.
                lock (ResourceLock)
                {
                    foreach (FileMetadata item in missingFileMetadata)
                    {
                        FileMetadataList.Remove(item);
                        AllMetadataList.Remove(item);
                    }
                }

                // Collected with no parsing done under the lock, so ProcessFile, which takes
                // ResourceLock itself, runs outside it.
                List<FileInfo> newFiles = FindNewFilesOnDisk(labelFilePath);

                foreach (FileInfo fileFromEnumeration in newFiles)
                {
                    try
                    {
                        ProcessFile(fileFromEnumeration.FullName);
                    }
                    catch (Exception e)
                    {
                        // Logs at debug level and carries on, so one unreadable file does not stop
                        // the rest of the folder.
                        _logger.Debug(String.Format("ProcessFile {0} failed", fileFromEnumeration), e);
                    }
                }

                return;
            }
            catch (Exception e)
            {
                _logger.Debug(String.Format("PopulateMetadataFromFolder {0} failed", labelFilePath), e);
                return;
            }
        }

        /// <summary>
        /// Returns every file in the folder that AllMetadataList has no entry for, whatever its
        /// extension; ProcessFile filters by extension later.
        /// </summary>
        private List<FileInfo> FindNewFilesOnDisk(string targetDirectory)
        {
            //Reads the file list from the disk (not the cache) to see if anything is new to add.
            string directoryPath = new Uri(targetDirectory).LocalPath;
            DirectoryInfo di = new DirectoryInfo(directoryPath);
            // Lists only the top level of the folder; subfolders are not scanned.
            var filesOnDisk = di.GetFiles();
            List<FileInfo> newFiles = new List<FileInfo>();

            lock (ResourceLock)
            {
                // The map is keyed by file name, ignoring case, and holds only entries whose
                // directory equals the folder, ignoring case. Two entries whose names differ only
                // in case make ToDictionary throw, and PopulateMetadataFromFolder logs that and
                // skips the folder.
                Dictionary<string, FileMetadata> metadataMap = AllMetadataList.OfType<FileMetadata>()
                    .Where(m => Path.GetDirectoryName(m.FilePath)
                    .Equals(directoryPath, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(m => Path.GetFileName(m.FilePath), m => m, StringComparer.OrdinalIgnoreCase);

                foreach (FileInfo file in filesOnDisk)
                {
                    FileMetadata existing;
                    // A file counts as new when no entry with that name exists, ignoring case.
                    if (!metadataMap.TryGetValue(file.Name, out existing))
                        newFiles.Add(file);
                }
            }
            return newFiles;
        }

        /// <summary>
        /// Finds the FileMetadata entries under the folder whose file no longer appears in the
        /// folder listing.
        /// </summary>
        private List<FileMetadata> FindMissingFileMetadata(string targetDirectory)
        {
            // GetFullPath gives both sides of the directory comparison below the same form.
            string directoryPath = Path.GetFullPath(new Uri(targetDirectory).LocalPath);
            DirectoryInfo di = new DirectoryInfo(directoryPath);
            // The set ignores case, so an entry differing from the disk name only in case still
            // counts as present.
            var filesOnDisk = new HashSet<string>(di.GetFiles().Select(f => f.FullName), StringComparer.OrdinalIgnoreCase);
            List<FileMetadata> missingFiles = new List<FileMetadata>();

            lock (ResourceLock)
            {
                foreach (var metadata in AllMetadataList.OfType<FileMetadata>())
                {
                    string metadataDir = Path.GetFullPath(Path.GetDirectoryName(metadata.FilePath));

                    if (string.Equals(metadataDir, directoryPath, StringComparison.OrdinalIgnoreCase))
                    {
                        // Compares the stored FilePath as it is against the full names on disk.
                        if (!filesOnDisk.Contains(metadata.FilePath))
                        {
                            missingFiles.Add(metadata);
                        }
                    }
                }
            }

            return missingFiles;
        }

        /// <summary>
        /// Returns the items that FileMetadataList does not already contain according to Equals,
        /// and adds none of them itself.
        /// </summary>
        private List<MetadataBase> AddToMetadataList(IEnumerable<MetadataBase> listToFilter)
        {
            List<MetadataBase> listToAdd = new List<MetadataBase>();

            lock (ResourceLock)
            {
                foreach (MetadataBase currentMetadata in listToFilter)
                {
                    if (!FileMetadataList.Contains(currentMetadata))
                    {
                        listToAdd.Add(currentMetadata);
                    }
                }
            }

            return listToAdd;
        }

        /// <summary>
        /// Returns null for an empty name, the stored instance when one matches, and otherwise a
        /// new site that is not added to SiteList.
        /// </summary>
        public FileMetadataSite GetSite(string siteName)
        {
            FileMetadataSite site = null;
            if (!string.IsNullOrEmpty(siteName))
            {
                site = new FileMetadataSite(siteName);
                // IndexOf relies on FileMetadataSite equality to find the stored instance from a
                // fresh one.
                int found = SiteList.IndexOf(site);
                if (found >= 0)
                {
                    site = SiteList[found];
                }
            };
            return site;
        }

        /// <summary>
        /// This will add the single metadata result to the stored list of all metadata results this metadata manger
        /// currently is handling.  The metadata list will be updated and broadcast out to the metadata listeners.
        /// </summary>
        public void AddNewFileMetadata(MetadataBase fileMetadata)
        {
            // Matching requires FileName, FilePath and Category to agree, ignoring case. A file
            // whose category changed therefore counts as unknown and goes through ProcessMetadata,
            // which replaces its AllMetadataList entry by path.
            FileMetadata existingFullFileMetadata = FindMatchingFullFileMetadata(fileMetadata);

            if (existingFullFileMetadata != null)
            {
                //We already have the file metadata, but we need to update the site metadata and copy the new metadata state into the existing full file metadata.
                ProcessSiteAreaEquipment(fileMetadata);
                // Copies the new values into the object already in the lists instead of swapping
                // it, so views that hold that object see the change.
                CopyFileMetadata(fileMetadata, existingFullFileMetadata);

                //The app is not capable of opening this file, so we don't expose it via the FileMetadataList
                if (CanOpenFileInCurrentApplication(fileMetadata))
                {
                    // Re-inserts the existing object into FileMetadataList by path; files of other
                    // applications stay only in AllMetadataList.
                    UpdateFileMetadataList(existingFullFileMetadata);
                }
            }
            else
            {
                //We don't know about this file, process the metadata like normal.
                ProcessMetadata(fileMetadata);
            }

            // Rewrites the whole cache file after each single added file.
            SaveFileMetadataToCache();
            OnPropertyChanged("ThumbnailList");
        }

        /// <summary>
        /// Finds a FileMatadata object in FullFileMetadataList that matches values in the given MetadataBase object.
        /// </summary>
        /// <param name="fileMetadata">MetadataBase to match against.</param>
        /// <returns>Matching FileMetadata object.</returns>
        private FileMetadata FindMatchingFullFileMetadata(MetadataBase fileMetadata)
        {
            // Held while FullFileMetadataList copies AllMetadataList, so the copy is not taken
            // while another thread changes the list.
            lock (ResourceLock)
            {
                return FullFileMetadataList.FirstOrDefault(x => IsMatchingMetadata(x, fileMetadata));
            }
        }

        /// <summary>
        /// Checks whether two MetadataBase objects are the same file.
        /// </summary>
        /// <param name="existingMetadata">Original metadata object.</param>
        /// <param name="newMetadata">New metadata object to match against.</param>
        /// <returns>True if these two objects point to the same file.</returns>
        private bool IsMatchingMetadata(FileMetadata existingMetadata, MetadataBase newMetadata)
        {
            // string.Compare returns 0 for two nulls, so two entries without a category still
            // match.
            if (
                string.Compare(existingMetadata.FileName, newMetadata.FileName, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                string.Compare(existingMetadata.FilePath, newMetadata.FilePath, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                string.Compare(existingMetadata.Category, newMetadata.Category, StringComparison.InvariantCultureIgnoreCase) == 0
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Delegates to the source's CopyTo; the target keeps its identity.
        /// </summary>
        public void CopyFileMetadata(IMetadataBase source, IMetadataBase target)
        {
            source.CopyTo(target);
        }

        /// <summary>
        /// Adds the given category to the file metadata manager tracking.
        /// </summary>
        /// <param name="categoryCandidate">The category name.</param>
        /// <param name="addAllCategories">True to add an 'All categories' entry</param>
        public bool AddCategory(string categoryCandidate, bool addToAllDetectedCategoriesOnly = false, bool addAllCategories = true)
        {
            // This function normally returns false but if a new addin version was installed
            // it could also return true after a new category was added.
            bool categoryAdded = false;
            // Monitor locks are re-entrant, so RenameCategory can call this while it already holds
            // ResourceLock.
            lock (ResourceLock)
            {
                try
                {
                    // Returns before the "All categories" entry is added, so a blank name changes
                    // nothing.
                    if (string.IsNullOrWhiteSpace(categoryCandidate))
                    {
                        return false;
                    }

                    // The single & evaluates both sides but gives the same result as &&. On an
                    // empty list, AddCategory("Valves") adds the localized "All categories" entry
                    // first and then "Valves", and returns true.
                    if (!this.CategoryList.Contains(Resources.ResourceManager.GetString("CategoriesControl_AllCategories", CurrentCulture)) & addAllCategories)
                    {
                        CategoryMetadata allCategories = new CategoryMetadata
                        {
                            CategoryEnglishName = "All Categories",
                            CategoryName = Resources.ResourceManager.GetString("CategoriesControl_AllCategories", CurrentCulture),
                            IsDefault = false,
                            UseLocalizedValue = true
                        };
                        // Only the name reaches the list; the CategoryMetadata built above is not
                        // stored, so the repository entry comes from OnCollectionChanged as a
                        // plain category.
                        this.CategoryList.Add(allCategories.CategoryName);
                        OnPropertyChanged("CategoryList");
                    }

                    //Checking the all categories list helps us determine if this is a new category or not. When
                    //migrating categories from old addin versions we want to consider only categories found in the
                    //existing files for comparison which will accurately track new file locations.
                    if (!this.CategoryList.Any(single => string.Compare(single, categoryCandidate, StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        // The check above ignores case, so "valves" is not added when "Valves"
                        // exists and the call returns false.
                        categoryAdded = true;
                        this.CategoryList.Add(categoryCandidate);
                        OnPropertyChanged("CategoryList");
                    }

                    // Used for files of other applications: the name appears in CategoryList but
                    // not in CurrentAppCategoryList.
                    if (addToAllDetectedCategoriesOnly)
                    {
                        return categoryAdded;
                    }

                    // Also ignores case, so each name appears once in CurrentAppCategoryList.
                    if (!this.CurrentAppCategoryList.Any(single => string.Compare(single, categoryCandidate, StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        this.CurrentAppCategoryList.Add(categoryCandidate);
                    }
                }
                catch (Exception ex)
                {
                    // Same pattern as elsewhere in the class: off the constructing thread the
                    // error is logged and the call returns; on that thread it is rethrown.
                    if (!IsInMainThread)
                    {
                        _logger.Debug("AddCategory(" + categoryCandidate + "...) failed.", ex);
                        return categoryAdded;
                    }
                    throw;
                }

                return categoryAdded;
            }
        }

        /// <summary>
        /// Changes the category name for all the entries in the given oldCategoryName to the new given category.
        /// </summary>
        public bool RenameCategory(string oldCategoryName, string newCategoryName, ref string firstErrorFilePath)
        {
            // The whole rename runs under ResourceLock. It returns true at once when the names
            // differ only in case, and false when any tracked file already uses the new name.
            lock (ResourceLock)
            {
                if (string.Compare(oldCategoryName, newCategoryName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return true;
                }

                // Check for duplicates first
                if (AllMetadataList.Any(single => string.Compare(single.Category, newCategoryName, StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    return false;
                }

                // Keeps references to the tracked objects, so UpdateDocumentCategory changes the
                // Category and FilePath of the entries in AllMetadataList directly.
                var filesWithCategoryToChange = AllMetadataList.Where(single => string.Compare(single.Category, oldCategoryName, StringComparison.InvariantCultureIgnoreCase) == 0).ToArray();

                // Check for no permissions on file (not on the single item, but grab the first one to display)
                foreach (var fileMetadata in filesWithCategoryToChange)
                {
                    // Every file is checked before any is changed, so one locked or read-only file
                    // stops the rename with nothing rewritten, and its path is returned through
                    // firstErrorFilePath.
                    try
                    {
                        // Opening with ReadWrite and closing at once tests write access without
                        // changing the file.
                        using (File.Open(fileMetadata.FilePath, FileMode.Open, FileAccess.ReadWrite))
                        { }
                    }
                    catch (Exception)
                    {
                        firstErrorFilePath = fileMetadata.FilePath;
                        return false;
                    }
                }

                foreach (var fileMetadata in filesWithCategoryToChange)
                {
                    try
                    {
                        // A failure on one file is logged and the loop goes on, so some files may
                        // keep the old category.
                        UpdateDocumentCategory(fileMetadata, newCategoryName);
                    }
                    catch (Exception e)
                    {
                        _logger.Debug(e.Message);
                    }
                }



                //Remove the category from the manger tracking if we didn't find anything that matched after the update
                if (AllMetadataList.All(single => string.Compare(single.Category, oldCategoryName, StringComparison.InvariantCultureIgnoreCase) != 0))
                {
                    // Runs only when no tracked item still has the old name. If any file kept it,
                    // the category stays listed.
                    this.CategoryList.Remove(oldCategoryName);
                    this.CurrentAppCategoryList.Remove(oldCategoryName);
                }

                // Update default category
                if (string.Compare(oldCategoryName, this.DefaultCategory, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // The default category follows the rename, compared without case.
                    this.DefaultCategory = newCategoryName;
                }

                // Add new category
                if (AllMetadataList.Any(single => string.Compare(single.Category, newCategoryName, StringComparison.InvariantCultureIgnoreCase) == 0) || !filesWithCategoryToChange.Any())
                {
                    // Reached when files now carry the new name, or when no file had the old one.
                    // Example: renaming "Pipes" to "Valves" with three "Pipes" files rewrites the
                    // three, removes "Pipes" from both lists and adds "Valves" to both.
                    this.AddCategory(newCategoryName, false, true);
                }
                else if (AllMetadataList.Any(single => string.Compare(single.Category, newCategoryName, StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    this.AddCategory(newCategoryName, true);
                }

                // Raised even when no list changed.
                OnPropertyChanged("CategoryList");
                return true;
            }
        }

        /// <summary>
        /// Returns null for an empty path. Otherwise it returns the stored entry for that path, or
        /// the given one once it has been added.
        /// </summary>
        public FileLocation AddFileLocation(FileLocation fileLocation)
        {
            if (string.IsNullOrEmpty(fileLocation.DirectoryPath))
            {
                return null;
            }

            List<FileLocation> tempList = GetSafeFileLocationList();
            // IsPathEqual chooses the match. If two stored entries match, SingleOrDefault throws.
            FileLocation existingLocation = tempList.Where(single => single.DirectoryPath.IsPathEqual(fileLocation.DirectoryPath)).SingleOrDefault();
            // IndexOf(null) gives -1 when the path is new.
            int locationIndex = tempList.IndexOf(existingLocation);

            LoggingUtilities.TraceMethodStarts(MethodBase.GetCurrentMethod().Name + " : " + fileLocation.DirectoryPath + "locationIndex:" + locationIndex.ToString());

            // The default location is returned as it is: not moved, harvested or saved.
            if (locationIndex == 0)
            {
                return tempList[locationIndex];
            } 
            else
            {
                lock (ResourceLock)
                {
                    if (locationIndex > 0)
                    {
                        // The stored object replaces the argument, so its harvested flag and title
                        // are kept.
                        fileLocation = FileLocationList[locationIndex];
                        FileLocationList.Remove(fileLocation);
                        // Example: [Default, A, B] with B passed becomes [Default, B, A].
                        FileLocationList.Insert(1, fileLocation); // Insert the location in the second position (first after the default location)
                    }
                    else if (FileLocationList.Count > 0)
                    {
                        // A new path also goes to index 1, behind the default location.
                        FileLocationList.Insert(1, fileLocation);
                    }
                    else
                    {
                        // On an empty list the first location takes index 0, the place the default
                        // location normally holds.
                        FileLocationList.Add(fileLocation);
                    }
                }
            }

            // Network drives are not harvested and stay marked unharvested.
            if (!fileLocation.FileMetadataHarvested)
            {
                try
                {
                    // DriveInfo does not take UNC roots such as \\server\share and throws
                    // ArgumentException for them, so those locations are logged here and stay
                    // unharvested.
                    DriveInfo newRoot = new DriveInfo(Path.GetPathRoot(fileLocation.DirectoryPath));

                    //if local file path, populate metadata from folder else add a watcher to watch the folder.
                    if (newRoot.DriveType != DriveType.Network)
                    {
                        // Runs on the calling thread, inside no lock.
                        PopulateMetadataFromFolder(fileLocation.DirectoryPath);
                        fileLocation.FileMetadataHarvested = true;
                    }
                }
                catch (ArgumentException ex)
                {
                    _logger.Error("An error occurred when obtaining drive information for " + fileLocation.DirectoryPath, ex);
                }
            }

            // The list and the cache are saved even when an existing location was only moved.
            WriteFileLocationListToXML();
            SaveFileMetadataToCache();
            OnPropertyChanged("FileLocationList");

            LoggingUtilities.TraceMethodEnds(MethodBase.GetCurrentMethod().Name + " : " + fileLocation.DirectoryPath + "locationIndex:" + locationIndex.ToString());
            return fileLocation;
        }

        /// <summary>
        /// Determines whether the passed in file can be opened by this application
        /// </summary>
        /// <param name="fileMetadata">MetadataBase of the document.</param>
        public bool CanOpenFileInCurrentApplication(IMetadataBase fileMetadata)
        {
            // Returns false when no application id is set. Otherwise it returns true when the file
            // names no application, when this app is the lite or pro custom app, or when the ids
            // match exactly.
            if (string.IsNullOrEmpty(this._applicationId))
            {
                return false;
            }

            // This rule differs from ProcessMetadata's. With id CUSTOM_PRO and a file from
            // application "X", this returns true, while ProcessMetadata keeps such a file out of
            // FileMetadataList unless CanOpenAllFiles is set.
            return string.IsNullOrEmpty(fileMetadata.Application)
                || this._applicationId == ApplicationConstants.CUSTOM_LITE_APP_NAME
                || this._applicationId == ApplicationConstants.CUSTOM_PRO_APP_NAME
                || fileMetadata.Application == this._applicationId;
        }

        public bool AppIsUniversal()
        {
            // True when this manager's id is either custom app name, whatever the file.
            return this._applicationId == ApplicationConstants.CUSTOM_LITE_APP_NAME
                || this._applicationId == ApplicationConstants.CUSTOM_PRO_APP_NAME;
        }

        /// <summary>
        /// Iterates through all of the file locations and populates the tracking lists based on the contents of those locations.
        /// </summary>
        public void PopulateFileLocationMetadata(bool forceHarvest = false)
        {
            // Harvests every location not yet marked harvested. forceHarvest first empties the
            // metadata lists and clears every flag, so all folders are read again.
            Stopwatch timer = new Stopwatch();
            timer.Start();

            try
            {
                // CategoryList and SiteList are not cleared, so names from files that are gone
                // stay listed.
                if (forceHarvest)
                {
                    lock (ResourceLock)
                    {
                        FileMetadataList.Clear();
                        SchemeFilesMetadata.Clear();
                        AllMetadataList.Clear();
                        JobMetadataList.Clear();
                    }
                }
                // Counts every location, harvested or not, against MaxFileLocationListLength.
                int i = 0;
                foreach (var fileLocation in GetSafeFileLocationList())
                {
                    // The flag is cleared on the stored object, since the snapshot holds the same
                    // references.
                    if (forceHarvest)
                    {
                        fileLocation.FileMetadataHarvested = false;
                    }

                    i++;
                    // PopulateMetadataFromFolder catches its own errors, so a failing folder is
                    // still marked harvested.
                    if ((i <= MaxFileLocationListLength) && !fileLocation.FileMetadataHarvested)
                    {
                        PopulateMetadataFromFolder(fileLocation.DirectoryPath);
                        fileLocation.FileMetadataHarvested = true;
                    }
                }

                // Saved after the loop, so the cache holds every folder read in this pass.
                WriteFileLocationListToXML();
                SaveFileMetadataToCache();
                OnPropertyChanged("CategoryList");
            }
            catch (Exception ex)
            {
                // Same pattern as elsewhere: on a background thread the error is logged and the
                // method returns; on the constructing thread it is rethrown.
                if (!IsInMainThread)
                {
                    _logger.Error("PopulateFileLocationMetadata() failed", ex);
                    return;
                }
                throw;
            }
            finally
            {
                timer.Stop();
                _logger.InfoFormat("PopulateFileLocationMetadata() completed in " + (timer.ElapsedMilliseconds / 1000) + "sec.");
            }
        }

        /// <summary>
        /// Populate the recent file list observable collection.  Throw out anything that has an invalid path or does not
        /// have the proper file extension.
        /// </summary>
        public void PopulateRecentFilesList()
        {
            // Checks each recent file again and tells RecentFilesManager what to keep and what to
            // drop.
            LoggingUtilities.TraceMethodStarts(nameof(PopulateRecentFilesList));
            List<string> recentFilesToBeRemoved = new List<string>();
            List<IFileMetadata> recentFilesToBeAdded = new List<IFileMetadata>();

            try
            {
                // Iterates a copy, since UpdateRecentFileList changes the list afterward.
                foreach (string file in RecentFilesManager.RecentFileList.Files.ToArray())
                {
                    // A missing file is dropped. A file that fails to read is also dropped,
                    // through the catch below.
                    if (File.Exists(file))
                    {
                        try
                        {
                            //update the recent file metadata to conform to the new documents scheme
                            FileMetadata fileMetadata = GetFileMetadata(file);

                            // When GetFileMetadata returns null, the path is neither added nor
                            // removed, so it stays in the recent list without metadata.
                            if (fileMetadata != null)
                            {
                                //This is to make sure recent files are filtered by their application.
                                if (this.CanOpenFileInCurrentApplication(fileMetadata) || CanOpenAllFiles)
                                {
                                    // GetMetadata reads from a stream and has no path, so the
                                    // recent list's own path is set on the result.
                                    fileMetadata.FilePath = file;
                                    recentFilesToBeAdded.Add(fileMetadata);
                                }
                                else
                                {
                                    // Files of another application are removed from this app's
                                    // recent list unless CanOpenAllFiles is set.
                                    recentFilesToBeRemoved.Add(file);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            recentFilesToBeRemoved.Add(file);
                            continue;
                        }
                    }
                    else
                    {
                        recentFilesToBeRemoved.Add(file);
                    }
                }

                // One call applies all additions and removals together.
                RecentFilesManager.UpdateRecentFileList(recentFilesToBeAdded, recentFilesToBeRemoved);
                OnPropertyChanged("ThumbnailList");
            }
            catch (Exception ex)
            {
                if (!IsInMainThread)
                {
                    _logger.Error("PopulateRecentFilesList() failed", ex);
                }
                else
                {
                    throw;
                }
            }
            LoggingUtilities.TraceMethodEnds(nameof(PopulateRecentFilesList));
        }

        /// <summary>
        /// Gets the metadata for the individual file.
        /// </summary>
        /// <param name="designFilePath">The full path to the design file.</param>
        /// <returns>The metadata if the file still exists.</returns>
        private FileMetadata GetFileMetadata(string designFilePath)
        {
            // Returns a bare name-and-path entry for scheme files, parsed header metadata for
            // other files, or null.
            FileMetadata fileMetadata = null;

            // we need to recheck this because it may have just been moved
            string fileExtension = Path.GetExtension(designFilePath);

            // Path.GetExtension returns null only for a null path; a file without an extension
            // gives "" and is parsed like a label.
            if (fileExtension != null)
            {
                // Example: "Plant.lmd" gives "lmd", which matches a scheme entry "lmd" but not
                // ".lmd".
                string fileExtensionWithoutDot = fileExtension.Replace(".", string.Empty);

                // then it is a LMD file but actual file does not exist. the next record in the recent file view should be moved to the top.
                if (SchemeExtensions.Any(x => string.Equals(x, fileExtensionWithoutDot, StringComparison.CurrentCultureIgnoreCase)))
                {
                    // Scheme files are not opened; PopulateRecentFilesList has already checked
                    // that they exist.
                    fileMetadata = new FileMetadata
                    {
                        FilePath = designFilePath,
                        FileName = Path.GetFileNameWithoutExtension(designFilePath)
                    };
                }
                else
                {
                    // FileShare.ReadWrite lets the header be read while another process has the
                    // file open for writing.
                    using (FileStream fileStream = new FileStream(designFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // We are not removing any missing links here since someone else may be working on one or more files that are shared.

                        fileMetadata = GetMetadata(fileStream, false) as FileMetadata;
                    }
                }
            }

            return fileMetadata;
        }

        /// <summary>
        /// Reloads the saved locations and makes defaultLocation the default entry at index 0. The
        /// caller's choice decides whether the cache is saved when a new default has to be created.
        /// </summary>
        public void UpdateLocations(string defaultLocation, bool allowReSaveOfCache = true)
        {
            lock (ResourceLock)
            {
                // Replaces FileLocationList with the saved entries whose folders still exist, each
                // marked unharvested.
                ReadFileLocationXMLFile();
                // Runs after the reload, so it searches the saved entries and not those held
                // before.
                FileLocation entry = FileLocationList.Where(single => single.DirectoryPath.IsPathEqual(defaultLocation)).FirstOrDefault();
                FileLocation prevDefaultLocation = FileLocationList.Where(single => single.DefaultDocumentsLocation).FirstOrDefault();

                if (entry != null)
                {
                    // Already the default: only the title is refreshed, which picks up the current
                    // resource language.
                    if (entry.DefaultDocumentsLocation)
                    {
                        entry.Title = Resources.FileDataManager_DefaultLocationTitle;
                    }
                    else
                    {
                        // Example: saved [C:\Old (default), D:\X] with default D:\X becomes [D:\X
                        // default, C:\Old titled "Old"].
                        UpdateExistingLocationAsDefault(entry, prevDefaultLocation);
                    }
                }
                else
                {
                    // Unlike the other two branches, this one also harvests the new folder at
                    // once.
                    CreateNewDefaultLocation(prevDefaultLocation, defaultLocation);
                    if (allowReSaveOfCache)
                    {
                        SaveFileMetadataToCache();
                    }
                }
                OnPropertyChanged("FileLocationList");
            }
        }

        /// <summary>
        /// Method that creates the default location.
        /// </summary>
        /// <param name="prevDefaultLocation">The prev default location.</param>
        /// <param name="defaultLocation">The default location.</param>
        private void CreateNewDefaultLocation(FileLocation prevDefaultLocation, string defaultLocation)
        {
            // Builds the new default entry, decides what becomes of the previous default, then
            // harvests the new folder and saves the list.
            FileLocation newLocation = new FileLocation();
            newLocation.DirectoryPath = defaultLocation;
            newLocation.Title = Resources.FileDataManager_DefaultLocationTitle;
            newLocation.DefaultDocumentsLocation = true;

            // when new default location is creating already exist locations should be set as normal locations.
            if (prevDefaultLocation != null)
            {
                // The previous default stays as an ordinary location, titled with its folder name,
                // only when some known file lives directly in that folder; otherwise it is
                // removed.
                if (FullFileMetadataList.Any(single => prevDefaultLocation.DirectoryPath.IsPathEqual(Directory.GetParent(single.FilePath).FullName)))
                {
                    prevDefaultLocation.Title = new DirectoryInfo(prevDefaultLocation.DirectoryPath).Name;
                    prevDefaultLocation.DefaultDocumentsLocation = false;
                }
                else
                {
                    FileLocationList.Remove(prevDefaultLocation);
                }
            }
            // Index 0 is the position the rest of the class treats as the default location.
            FileLocationList.Insert(0, newLocation);
            // Marked harvested so the later PopulateFileLocationMetadata pass skips this folder.
            PopulateMetadataFromFolder(newLocation.DirectoryPath);
            newLocation.FileMetadataHarvested = true;
            WriteFileLocationListToXML();
        }

        /// <summary>
        /// Updates the existing location as default.
        /// </summary>
        /// <param name="existingLocation">The existing location.</param>
        /// <param name="prevDefaultLocation">The prev default location.</param>
        private void UpdateExistingLocationAsDefault(FileLocation existingLocation, FileLocation prevDefaultLocation)
        {
            // Promotes a saved location without harvesting it; the later harvest pass still finds
            // it unharvested.
            existingLocation.Title = Resources.FileDataManager_DefaultLocationTitle;
            existingLocation.DefaultDocumentsLocation = true;
            // Move keeps the same object and raises a single move notification.
            FileLocationList.Move(FileLocationList.IndexOf(existingLocation), 0);
            // The previous default stays in the list as an ordinary location named after its
            // folder.
            if (prevDefaultLocation != null)
            {
                prevDefaultLocation.Title = new DirectoryInfo(prevDefaultLocation.DirectoryPath).Name;
                prevDefaultLocation.DefaultDocumentsLocation = false;
            }
            WriteFileLocationListToXML();
        }

        /// <summary>
        /// Attempts to create the requested storage folder and returns true if we were successful in creating the folder in
        /// addition to the scenario where the folder already exists.
        /// </summary>
        public static bool TryCreateStorageFolder(string storageFolder)
        {
            // Returns true when the folder exists or is created. Any failure to create it returns
            // false instead of throwing.
            if (!Directory.Exists(storageFolder))
            {
                try
                {
                    Directory.CreateDirectory(storageFolder);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For example, "Pipe" gives "Pipe.VELMENIX", and with category "Valves" the overload gives
        /// "Pipe - Valves.VELMENIX".
        /// </summary>
        public string BuildFileName(string documentName)
        {
            return string.Format("{0}.{1}", documentName, FileMetadataManager.DocumentsExtension);
        }

        public string BuildTemplateEditorFileName(string documentName)
        {
            // Example: "Pipe" gives "Pipe.BWT".
            return string.Format("{0}.{1}", documentName, FileMetadataManager.TemplateEditorDocumentsExtension);
        }

        public string BuildFileName(string documentName, string categoryName)
        {
            return string.Format("{0} - {1}.{2}", documentName, categoryName, FileMetadataManager.DocumentsExtension);
        }

        public string BuildTemplateEditorFileName(string documentName, string categoryName)
        {
            return string.Format("{0} - {1}.{2}", documentName, categoryName, FileMetadataManager.TemplateEditorDocumentsExtension);
        }

        public string BuildJobName(string documentName, string extension)
        {
            // Example: "Pipe" gives "Pipe.BWJ"; the extension argument does not change the result.
            return string.Format("{0}.{1}", documentName, FileMetadataManager.JobsExtension);
        }

        public string BuildJobName(string documentName, string categoryName, string extension)
        {
            // Example: "Pipe" with "Valves" gives "Pipe - Valves.BWJ".
            return string.Format("{0} - {1}.{2}", documentName, categoryName, FileMetadataManager.JobsExtension);
        }

        #region Initialization Private Methods

        /// <summary>
        /// Loads the categories from the local category repository.
        /// </summary>
        private void InitializeCategories()
        {
            // Creates a new repository from _addinsCommonDataPath and loads its names into
            // _allCategories, replacing what was there.
            lock (ResourceLock)
            {
                //Load categories
                _localCategoryRepository = new CategoryRepository(_addinsCommonDataPath);
                // The first time this runs, no handler is attached, so clearing and refilling
                // write nothing back. OnCollectionChanged ignores the Reset raised by Clear on
                // later runs.
                _allCategories.Clear();
                _allCategories.AddRange(_localCategoryRepository.FindAll().Select(category => category.CategoryName));
                // Attached only after the list is filled, so later additions and removals reach
                // the repository.
                _allCategories.CollectionChanged += OnCollectionChanged;
            }
        }

        #endregion Initialization Private Methods

        /// <summary>
        /// Initializes the properties.
        /// </summary>
        private void InitializeProperties()
        {
            // Every constructor calls this first, so the collections exist before any other step
            // touches them.
            FileMetadataList = new ObservableCollection<FileMetadata>();
            AllMetadataList = new ObservableCollection<MetadataBase>();
            SchemeFilesMetadata = new ObservableCollection<FileMetadata>();

            RecentFilesManager = new FileManager.RecentFileManager(MAX_NUM_OF_RECENT_FILES);
            FileNameList = new ObservableCollection<string>();
            FileLocationList = new ObservableCollection<FileLocation>();

            AuthorList = new ObservableCollection<string>();

            KeywordsList = new ObservableCollection<string>();
            SiteList = new ObservableCollection<FileMetadataSite>();

            CurrentAppCategoryList = new List<string>();
            _allCategories = new ObservableCollection<string>();

            // The thread that constructs the manager becomes the one that IsInMainThread
            // recognises.
            _uiThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Loads the cache file if the file is present.
        /// </summary>
        /// <returns>All the local file metadata from a cache file based on the timestamp for a file.</returns>
        private IEnumerable<FileMetadataCacheModelXML> LoadFileMetadataCache()
        {
            // Returns the cached entries whose files still exist in their recorded folder. It
            // returns an empty list when there is no cache file, when it cannot be copied, or when
            // it cannot be parsed.
            Stopwatch sw = Stopwatch.StartNew();
            List<FileMetadataCacheModelXML> listToReturn = new List<FileMetadataCacheModelXML>();

            string pathToCacheFile = Path.Combine(this._addinsCommonDataPath, FileMetadataManager.FileMetadataFile);
            if (!File.Exists(pathToCacheFile))
            {
                return listToReturn;
            }

            // The cache is copied to a temporary file first, so another process writing the real
            // file is not blocked while it is parsed.
            FileInfo tempFile = new FileInfo(Path.GetTempFileName());
            int numberOfTries = 4;
            // Up to four attempts 250 ms apart, about one second in total.
            while (numberOfTries > 0)
            {
                try
                {
                    // I would rather attempt to open the real file when using the file wacher than wait
                    File.Copy(pathToCacheFile, tempFile.FullName, true);
                    break;
                }
                catch (System.Exception)
                {
                    Thread.Sleep(250);
                    numberOfTries--;
                }
            }

            // Four failures bring the counter to 0.
            if (numberOfTries == 0)
            {
                return listToReturn;
            }

            SavedFileMetadataCache savedCache = new SavedFileMetadataCache();

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SavedFileMetadataCache));

                // TryToOpenCacheFile opens the temporary copy exclusively; subclasses may override
                // how it is opened.
                using (FileStream stream = TryToOpenCacheFile(tempFile))
                {
                    savedCache = (SavedFileMetadataCache)serializer.Deserialize(stream);
                }

                // Folders that no longer exist are dropped without a log line.
                foreach (var cache in savedCache.FileMetadataCache)
                {
                    if (Directory.Exists(cache.FileDirectory))
                    {
                        DirectoryInfo di = new DirectoryInfo(cache.FileDirectory);
                        var dirFiles = di.GetFiles();
                        foreach (var metadataCache in cache.FileMetadataCacheModelXMLs)
                        {
                            // The comparison is exact and case-sensitive. An entry whose path
                            // differs from the disk name only in case is logged as a CacheMiss and
                            // left out.
                            if (dirFiles.Any(x => x.FullName == metadataCache.FilePath))
                            {
                                listToReturn.Add(metadataCache);
                            }
                            else
                            {
                                _logger.Info("CacheMiss: " + metadataCache.FilePath);
                            }
                        }
                    }
                }

                sw.Stop();
                _logger.Info("Loading CacheFile Count: " + listToReturn.Count().ToString());
                _logger.Info("Loading CacheFile time in ms: " + sw.ElapsedMilliseconds.ToString());
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException is what XmlSerializer throws for malformed XML.
                // Deleting the real file lets the next save write a fresh one.
                _logger.Error("The FileMetaDataCache.xml file could not be read correctly. Removing the file.", ex);
                TryToDeleteFile(pathToCacheFile);
            }
            finally
            {
                if (tempFile != null)
                {
                    // The temporary copy is removed whether parsing succeeded or not.
                    TryToDeleteFile(tempFile.FullName);
                }
            }

            return listToReturn;
        }

        /// <summary>
        /// Adds the cache items to local files.
        /// </summary>
        /// <param name="cachedItems">The cached items.</param>
        private void AddCacheItemsToLocalFiles(IEnumerable<FileMetadataCacheModelXML> cachedItems)
        {
            // Rebuilds FileMetadata objects from cache entries and sends each through
            // ProcessMetadata, so categories and sites are filled as if the file had been read. An
            // exception stops the remaining items and is logged.
            try
            {
                FileMetadata storedMetadataResult = null;

                foreach (var cachedItem in cachedItems)
                {
                    // Example: "Order.BWJ" gives "BWJ", which matches JobsExtension, so the entry
                    // is skipped here.
                    string fileExtension = Path.GetExtension(cachedItem.FilePath).Replace(".", string.Empty);
                    // Job entries are skipped, so harvesting finds jobs as new files and reads
                    // them from their archives.
                    if (string.Compare(JobsExtension, fileExtension, StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        storedMetadataResult = new FileMetadata();
                        storedMetadataResult.InitializeFromCacheModel(cachedItem);
                        storedMetadataResult.UpdateFileNameFromPath();
                        // The cached object goes in without its file being opened, so a file
                        // changed since the cache was written keeps the cached values.
                        ProcessMetadata(storedMetadataResult);
                    }
                }
            }
            catch (Exception e)
            {
                // Logged at error level; entries processed before the failure stay in the lists.
                _logger.Error("Error Adding cache items to Local files", e);
            }
        }

        /// <summary>
        /// On the constructing thread this does nothing while background initialization runs. The
        /// background work itself runs on other threads and is not skipped. Checks run in a fixed
        /// order: VELMENIX, BWJ, scheme extensions, then any other extension. Every branch is reached
        /// only for extensions listed in ExtensionsToWorkWith.
        /// </summary>
        private void ProcessFile(string filePath)
        {
            // Skip file processing while the initialization thread is running
            if (!(IsInMainThread && IsInitializing))
            {
                // Example: "Tag.velmenix" gives "velmenix", which matches DocumentsExtension
                // without regard to case.
                string fileExtension = Path.GetExtension(filePath).Replace(".", string.Empty);

                // ToUpper on both sides gives a case-insensitive check that the extension is in
                // ExtensionsToWorkWith.
                if (ExtensionsToWorkWith.Any(x => x.ToUpper() == fileExtension.ToUpper()))
                {
                    if (String.Compare(FileMetadataManager.DocumentsExtension, fileExtension, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        MetadataBase metadataResult;
                        // Opened read-only with ReadWrite sharing, so a label open in an editor
                        // can still be scanned.
                        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            metadataResult = GetMetadata(stream, false);
                        }

                        // Document is invalid. Return of null is expected behavior.
                        if (metadataResult == null)
                        {
                            // An unreadable label is skipped quietly and is seen as new again on
                            // the next scan.
                            return;
                        }

                        // The metadata read from the stream carries no path, and both the list
                        // matching and the cache key depend on it.
                        metadataResult.FilePath = filePath;
                        ProcessMetadata(metadataResult);
                    }
                    else if (String.Compare(FileMetadataManager.JobsExtension, fileExtension, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // A job file is read as a zip archive, and only the JobMetadataFile entry
                        // is used. A missing entry or invalid XML throws, and
                        // PopulateMetadataFromFolder logs that and goes on.
                        using (ZipFile zipFile = new ZipFile(filePath))
                        {
                            ZipEntry e = zipFile[FileMetadataManager.JobMetadataFile];
                            using (MemoryStream stream = new MemoryStream())
                            {
                                e.Extract(stream);
                                // Extract leaves the stream at its end; rewinding lets Deserialize
                                // read from the start.
                                stream.Position = 0;
                                XmlSerializer deserializer = new XmlSerializer(typeof(JobMetadata));
                                object obj = deserializer.Deserialize(stream);

                                // The job keeps whatever FilePath the XML holds; the archive's own
                                // path is not set here.
                                ProcessMetadata((JobMetadata)obj);
                                return;
                            }
                        }
                    }
                    else if (SchemeExtensions.Any(x => string.Equals(x, fileExtension, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        // Scheme files get only a path and a name, with no category or site.
                        FileMetadata item = new FileMetadata
                        {
                            FilePath = filePath,
                            FileName = Path.GetFileNameWithoutExtension(filePath)
                        };

                        // They are not added to AllMetadataList, so they are not cached and each
                        // scan reaches this branch again. The Contains checks decide through
                        // FileMetadata's equality whether the file is listed twice.
                        if (!FileMetadataList.Contains(item) && !SchemeFilesMetadata.Contains(item))
                        {
                            FileMetadataList.Add(item);
                            SchemeFilesMetadata.Add(item);
                        }
                    }
                    else if (ExtensionsToWorkWith.Any(item => item.Equals(fileExtension, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // Every other listed extension is parsed as a label design.
                        string parentDirectory = Path.GetDirectoryName(filePath);
                        bool extensionFound = true;

                        //If the file is an L6F/L6T/L5F/L5T file, we want to make sure it is contained within the LM default directories.
                        if (fileExtension == "L6F" || fileExtension == "L6T" || fileExtension == "L5F" || fileExtension == "L5T")
                        {
                            //If the LM file was stored in one of the LM default folders, allow it to process normally, otherwise ignore it.
                            if (parentDirectory == OpenControlsViewModel.LM6FilePath || parentDirectory == OpenControlsViewModel.LM6TemplatePath
                                || parentDirectory == OpenControlsViewModel.LM5FilePath || parentDirectory == OpenControlsViewModel.LM5TemplatePath)
                            {
                                extensionFound = true;
                            }
                            else
                            {
                                extensionFound = false;
                            }
                        }

                        if (extensionFound)
                        {
                            MetadataBase metadataResult;
                            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                metadataResult = GetMetadata(stream, false);
                            }

                            // Document is invalid. Return of null is expected behavior.
                            if (metadataResult == null)
                            {
                                return;
                            }

                            //Why are we setting this again? Isn't it a copy?
                            metadataResult.FilePath = filePath;
                            // Goes through the same application and category rules as a label
                            // file.
                            ProcessMetadata(metadataResult);
                        }
                    }
                }
            }
        }

        private void ProcessMetadata(MetadataBase fileMetadata)
        {
            // Skip metadata processing while the initialization thread is running
            if (!(IsInMainThread && IsInitializing))
            {
                // Both the file's application and this manager's id must be in
                // _relatedApplications.
                bool appIsUniversal = _relatedApplications.Contains(fileMetadata.Application) &&
                    _relatedApplications.Contains(this._applicationId);

                // Example: id "A", file from "B", CanOpenAllFiles false, neither in the related
                // list: the file goes only to AllMetadataList, and its category goes to
                // CategoryList but not to CurrentAppCategoryList.
                if (this._applicationId == null || fileMetadata.Application == this._applicationId || CanOpenAllFiles || appIsUniversal)
                {
                    UpdateFileMetadataList(fileMetadata);
                    // Returns whether the name was new; the result is not needed here.
                    this.AddCategory(fileMetadata.Category);
                }
                else
                {
                    this.AddCategory(fileMetadata.Category, true);
                }

                // Every processed item, openable or not, is recorded in AllMetadataList and in the
                // site list.
                UpdateAllFileMetadataList(fileMetadata);
                ProcessSiteAreaEquipment(fileMetadata);
            }
        }

        /// <summary>
        /// Keeps one entry per FilePath, compared exactly with ==. A replaced entry moves to the
        /// end of the list.
        /// </summary>
        private void UpdateAllFileMetadataList(MetadataBase fileMetadata)
        {
            lock (ResourceLock)
            {
                MetadataBase existingMetadata = AllMetadataList.Where(f => f.FilePath == fileMetadata.FilePath).FirstOrDefault();

                if (existingMetadata != null)
                {
                    AllMetadataList.Remove(existingMetadata);
                }

                AllMetadataList.Add(fileMetadata);
            }
        }

        /// <summary>
        /// Updates to the file metadata list.
        /// </summary>
        private void UpdateFileMetadataList(MetadataBase fileMetadata)
        {
            // Skip update if called from ProcessJob
            if (!(fileMetadata is FileMetadata))
            {
                return;
            }

            lock (ResourceLock)
            {
                // Same rule as for AllMetadataList: one entry per exact FilePath, with the new one
                // at the end.
                FileMetadata existingMetadata = FileMetadataList.Where(f => f.FilePath == fileMetadata.FilePath).FirstOrDefault();

                if (existingMetadata != null)
                {
                    FileMetadataList.Remove(existingMetadata);
                }

                // Job metadata never reaches this line, because of the type check above.
                FileMetadataList.Add(fileMetadata as FileMetadata);
            }
        }

        /// <summary>
        /// Files without a site are ignored. A new site is added and announced; for a known site,
        /// the stored instance receives the file and the change is announced only when AddMetadata
        /// returns true.
        /// </summary>
        private void ProcessSiteAreaEquipment(MetadataBase fileMetadata)
        {
            try
            {
                bool containsProperty = false;

                if (!string.IsNullOrEmpty(fileMetadata.Site))
                {
                    // Work out the site - AND area / equipment hierarchy
                    FileMetadataSite metadataSite = new FileMetadataSite(fileMetadata.Site);

                    // Use the site defined
                    if (!SiteList.Contains(metadataSite))
                    {
                        // The site is added to the list before it receives its first file.
                        SiteList.Add(metadataSite);
                        metadataSite.AddMetadata(fileMetadata);
                        containsProperty = true;
                    }
                    else
                    {
                        int found = SiteList.IndexOf(metadataSite);
                        metadataSite = SiteList[found];
                        // Uses the stored instance so that every file of a site gathers in one
                        // object.
                        containsProperty = metadataSite.AddMetadata(fileMetadata);
                    }
                }

                if (containsProperty)
                {
                    OnPropertyChanged("SiteList");
                }
            }
            catch (System.Exception e)
            {
                if (!IsInMainThread)
                {
                    _logger.Debug("ProcessSiteAreaEquipment() failed.", e);
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Reads only the header data of the stream. Every caller here passes false for the
        /// part-name correction, and a null result marks an invalid document.
        /// </summary>
        private MetadataBase GetMetadata(Stream stream, bool updateIncorrectLabelPartname = true)
        {
            LabelDesignFile design = new LabelDesignFile(false);
            design.OpenHeaderData(stream, updateIncorrectLabelPartname);
            return LabelDesignFile.CreateFileMetadataFromLabelFile(design);
        }

        /// <summary>
        /// Rewrites the file with the new category, renames it to a name without the category, and
        /// updates Category and FilePath on the tracked object. A missing file throws
        /// FileNotFoundException, which RenameCategory logs.
        /// </summary>
        private void UpdateDocumentCategory(MetadataBase fileMetadata, string newCategoryName)
        {
            if (!File.Exists(fileMetadata.FilePath))
            {
                throw new FileNotFoundException(Resources.ErrOpenLabelFile, fileMetadata.FilePath);
            }

            // Jobs and labels are rewritten in different ways; other kinds of metadata are left
            // untouched.
            if (fileMetadata is JobMetadata)
            {

                string originalFileName = fileMetadata.FilePath;
                string extension = Path.GetExtension(fileMetadata.FilePath);
                // Example: FileName "Pipe" in C:\Jobs gives C:\Jobs\Pipe.BWJ.
                string newFileName = Path.Combine(Path.GetDirectoryName(fileMetadata.FilePath), BuildJobName(fileMetadata.FileName, extension));
                // not sure about this.
                fileMetadata.Category = newCategoryName;
                fileMetadata.FilePath = newFileName;

                // UTF-8 without a byte order mark.
                UTF8Encoding encoding = new UTF8Encoding(false);

                // Builds an archive holding the serialized metadata, encoded as UTF-8 without a
                // byte order mark, and saves it at the new path.
                using (ZipFile zip = new ZipFile(encoding))
                {
                    XmlWriterSettings xmlSettings = new XmlWriterSettings
                    {
                        Encoding = encoding,
                        Indent = true,
                        OmitXmlDeclaration = true
                    };

                    XmlSerializer serializer = new XmlSerializer(typeof(JobMetadata));
                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (XmlWriter writer = XmlWriter.Create(stream, xmlSettings))
                        {
                            writer.WriteStartDocument();
                            serializer.Serialize(writer, fileMetadata);
                            writer.Flush();
                            // Added while the writer is still open, after Flush, so the stream
                            // holds the complete XML.
                            zip.AddEntry(FileMetadataManager.JobMetadataFile, stream.ToArray());
                        }
                    }

                    // Saved to the updated FilePath, the name built above.
                    zip.Save(fileMetadata.FilePath);
                }

                if (!String.Equals(originalFileName, newFileName, StringComparison.Ordinal))
                {
                    File.Delete(originalFileName);
                }
            }
            else if (fileMetadata is FileMetadata)
            {
                Stream labelStream = null;

                // FileMode.Open without an access argument opens for both reading and writing; the
                // file is closed before anything is written.
                using (FileStream fs = new FileStream(fileMetadata.FilePath, FileMode.Open))
                {
                    UdfSerializer udfSerializer = new UdfSerializer();

                    // A file newer than the library supports is left untouched, so its tracked
                    // Category keeps the old name.
                    var version = udfSerializer.GetFileUDFSchemaVersion(fs);
                    if (version > Design.CurrentUdfSchemaVersion)
                    {
                        // return file newer than current application capability.
                        return;
                    }

                    // CurrentUdfSchemaVersion comes from the print library, so only one of the two
                    // rewrite paths runs in a given build.
                    if (Design.CurrentUdfSchemaVersion >= 54)
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        dict.Add("Category", newCategoryName);
                        // Only the header's Category field changes; the stream returned holds the
                        // whole updated file.
                        labelStream = udfSerializer.UpdateHeaderData(fs, dict);
                    }
                }
                if (Design.CurrentUdfSchemaVersion < 54)
                {
                    var design = new LabelDesignFile(fileMetadata.FilePath, false, false)
                    {
                        Category = newCategoryName
                    };
                    // Older schemas load the full design and serialize it again with the new
                    // category.
                    labelStream = design.Serialize();
                }

                // Example: FileName "Pipe" in C:\Labels gives C:\Labels\Pipe.VELMENIX.
                string newFileName = Path.Combine(Path.GetDirectoryName(fileMetadata.FilePath), BuildFileName(fileMetadata.FileName));

                // A using statement accepts null, so the case where no stream was produced simply
                // writes nothing.
                using (labelStream)
                {
                    if (labelStream != null)
                    {
                        labelStream.Position = 0;
                        // FileMode.Create replaces any file at that path. The source stream was
                        // closed above, so the same path can be rewritten.
                        using (Stream file = File.Open(newFileName, FileMode.Create, FileAccess.Write))
                        {
                            labelStream.CopyTo(file);
                        }
                    }
                }

                // Category and FilePath change only after the new file has been written.
                string originalFileName = fileMetadata.FilePath;

                // not sure about this
                fileMetadata.Category = newCategoryName;
                fileMetadata.FilePath = newFileName;

                if (!String.Equals(originalFileName, newFileName, StringComparison.Ordinal))
                {
                    File.Delete(originalFileName);
                }
            }
        }

        /// <summary>
        /// Writes the file location metadata list to an xml file at the addins common data path.
        /// </summary>
        private void WriteFileLocationListToXML()
        {
            // Rewrites the whole FileLocationList.xml. Failures are logged and not thrown.
            string fileName = Path.Combine(_addinsCommonDataPath, "FileLocationList.xml");
            try
            {
                var fileSerializer = new XmlSerializer(typeof(ObservableCollection<FileLocation>));

                using (TextWriter writer = new StreamWriter(fileName))
                {
                    // The lock is held only while serializing, so the list cannot change half-way
                    // through.
                    lock (ResourceLock)
                    {
                        fileSerializer.Serialize(writer, FileLocationList);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"{nameof(WriteFileLocationListToXML)} error", ex);
            }
        }

        /// <summary>
        /// Reads the file metadata xml file and gets a list of FileLocation keeping track of those file location directory paths and other metadata propertites such as the
        /// file metadata harvested boolean value.
        /// </summary>
        private void ReadFileLocationXMLFile()
        {
            // Loads FileLocationList.xml into FileLocationList, keeping only entries whose folder
            // still exists. A missing or unreadable file leaves the list as it was.
            string directoryPath = this._addinsCommonDataPath;
            string fileName = "FileLocationList.xml";
            string fileLocationXMLFileName = Path.Combine(directoryPath, fileName);

            if (!File.Exists(fileLocationXMLFileName))
            {
                return;
            }

            ObservableCollection<FileLocation> fileLocationList = new ObservableCollection<FileLocation>();

            try
            {
                XmlSerializer fileSerializer = new XmlSerializer(typeof(ObservableCollection<FileLocation>));

                using (FileStream reader =
                    new FileStream(fileLocationXMLFileName, FileMode.Open))
                {
                    // A missing file was handled above, so this opens an existing file.
                    fileLocationList = (ObservableCollection<FileLocation>)fileSerializer.Deserialize(reader);
                }

                // Mark all the existing ones to be harvested as well as exclude any locations that do not exist
                List<FileLocation> tempList = new List<FileLocation>();
                foreach (FileLocation location in fileLocationList)
                {
                    if (Directory.Exists(location.DirectoryPath))
                    {
                        // Each entry read back is marked unharvested, whatever was saved, so the
                        // next harvest scans it again.
                        location.FileMetadataHarvested = false;
                        tempList.Add(location);
                    }
                }

                // Replaces the list contents in place under ResourceLock.
                UpdateFileLocationList(tempList);
            }
            catch (Exception ex)
            {
                _logger.Error("ReadFileLocationListToXML error", ex);
            }
        }

        /// <summary>
        /// Saves the metadata collected about local documents for easier future start ups.
        /// </summary>
        private bool SaveFileMetadataToCache()
        {
            // Groups the tracked metadata by location and writes it as the cache. It returns the
            // result of the write.
            Stopwatch sw = Stopwatch.StartNew();
            SavedFileMetadataCache saveCache = new SavedFileMetadataCache();
            List<FileMetadataDirectoryHolderXML> ListOfMetatdataCache = new List<FileMetadataDirectoryHolderXML>();
            List<FileMetadataCacheModelXML> ListOfFileCache;
            FileMetadataDirectoryHolderXML directoryCache = null;
            FileMetadataCacheModelXML fileCache = null;

            // A location whose folder cannot be listed is logged and left out of the cache.
            foreach (FileLocation fileLocation in GetSafeFileLocationList())
            {
                //This makes sure that a drive letter was removed.
                try
                {
                    directoryCache = new FileMetadataDirectoryHolderXML();
                    directoryCache.FileDirectory = fileLocation.DirectoryPath;
                    DirectoryInfo di = new DirectoryInfo(fileLocation.DirectoryPath);
                    // Only the top level is listed, matching how folders are harvested.
                    var dirFiles = di.GetFiles();
                    ListOfFileCache = new List<FileMetadataCacheModelXML>();
                    // Entries under no location, and scheme files, which are never added to
                    // AllMetadataList, are not written.
                    foreach (MetadataBase metadata in AllMetadataList)
                    {
                        // The lookup supplies the timestamp; an entry whose file is gone is still
                        // written, without one.
                        FileInfo file = dirFiles.FirstOrDefault(x => 
                            x.Name == Path.GetFileName(metadata.FilePath) &&
                            Path.GetDirectoryName(metadata.FilePath) == x.DirectoryName);

                        // Exact string comparison of the entry's folder with the location path.
                        if (Path.GetDirectoryName(metadata.FilePath) == directoryCache.FileDirectory)
                        { 
                            fileCache = new FileMetadataCacheModelXML();
                            if (file != null)
                            {
                                fileCache.LastWriteTimeUTC = file.LastWriteTimeUtc;
                            }
                            fileCache.CopyFrom(metadata);
                            ListOfFileCache.Add(fileCache);
                        }
                    }
                    directoryCache.FileMetadataCacheModelXMLs = ListOfFileCache;
                    ListOfMetatdataCache.Add(directoryCache);
                }
                catch (Exception ex)
                {
                    _logger.Debug("SaveFileMetadataToCache() location '" + fileLocation.DirectoryPath + "' err: " + ex.Message);
                }
            }

            // Holds one directory block per location that could be listed.
            saveCache.FileMetadataCache = ListOfMetatdataCache;
            bool status = SerializeSavedFileMetadataCacheToFile(this._addinsCommonDataPath, FileMetadataManager.FileMetadataFile, saveCache);
            sw.Stop();
            // The count is of every tracked item, not only those written.
            _logger.Info("Saving CacheFile Count: " + AllMetadataList.Count().ToString());
            _logger.Info("Saving CacheFile time in ms: " + sw.ElapsedMilliseconds.ToString());

            return status;
        }

        /// <summary>
        /// Serializes to a temporary file first, then copies it over the cache with up to four
        /// tries. A failed serialization therefore never leaves a half-written cache, and the
        /// temporary file is always removed.
        /// </summary>
        private bool SerializeSavedFileMetadataCacheToFile(string pathToCacheFile, string fileName, SavedFileMetadataCache savedCache)
        {
            FileStream destination = null;
            FileInfo tempFile = null;

            try
            {
                // not possible for serializers to take in ReadOnlyCollections in .net4.0
                // here we are updating the cache either creating it or writing over it.
                try
                {
                    // CloseOutput closes the destination stream when the writer is disposed.
                    XmlWriterSettings settings = new XmlWriterSettings
                    {
                        Indent = true,
                        IndentChars = "\t",
                        Encoding = Encoding.UTF8,
                        CloseOutput = true
                    };

                    tempFile = new FileInfo(Path.GetTempFileName());
                    // FileShare.Read lets the copy below read the file while the stream is open.
                    using (destination = tempFile.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SavedFileMetadataCache));

                        using (XmlWriter writer = XmlWriter.Create(destination, settings))
                        {
                            serializer.Serialize(writer, savedCache);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("SerializeSavedFileMetadataCacheToFile() save to temp file failed.", ex);
                    return false;
                }

                // Returns false when the data folder is missing instead of creating it.
                if (!Directory.Exists(pathToCacheFile))
                {
                    _logger.Error("Cache file Not Found: " + pathToCacheFile + fileName);
                    return false;
                }

                string newPath = Path.Combine(pathToCacheFile, FileMetadataManager.FileMetadataFile);

                // Up to four copy attempts 250 ms apart, in case another process holds the cache
                // file.
                int numberOfTries = 4;
                while (numberOfTries > 0)
                {
                    try
                    {
                        File.Copy(tempFile.FullName, newPath, true);
                        break;
                    }
                    catch (System.Exception)
                    {
                        Thread.Sleep(250);
                        numberOfTries--;
                    }
                }

                // True only when one of the copies succeeded.
                return numberOfTries > 0;
            }
            finally
            {
                if (tempFile != null)
                {
                    TryToDeleteFile(tempFile.FullName);
                }
            }
        }

        /// <summary>
        /// Tries to delete the file, but absorbs exceptions by logging them.
        /// </summary>
        /// <param name="filePath">The path to the file.</param>
        private void TryToDeleteFile(string filePath)
        {
            // Returns at once for null or blank paths.
            if (filePath == null || string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            try
            {
                // Deleting a file that does not exist is skipped; any other failure is logged.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Tried to delete the file '" + filePath + "', but was unsuccessful.", e);
            }
        }

        /// <summary>
        /// Opens the file exclusively for reading and writing. It returns null when the file is in
        /// use and creates the file if it is missing.
        /// </summary>
        protected virtual FileStream TryToOpenCacheFile(FileInfo file)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = file.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (System.IO.IOException)
            {
                return null;
            }
            return fileStream;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first keeps a handler removed on another thread from causing a
            // null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Mirrors additions to and removals from _allCategories into the repository. Reset, raised
        /// by Clear, is ignored, so clearing the list never removes repository entries.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                UpdateLocalRepositoryWithNewitems(e.NewItems.GetEnumerator());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Remembered before the repository update, so a following Add can tell that it
                // replaces a removed default category.
                this._categoriesRemoved = e.OldItems;
                this.UpdateLocalRepositoryWithDeletedItems(e.OldItems.GetEnumerator());
            }
        }

        private void UpdateLocalRepositoryWithDeletedItems(IEnumerator items)
        {
            // Re-reads the category settings file before changing the repository, then commits
            // once after all removals.
            this._localCategoryRepository.SyncWithCategorySettingsFile(this._addinsCommonDataPath);
            while (items.MoveNext())
            {
                // A null item is treated as an empty name.
                string categoryToRemove = items.Current == null ? string.Empty : items.Current.ToString();
                this._localCategoryRepository.Remove(categoryToRemove);
            }

            this.CommitCategories();
        }

        private void UpdateLocalRepositoryWithNewitems(IEnumerator newItems)
        {
            // Re-reads the settings file first, then adds any name the repository lacks and
            // commits once at the end.
            this._localCategoryRepository.SyncWithCategorySettingsFile(this._addinsCommonDataPath);
            while (newItems.MoveNext())
            {
                string newItem = newItems.Current == null ? string.Empty : newItems.Current.ToString();

                // Exact, case-sensitive name match.
                CategoryMetadata[] matches = this._localCategoryRepository.FindBy(item => string.Equals(newItem, item.CategoryName)).ToArray();

                CategoryMetadata englishCategory = null;
                // When the last Remove held exactly one name that matches a default category, its
                // English name is carried over. Example: removing the default "Tubes" (English
                // "Pipes") and then adding "Pipework" makes "Pipework" a default with English name
                // "Pipes".
                if (this._categoriesRemoved != null)
                {
                    if (this._categoriesRemoved.Count == 1)
                    {
                        englishCategory = this.DefaultCategories.FirstOrDefault(cat => cat.CategoryName == (string)_categoriesRemoved[0]);
                    }
                }


                // Case-sensitive match with DefaultCategory, or a carried-over English name.
                if (newItem.Equals(this.DefaultCategory, StringComparison.InvariantCulture) || englishCategory != null)
                {
                    // A name the repository already has falls through to the plain branch, which
                    // then adds nothing.
                    if (!matches.Any())
                    {
                        CategoryMetadata newDefaultCategory;

                        // Keeps the English name of the category it replaces and marks it as not
                        // using the localized value.
                        if (englishCategory != null)
                        {
                            newDefaultCategory = new CategoryMetadata()
                            {
                                CategoryEnglishName = englishCategory.CategoryEnglishName,
                                UseLocalizedValue = false,
                                IsDefault = true,
                                CategoryName = newItem
                            };
                        }

                        else
                        {
                            // A null English value is stored as an empty string.
                            if (this._defaultEnglishCategoryValue == null)
                            {
                                this._defaultEnglishCategoryValue = string.Empty;
                            }

                            newDefaultCategory = new CategoryMetadata()
                            {
                                CategoryEnglishName = this._defaultEnglishCategoryValue,
                                UseLocalizedValue = true,
                                IsDefault = true,
                                CategoryName = newItem
                            };
                        }

                        // Defaults are reloaded after the add, so the list includes the new entry.
                        this._localCategoryRepository.Add(newDefaultCategory);
                        this.DefaultCategories = null;
                        this.DefaultCategories = this._localCategoryRepository.GetDefaultCategories();
                        // Skips the plain-category branch for this name.
                        continue;
                    }
                }

                // Any other new name is stored as an ordinary, non-default category with no
                // English name.
                if (!matches.Any())
                {
                    var newCategory = new CategoryMetadata()
                    {
                        CategoryEnglishName = string.Empty,
                        UseLocalizedValue = false,
                        IsDefault = false,
                        CategoryName = newItem
                    };

                    this._localCategoryRepository.Add(newCategory);
                }
            }

            //Update the mapping file
            this.CommitCategories();
        }

        /// <summary>
        /// Calls the repository's Commit, which every mirrored change also ends with.
        /// </summary>
        public void CommitCategories()
        {
            this._localCategoryRepository.Commit();
        }

        /// <summary>
        /// Rebuilds the category state from the repository on disk. It empties
        /// CurrentAppCategoryList, which fills again only through later AddCategory calls.
        /// </summary>
        public void UpdateCategories()
        {
            lock (ResourceLock)
            {
                this.CurrentAppCategoryList.Clear();
                // Detached so that clearing and refilling are not written back into the
                // repository.
                this._allCategories.CollectionChanged -= this.OnCollectionChanged;
                this._allCategories.Clear();
                this._localCategoryRepository = null;
                this.DefaultCategories = null;

                //Load categories
                this._localCategoryRepository = new CategoryRepository(this._addinsCommonDataPath);
                // Names come from the new repository in the order FindAll returns them.
                foreach (CategoryMetadata category in this._localCategoryRepository.FindAll())
                {
                    this._allCategories.Add(category.CategoryName);
                }

                // The entry is added only when IsAddAllCategories is true; the single & gives the
                // same result as &&.
                if (!this.CategoryList.Contains(Resources.ResourceManager.GetString("CategoriesControl_AllCategories", CurrentCulture)) & IsAddAllCategories)
                {
                    CategoryMetadata allCategories = new CategoryMetadata
                    {
                        CategoryEnglishName = "All Categories",
                        CategoryName = Resources.ResourceManager.GetString("CategoriesControl_AllCategories", CurrentCulture),
                        IsDefault = false,
                        UseLocalizedValue = true
                    };
                    this.CategoryList.Add(allCategories.CategoryName);
                }

                // Reattached so that later edits reach the repository again.
                this._allCategories.CollectionChanged += this.OnCollectionChanged;

                this.DefaultCategories = this._localCategoryRepository.GetDefaultCategories();

                OnPropertyChanged("CategoryList");
            }
        }

        /// <summary>
        /// Reloads DefaultCategories from the current repository.
        /// </summary>
        private void LoadCategoriesFromMetadataFile()
        {
            this.DefaultCategories = this._localCategoryRepository.GetDefaultCategories();
        }

        /// <summary>
        /// Sets DefaultCategory before adding the name, so that when the handler sees the new name
        /// equal to DefaultCategory it stores the name as a default category.
        /// </summary>
        private void AddDefaultCategory(string categoryName, string englishCatName)
        {
            // With an English name, the repository may supply a stored name to use.
            if (!string.IsNullOrEmpty(englishCatName))
            {
                string localisedCatName = this._localCategoryRepository.GetCategoryNameByEnglishValue(englishCatName);
                // The stored name is used only when one exists and the English entry is not marked
                // to use the localized value.
                if (!this._localCategoryRepository.IsUseLocalizedValue(englishCatName) && !string.IsNullOrEmpty(localisedCatName))
                {
                    //English Default Category
                    DefaultCategory = localisedCatName;
                    // AddCategory does not add a name already present, ignoring case.
                    AddCategory(localisedCatName);
                }
                else
                {
                    //Non Existing localized value
                    DefaultCategory = categoryName;
                    // Falls back to the name passed in.
                    AddCategory(categoryName);
                }
            }
            else
            {
                // Custom add-in
                DefaultCategory = categoryName;
                // Without an English name, the name passed in is used as it is.
                AddCategory(categoryName);
            }
        }

        #region IDisposable methods

        /// <summary>
        /// Disposes the managed collections and skips finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call returns without doing anything.
            if (_disposed)
                return;

            if (disposing)
            {
                // Null-conditional calls make this safe even if construction stopped before a
                // collection was created.
                this.FileMetadataList?.ClearWithDispose();
                this.AllMetadataList?.ClearWithDispose();
                this.RecentFilesManager?.RecentFilesMetadata?.ClearWithDispose();
                this.JobMetadataList?.ClearWithDispose();
                this.FullFileMetadataList?.ClearWithDispose();
                this.FileNameList?.ClearWithDispose();
                this.FileLocationList?.ClearWithDispose();
                this.AuthorList?.ClearWithDispose();
                this.SchemeFilesMetadata?.ClearWithDispose();
                this.SiteList?.ClearWithDispose();
                this.KeywordsList?.ClearWithDispose();
            }
            _disposed = true;
        }
        #endregion
    }
}
