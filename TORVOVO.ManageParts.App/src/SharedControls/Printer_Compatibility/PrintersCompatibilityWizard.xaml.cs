// Written for the build: the dialog in which the user picks the printers a part is made for. Its first
// page ticks printers of the supported list, its second page reviews the choice; FinalizedPrinters
// holds the choice when the dialog closes with true.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TORVOVO.Common.Components;
using TORVOVO.ManageParts.App.Resources;
using TORVOVO.ManageParts.App.ViewModels;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App.SharedControls.Printer_Compatibility
{
    public partial class PrintersCompatibilityWizard : IModalDialogContent
    {
        private readonly PrinterServicesWrapper _printerServicesWrapper;
        private readonly ObservableCollection<PrinterComboBoxModel> _wizardModels;

        public PrintersCompatibilityWizard(List<PrinterComboBoxModel> selectedPrinters, PrinterServicesWrapper printerServicesWrapper)
        {
            _printerServicesWrapper = printerServicesWrapper;
            _wizardModels = new ObservableCollection<PrinterComboBoxModel>(selectedPrinters ?? new List<PrinterComboBoxModel>());
            InitializeComponent();
        }

        public IModalDialog Dialog { get; set; }

        public PrinterCompatibilitySelectorViewModel Selector { get; private set; }

        public PrinterCompatibilitySubstitutionPickerViewModel Picker { get; private set; }

        /// <summary>The printers chosen, read after the dialog returns true.</summary>
        public List<PrinterComboBoxModel> FinalizedPrinters => _wizardModels.ToList();

        public void CreateViews()
        {
            Selector = new PrinterCompatibilitySelectorViewModel(_printerServicesWrapper.PrinterList.ToList(), LocalizedResources.PrinterCompatibilitySelectorView_Title);
            Picker = new PrinterCompatibilitySubstitutionPickerViewModel(LocalizedResources.LabelEditor_PrinterCompatibility_Title);
        }

        public void InitializeViews()
        {
            Selector.Init(_wizardModels);
            Selector.GoToPicker += ShowPicker;
            Selector.Save += () => Finish(true);
            Selector.Cancel += () => Finish(false);
            Picker.GoToSelector += ShowSelector;
            Picker.Save += () => Finish(true);
            SelectorPage.DataContext = Selector;
            PickerPage.DataContext = Picker;
        }

        /// <summary>The wizard opens on its first page.</summary>
        public void InitializeSequence()
        {
            ShowSelector();
        }

        private void ShowSelector()
        {
            SelectorPage.Visibility = Visibility.Visible;
            PickerPage.Visibility = Visibility.Collapsed;
        }

        private void ShowPicker()
        {
            Picker.Init(_wizardModels);
            SelectorPage.Visibility = Visibility.Collapsed;
            PickerPage.Visibility = Visibility.Visible;
        }

        private void Finish(bool result)
        {
            Dialog.DialogResult = result;
            Dialog.Close();
        }
    }
}
