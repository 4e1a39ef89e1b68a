/*
 * Backs the open-jobs screen. It keeps every known job as an unchecked JobItem in the model's
 * AllItems and fills the model's display list according to which of four views is active. Changing
 * CurrentView raises the change and calls SetJobsToView, which dispatches to recent, category,
 * search or file browse. The category and search handlers store their argument even when their
 * view is inactive, so a later switch to that view uses the stored value. Activation reloads
 * metadata and returns to Recent, and opening passes the selected jobs' file paths to the shared
 * Open menu command.
 */
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using Microsoft.Win32;
using TORVOVO.Core;
using TORVOVO.Presentation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TORVOVO.BatchPrint.App.Properties;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// SetJobsToView maps each value to one loading step. Browse opens a file dialog rather than
    /// filling a list.
    /// </summary>
    public enum OpenJobViews
    {
        Recent,
        Category,
        Search,
        Browse
    }

    public class OpenJobsViewModel : ViewModelBase<ItemModel<JobItem, JobMetadata>>, IFilesSetter
    {
        private OpenJobViews _currentView;

        private FileMetadataManager _fileManager;

        public OpenJobViews CurrentView
        {
            get => this._currentView;
            set
            {
                // Re-assigning the current view does nothing, so re-selecting Browse does not
                // reopen the file dialog.
                if (this._currentView == value)
                {
                    return;
                }
                this._currentView = value;
                this.RaisePropertyChanged(nameof(CurrentView));
                this.SetJobsToView();
            }
        }

        public RelayCommand OpenJobsCommand { get; private set; }

        public RelayCommand SetFilesByCategoryCommand { get; private set; }

        public RelayCommand SetFilesBySearchCommand { get; private set; }

        public OpenJobsViewModel()
        {
            // Metadata is refreshed before AllItems is built, and SetJobsToView then fills the
            // display for the default view. _currentView starts as Recent, the first enum value.
            Model = new ItemModel<JobItem, JobMetadata>();
            _fileManager = BWServiceLocator.Current.GetInstance<FileMetadataManager>();

            BatchPrintApp.Current.RefreshFileMetadata();
            LoadAllJobsCollection();
            SetJobsToView();

            OpenJobsCommand = new RelayCommand(OpenJobs, IsCanOpen);

            SetFilesByCategoryCommand = new RelayCommand(SetCategoryJobs);
            SetFilesBySearchCommand = new RelayCommand(SearchForFile);
            // The base class runs this when the screen is activated.
            this.OnActivated = this.OnMenuActivated;
        }

        public void BrowseFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Both extensions are lowercased, so the filter reads "*.bwj;*.lmj" and the default
            // extension is ".bwj".
            String defaultExtension = "BWJ".ToLower();
            String legacyExtension = "LMJ".ToLower();
            openFileDialog.DefaultExt = $".{defaultExtension}";
            openFileDialog.Filter = $"{Resources.BrowseDialog_Filter} (*.{defaultExtension};*.{legacyExtension})|*.{defaultExtension};*.{legacyExtension}";

            // ShowDialog returns a nullable bool; GetValueOrDefault treats a null result like a
            // cancel.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                string filePath = openFileDialog.FileName;
                // The single path is wrapped in a list because the Open command takes a list of
                // paths.
                MenuCommands.Open.Execute(new List<string> { filePath }, null);
            }
        }

        private void OnMenuActivated()
        {
            // If the view changes here, the setter already shows recent jobs from the old list.
            // The reload and the explicit SetRecentJobs that follow ensure fresh data is shown
            // even when the view was already Recent.
            this.CurrentView = OpenJobViews.Recent;
            BatchPrintApp.Current.RefreshFileMetadata();
            LoadAllJobsCollection();
            this.SetRecentJobs();
        }

        private void OpenJobs(object obj)
        {
            // Nothing is opened when no item is selected.
            List<string> fileNameList = Model.SelectedItems.Select(x => x.Metadata.FilePath).ToList();
            if (fileNameList.Count == 0)
            {
                return;
            }
            MenuCommands.Open.Execute(fileNameList, null);
        }


        private Boolean IsCanOpen(Object obj)
        {
            return Model.SelectedItems.Count > 0;
        }

        private void LoadAllJobsCollection()
        {
            // Clearing first keeps repeated reloads from duplicating jobs.
            Model.AllItems.Clear();
            foreach (JobMetadata metadata in _fileManager.JobMetadataList)
            {
                JobItem item = new JobItem() { Metadata = metadata, IsChecked = false };
                Model.AllItems.Add(item);
            }
        }

        private void SetJobsToView()
        {
            switch (CurrentView)
            {
                case OpenJobViews.Recent:
                    SetRecentJobs();
                    break;
                case OpenJobViews.Category:
                    SetCategoryJobs(Model.CurrentCategory);
                    break;
                case OpenJobViews.Search:
                    SearchForFile(Model.SearchText);
                    break;
                case OpenJobViews.Browse:
                    // Switching to Browse opens the file dialog immediately. The display list is
                    // left as it was.
                    BrowseFile();
                    break;
            }
        }


        private void SetRecentJobs()
        {
            // Called from activation as well as from the dispatcher, so this guard skips the work
            // when another view is showing.
            if (CurrentView != OpenJobViews.Recent)
            {
                return;
            }

            Model.SetRecent();
            // The model's recent set is re-sorted newest save first, and a new collection replaces
            // DisplayItems. For example, jobs saved at 09:00 and 11:00 show as 11:00 then 09:00.
            Model.DisplayItems = new ObservableCollection<JobItem>(Model.DisplayItems.OrderByDescending(x => x.Metadata.LastSaveDateTime).ToList());
        }

        private void SetCategoryJobs(Object category)
        {
            // A null argument becomes "", and a blank or whitespace category falls back to the
            // manager's DefaultCategory. For example, "  " selects the default category.
            if (category == null)
            {
                category = string.Empty;
            }
            Model.CurrentCategory = category.ToString();
            if (String.IsNullOrWhiteSpace(Model.CurrentCategory))
            {
                Model.CurrentCategory = _fileManager.DefaultCategory;
            }
            // The category is stored even when this view is inactive; filtering is applied only
            // when Category is showing.
            if (CurrentView != OpenJobViews.Category)
            {
                return;
            }
            Model.SetByCategory();
        }

        private void SearchForFile(object searchText)
        {
            // A null argument becomes "", and the text is always stored. The search runs only
            // while the Search view is active.
            if (searchText == null)
            {
                searchText = string.Empty;
            }
            Model.SearchText = searchText.ToString();
            if (CurrentView != OpenJobViews.Search)
            {
                return;
            }

            Model.SetBySearch(Model.SearchText);
        }
    }
}
