/*
 * Backs the Save As dialog for a job. SetData loads a job's metadata and preselects its file
 * location, category, site, area and equipment. SaveJob validates the name, copies the selections
 * into the metadata, builds the target path, asks before replacing an existing file in one mode,
 * and saves through JobPackManager. The job-file lock is released around the save. The site, area
 * and equipment lists cascade: a site change rebuilds areas, and an area change rebuilds
 * equipment. The category-in-name checkbox is written back to common user settings on every
 * change.
 */
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.Presentation;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using TORVOVO.BatchPrint.App.Properties;

namespace TORVOVO.BatchPrint.App
{
    public class SaveFileViewModel : ViewModelBase<ItemModel<JobItem, JobMetadata>>, IFilesSetter
    {
        private JobPackManager _jobPackManager;

        private FileMetadataManager _fileManager;

        private JobMetadata _jobMetadata;

        private FileLocation _selectedLocation;

        private FileMetadataSite _selectedSite;

        private FileMetadataArea _selectedArea;

        private String _selectedEquipment;

        private String _selectedCategory;

        private ObservableCollection<FileMetadataSite> _sites;

        private ObservableCollection<FileMetadataArea> _areas;

        private ObservableCollection<String> _equipments;

        private FileLocationControl _fileLocationControl;

        private BatchPrintAnalyticsTracker _analyticsTracker;

        private CommonUserSettingsManager _commonSettings;

        /// <summary>
        /// Mirrors the checkbox. Its value comes from common user settings when they exist.
        /// </summary>
        private Boolean _includeCategoryNameInFileName;

        public FileLocation SelectedLocation
        {
            get => this._selectedLocation;
            set
            {
                this._selectedLocation = value;
                this.RaisePropertyChanged(nameof(SelectedLocation));
            }
        }

        public Boolean IncludeCategoryNameInFileName
        {
            get => this._includeCategoryNameInFileName;
            set
            {
                // Settings are written and saved only on a real change. The constructor assigns
                // the loaded value through this setter, so a stored true passes the check and is
                // saved again once at startup.
                if (this._includeCategoryNameInFileName != value)
                {
                    this._includeCategoryNameInFileName = value;
                    this._commonSettings.IncludeCategoryNameInFileName = value;
                    this._commonSettings.SaveToStorage();
                    this.RaisePropertyChanged(nameof(IncludeCategoryNameInFileName));
                }
                
            }
        }

        public FileMetadataSite SelectedSite
        {
            get => this._selectedSite;
            set
            {
                this._selectedSite = value;
                this.RaisePropertyChanged(nameof(SelectedSite));
            }
        }

        public FileMetadataArea SelectedArea
        {
            get => this._selectedArea;
            set
            {
                this._selectedArea = value;
                this.RaisePropertyChanged(nameof(SelectedArea));
            }
        }

        public String SelectedEquipment
        {
            get => this._selectedEquipment;
            set
            {
                this._selectedEquipment = value;
                this.RaisePropertyChanged(nameof(SelectedEquipment));
            }
        }

        public JobMetadata JobMetadata
        {
            get => this._jobMetadata;
            set
            {
                this._jobMetadata = value;
                this.RaisePropertyChanged(nameof(JobMetadata));
            }
        }

        public ObservableCollection<FileMetadataSite> Sites
        {
            get => this._sites;
            set
            {
                this._sites = value;
                this.RaisePropertyChanged(nameof(Sites));
            }
        }

        public ObservableCollection<FileMetadataArea> Areas
        {
            get => this._areas;
            set
            {
                this._areas = value;
                this.RaisePropertyChanged(nameof(Areas));
            }
        }

        public ObservableCollection<String> Equipments
        {
            get => this._equipments;
            set
            {
                this._equipments = value;
                this.RaisePropertyChanged(nameof(Equipments));
            }
        }


        public String SelectedCategory
        {
            get => this._selectedCategory;
            set
            {
                this._selectedCategory = value;
                this.RaisePropertyChanged(nameof(SelectedCategory));
            }
        }


        public FileLocationControl FileLocationControl
        {
            get => this._fileLocationControl;
            set
            {
                this._fileLocationControl = value;
                this.RaisePropertyChanged(nameof(FileLocationControl));
            }
        }

        public ICommand SaveJobCommand { get; private set; }

        public ICommand SiteChangedCommand { get; private set; }

        public ICommand AreaChangedCommand { get; private set; }

        public ICommand SiteNameChangedCommand { get; private set; }

        public ICommand AreaNameChangedCommand { get; private set; }

        public ICommand AddNewFileLocation { get; private set; }

        public RelayCommand SetFilesByCategoryCommand { get; private set; }

        public RelayCommand SetFilesBySearchCommand { get; private set; }

        public SaveFileViewModel()
        {
            this._jobPackManager = new JobPackManager();
            this.Model = new ItemModel<JobItem, JobMetadata>();
            this._fileManager = BWServiceLocator.Current.GetInstance<FileMetadataManager>();
            this._analyticsTracker = BatchPrintAnalyticsTracker.FromServiceLocator();

            // Metadata is refreshed before LoadAllJobsCollection reads the manager's job list.
            BatchPrintApp.Current.RefreshFileMetadata();

            //populate the checkbox
            var app = BWServiceLocator.Current.GetInstance<ApplicationBase>();
            // Without an ApplicationBase instance, no settings manager is created and the checkbox
            // stays false.
            if (app != null)
            {
                this._commonSettings = new CommonUserSettingsManager(app.Id, app.Environment.AddinsCommonDataPath);
                this._commonSettings.LoadFromStorage();

            }

            if (this._commonSettings != null)
            {
                this.IncludeCategoryNameInFileName = this._commonSettings.IncludeCategoryNameInFileName;
            }

            

            // These collections must exist before SetData or RefreshSiteAreaEquipment add to them
            // or read them.
            this.FileLocationControl = new FileLocationControl();
            this.Equipments = new ObservableCollection<String>();
            this.Areas = new ObservableCollection<FileMetadataArea>();
            this.Sites = new ObservableCollection<FileMetadataSite>();

            this.OnActivated = this.OnMenuActivated;

            this.LoadAllJobsCollection();
            // SaveJob receives this command's parameter as isSilentSave. A null value selects the
            // branch that takes the category from the model and may ask before replacing an
            // existing file.
            this.SaveJobCommand = new CommandHandler<Boolean?>(SaveJob, IsCanSaveJob);

            // The site, area and location commands are always enabled. Their handlers deal with
            // null arguments themselves.
            this.SiteChangedCommand = new CommandHandler<FileMetadataSite>(SiteChanged, o => true);

            this.AreaChangedCommand = new CommandHandler<FileMetadataArea>(AreaChanged, o => true);

            this.SiteNameChangedCommand = new CommandHandler<String>(SiteNameChanged, o => true);
            this.AreaNameChangedCommand = new CommandHandler<String>(AreaNameChanged, o => true);

            this.AddNewFileLocation = new CommandHandler<Object>(AddFileLocation, o => true);

            this.SetFilesByCategoryCommand = new RelayCommand(SetCategoryJobs);
        }

        public void SetData(JobMetadata metadata)
        {
            // A null job is stored and nothing else changes. IsCanSaveJob then disables saving,
            // and earlier selections stay as they were.
            JobMetadata = metadata;

            if (JobMetadata == null)
            {
                return;
            }

            // The location is selected from the job's current folder before the other selections
            // are reset.
            this.InitFileLocation();

            // The selections are cleared first, so nothing from a previously loaded job remains
            // when a lookup below fails.
            this.SelectedSite = null;
            this.SelectedArea = null;
            this.SelectedEquipment = null;

            SelectedCategory = JobMetadata.Category;

            SelectedSite = this._fileManager.GetSite(JobMetadata.Site);
            // When the job's site is unknown, area and equipment stay null, even though the job
            // holds an equipment value.
            if (SelectedSite == null)
            {
                return;
            }

            SelectedArea = SelectedSite.GetArea(JobMetadata.Area);
            SelectedEquipment = JobMetadata.Equipment;
        }


        public void SaveJob(Boolean? isSilentSave = false)
        {
            // Trimming first means a name made only of spaces becomes empty and is rejected by the
            // next check.
            JobMetadata.FileName = JobMetadata.FileName.Trim();           
            
            if (string.IsNullOrEmpty(JobMetadata.FileName))
            {
                BWServiceLocator.Current.GetMessageService().Show(null, Resources.SaveView_NameCantBeSpaces, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (!IsValidFileName(JobMetadata.FileName))
            {
                BWServiceLocator.Current.GetMessageService().Show(null, string.Format(Resources.SaveView_IvalidCharacters, JobMetadata.FileName), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            // Long names are refused. For example, a 170-character name with a 4-character
            // category gives 170 + 3 + 4 = 177, which fails; a 169-character name gives 176 and
            // passes.
            if (JobMetadata.FileName.Length + 3 + JobMetadata.Category.Length >= 177)
            {
                BWServiceLocator.Current.GetMessageService().Show(null, JobMetadata.FileName + Environment.NewLine + Resources.SaveView_NameCantBeSpaces, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The save time is recorded in UTC using the invariant full date and time pattern.
            JobMetadata.LastSaveDate = DateTime.UtcNow.ToString("F", DateTimeFormatInfo.InvariantInfo);
            JobMetadata.Application = "BatchPrint";
            // A missing site, area or equipment is stored as an empty string, not null.
            JobMetadata.Site = SelectedSite == null ? string.Empty : SelectedSite.Name;
            JobMetadata.Area = SelectedArea == null ? string.Empty : SelectedArea.Name;
            JobMetadata.Equipment = SelectedEquipment ?? string.Empty;

            // The original path is kept so the new path can be compared with it, and restored on
            // cancel. The extension is reused when the new name is built.
            var extension = Path.GetExtension(JobMetadata.FilePath);
            var currentFilePath = JobMetadata.FilePath;

            if (isSilentSave == null)
            {
                // Only in the null mode is the category taken from the model. The branch below
                // uses it when the category is included in the name.
                JobMetadata.Category = Model.CurrentCategory;
                JobMetadata.FilePath = Path.Combine(SelectedLocation.DirectoryPath, this._fileManager.BuildJobName(JobMetadata.FileName, extension));
            }

            // SelectedLocation is set only by FileLocationChanged, so a location must have been
            // selected before this line reads its DirectoryPath.
            if (IncludeCategoryNameInFileName)
	        {
                JobMetadata.FilePath = Path.Combine(SelectedLocation.DirectoryPath, this._fileManager.BuildJobName(JobMetadata.FileName, JobMetadata.Category, extension));
	        }
            else
	        {
                JobMetadata.FilePath = Path.Combine(SelectedLocation.DirectoryPath, this._fileManager.BuildJobName(JobMetadata.FileName, extension));
	        }

            // The checkbox state is tracked on every save attempt that gets this far, including
            // attempts later cancelled at the replace prompt.
            ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current)
                               .TrackEvent("Save As page. Category included in file name", IncludeCategoryNameInFileName.ToString(), null);

            // The paths are compared without regard to case, so "C:\Jobs\A.bwj" and
            // "c:\jobs\a.bwj" count as the same file, and no replace prompt is shown.
            Boolean isFilePathSame = String.Equals(JobMetadata.FilePath, currentFilePath, StringComparison.OrdinalIgnoreCase);
            // Only the null mode with a changed path resets the create date (invariant short date)
            // and asks before replacing an existing file. Cancelling restores FilePath only; the
            // other fields set above keep their new values.
            if (isSilentSave == null && !isFilePathSame)
            {
                JobMetadata.CreateDate = DateTime.UtcNow.ToString("d", DateTimeFormatInfo.InvariantInfo);
                if (File.Exists(JobMetadata.FilePath))
                {
                    if (BWServiceLocator.Current.GetMessageService().Show(null, string.Format(Resources.SaveView_AlreadyExistsAndReplace_WarningMessage, JobMetadata.FileName), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                    {
                        JobMetadata.FilePath = currentFilePath; //return filepath to orginal if canceled.
                        return;
                    }
                }
            }

            // The lock on the target path is released so JobPackManager can write the file, then
            // taken again for the saved file.
            JobFileLocker.Instance.UnLockJobFile(JobMetadata.FilePath);
            this._jobPackManager.Save(JobMetadata);
            JobFileLocker.Instance.LockJobFile(JobMetadata.FilePath);

            // *** this is done to be sure we do not have old Metadata file
            this._fileManager.AddNewFileMetadata(JobMetadata);
            // The lists are refreshed so a site, area or equipment entered for this save appears
            // in them afterwards.
            RefreshSiteAreaEquipment();
            this._analyticsTracker.TrackJobSaved();
            // Listeners of AfterSave receive the saved metadata as the command parameter.
            JobCommands.AfterSave.Execute(JobMetadata, null);
        }

        private void RefreshSiteAreaEquipment()
        {
            // Only entries not already present are added, so the existing collection instances
            // keep their items. Areas and equipment from every site are merged into flat lists,
            // even if SiteChanged had narrowed Areas to one site.
            foreach (FileMetadataSite item in this._fileManager.GetSortedSiteList())
            {
                if (!Sites.Contains(item))
                {
                    Sites.Add(item);
                }

                foreach (FileMetadataArea area in item.AreaList)
                {
                    if (!Areas.Contains(area))
                    {
                        Areas.Add(area);
                    }

                    foreach (String eqipment in area.EquipmentList)
                    {
                        if (!Equipments.Contains(eqipment))
                        {
                            Equipments.Add(eqipment);
                        }
                    }
                }
            }
        }

        private Boolean IsCanSaveJob(object o)
        {
            // Saving needs a loaded job with a name and at least one file.
            return this.JobMetadata != null
                   && !string.IsNullOrEmpty(JobMetadata.FileName)
                   && JobMetadata.Files.Count > 0;
        }

        private void SiteChanged(FileMetadataSite newSite)
        {
            // A null site clears Areas in place. Otherwise a new collection replaces it with that
            // site's sorted areas, so anything bound to the old instance stops receiving updates.
            if (newSite == null)
            {
                this.Areas.Clear();
                return;
            }

            Areas = new ObservableCollection<FileMetadataArea>(newSite.GetSortedAreaList());
        }

        private void AreaChanged(FileMetadataArea newArea)
        {
            // Same pattern as SiteChanged, one level down: null clears Equipments, and otherwise a
            // sorted list replaces it.
            if (newArea == null)
            {
                this.Equipments.Clear();
                return;
            }

            Equipments = new ObservableCollection<String>(newArea.GetSortedEquipmentList());
        }


        private void SiteNameChanged(String siteName)
        {
            // A typed site name is resolved through the manager, and SelectedSite takes whatever
            // GetSite returns for it.
            SelectedSite = _fileManager.GetSite(siteName);
        }

        private void AreaNameChanged(String areaName)
        {
            // Area names are resolved only within the selected site. Without a site, SelectedArea
            // is left unchanged.
            if (SelectedSite != null)
            {
                SelectedArea = SelectedSite.GetArea(areaName);
            }
        }

        private void AddFileLocation(Object par)
        {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            fd.Description = Resources.FileLocation_AddText;

            // The new location takes its title from the last folder name; for example,
            // "C:\Jobs\Plant" gives "Plant". When the manager returns null, the location list is
            // not refreshed and the selection does not change.
            if (fd.ShowDialog() == DialogResult.OK)
            {
                TORVOVO.Common.Components.FileLocation fileLocation = new TORVOVO.Common.Components.FileLocation();
                fileLocation.DirectoryPath = fd.SelectedPath;
                fileLocation.Title = new DirectoryInfo(fd.SelectedPath).Name;

                TORVOVO.Common.Components.FileLocation newFileLocation = this._fileManager.AddFileLocation(fileLocation);
                if (newFileLocation != null)
                {
                    FileLocationControl.PopulateFileLocations();
                    FileLocationControl.SelectFileLocation(newFileLocation.DirectoryPath);
                }
            }
        }

        private void LoadAllJobsCollection()
        {
            // Clearing first keeps repeated activations from duplicating jobs.
            Model.AllItems.Clear();
            foreach (JobMetadata metadata in _fileManager.JobMetadataList)
            {
                JobItem item = new JobItem() { Metadata = metadata, IsChecked = false };
                Model.AllItems.Add(item);
            }
        }

        private void SetCategoryJobs(Object category)
        {
            // Unlike the open-jobs screen, there is no fallback to a default category and no view
            // check; the model is filtered on every call.
            if (category == null)
            {
                category = string.Empty;
            }

            this.Model.CurrentCategory = category.ToString();
            this.Model.SetByCategory();
        }

        private void InitFileLocation()
        {
            this.FileLocationControl.Initialize(this._fileManager);
            // Removing the handler before adding it keeps repeated SetData calls from attaching
            // FileLocationChanged more than once.
            this.FileLocationControl.FileLocationChanged -= this.FileLocationChanged;
            this.FileLocationControl.FileLocationChanged += this.FileLocationChanged;

            // The job's folder is preselected; for example, "C:\Jobs\a.bwj" selects "C:\Jobs". A
            // job without a path leaves the control's own selection in place.
            if (JobMetadata != null && !String.IsNullOrEmpty(JobMetadata.FilePath))
            {
                FileInfo fileInfo = new FileInfo(JobMetadata.FilePath);
                this.FileLocationControl.SelectFileLocation(fileInfo.DirectoryName);
            }
        }

        private void FileLocationChanged(object sender, FileLocationChangedEventArgs e)
        {
            // This is the only place SelectedLocation is assigned.
            this.SelectedLocation = e.FileLocation;
        }

        #region Private Methods
        private bool IsValidFileName(String fileName)
        {
            // The invalid characters are escaped into one regex character class, so the name fails
            // if it contains any one of them, such as '?' or '|'.
            string invalidChars = new string(Path.GetInvalidFileNameChars());
            var regex = new Regex("[" + Regex.Escape(invalidChars) + "]");

            if (regex.IsMatch(fileName))
            {
                return false;
            }
            
            return true;
        }

        #endregion Private Methods

        /// <summary>
        /// On each activation, metadata is refreshed, the job list is rebuilt, and any new sites,
        /// areas and equipment are added to the lists.
        /// </summary>
        private void OnMenuActivated()
        {
            BatchPrintApp.Current.RefreshFileMetadata();
            this.LoadAllJobsCollection();
            RefreshSiteAreaEquipment();
        }
    }
}
