/*
 * Manages the open print jobs, each a workspace item in Model.JobService whose content is a
 * JobView carrying a job view model with metadata and groups. Jobs are created empty, opened from
 * job pack files, found by file path or ID, and closed or disposed. The selected item is the
 * shared state: CurrentJob reads and writes JobService.SelectedItem, and most operations act on
 * that job. GetViewModelForSelectedJob creates an empty job when none exists. Opening a job locks
 * its file, and disposing a workspace item detaches its handlers and unlocks the file.
 */
using TORVOVO.Common.Components;
using TORVOVO.Presentation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TORVOVO.BatchPrint.App.Properties;
using TORVOVO.Common;
using TORVOVO.Core;

namespace TORVOVO.BatchPrint.App
{
    public class JobContainerViewModel : ViewModelBase<JobContainerModel>, IDisposable
    {
        /// <summary>
        /// Attached to each new item's Closed event in AddNewJob, which adds the handlers current
        /// at that moment; handlers subscribed later are not attached to jobs that already exist.
        /// </summary>
        public event EventHandler JobClosed;

        #region Properties
        public WorkspaceItem CurrentJob
        {
            get { return Model.JobService.SelectedItem; }
            private set
            {
                Model.JobService.SelectedItem = value;
            }
        }

        /// <summary>
        /// Enumerates the service's items on every read.
        /// </summary>
        public int JobsCount
        {
            get { return Model.JobService.Items.Count(); }
        }

        #endregion

        #region Constructors
        public JobContainerViewModel()
        {
            Model = new JobContainerModel();
            // Every selection change forwards activation to the newly selected job's view model.
            Model.JobService.SelectionChanged += OnJobServiceSelectionChanged;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a new empty job and makes it the selected one.
        /// </summary>
        public void AddNewJob()
        {

            JobView jobView = new JobView();
            WorkspaceItem workSpaceItem = Model.JobService.Add(jobView);
            // The name is produced from the service's existing items and the print job resource
            // text.
            workSpaceItem.Name = GeneratingNewLabelName.Generate(Model.JobService, Resources.JobView_PrintJob);
            // JobClosed notifies outside listeners, and WorkSpaceItemClosed disposes the item and
            // unlocks its job file.
            workSpaceItem.Closed += JobClosed;
            workSpaceItem.Closed += WorkSpaceItemClosed;
            
            CurrentJob = workSpaceItem;
            // The job's metadata FileName starts out equal to the tab name.
            jobView.ViewModel.Model.JobMetadata.FileName = CurrentJob.Name;
            
            OnActivated += OnJobContainerViewModelActivated;
        }

        public void OpenJobs(List<string> jobsPath)
        {
            // A single cache scope covers the whole batch rather than being created once per path.
            using (new PrinterNameMappingUtilityCache())
            {
                var jobPackManager = new JobPackManager();
                foreach (var jobPath in jobsPath)
                {
                    if (!string.IsNullOrEmpty(jobPath))
                    {
                        // A path that is already open is only selected, so the same file is never
                        // loaded into two tabs.
                        if (IsJobOpened(jobPath))
                        {
                            SelectJob(jobPath);
                            continue;
                        }

                        // When Open returns null, the path is skipped with no job created.
                        var metadata = jobPackManager.Open(jobPath);
                        if (metadata != null)
                        {
                            // AddNewJob makes the new job current, so the view model fetched below
                            // belongs to it.
                            AddNewJob();
                            AddNewJobLocationToLocationsList(jobPath);
                            var viewModel = GetViewModelForSelectedJob();
                            foreach (var file in metadata.Files)
                            {
                                // Files whose original path no longer exists on disk are dropped
                                // without notice.
                                if (File.Exists(file.OriginalFilePath))
                                {
                                    viewModel.AddJobItemToJob(file, true);
                                }
                            }

                            if (metadata.AditionalFields.ContainsKey("AllJobPrintQuantity"))
                            {
                                // int.Parse throws on a non-numeric stored value, which ends the
                                // remaining batch.
                                viewModel.AllJobPrintQuantity = int.Parse(metadata.AditionalFields["AllJobPrintQuantity"]);
                            }

                            if (metadata.AditionalFields.ContainsKey("PrintCopyType") &&
                                metadata.AditionalFields["PrintCopyType"] == "SetAll")
                            {
                                viewModel.IsAllPrintQuantityEnabled = true;
                                viewModel.IsAllPrintQuantityChecked = true;
                                // Called with null arguments to apply the all-jobs quantity once
                                // the option is enabled and checked.
                                viewModel.PrintQuantityForAllChanged(null, null);
                            }

                            // Must run before the lock, so the locked path is the opened
                            // metadata's FilePath rather than the new job's initial one.
                            RefreshSelectedJob(metadata);
                            JobFileLocker.Instance.LockJobFile(viewModel.Model.JobMetadata.FilePath);
                        }
                    }
                }
            }
        }

        public void OpenJob(string jobPath)
        {
            OpenJobs(new List<string> { jobPath });
        }

        /// <summary>
        /// Returns silently only when no item is selected, because GetViewModelForSelectedJob
        /// creates a job when none is open.
        /// </summary>
        public void AddFileToSelectedJob(string filePath)
        {
            var viewModel = GetViewModelForSelectedJob();
            if (viewModel == null)
            {
                return;
            }

            viewModel.AddFileToJob(filePath, true);
        }

        public void AddFileToSelectedJob(LabelDesignFile file)
        {
            var viewModel = GetViewModelForSelectedJob();
            if (viewModel == null)
            {
                return;
            }

            viewModel.AddFileToJob(file, true);
        }

        /// <summary>
        /// Expects a selected item whose content is a JobView. IsModified is true when no file
        /// exists at the metadata path, which marks the job as unsaved.
        /// </summary>
        public void RefreshSelectedJob(JobMetadata metadata)
        {
            var jobView = CurrentJob.Content as JobView;
            jobView.IsModified = !File.Exists(metadata.FilePath);
            jobView.Name = metadata.FileName;
            GetViewModelForSelectedJob().Model.JobMetadata = metadata;
        }

        public string GetNameOfSelectedJob()
        {
            if (CurrentJob != null)
            {
                return CurrentJob.Name;
            }
            return null;
        }

        public JobMetadata GetMetadataForSelectedJob()
        {
            // Checked first so the lookup below does not create an empty job as a side effect.
            if (Model.JobService.Items.Count() == 0)
            {
                return null;
            }

            var jobViewModel = GetViewModelForSelectedJob();
            jobViewModel.RefreshMetadata();
            // Returns null when the job has no groups, even after RefreshMetadata has been called
            // on it.
            return (jobViewModel.Model.Groups.Count == 0) ? null : jobViewModel.Model.JobMetadata;
        }

        /// <summary>
        /// Getting list of all files from selected job
        /// </summary>
        /// <returns></returns>
        public List<JobFileItem> GetAllFilesFromSelectedJob()
        {
            var result = new List<JobFileItem>();
            var job = GetViewModelForSelectedJob();
            if (job == null)
            {
                return result;
            }

            // Flattens groups, then label part groups, then files. For example, two groups with
            // one part group of three files each give six items.
            result = job.Model.Groups
                         .SelectMany(x => x.LabelPartGroups.SelectMany(z => z.Files))
                         .ToList();

            return result;
        }

        public void CloseJobs(List<string> jobsToClose, bool isBruteClose = false)
        {
            // Works on a snapshot taken before any close. Every open item whose metadata path
            // exactly equals a requested path is asked to close.
            var list = Model.JobService.Items.ToList();

            foreach (var jobPath in jobsToClose)
            {
                for (var i = list.Count() - 1; i >= 0; i--)
                {
                    var item = list[i];
                    var job = item.Content as JobView;
                    if (job.ViewModel.Model.JobMetadata.FilePath == jobPath)
                    {
                        // The brute-close flag is set on the view before TryClose so it applies to
                        // this close.
                        job.IsBruteClose = isBruteClose;
                        item.TryClose();
                    }
                }
            }
        }

        /// <summary>
        /// Closes from the last item to the first, selecting each one before asking it to close. It
        /// stops at the first refusal: with three jobs where the middle one refuses, the last is
        /// closed and the first two stay open, and the result is false.
        /// </summary>
        public bool CloseAll()
        {
            var list = Model.JobService.Items.ToList();
            for (int i = list.Count() - 1; i >= 0; i--)
            {
                var item = list[i];
                Model.JobService.SelectedItem = item;

                if (!item.TryClose())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same reverse order as CloseAll, but ForceClose is called on every item and there is no
        /// early exit.
        /// </summary>
        public void ForceCloseAll()
        {
            var list = Model.JobService.Items.ToList();
            for (int i = list.Count() - 1; i >= 0; i--)
            {
                var item = list[i];
                Model.JobService.SelectedItem = item;
                item.ForceClose();
            }
        }

        public bool CanCloseAll()
        {
            foreach (var item in Model.JobService.Items)
            {
                // Any label part group not yet printed blocks closing. Jobs with no groups never
                // block.
                if ((item.Content as JobView).ViewModel.Model.Groups.Any(x => x.LabelPartGroups.Any(z => !z.IsPrinted)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Jobs with no file on disk at their metadata path are left out, so unsaved jobs are
        /// excluded.
        /// </summary>
        public List<string> GetDisplayedSavedJob()
        {
            var result = new List<string>();
            foreach (var item in Model.JobService.Items)
            {
                var job = item.Content as JobView;
                var jobPath = job.ViewModel.Model.JobMetadata.FilePath;
                if (File.Exists(jobPath))
                {
                    result.Add(jobPath);
                }
            }
            return result;
        }

        /// <summary>
        /// Check if job is loaded
        /// </summary>
        /// <param name="jobPath"></param>
        /// <returns></returns>
        public bool IsJobOpened(string jobPath)
        {
            // Uses an exact string comparison, so the same file given with different casing or a
            // relative path is not matched.
            foreach (var item in Model.JobService.Items)
            {
                var job = item.Content as JobView;
                if (job.ViewModel.Model.JobMetadata.FilePath == jobPath)
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Method for selecting Job based on tha index
        /// </summary>
        /// <param name="index">Order number of the Job tabItem</param>
        /// <returns></returns>
        public bool SelectJob(int index)
        {
            // With no jobs open, index 0 creates one so the request can succeed; any other index
            // fails.
            if (!Model.JobService.Items.Any() && index == 0)
            {
                AddNewJob();
            }

            // Valid range is 0 to count minus one. With two jobs, index 2 gives 1 < 2 and returns
            // false.
            if (Model.JobService.Items.Count() - 1 < index || index < 0)
            {
                return false;
            }

            CurrentJob = Model.JobService.Items.ElementAt(index);
            return true;
        }

        /// <summary>
        /// Add all items from collection to new Job.
        /// </summary>
        /// <param name="filePaths"></param>
        /// <param name="id">The unique id the job</param>
        public void AddFilesToJob(IEnumerable<string> filePaths, Guid id)
        {
            //Find job for id 
            var metadata = BWServiceLocator.Current.GetInstance<FileMetadataManager>().JobMetadataList
                .FirstOrDefault(x => x.ID == id);

            //Job with this id don't exist
            if (metadata == null)
            {
                // The ID is not known to the metadata manager, so a fresh job is created and given
                // this ID.
                AddNewJob();
                ((CurrentJob.Content as JobView).ViewModel.Model.JobMetadata).ID = id;
            }
            //Job with this id already opened
            else if (Model.JobService.Items.Any(x => (x.Content as JobView).ViewModel.Model.JobMetadata.ID == id))
            {
                // The position is found so the index-based SelectJob can be reused.
                var tabItem = Model.JobService.Items.First(x => (x.Content as JobView).ViewModel.Model.JobMetadata.ID == id);
                int index = Model.JobService.Items.ToList().IndexOf(tabItem);
                SelectJob(index);
            }
            //Job exist but isn't displayed
            else
            {
                // If opening yields no metadata, the files below go to whichever job is selected,
                // or to a new one if none is open.
                OpenJob(metadata.FilePath);
            }

            foreach (var filePath in filePaths)
            {
                // Each path is added to whatever job the branch above left selected.
                AddFileToSelectedJob(filePath);
            }
        }

        /// <summary>
        /// Dispose from all Job tabs
        /// </summary>
        public void Dispose()
        {
            // Removes one subscription of the activation handler, then releases every tab.
            OnActivated -= OnJobContainerViewModelActivated;
            foreach (var workspaceItem in Model.JobService.Items)
            {
                DisposeWorkspaceItem(workspaceItem);
            }
        }

        public void DisposeWorkspaceItem(WorkspaceItem workspaceItem)
        {
            // Handlers are detached before the content is disposed, so this item cannot raise
            // Closed back into the container afterwards.
            workspaceItem.Closed -= JobClosed;
            workspaceItem.Closed -= WorkSpaceItemClosed;
            // Expects the content to be a JobView that is also IDisposable.
            JobFileLocker.Instance.UnLockJobFile((workspaceItem.Content as JobView).ViewModel.Model.JobMetadata.FilePath);
            (workspaceItem.Content as IDisposable).Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Get JobViewModel associated with currently selected Job
        /// </summary>
        private JobViewModel GetViewModelForSelectedJob()
        {
            // Creating a job here is why public callers can rely on a selected job existing.
            if (Model.JobService.Items.Count() == 0)
            {
                AddNewJob();
            }

            if (CurrentJob == null)
            {
                return null;
            }

            var jobView = CurrentJob.Content as JobView;
            // Null when the selected item's content is not a JobView.
            return jobView?.ViewModel;
        }

        /// <summary>
        /// Select job with given path
        /// </summary>
        /// <param name="jobPath">Job path</param>
        private void SelectJob(string jobPath)
        {
            // Leaves the selection unchanged when no open job has this exact path.
            foreach (var item in Model.JobService.Items)
            {
                var job = item.Content as JobView;
                if (job.ViewModel.Model.JobMetadata.FilePath == jobPath)
                {
                    CurrentJob = item;
                    return;
                }
            }
        }
        #endregion

        #region Events

        private void WorkSpaceItemClosed(object sender, EventArgs e)
        {
            // Runs when a tab closes, releasing that item and the lock on its job file.
            DisposeWorkspaceItem(sender as WorkspaceItem);
        }

        private void OnJobServiceSelectionChanged(object sender, EventArgs e)
        {
            OnJobContainerViewModelActivated();
        }

        /// <summary>
        /// Reached from selection changes and container activation. It forwards to the selected
        /// job's OnActivated delegate when one is set.
        /// </summary>
        private void OnJobContainerViewModelActivated()
        {
            JobViewModel viewModel = GetViewModelForSelectedJob();
            if (viewModel == null)
            {
                return;
            }

            if (viewModel.OnActivated != null)
            {
                viewModel.OnActivated();
            }
        }


        /// <summary>
        /// Add job location to location list if this list doesn't contain job location
        /// </summary>
        /// <param name="jobPath">Path on this job</param>
        private void AddNewJobLocationToLocationsList(string jobPath)
        {
            // Only the directory is recorded. For example, a job stored in a folder named Jobs
            // adds that folder once.
            var directoryPath = Path.GetDirectoryName(jobPath);
            var fileMetadataManager = BWServiceLocator.Current.GetInstance<FileMetadataManager>();
            var isJobLocatiponExist = false;

            foreach (var location in fileMetadataManager.FileLocationList)
            {
                // Exact string match, so paths that differ only in case or trailing separator
                // count as different locations.
                if (string.Equals(directoryPath, location.DirectoryPath))
                {
                    isJobLocatiponExist = true;
                }
            }

            //If job location didn't exist create new location and add it to locaion list
            if (isJobLocatiponExist == false)
            {
                var newJobLocation = new FileLocation { DirectoryPath = directoryPath };
                fileMetadataManager.FileLocationList.Add(newJobLocation);
            }
        }

        #endregion


    }
}
