/*
 * Code-behind for the parts-management window. It switches the display between the Menu overlay
 * and the MainWorkspace tab area, and it wires the menu's sections to navigation handlers. The
 * constructor builds the custom-parts and part-adjustments views, wraps MainWorkspace in a
 * workspace service, can start the monitoring engine, and ends with InitializeCommands, which adds
 * routed command bindings and gives commands and content views to the Menu's view models.
 * Navigation methods toggle the visibility of Menu and MainWorkspace, set Menu.HasOpenedTab and
 * OpenedTabName, and record _previousSelection so that reopening the menu can reselect the last
 * section.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.ManageParts.App.SharedControls;
using TORVOVO.ManageParts.App.ViewModels;
using TORVOVO.Presentation;
using Prism.Commands;
using ApplicationCommands = System.Windows.Input.ApplicationCommands;
using Path = System.IO.Path;

namespace TORVOVO.ManageParts.App
{
    public partial class ManagePartsAppUI
    {
        /// <summary>
        /// Makes this window an extra owner of the existing UnitOfMeasure dependency property from
        /// UnitsDependentControl, so this window shares that property's identity.
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(ManagePartsAppUI), new FrameworkPropertyMetadata());

        public PrintEngine.LabelEditor.RulerUnit UnitOfMeasure
        {
            get { return (PrintEngine.LabelEditor.RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        private readonly CustomPartsView _customPartsView;
        /// <summary>
        /// Created lazily on the first visit to the create-part section by NavigateToCreatePart.
        /// </summary>
        private CreatePartView _createParts;
        private readonly PartAdjustmentsView _partAdjustmentsView;
        /// <summary>
        /// Section view model that OnOpenMenu marks selected again. ShowAbout sets it to null, so
        /// after About no section is restored.
        /// </summary>
        private SelectableCommandViewModel _previousSelection;

        /// <summary>
        /// Cache flag for LoadExistingParts. When true, non-forced loads return at once.
        /// </summary>
        private bool _isExistingPartsLoaded;

        public ManagePartsAppUI(ApplicationFileService fileService)
        {
            InitializeComponent();

            // Hands the menu the OpenForEdit method itself, not its result, so the menu gets the
            // edit handler by calling it.
            Menu.OpenForEdit = OpenForEdit;

            _customPartsView = new CustomPartsView();
            _partAdjustmentsView = new PartAdjustmentsView();

            WorkspaceService = new WorkspaceViewModel(MainWorkspace);
            FileService = fileService;

            // The monitoring engine starts only when a MonitoringEngine folder exists under the
            // shared components path. Its out result is discarded.
            if (Directory.Exists(Path.Combine(ApplicationBase.EnvironmentForSingleton.SharedComponentsPath, "MonitoringEngine")))
            {
                MonitoringEngineServiceEvents.StartMonitoringEngine(ApplicationBase.EnvironmentForSingleton.SharedComponentsPath, ApplicationBase.EnvironmentForSingleton.LogsPath, "LabelSettings", "monitoring", out _);
            }

            // Must run after both views are constructed, because InitializeCommands assigns their
            // ViewModel properties.
            InitializeCommands();
        }

        public IWorkspaceService WorkspaceService { get; private set; }
        public ApplicationFileService FileService { get; private set; }

        public ICommand NavigateHomeCommand
        {
            get => Menu?.NavigateHome;
            // When Menu is null the value is silently dropped and the getter returns null.
            set
            {
                if (Menu != null)
                {
                    Menu.NavigateHome = value;
                }
            }
        }

        public ICommand CloseMenuCommand
        {
            get => Menu?.CloseMenuCommand;
            set
            {
                if (Menu != null)
                {
                    Menu.CloseMenuCommand = value;
                }
            }
        }

        public void LoadParts()
        {
            LoadCustomParts();
            // forceReload bypasses the _isExistingPartsLoaded cache, so the existing-parts list is
            // always rebuilt here.
            LoadExistingParts(forceReload: true);
        }

        public void ReAssignPartsDB()
        {
            // The menu reassigns the parts database only when the custom-parts view model reports
            // its database changed.
            if (_customPartsView.ViewModel.IsCustomPartsDatabaseChanged)
            {
                Menu.ReAssignPartsDB();
            }
        }

        public void LoadCustomParts()
        {
            _customPartsView.ViewModel.LoadParts();
            // OrderByDescending on a bool puts favorites first, and the stable sort keeps the
            // loaded order within each group. For example, [a, b*, c, d*] with * as favorite
            // becomes [b*, d*, a, c].
            var customParts = _customPartsView?.ViewModel?.ItemsSource?.OrderByDescending(item => item.IsFavorited).ToList();
            // An empty or null list skips the refill, but CheckFavoriteParts below still runs on
            // the collection.
            if (customParts != null && customParts.Any())
            {
                _customPartsView.ViewModel.ItemsSource.Fill(customParts);
            }
            _customPartsView.ViewModel.CheckFavoriteParts(_customPartsView.ViewModel.ItemsSource, isCustomParts: true);
        }

        public void NavigateToCustomParts()
        {
            LoadCustomParts();

            // Clearing HasOpenedTab also turns off the save command, whose CanNavigateToSave reads
            // this flag.
            Menu.HasOpenedTab = false;
            Menu.Visibility = Visibility.Visible;
            MainWorkspace.Visibility = Visibility.Collapsed;

            Menu.CustomParts.IsSelected = true;
            _previousSelection = _customPartsView.ViewModel;
            Menu.SelectedSection = _customPartsView;
        }

        public void NavigateToSaveAs()
        {
            // Hidden, unlike Collapsed, keeps the workspace's layout space while the menu is
            // shown.
            MainWorkspace.Visibility = Visibility.Hidden;
            // Assumes a selected tab whose Content is a LabelEditor. Otherwise the cast or the
            // SelectedItem access throws.
            var labelDesign = ((LabelEditor)WorkspaceService.SelectedItem.Content).LabelDesign;
            LabelDesignFile.CreateFileMetadataFromLabelFile(labelDesign, true);
            Menu.Visibility = Visibility.Visible;
        }

        public void NavigateToPartAdjustments()
        {
            // Uses the cached existing-parts list when it is already loaded.
            LoadExistingParts(forceReload: false);
            Menu.Visibility = Visibility.Collapsed;
            MainWorkspace.Visibility = Visibility.Visible;
            Menu.HasOpenedTab = true;
            // The tab name returned by ShowInWorkspace is recorded as the menu's opened tab.
            var result = Menu.PartAdjustments.ShowInWorkspace(_partAdjustmentsView);
            Menu.OpenedTabName = result.Name;
        }

        public void ReturnToMainMenu()
        {
            NavigateToCustomParts();
        }

        public void ShowWorkspace()
        {
            MainWorkspace.Visibility = Visibility.Visible;
            Menu.Visibility = Visibility.Collapsed;
        }

        public void ShowMenuAsNew()
        {
            Menu.Visibility = Visibility.Visible;
        }

        public void ShowTab(string name)
        {
            Menu.OpenedTabName = name;
            MainWorkspace.Visibility = Visibility.Visible;
            Menu.Visibility = Visibility.Collapsed;
        }

        public void ShowHelp()
        {
            Menu.Help.Show();
        }

        private void LoadExistingParts(bool forceReload = false)
        {
            // Returns early only when the load is not forced and an earlier load finished.
            if (!forceReload && _isExistingPartsLoaded)
            {
                return;
            }

            // The flag is cleared before loading, so if loading throws it stays false and the next
            // call retries.
            _isExistingPartsLoaded = false;

            using (WaitStateManager.StartWaitState())
            {
                Menu.CreatePart.ExistingPart.LoadParts();
                // Sorts in four groups: custom favorites, then non-custom favorites, then
                // non-favorite custom parts, then the rest. For example, A(custom, fav), B(fav),
                // C(custom), D(neither) come out A, B, C, D.
                var existingParts = Menu.CreatePart?.ExistingPart?.ItemsSource?
                    .OrderByDescending(item => item.IsCustomPart && item.IsFavorited)
                    .ThenByDescending(item => item.IsFavorited && !item.IsCustomPart)
                    .ThenByDescending(item => item.IsCustomPart && !item.IsFavorited).ToList();
                if (existingParts != null && existingParts.Any())
                {
                    Menu.CreatePart.ExistingPart.ItemsSource.Fill(existingParts);
                }
                Menu.CreatePart.ExistingPart.CheckFavoriteParts(Menu.CreatePart.ExistingPart.ItemsSource, isCustomParts: false);
                // Set only after the whole load and the favorite check finish inside the wait
                // state.
                _isExistingPartsLoaded = true;
            }
        }

        private Action<PartViewModel> OpenForEdit()
        {
            // The returned closure ignores a null part. For a label not already open in the
            // workspace, the menu opens it. Otherwise the closure switches to the workspace and
            // selects that label's existing tab.
            return argument =>
            {
                if (argument == null)
                {
                    return;
                }

                if (!WorkspaceService.LabelFileOpenInWorkspace(argument.Id, false))
                {
                    Menu.Open(argument);
                    return;
                }

                Menu.Visibility = Visibility.Collapsed;
                MainWorkspace.Visibility = Visibility.Visible;
                Menu.HasOpenedTab = true;
                // Each workspace item is projected with its LabelEditor content. The IsEditor
                // filter runs before Editor.Id is read, so non-editor tabs never cause a null
                // dereference.
                var result =
                    (from item in WorkspaceService.Items
                     select new
                     {
                         item,
                         tab = new
                         {
                             IsEditor = item.Content is LabelEditor,
                             Editor = item.Content as LabelEditor,
                             Tab = item
                         }
                     }).Where(a => a.tab.IsEditor && a.tab.Editor.Id == argument.Id)
                    .Select(a => a.tab).FirstOrDefault();

                // If no editor tab matches the Id, the current selection is left unchanged.
                if (result != null)
                {
                    WorkspaceService.SelectedItem = result.Tab;
                }
            };
        }

        private void NavigateToCreatePart()
        {
            // On the first visit the view is built, bound to Menu.CreatePart, initialized once,
            // and given the cached existing-parts list.
            if (_createParts == null)
            {
                _createParts = new CreatePartView();
                _createParts.ViewModel = Menu.CreatePart;
                _createParts.ViewModel.Initialize();
                LoadExistingParts(forceReload: false);
            }

            // Favorite markers are rechecked on every visit, not only the first.
            _createParts.ViewModel.ExistingPart.CheckFavoriteParts(_createParts.ViewModel.ExistingPart.ItemsSource, isCustomParts: false);
            Menu.CreatePart.IsSelected = true;
            _previousSelection = _createParts.ViewModel;
            Menu.SelectedSection = _createParts;
        }

        private void InitializeCommands()
        {
            // Menu.Initialize runs before any of Menu's sections are used below.
            Menu.Initialize();

            // These bindings sit on the window, so routed commands raised inside it bubble up to
            // these handlers.
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseHome, OnNavigateHome));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, OnNavigateHelp));
            CommandBindings.Add(new CommandBinding(MenuCommands.SaveAs, OnFileSaveAs));
            CommandBindings.Add(new CommandBinding(MenuCommands.ShowSaveAsControl, NavigateToSaveAs));
            CommandBindings.Add(new CommandBinding(MenuCommands.New, OnCreateNew));
            CommandBindings.Add(new CommandBinding(MenuCommands.OpenMenu, OnOpenMenu));
            CommandBindings.Add(new CommandBinding(MenuCommands.CloseMenu, OnCloseMenu));
            // Save is enabled only while a tab is open (Menu.HasOpenedTab).
            Menu.NavigateToSaveCommand = new DelegateCommand(NavigateToSave, CanNavigateToSave);
            Menu.CustomParts.Command = new DelegateCommand(NavigateToCustomParts);

            Menu.CreatePart.ExistingPart.Content = new ExistingPartsView { DataContext = Menu.CreatePart.ExistingPart };
            // The create button is enabled only while a part is selected, and the selected
            // PartViewModel arrives as the command parameter.
            Menu.CreatePart.ExistingPart.CreateCommand = new RelayCommand<PartViewModel>(OnExistingPartSelected,
                enableButton => Menu.CreatePart.ExistingPart.HasSelectedPart);

            Menu.CreatePart.InstalledPartSupply.Content = new InstalledPartSupplyView { DataContext = Menu.CreatePart.InstalledPartSupply };
            Menu.CreatePart.InstalledPartSupply.CreateCommand = new RelayCommand<PartViewModel>(OnInstalledPartSupplySelected,
                enableButton => Menu.CreatePart.InstalledPartSupply.HasSelectedPart);

            Menu.CreatePart.Command = new DelegateCommand(NavigateToCreatePart);

            Menu.CreatePart.BlankPart.Content = new BlankPartView { DataContext = Menu.CreatePart.BlankPart };
            // The command parameter is ignored, because a blank part needs no source part.
            Menu.CreatePart.BlankPart.CreateCommand = new RelayCommand(param =>
            {
                OnBlankPartSelected();
            });

            Menu.CreatePart.SaveCommand = new RelayCommand(SaveCommand);

            void SaveCommand(object parameter)
            {
                OnSave();
            }

            _customPartsView.ViewModel = Menu.CustomParts;
            _partAdjustmentsView.ViewModel = Menu.PartAdjustments;
            Menu.PartAdjustments.Command = new DelegateCommand(NavigateToPartAdjustments);
            Menu.About.Command = new DelegateCommand(ShowAbout);

            // PreviewMouseDown tunnels, so this handler runs before any control inside the
            // workspace handles the press.
            MainWorkspace.PreviewMouseDown += WorkspaceContainer_OnMouseDown;
        }

        private void NavigateToSave()
        {
            OnSave();
        }

        private void OnSave()
        {
            FileService.SaveActiveFile();
        }

        private void OnFileSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            // The menu closes only when SaveAs returns true.
            if (FileService.SaveAs())
            {
                CloseMenu();
            }
        }

        private void CloseMenu()
        {
            MainWorkspace.Visibility = System.Windows.Visibility.Visible;
            Menu.Visibility = System.Windows.Visibility.Collapsed;
            // Refreshes the selected tab, if there is one, after the workspace becomes visible
            // again.
            ActivateSelectedItem();
        }

        private void ActivateSelectedItem()
        {
            if (WorkspaceService.SelectedItem != null)
            {
                WorkspaceService.SelectedItem.Refresh();
            }
        }

        /// <summary>
        /// Read by the save DelegateCommand to decide whether saving is enabled.
        /// </summary>
        private bool CanNavigateToSave() => Menu.HasOpenedTab;

        private void NavigateToSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            NavigateToSaveAs();
        }

        private void OnBlankPartSelected()
        {
            Menu.Visibility = Visibility.Collapsed;
            // Hides both the menu and the workspace before Menu.GetNewTab opens a new tab, whose
            // name is then recorded.
            MainWorkspace.Visibility = Visibility.Collapsed;
            Menu.HasOpenedTab = true;
            var result = Menu.GetNewTab();
            Menu.OpenedTabName = result.Name;
        }

        private void OnExistingPartSelected(PartViewModel partViewModel)
        {
            if (partViewModel == null) return;
            Menu.Visibility = Visibility.Collapsed;
            MainWorkspace.Visibility = Visibility.Collapsed;
            Menu.HasOpenedTab = true;
            // SourceOfPart is set on the list item before Clone() is called, and the new tab is
            // built from the clone rather than from the item.
            partViewModel.SourceOfPart = PartSource.ExistingPart;
            var result = Menu.GetNewTabFromCloned(partViewModel.Clone());
            Menu.OpenedTabName = result.Name;
        }

        private void OnInstalledPartSupplySelected(PartViewModel partViewModel)
        {
            if (partViewModel == null) return;
            Menu.Visibility = Visibility.Collapsed;
            MainWorkspace.Visibility = Visibility.Collapsed;
            Menu.HasOpenedTab = true;
            partViewModel.SourceOfPart = PartSource.InstalledPartSupply;
            var result = Menu.GetNewTabFromCloned(partViewModel.Clone());
            Menu.OpenedTabName = result.Name;
        }

        private void ShowAbout()
        {
            // About shows in the menu's section area with the workspace collapsed and no previous
            // section kept.
            var content = new AboutControl(Menu.About.GetAppInfo(), null);
            MainWorkspace.Visibility = Visibility.Collapsed;
            _previousSelection = null;
            Menu.SelectedSection = content;
        }

        private void OnNavigateHelp(object sender, ExecutedRoutedEventArgs e)
        {
            Menu.Help.Show();
        }

        private void OnNavigateHome(object sender, ExecutedRoutedEventArgs e)
        {
            // Closes the whole application. Nothing happens when there is no current
            // ManagePartsApp.
            ManagePartsApp.Current?.CloseApplication();
        }

        private void OnCreateNew(object sender, ExecutedRoutedEventArgs e)
        {
            Menu.Visibility = Visibility.Collapsed;
        }

        private void OnCloseMenu(object sender, ExecutedRoutedEventArgs e)
        {
            Menu.Visibility = Visibility.Collapsed;
        }

        private void OnOpenMenu(object sender, ExecutedRoutedEventArgs e)
        {
            Menu.Visibility = Visibility.Visible;
            // Reselects the section that was last shown, unless About cleared it.
            if (_previousSelection != null)
            {
                _previousSelection.IsSelected = true;
            }

            MainWorkspace.Visibility = Visibility.Collapsed;
        }

        private void WorkspaceContainer_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs mouseButtonEventArgs)
        {
            // The file service is notified on every press in the workspace, whether or not the tab
            // actually changed.
            FileService.OnSelectedTabChanged();

            // The menu collapses only when it is visible and the workspace holds at least one tab.
            if (Menu.IsVisible && WorkspaceService.Items.Any())
            {
                Menu.Visibility = Visibility.Collapsed;
            }
        }
    }
}
