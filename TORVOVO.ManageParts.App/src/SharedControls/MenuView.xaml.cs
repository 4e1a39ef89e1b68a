// Written for the build: the app's main menu (no file of the part holds it). It owns the view models of
// its sections, shows the selected section, and opens parts in editor tabs of the workspace.
using System;
using System.ComponentModel;
using System.Windows.Input;
using TORVOVO.ManageParts.App.ViewModels;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class MenuView : INotifyPropertyChanged
    {
        private ICommand _navigateHome;
        private ICommand _closeMenuCommand;
        private ICommand _navigateToSaveCommand;

        public MenuView()
        {
            InitializeComponent();
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public CustomPartsViewModel CustomParts { get; private set; }

        public CreatePartViewModel CreatePart { get; private set; }

        public PartAdjustmentsViewModel PartAdjustments { get; private set; }

        public AboutViewModel About { get; private set; }

        public HelpViewModel Help { get; private set; }

        /// <summary>Gives the action that opens a part of the lists for editing.</summary>
        public Func<Action<PartViewModel>> OpenForEdit { get; set; }

        public ICommand NavigateHome
        {
            get { return _navigateHome; }
            set { _navigateHome = value; OnPropertyChanged(nameof(NavigateHome)); }
        }

        public ICommand CloseMenuCommand
        {
            get { return _closeMenuCommand; }
            set { _closeMenuCommand = value; OnPropertyChanged(nameof(CloseMenuCommand)); }
        }

        public ICommand NavigateToSaveCommand
        {
            get { return _navigateToSaveCommand; }
            set { _navigateToSaveCommand = value; OnPropertyChanged(nameof(NavigateToSaveCommand)); }
        }

        /// <summary>Set while an editor or the adjustments page is open in the workspace.</summary>
        public bool HasOpenedTab { get; set; }

        public string OpenedTabName { get; set; }

        /// <summary>The view of the selected section.</summary>
        public object SelectedSection
        {
            get { return SectionHost.Content; }
            set { SectionHost.Content = value; }
        }

        /// <summary>Builds the sections' view models: the created parts, the ways to create one, the adjustments of the parts.</summary>
        public void Initialize()
        {
            CustomParts = new CustomPartsViewModel();
            CustomParts.OnEditAction = () => OpenForEdit?.Invoke();
            CreatePart = new CreatePartViewModel(CustomParts);
            PartAdjustments = new PartAdjustmentsViewModel(CreatePart.ExistingPart.ItemsSource);
            About = new AboutViewModel();
            Help = new HelpViewModel();
            OnPropertyChanged(string.Empty);
        }

        /// <summary>The parts databases changed on disk while the app was inactive: the lists take the new ones.</summary>
        public void ReAssignPartsDB()
        {
            CustomParts.LoadParts();
            CreatePart.ExistingPart.LoadParts();
        }

        /// <summary>Opens a part of the lists in a new editor tab.</summary>
        public void Open(PartViewModel part)
        {
            OpenEditor(new CreatePartViewModel(CustomParts, part));
        }

        /// <summary>Opens a new blank part.</summary>
        public WorkspaceItem GetNewTab()
        {
            return OpenEditor(new CreatePartViewModel(CustomParts));
        }

        /// <summary>Opens a new part that starts as a copy of another.</summary>
        public WorkspaceItem GetNewTabFromCloned(PartViewModel clone)
        {
            return OpenEditor(new CreatePartViewModel(CustomParts, clone));
        }

        /// <summary>
        /// The editor saves through the create page's Save (the active tab's part), and adds and
        /// removes parts in the menu's list of existing parts, which the adjustments page offers.
        /// </summary>
        private WorkspaceItem OpenEditor(CreatePartViewModel viewModel)
        {
            viewModel.SaveCommand = CreatePart.SaveCommand;
            viewModel.ExistingPart = CreatePart.ExistingPart;
            var workspace = ManagePartsApp.Current.WorkspaceService;
            var item = workspace.Add(new LabelEditor(viewModel));
            HasOpenedTab = true;
            OpenedTabName = item.Name;
            return item;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
