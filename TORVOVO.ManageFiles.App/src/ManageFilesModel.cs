using log4net;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.ShellAppCommunication.AddInView;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// Holds the label and job entries shown by the tab and performs delete, update and category
    /// moves on the underlying files.
    /// </summary>
    public class ManageFilesModel
    {
        public event EventHandler<EventArgs> ModelChanged;

        protected virtual void OnModelChanged(EventArgs e)
        {
            ModelChanged?.Invoke(this, e);
        }

        private IApplicationManagementService _applicationManagementService;
        /// <summary>
        /// Static, so pretty printer names resolved once are reused by every model instance for the
        /// life of the process, keyed by the raw printer name.
        /// </summary>
        private static readonly Dictionary<string, string> _cachedPrettyPrinterNameMappings =
            new Dictionary<string, string>();

        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<ILog>();
        private IUser _userProfile;
        private IEnterpriseLabelsClient _labelClient;
        private IEnterpriseUserAccessClient _accessClient;

        /// <summary>
        /// Resolved from the service locator on first use and kept afterwards.
        /// </summary>
        private IUser UserProfile
        {
            get
            {
                return _userProfile ?? (_userProfile = BWServiceLocator.Current.GetUserProfile());
            }
        }

        private IEnterpriseLabelsClient LabelClient
        {
            get
            {
                return _labelClient ?? (_labelClient = BWServiceLocator.Current.GetEnterpriseLabelsClient());
            }
        }

        private IEnterpriseUserAccessClient AccessClient
        {
            get
            {
                return _accessClient ?? (_accessClient = BWServiceLocator.Current.GetEnterpriseUserAccessClient());
            }
        }

        private FileMetadataManager _fileMetadataManager;
        private CloudMetadataManager _cloudMetadataManager;
        private ObservableCollection<LabelFileEntry> _labelFiles;
        private ObservableCollection<JobMetadata> _jobFileEntries;

        public FileMetadataManager FileMetadataManager
        {
            get
            {
                return _fileMetadataManager;
            }
            set
            {
                _fileMetadataManager = value;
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
                _cloudMetadataManager = value;
            }
        }

        public ObservableCollection<LabelFileEntry> LabelFileEntries
        {
            get { return _labelFiles; }
        }

        public ObservableCollection<JobMetadata> JobFileEntries
        {
            get
            {
                return _jobFileEntries;
            }
        }

        private List<LabelFileEntry> _filesToDelete;

        public List<LabelFileEntry> FilesToDelete
        {
            get
            {
                return _filesToDelete;
            }
        }

        /// <summary>
        /// Set once in the constructor; turns local metadata into entries, dropping files that no
        /// longer exist on disk.
        /// </summary>
        private Func<IQueryable<FileMetadata>, IEnumerable<LabelFileEntry>> MetadataProcessor { get; }

        public IQueryable<FileMetadata> AllLocalMetadata
        {
            get { return _fileMetadataManager.AllMetadataList.OfType<FileMetadata>().AsQueryable(); }
        }


        public IQueryable<FileMetadata> RecentLocalFiles
        {
            get
            {
                // Recent means saved within the last 90 days; see IsRecentFile.
                IQueryable<FileMetadata> recentFiles =
                    _fileMetadataManager.AllMetadataList.OfType<FileMetadata>().Where((metadata) => { return IsRecentFile(metadata); }).AsQueryable();

                return recentFiles;
            }
        }

        public ObservableCollection<ICloudFileMetadata> RecentCloudFiles
        {
            get { return _cloudMetadataManager.RecentCloudMetadataList; }
        }

        public ManageFilesModel(FileMetadataManager fileMetaDataManager, IUserInteractionService messageService, IApplicationManagementService applicationManagementService, CloudMetadataManager cloudmetadatamanger = null)
        {
            _labelFiles = new ObservableCollection<LabelFileEntry>();
            _jobFileEntries = new ObservableCollection<JobMetadata>();

            _fileMetadataManager = fileMetaDataManager;
            _cloudMetadataManager = cloudmetadatamanger;

            _applicationManagementService = applicationManagementService;

            MessageService = messageService;

            // Deferred with Lazy so printer discovery starts only when a pretty printer name is
            // first needed.
            Func<PrinterServicesWrapper> f = () =>
            {
                // This will cause the static PrinterDiscovery broker thread to kick off
                // in case it is not already running. Service containers will dispose of
                // it if there are no subscribers, i.e. BrokerService object instances referencing
                // and starting it.

                // The static BrokerService started by this call is shared with the preview
                // and PDF export applications. It won't kill it at app shutdown
                // if it was not the one who started it.

                // This code here in this app just propagates the BrokerService icons into the CustomApplication icon list.
                PrinterServicesWrapper.StartPrinterDiscoveryServices();

                var printerServicesWrapper = new PrinterServicesWrapper(
                    BWServiceLocator.Current.GetPartsDatabase(),
                    ManageFilesApp.Current.Environment.SharedPartsComponentPath,
                    default(PrintEngine.Common.Framework.IgnoreDriversWithDirectPrintSupport),
                    "supportedprinters.xml");

                // This will call back via registration to the broker service host to get the list of supported
                // drivers. Uses a filter file for now in this app.
                printerServicesWrapper.StartGettingPrinterEnumerationHints();

                return printerServicesWrapper;
            };

            _printerServicesWrapper = new Lazy<PrinterServicesWrapper>(f);

            // The lambda binds to the IQueryable overload, not the cloud one.
            MetadataProcessor =
                (metadata) => this.ConvertMetataIntoFileEntries(metadata);
        }

        private IUserInteractionService MessageService { get; set; }

        #region PrinterServices

        private Lazy<PrinterServicesWrapper> _printerServicesWrapper;

        public PrinterServicesWrapper PrinterServicesWrapper
        {
            get
            {
                return _printerServicesWrapper.Value;
            }
        }

        private bool _isPrintPartnerAvailable;

        public bool IsPrintPartnerAvailable
        {
            get { return _isPrintPartnerAvailable; }
            private set { _isPrintPartnerAvailable = value; }
        }
        private bool _isTemplateEditorAvailable;

        public bool IsTemplateEditorAvailable
        {
            get { return _isTemplateEditorAvailable; }
            private set { _isTemplateEditorAvailable = value; }
        }
        #endregion

        #region CategoryTreeMoveEvent
        /// <summary>
        /// Explicit accessors guard the delegate field with _sync so subscribe and unsubscribe from
        /// several threads do not lose handlers.
        /// </summary>
        public event EventHandler CategoryItemMoved
        {
          add
          {
            lock(_sync)
            {
              _categoryItemMoved += value;
            }
          }
          remove
          {
            lock(_sync)
            {
              _categoryItemMoved -= value;
            }
          }
        }
        private readonly object _sync = new object();
        private EventHandler _categoryItemMoved;
        #endregion
        /// <summary>
        /// This method is used for deleting label file which are selected in the 
        /// ManageFiles tab.
        /// </summary>
        /// <param name="filesToDelete">List of the file which need to be deleted</param>
        public void DeleteFiles(List<LabelFileEntry> filesToDelete)
        {
            // Replaced on every call so FilesToDelete reports only entries removed by the latest
            // call.
            _filesToDelete = new List<LabelFileEntry>();
            bool isAnyChange = false;
            var hostFileService = ManageFilesApp.Current.Host.GetHostFileService();

            foreach (LabelFileEntry file in filesToDelete)
            {
                try
                {
                    var labelFileEntry = file.FileMetadata;

                    // An exact type check: only CloudFileMetadata itself goes to the cloud delete;
                    // any other type, subclasses included, is treated as a local file path.
                    if (labelFileEntry.GetType() == typeof(CloudFileMetadata))
                    {
                        DeleteRemoteLabel(labelFileEntry as ICloudFileMetadata);
                    }
                    else
                    {
                        File.Delete(labelFileEntry.FilePath);
                        hostFileService.RemoveRecentFile(labelFileEntry.Application, labelFileEntry.FilePath);
                        PrinterNameMappingUtility.RemoveFileMapping(labelFileEntry.FilePath);
                    }
                    // Reached only when the delete did not throw, so a failed file stays in the
                    // list and out of FilesToDelete.
                    isAnyChange = true;
                    _labelFiles.Remove(file);
                    _filesToDelete.Add(file);
                }
                // If the deleted file is open in another instance, deleting it fails.
                catch (Exception ex)
                {
                    MessageService.ShowError(ex.Message);
                }
            }

            // ModelChanged is raised once per batch, and only if at least one file was removed.
            if (!isAnyChange)
            {
                return;
            }

            var eventArgs = new EventArgs();
            OnModelChanged(eventArgs);
        }

        private void DeleteRemoteLabel(ICloudFileMetadata fileMetadata)
        {
            try
            {

                 // The returned task is waited on, so failures raised inside it reach this
                 // catch and are logged and rethrown.
                 LabelClient.SoftDeleteAsync(UserProfile.Email, fileMetadata.LabelId).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// This method is used to update label file which are selected in the 
        /// ManageFiles tab.
        /// </summary>
        /// <param name="labelFileEntry">The file which needs to be updated</param>
        /// <param name="keywords">The new keywords</param>
        /// <param name="category">The new category</param>
        /// <returns>Bool returns true or false</returns>
        public bool UpdateFile(LabelFileEntry labelFileEntry, string keywords, string category)
        {
            // The file is rewritten first; metadata in memory changes only after a successful
            // save, so a failure leaves the entry matching the file.
            try
            {
                var labelFileToUpdate = new LabelDesignFile(
                    filePath: labelFileEntry.FileMetadata.FilePath)
                {
                    Keywords = keywords,
                    Category = category
                };

                // Setting properties on ASDO updates them to the file
                labelFileToUpdate.Save(labelFileEntry.FileMetadata.FilePath);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex.Message);
                return false;
            }

            labelFileEntry.FileMetadata.Keywords = keywords;
            labelFileEntry.FileMetadata.Category = category;
            return true;
        }

        /// <summary>
        /// This method is used to refresh labels that are shown in the 
        /// ManageFiles tab.
        /// </summary>
        public void RefreshLabelFileCollection()
        {
            // Icons are rebuilt before conversion because conversion picks each entry's icon from
            // the current icon list and availability flags.
            LabelFileEntries.Clear();
            UpdateTemplateIcons();
            foreach (var entry in this.MetadataProcessor(this.AllLocalMetadata))
            {
                LabelFileEntries.Add(entry);
            }
            // Runs over every entry now in the list after it is filled.
            UpdatePrinterFriendlyNames();
        }

        /// <summary>
        /// This method is used to load files which have been modified recently
        /// so that we can optimize the load time of managefiles tab
        /// </summary>
        public void LoadRecentFiles()
        {
            // Clears first so the two-phase load (recent, then ContinueAddingFiles) does not
            // duplicate entries.
            LabelFileEntries.Clear();
            UpdateTemplateIcons();
            LoadFiles(RecentLocalFiles);
        }

        /// <summary>
        /// This method helps load rest of files which were not loaded only 
        /// recent files were loaded
        /// </summary>
        public void ContinueAddingFiles()
        {
            // Except relies on the metadata equality of FileMetadata; the recent set is recomputed
            // with DateTime.Now, so a file crossing the 90-day line between the two calls can be
            // skipped or loaded twice.
            LoadFiles(AllLocalMetadata.Except(RecentLocalFiles));
        }

        /// <summary>
        /// Method to figure out if a file is a recent file or not
        /// depending on its last modified time.
        /// </summary>
        /// <param name="fileEntry"></param>
        /// <returns>Boolean</returns>
        public bool IsRecentFile(IFileMetadata fileEntry)
        {
            var currentTime = DateTime.Now;
            // 90 days; for example a file saved 89 days ago counts as recent, one saved 91 days
            // ago does not. Unparsable save dates are never recent.
            var refernceTimespan = new TimeSpan(90, 0, 0, 0);
            var lastSaveDate = DateTime.MinValue;

            if (DateTime.TryParse(fileEntry.LastSaveDate, out lastSaveDate) &&
                currentTime - lastSaveDate < refernceTimespan)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update printer friendly names based on what's stored in the label light file. Customized code
        /// </summary>
        public void UpdatePrinterFriendlyNames()
        {
            foreach (var labelFileEntry in _labelFiles)
            {
                var currentPrinterName = labelFileEntry.FileMetadata.PrinterName ?? string.Empty;
                // An empty name stands in for a null printer name, so all such entries share one
                // cache slot.
                if (_cachedPrettyPrinterNameMappings.ContainsKey(currentPrinterName))
                {
                    labelFileEntry.PrettyPrinterName = _cachedPrettyPrinterNameMappings[currentPrinterName];
                }
                else
                {
                    var prettyPrinterName = this.GetPrettyPrinterNameFromLabelDesign(labelFileEntry.FileMetadata);
                    // Empty results are not cached, so the lookup is tried again on the next
                    // refresh.
                    if (!string.IsNullOrEmpty(prettyPrinterName))
                    {
                        _cachedPrettyPrinterNameMappings.Add(currentPrinterName, prettyPrinterName);
                        labelFileEntry.PrettyPrinterName = prettyPrinterName;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Same as the parameterless overload but for a caller-supplied collection; null or empty
        /// input does nothing.
        /// </summary>
        public void UpdatePrinterFriendlyNames(ObservableCollection<LabelFileEntry> labelFileEntries)
        {
            if (labelFileEntries == null || !labelFileEntries.Any())
            {
                return;
            }
            else
            {
                foreach (var labelFileEntry in labelFileEntries)
                {
                    var currentPrinterName = labelFileEntry.FileMetadata.PrinterName ?? string.Empty;
                    if (_cachedPrettyPrinterNameMappings.ContainsKey(currentPrinterName))
                    {
                        labelFileEntry.PrettyPrinterName = _cachedPrettyPrinterNameMappings[currentPrinterName];
                    }
                    else
                    {
                        var prettyPrinterName = this.GetPrettyPrinterNameFromLabelDesign(labelFileEntry.FileMetadata);
                        if (!string.IsNullOrEmpty(prettyPrinterName))
                        {
                            _cachedPrettyPrinterNameMappings.Add(currentPrinterName, prettyPrinterName);
                            labelFileEntry.PrettyPrinterName = prettyPrinterName;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the printer enumeration and discovery services if they were started.
        /// </summary>
        public void Shutdown()
        {
            // Checking IsValueCreated avoids starting discovery just to stop it.
            if (_printerServicesWrapper.IsValueCreated)
            {
                _printerServicesWrapper.Value.StopGettingPrinterEnumerationHints();
                PrinterServicesWrapper.StopPrinterDiscoveryServices();
            }
        }

        /// <summary>
        /// Converts file data from dataset to LabelFileEntry in order to 
        /// display cd information in in the control
        /// </summary>
        /// <param name="metadata"></param>
        internal IEnumerable<LabelFileEntry> ConvertMetataIntoFileEntries(IEnumerable<ICloudFileMetadata> metadata)
        {
            ObservableCollection<LabelFileEntry> labelFileEntries = new ObservableCollection<LabelFileEntry>();

            foreach (var fileMetadataFromDataSet in metadata.ToArray())
            {

                var fileEntry = new LabelFileEntry();
                // Cloud labels show their Classification as the category.
                fileMetadataFromDataSet.Category = fileMetadataFromDataSet.Classification;
                fileEntry.FileMetadata = fileMetadataFromDataSet;
                fileEntry.MoveToCategoryAction = (sender, newCategory) => WhenCategoryIsMoved(fileEntry, newCategory);
                fileEntry.IsChecked = false;

                var iconData = ManageFilesApp.GetIcon(fileEntry.FileMetadata.Application);
                if (iconData != null)
                {
                    fileEntry.AppIcon = ByteToImage(iconData);
                }

                labelFileEntries.Add(fileEntry);
            }


            // Job metadata is reloaded on every call, so the list is cleared first to avoid adding
            // the same jobs again.
            _jobFileEntries.Clear();
            foreach (var jobs in _fileMetadataManager.JobMetadataList)
            {
                _jobFileEntries.Add(jobs);
            }

            return labelFileEntries.AsQueryable();
        }

        private IEnumerable<LabelFileEntry> ConvertMetataIntoFileEntries(IQueryable<FileMetadata> metadata)
        {
            ObservableCollection<LabelFileEntry> labelFileEntries = new ObservableCollection<LabelFileEntry>();

            foreach (var fileMetadataFromDataSet in metadata.ToArray())
            {
                var fileEntry = new LabelFileEntry();
                // Metadata for files missing on disk is skipped rather than shown.
                if (File.Exists(fileMetadataFromDataSet.FilePath ?? string.Empty))
                {
                    fileEntry.FileMetadata = fileMetadataFromDataSet;
                    fileEntry.MoveToCategoryAction = (sender, newCategory) => WhenCategoryIsMoved(fileEntry, newCategory);
                    fileEntry.IsChecked = false;

                    var appName = GetAppNameForTemplateExtensionFileType(fileEntry.FileMetadata);
                    var installedAppsProperties = _applicationManagementService.GetApplicationsProperties();
                    // If the lite app is not installed but the pro one is, lite files show the pro
                    // icon.
                    if (appName == ApplicationConstants.CUSTOM_LITE_APP_NAME &&
                        !installedAppsProperties.ContainsKey(ApplicationConstants.CUSTOM_LITE_APP_NAME) &&
                        installedAppsProperties.ContainsKey(ApplicationConstants.CUSTOM_PRO_APP_NAME))
                    {
                        appName = ApplicationConstants.CUSTOM_PRO_APP_NAME;
                    }
                    var iconData = ManageFilesApp.GetIcon(appName);
                    if (iconData != null)
                    {
                        fileEntry.AppIcon = ByteToImage(iconData);
                    }

                    labelFileEntries.Add(fileEntry);
                }
            }

            _jobFileEntries.Clear();
            foreach (var jobs in _fileMetadataManager.JobMetadataList)
            {
                _jobFileEntries.Add(jobs);
            }

            return labelFileEntries.AsQueryable();
        }

        private void LoadFiles(IQueryable<FileMetadata> items = null)
        {
            foreach (var entry in this.MetadataProcessor(items ?? this.AllLocalMetadata))
            {
                LabelFileEntries.Add(entry);
            }
        }

        private string GetPrettyPrinterNameFromLabelDesign(IFileMetadata fileMetadata)
        {
            try
            {
                PrinterNameMappingModel printerNameMappingModel;
                // A stored mapping for the file overrides the printer and driver names in the file
                // metadata.
                PrinterNameMappingUtility.LookupFileMapping(fileMetadata.FilePath,
                    out printerNameMappingModel);

                string printerName = fileMetadata.PrinterName ?? string.Empty;
                string printerDriverName = fileMetadata.DriverName ?? string.Empty;
                if (null != printerNameMappingModel)
                {
                    printerName = printerNameMappingModel.PrinterName ?? string.Empty;
                    printerDriverName = printerNameMappingModel.DriverName ?? string.Empty;
                }
                return this.PrinterServicesWrapper.MakePrettyPrinterNameString(
                    printerName, printerDriverName) ?? string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return string.Empty;
            }
        }

        private void WhenCategoryIsMoved(LabelFileEntry fileEntry, MoveCategoryEventArgs e)
        {
            // Open files are queued to move so that they move when they are closed.
            if (fileEntry.IsOpen())
            {
                e.OpenedFiles.Add(fileEntry);
                return;
            }

            else
            {
                this.MoveToCategory(fileEntry, e.ToCategory);
            }
        }

        /// <summary>
        /// Get the list of all native application icons and then
        /// add icons for supported custom application files depending 
        /// if the custom application is installed or not.
        /// </summary>
        private void UpdateTemplateIcons()
        {
            IsTemplateEditorAvailable = false;
            IsPrintPartnerAvailable = false;
            // Get the icon settings from App init now as that is also where the custom tabs also gets registered
            ManageFilesApp.Current.AppIcons.Clear();
            foreach (var item in _applicationManagementService.GetApplicationsIcons())
            {
                ManageFilesApp.Current.AppIcons.Add(item.Key, item.Value);
            }

            ManageFilesApp.Current.SchemesTab.AppIcons = ManageFilesApp.Current.AppIcons;

            // Availability flags are reset above and set only if the matching custom app is found,
            // so they must be computed before GetAppNameForTemplateExtensionFileType runs.
            var customAppProperties = MWManageFilesApp.GetCustomExtensionsAppProperties(true);
            if (null != customAppProperties)
            {
                foreach (var item in customAppProperties)
                {
                    if (item.Id == "TemplateEditor")
                    {
                        IsTemplateEditorAvailable = true;
                    }
                    else if (item.Id == "PrintStation")
                    {
                        IsPrintPartnerAvailable = true;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the supplied file entry to the specified
        /// category by resetting the keywords field in file.
        /// </summary>
        /// <param name="fileEntry"></param>
        /// <param name="newCategory"></param>
        private void MoveToCategory(LabelFileEntry fileEntry, string newCategory)
        {
            // Keeps the current keywords so only the category changes in the file.
            this.UpdateFile(fileEntry, fileEntry.FileMetadata.Keywords, newCategory);
            this.OnCategoryItemMoved();
        }

        private void OnCategoryItemMoved()
        {
          _categoryItemMoved?.Invoke(this, new EventArgs());
        }

        // Covert byte code to icons
        private static ImageSource ByteToImage(byte[] imageData)
        {
            BitmapImage biImg = new BitmapImage();
            // The stream stays open because BitmapImage reads it lazily with the default cache
            // option.
            MemoryStream ms = new MemoryStream(imageData);
            biImg.BeginInit();
            biImg.StreamSource = ms;
            biImg.EndInit();

            return biImg;
        }

        /// <summary>
        /// BWT application tile does not map one to one with BWT files any more, since there are multiple applications which can open those files. 
        /// This function gets app name for special case of a BWT file opened either from Print Partner or Template Editor.
        /// </summary>
        /// <param name="fileMetadata"></param>
        /// <returns>The string represent application name</returns>
        private string GetAppNameForTemplateExtensionFileType(IFileMetadata fileMetadata)
        {
            string appTileName = fileMetadata.Application;

            // The comparison is case-sensitive, so only an upper-case .BWT extension is remapped.
            // Print Partner takes precedence over Template Editor.
            if (Path.GetExtension(fileMetadata.FilePath) == ".BWT")
            {
                appTileName = IsPrintPartnerAvailable ?
                    "PrintStation" :
                    (IsTemplateEditorAvailable ? "TemplateEditor" : "Custom");
            }

            return appTileName;
        }
    }
}
