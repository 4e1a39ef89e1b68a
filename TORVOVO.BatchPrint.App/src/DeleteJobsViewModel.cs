/*
 * Lists the saved jobs known to the FileMetadataManager and deletes the selected ones. Each load
 * refreshes metadata and rebuilds Model.AllItems from JobMetadataList, then the current
 * DeleteJobViews value decides how the display is filled, with Recent results sorted newest first.
 * Deleting asks for confirmation on jobs that are currently open, removes embedded temporary files
 * and deletes the job file. It then reloads the list and raises JobCommands.AfterDelete for the
 * open jobs the user confirmed.
 */
using TORVOVO.BatchPrint.App.Properties;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System;

namespace TORVOVO.BatchPrint.App
{
    public class DeleteJobsViewModel : ViewModelBase<ItemModel<JobItem, JobMetadata>>, IFilesSetter
    {
        private readonly FileMetadataManager _fileManager;
        /// <summary>
        /// Paths of open jobs, supplied through SetData. DeleteJobs reads this list without a null
        /// check, so SetData must run first.
        /// </summary>
        private List<string> _openedSavedJobs;
        private DeleteJobViews _currentView;

        private BatchPrintAnalyticsTracker _analyticsTracker;

        public DeleteJobViews CurrentView
        {
            get { return _currentView; }
            set
            {
                // Setting the same value returns early; otherwise the view is stored before
                // SetJobsToView runs, because its helpers check CurrentView.
                if (_currentView == value)
                {
                    return;
                }
                _currentView = value;
                RaisePropertyChanged("CurrentView");
                SetJobsToView();
            }
        }

        public RelayCommand DeleteJobsCommand { get; private set; }
        public RelayCommand SetFilesByCategoryCommand { get; private set; }
        public RelayCommand SetFilesBySearchCommand { get; private set; }

        public DeleteJobsViewModel()
        {
            Model = new ItemModel<JobItem, JobMetadata>();
            _fileManager = BWServiceLocator.Current.GetInstance<FileMetadataManager>();

            BatchPrintApp.Current.RefreshFileMetadata();

            LoadAllJobsCollection();
            SetJobsToView();
            DeleteJobsCommand = new RelayCommand(DeleteJobs, IsCanDelete);
            SetFilesByCategoryCommand = new RelayCommand(SetCategoryJobs);
            SetFilesBySearchCommand = new RelayCommand(SearchForJobs);
            // MenuViewModel's ActivateView calls OnActivated, so each time this view is shown it
            // resets to Recent and reloads.
            OnActivated = OnMenuActivated;

            _analyticsTracker = BatchPrintAnalyticsTracker.FromServiceLocator();
        }

        public void SetData(List<string> openedSavedJobs)
        {
            _openedSavedJobs = openedSavedJobs;
        }

        private void DeleteJobs(object obj)
        {
            List<string> afterDeleteEvent = new List<string>();

            foreach (var job in Model.SelectedItems)
            {
                // Only open jobs need confirmation. Declining skips the job untouched; accepting
                // also queues its path for AfterDelete.
                if (_openedSavedJobs.Contains(job.Metadata.FilePath))
                {
                    var result = BWServiceLocator.Current.GetMessageService().Show(null,
                        string.Format(Resources.DeleteView_DeletePrompt, job.Metadata.FileName),
                        System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
                    if (result != System.Windows.MessageBoxResult.Yes)
                    {
                        continue;
                    }
                    afterDeleteEvent.Add(job.Metadata.FilePath);
                }

                // The job's lock is released first, even when the file then turns out to be
                // missing.
                JobFileLocker.Instance.UnLockJobFile(job.Metadata.FilePath);

                // A missing job file shows an error and is skipped, leaving its embedded temporary
                // files in place.
                if (!File.Exists(job.Metadata.FilePath))
                {
                    string fileName = Path.GetFileNameWithoutExtension(job.Metadata.FilePath);
                    BWServiceLocator.Current.GetMessageService().ShowError(null, string.Format(TORVOVO.Common.Components.Properties.Resources.Common_ErrorMessages_FileNotFound, fileName));
                    continue;
                }

                //determine whether file contains any embedded files which are within the Windows Temp folders structure in order to delete those files
                foreach (JobFileItem jfi in job.Metadata.Files)
                {
                    // Only embedded files flagged as stored in the Windows temp folders are
                    // deleted, together with their printer mappings; embedded files stored
                    // elsewhere are kept.
                    if (jfi.IsFileStoredInWindowsTempFolder == true)
                    {
                        if (File.Exists(jfi.OriginalFilePath))
                        {
                            File.Delete(jfi.OriginalFilePath);

                            //also remove possible printer remappings of file
                            jfi.LabelDesignFile.RemovePrinterMapping();
                        }
                    }
                }

                File.Delete(job.Metadata.FilePath);

                _analyticsTracker.TrackJobRemoved();
            }


            // The lists are rebuilt once, after the loop, so deleted jobs disappear from the
            // display.
            BatchPrintApp.Current.RefreshFileMetadata();
            LoadAllJobsCollection();
            SetJobsToView();

            // AfterDelete fires once with all confirmed open-job paths; for example, two confirmed
            // open jobs give one call carrying both paths.
            if (afterDeleteEvent.Count>0)
            {
                JobCommands.AfterDelete.Execute(afterDeleteEvent, null);
            }
        }

        private bool IsCanDelete(object obj)
        {
            return Model.SelectedItems.Count > 0;
        }

        private void OnMenuActivated()
        {
            // Assigning Recent only refreshes when the view actually changes, so SetRecentJobs is
            // called afterwards to rebuild the display from the reloaded collection in every case.
            CurrentView = DeleteJobViews.Recent;
            BatchPrintApp.Current.RefreshFileMetadata();
            LoadAllJobsCollection();
            SetRecentJobs();
        }

        private void LoadAllJobsCollection()
        {
            Model.AllItems.Clear();

            // Every job metadata entry is listed, unchecked, with no filtering.
            foreach (var item in _fileManager.JobMetadataList)
            {
                var jobItem = new JobItem { Metadata = item, IsChecked = false };
                Model.AllItems.Add(jobItem);
            }
        }

        private void SetJobsToView()
        {
            switch (CurrentView)
            {
                case DeleteJobViews.Recent:
                    SetRecentJobs();
                    break;
                case DeleteJobViews.Category:
                    SetCategoryJobs(Model.CurrentCategory);
                    break;
                case DeleteJobViews.Search:
                    SearchForJobs(Model.SearchText);
                    break;
            }
        }

        private void SetRecentJobs()
        {
            if (CurrentView != DeleteJobViews.Recent)
            {
                return;
            }

            Model.SetRecent();
            // The model's recent list is replaced with a new collection ordered by
            // LastSaveDateTime, newest first.
            Model.DisplayItems = new ObservableCollection<JobItem>(Model.DisplayItems.OrderByDescending(x => x.Metadata.LastSaveDateTime));
        }

        private void SetCategoryJobs(object category)
        {
            if (category == null)
            {
                category = string.Empty;
            }

            // The category and the search text are stored before the view check, so a later view
            // switch repeats them.
            Model.CurrentCategory = category.ToString();

            if (CurrentView != DeleteJobViews.Category)
            {
                return;
            }

            Model.SetByCategory();
        }

        private void SearchForJobs(object searchText)
        {
            if (searchText == null)
            {
                searchText = string.Empty;
            }

            Model.SearchText = searchText.ToString();

            if (CurrentView != DeleteJobViews.Search)
            {
                return;
            }

            Model.SetBySearch(searchText.ToString());
        }
    }
}
