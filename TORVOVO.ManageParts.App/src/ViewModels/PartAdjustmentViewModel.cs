// Written for the build: one row of the part adjustments page (no file of the part holds it): a
// part, the printer it is paired with, its priority among that part's printers, and the horizontal
// and vertical print offsets, edited as text in the user's unit and stored in part units.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using PrintEngine.LabelPartsDB;
using TORVOVO.Common.Components;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class PartAdjustmentViewModel : ApplicationViewModel
    {
        private PrinterComboBoxModel _selectedPrinter;
        private int _priority;
        private ObservableCollection<int> _priorityList;
        private string _supplyDisplayName;
        private string _horizontal;
        private string _vertical;

        public PartAdjustmentViewModel(PrinterPartAdjustment model, PartViewModel part)
        {
            Model = model;
            Part = part;
            if (model != null)
            {
                _priority = model.Priority;
                _horizontal = FormatOffset(model.HorizontalAdjustment);
                _vertical = FormatOffset(model.VerticalAdjustment);
            }
        }

        public PrinterPartAdjustment Model { get; }

        public PartViewModel Part { get; }

        public PrinterListSource Printers { get; set; }

        public PrinterComboBoxModel SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                if (Equals(value, _selectedPrinter))
                {
                    return;
                }
                _selectedPrinter = value;
                RaiseModification(() => SelectedPrinter);
            }
        }

        public int Priority
        {
            get { return _priority; }
            set
            {
                if (value == _priority)
                {
                    return;
                }
                _priority = value;
                RaiseModification(() => Priority);
            }
        }

        public ObservableCollection<int> PriorityList
        {
            get { return _priorityList; }
            set
            {
                _priorityList = value;
                RaisePropertyChanged(nameof(PriorityList));
            }
        }

        /// <summary>The part name, shown on the first row of each part only.</summary>
        public string SupplyDisplayName
        {
            get { return _supplyDisplayName; }
            set
            {
                _supplyDisplayName = value;
                RaisePropertyChanged(nameof(SupplyDisplayName));
            }
        }

        public string Horizontal
        {
            get { return _horizontal; }
            set
            {
                if (value == _horizontal)
                {
                    return;
                }
                _horizontal = value;
                RaiseModification(() => Horizontal);
            }
        }

        public string Vertical
        {
            get { return _vertical; }
            set
            {
                if (value == _vertical)
                {
                    return;
                }
                _vertical = value;
                RaiseModification(() => Vertical);
            }
        }

        public bool IsPriorityChange { get; set; }

        public bool IsPrinterChange { get; set; }

        public bool IsHorizontalChange { get; set; }

        public bool IsVerticalChange { get; set; }

        public ICommand TestPrintPartCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        /// <summary>Sets the printer read from the stored adjustment, without marking the row modified.</summary>
        public void SetPrinterModel(PrinterComboBoxModel printer)
        {
            _selectedPrinter = printer;
            RaisePropertyChanged(nameof(SelectedPrinter));
        }

        /// <summary>A test print needs a printer other than the "No Printer" entry.</summary>
        public bool CanPrint()
        {
            return SelectedPrinter != null && SelectedPrinter.PrinterId != PrinterComboBoxModel.NOPRINTER_GUID;
        }

        public bool MatchesPart(PartViewModel part)
        {
            return part != null && Part != null && Part.Id == part.Id;
        }

        /// <summary>Reads the row again from its model.</summary>
        public void Refresh()
        {
            _priority = Model.Priority;
            _horizontal = FormatOffset(Model.HorizontalAdjustment);
            _vertical = FormatOffset(Model.VerticalAdjustment);
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>Writes the row into its model: part, printer, priority and the offsets in part units.</summary>
        public void CommitChanges()
        {
            Model.PartId = Part.Id;
            Model.PartName = Part.PartName;
            Model.PrinterName = SelectedPrinter?.PrinterName;
            Model.Priority = Priority;
            Model.HorizontalAdjustment = ParseOffset(Horizontal);
            Model.VerticalAdjustment = ParseOffset(Vertical);
        }

        private string FormatOffset(int partUnits)
        {
            return partUnits.FromPartUnits(UnitOfMeasure).ToString(CultureInfo.CurrentUICulture);
        }

        private int ParseOffset(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Number, CultureInfo.CurrentUICulture, out value)
                ? value.ToPartUnitsInTenThousandths(UnitOfMeasure)
                : 0;
        }
    }
}
