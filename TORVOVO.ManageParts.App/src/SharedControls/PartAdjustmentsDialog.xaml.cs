// Written for the build: the content of the dialog that picks a part for a new adjustment row.
using System.Windows.Input;
using TORVOVO.Common.Components.Commands;
using TORVOVO.ManageParts.App.ViewModels;
using TORVOVO.Presentation;
using Prism.Mvvm;

namespace TORVOVO.ManageParts.App.SharedControls
{
    public partial class PartAdjustmentsDialog : IModalDialogContent
    {
        public PartAdjustmentsDialog()
        {
            ViewModel = new PartsPickerViewModel();
            CloseCommand = new RelayCommand(obj => Dialog?.Close());
            InitializeComponent();
            DataContext = ViewModel;
        }

        public PartsPickerViewModel ViewModel { get; }

        public ICommand CloseCommand { get; }

        public IModalDialog Dialog { get; set; }
    }

    /// <summary>The parts offered by the dialog.</summary>
    public class PartsPickerViewModel : BindableBase
    {
        private PartsCollection<PartViewModel> _itemsSource;

        public PartsCollection<PartViewModel> ItemsSource
        {
            get { return _itemsSource; }
            set { SetProperty(ref _itemsSource, value); }
        }
    }
}
