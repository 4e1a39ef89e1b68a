/*
 * Hosts the job menu. Four commands switch ActiveViewModel between the save, open, delete and
 * about view models, each created once and reused. SetData passes the current job's name, a cloned
 * JobMetadata and the open-job paths down to the save and delete views. When the menu itself is
 * activated, it picks a view based on whether a job is loaded and which view was last shown.
 * ActivateView calls the chosen view model's OnActivated hook when one is set.
 */
using TORVOVO.BatchPrint.App.Properties;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace TORVOVO.BatchPrint.App
{
    using ViewModelBase = TORVOVO.Common.Components.ViewModelBase;

    public class MenuViewModel : ViewModelBase
    {
        private string _currentJobName;
        private JobMetadata _currentJobMetadata;
        private ViewModelBase _activeViewModel;

        private readonly SaveFileViewModel _saveFileViewModel;
        private readonly OpenJobsViewModel _openViewModel;
        private readonly DeleteJobsViewModel _deleteViewModel;
        private readonly AboutViewModel _aboutViewModel;

        public JobMetadata CurrentJobMetadata
        {
            get { return _currentJobMetadata; }
            set 
            { 
                _currentJobMetadata = value;
                RaisePropertyChanged("CurrentJobMetadata");
                // HasOpenedTab depends on CurrentJobName; it is announced here as well as when
                // the name changes.
                RaisePropertyChanged("HasOpenedTab");
            }
        }

        public string CurrentJobName
        {
            get { return _currentJobName; }
            set
            {
                _currentJobName = value;
                RaisePropertyChanged("CurrentJobName");
                RaisePropertyChanged("HasOpenedTab");
            }
        }

        /// <summary>
        /// True when a job name is set; a null or empty name means no job tab is open.
        /// </summary>
        public bool HasOpenedTab
        {
            get { return !String.IsNullOrEmpty(CurrentJobName); }
        }

        public ViewModelBase ActiveViewModel
        {
            get { return _activeViewModel; }
            set
            {
                _activeViewModel = value;
                RaisePropertyChanged("ActiveViewModel");
            }
        }

        public ICommand SaveMenuItemCommand { get; private set; }
        public ICommand OpenMenuItemCommand { get; private set; }
        public ICommand DeleteMenuItemCommand { get; private set; }
        public ICommand AboutCommand { get; private set; }

        public MenuViewModel()
        {
            OpenMenuItemCommand = new CommandHandler<object>(SetOpenView, o => true);
            DeleteMenuItemCommand = new CommandHandler<object>(SetDeleteView, o => true);
            AboutCommand = new CommandHandler<object>(SetAboutView, o => true);
            // Save is enabled only for a loaded job that has at least one file.
            SaveMenuItemCommand = new CommandHandler<object>(SetSaveView, o => CurrentJobMetadata != null && CurrentJobMetadata.Files.Count > 0);
            _saveFileViewModel = new SaveFileViewModel();
            _openViewModel = new OpenJobsViewModel();
            _deleteViewModel = new DeleteJobsViewModel();
            _aboutViewModel = new AboutViewModel();
            OnActivated = OnMenuActivated;
        }

        public void SetSaveView(object par)
        {
            ActivateView(_saveFileViewModel);
        }

        public void SetOpenView(object par)
        {
             ActivateView(_openViewModel);
        }

        public void SetDeleteView(object par)
        {
            ActivateView(_deleteViewModel);
        }

        public void SetAboutView(object par)
        {
            ActivateView(_aboutViewModel);
        }

        public void DoSilientSave()
        {
            _saveFileViewModel.SaveJob(true);
        }

        public void SetData(string jobName, JobMetadata jobMetadata, List<string> openedSavedJobs)
        {
            if (jobMetadata != null)
            {
                // The clone is stored rather than the caller's instance, and the save view
                // receives that clone below; null passes through as null.
                CurrentJobMetadata = (JobMetadata)jobMetadata.Clone();
            }
            else
            {
                CurrentJobMetadata = jobMetadata;
            }
            CurrentJobName = jobName;
            _saveFileViewModel.SetData(CurrentJobMetadata);
            _deleteViewModel.SetData(openedSavedJobs);
        }

        private void OnMenuActivated()
        {
            // With no job loaded, the Open view is chosen unless Delete was the last view shown.
            // Otherwise, About or no earlier view falls back to Save, while Save, Open or Delete
            // is shown again. For example, About last shown with a job loaded gives Save.
            if (CurrentJobMetadata == null && ActiveViewModel!=_deleteViewModel)
            {
                SetOpenView(null);
                return;
            }
            if (ActiveViewModel!=_saveFileViewModel && ActiveViewModel != _openViewModel && ActiveViewModel!= _deleteViewModel )
            {
                SetSaveView(null);
                return;
            }
            ActivateView(ActiveViewModel);
        }

        private void ActivateView(ViewModelBase viewModel)
        {
            // Going through null makes bound content see a changed value even when the same view
            // model is activated again.
            ActiveViewModel = null;
            ActiveViewModel = viewModel;
            // OnActivated is optional; view models without it are simply shown.
            if (ActiveViewModel.OnActivated != null)
            {
                ActiveViewModel.OnActivated();
            }
        }
    }
}
