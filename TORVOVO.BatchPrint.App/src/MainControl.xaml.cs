// Written for the build: the app's main control. It holds the job tabs (JobContainerViewModel) and
// the menu (MenuViewModel), which are made on the first activation, once the app's services are
// registered. It carries out the menu commands that the tabs and pages raise: new job, open
// packages, save (silently when the job is already stored, else through the save page), and what
// follows a save or a delete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.Common.Components;
using TORVOVO.Presentation;

namespace TORVOVO.BatchPrint.App
{
    public partial class MainControl : UserControl
    {
        private JobContainerViewModel _jobContainerViewModel;
        private MenuViewModel _menuViewModel;

        public MainControl()
        {
            InitializeComponent();
            CommandBindings.Add(new CommandBinding(MenuCommands.New, (s, e) => JobContainerViewModel.AddNewJob()));
            CommandBindings.Add(new CommandBinding(MenuCommands.Open, OnOpen));
            CommandBindings.Add(new CommandBinding(MenuCommands.Save, (s, e) => SaveSelectedJob()));
            CommandBindings.Add(new CommandBinding(MenuCommands.OpenMenu, (s, e) => ShowMenu()));
            CommandBindings.Add(new CommandBinding(MenuCommands.CloseMenu, (s, e) => HideMenu()));
            CommandBindings.Add(new CommandBinding(JobCommands.AfterSave, OnAfterSave));
            CommandBindings.Add(new CommandBinding(JobCommands.AfterDelete, OnAfterDelete));
        }

        public JobContainerViewModel JobContainerViewModel
        {
            get
            {
                if (_jobContainerViewModel == null)
                {
                    _jobContainerViewModel = new JobContainerViewModel();
                    JobContainer.DataContext = _jobContainerViewModel;
                    JobContainer.CurrentAppUI.Content = _jobContainerViewModel.Model.WorkspaceView;
                }

                return _jobContainerViewModel;
            }
        }

        /// <summary>Each time the app is shown: the first time it makes the menu and an empty job; then the selected job is activated.</summary>
        public void Activate()
        {
            if (_menuViewModel == null)
            {
                _menuViewModel = new MenuViewModel();
                MenuPanel.DataContext = _menuViewModel;
            }

            if (JobContainerViewModel.JobsCount == 0)
            {
                JobContainerViewModel.AddNewJob();
            }

            JobContainerViewModel.OnActivated?.Invoke();
        }

        public bool CanCloseAll() => _jobContainerViewModel == null || _jobContainerViewModel.CanCloseAll();

        public bool CloseAll() => _jobContainerViewModel == null || _jobContainerViewModel.CloseAll();

        public void ForceCloseAll() => _jobContainerViewModel?.ForceCloseAll();

        private void OnOpen(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is List<string> jobPaths)
            {
                HideMenu();
                JobContainerViewModel.OpenJobs(jobPaths);
            }
        }

        /// <summary>A job already stored is saved in place; a new one goes through the save page.</summary>
        private void SaveSelectedJob()
        {
            SetMenuData();
            var metadata = _menuViewModel.CurrentJobMetadata;
            if (metadata == null)
            {
                return;
            }

            if (File.Exists(metadata.FilePath))
            {
                _menuViewModel.DoSilientSave();
                return;
            }

            ShowMenu();
            _menuViewModel.SetSaveView(null);
        }

        private void OnAfterSave(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is JobMetadata metadata && _jobContainerViewModel?.CurrentJob != null)
            {
                JobContainerViewModel.RefreshSelectedJob(metadata);
                HideMenu();
            }
        }

        /// <summary>Deleted packages that were open are closed without asking.</summary>
        private void OnAfterDelete(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is List<string> deletedJobs)
            {
                JobContainerViewModel.CloseJobs(deletedJobs, true);
            }
        }

        private void SetMenuData()
        {
            _menuViewModel.SetData(JobContainerViewModel.GetNameOfSelectedJob(), JobContainerViewModel.GetMetadataForSelectedJob(),
                JobContainerViewModel.GetDisplayedSavedJob());
        }

        private void ShowMenu()
        {
            SetMenuData();
            MenuPanel.Visibility = Visibility.Visible;
            _menuViewModel.OnActivated?.Invoke();
        }

        private void HideMenu()
        {
            MenuPanel.Visibility = Visibility.Collapsed;
        }

        private void OnMenuClick(object sender, RoutedEventArgs e) => ShowMenu();

        private void OnCloseMenuClick(object sender, RoutedEventArgs e) => HideMenu();

        private void OnNewJobClick(object sender, RoutedEventArgs e) => JobContainerViewModel.AddNewJob();

        /// <summary>Closes the selected job tab as its own close command does (asking to save what is unsaved).</summary>
        private void OnCloseJobClick(object sender, RoutedEventArgs e) => JobContainerViewModel.CurrentJob?.CloseCommand.Execute();
    }
}
