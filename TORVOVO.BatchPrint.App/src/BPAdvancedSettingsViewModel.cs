/*
 * View model behind the batch-print advanced settings dialog. It wraps a BPAdvancedSettingsModel
 * and keeps a filtered list of printers. Each new PrinterSelectionStatus rebuilds the model's
 * extended print options. When the printer really changes, the new printer's name and driver are
 * copied into the model and the inkjet print quality modes are refilled. SetView then reloads the
 * print options for the matching printer, applies any stored part adjustment, and picks an
 * AdvancedSettingsType from direct versus driver printing, die-cut versus continuous part and
 * color type; BPAdvancedSettingsUserControl watches that property to swap pages. GetIsValid gates
 * saving, and a command opens the Windows printer properties dialog for the chosen queue.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Printing;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.Printing;
using PrintEngine.Renderers;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using TORVOVO.Presentation;
using PrintEngine.Common;
using System.Windows.Controls;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Controls.PrintControl;
using TORVOVO.Core;
using PrinterStatus = TORVOVO.Presentation.PrinterStatus;

namespace TORVOVO.BatchPrint.App
{
    public class BPAdvancedSettingsViewModel : AdvancedSettingsViewModel
    {
        /// <summary>
        /// Resolved once in the constructor; it feeds PrintersSource and the name lookups used for
        /// inkjet quality and print options.
        /// </summary>
        private PrinterServicesWrapper _printerServicesWrapper;
        private bool _isEditPrinterPropertiesCommandEnabled;
        private PrinterListSource _printersSource;
        private PrinterSelectionStatus _printerSelectionStatus;
        private string _fileName;
        private PrintOptions _printOptions;
        private ReversablePrintRange _printRange;
        private JobFileItem _jobFileItem;
        private AdvancedSettingsType _advancedSettingsType;
        private bool _isPrintQualityModeControlVisible;
        /// <summary>
        /// Refilled by SetupInkjetPrintQualityControl; that method clears the collection first on
        /// every call.
        /// </summary>
        private ObservableCollection<PrintModeOptionViewModel> _printModeOptions;
        private PrintModeOptionViewModel _selectedPrintModeOption;

        /// <summary>
        /// Its can-execute always returns true. Whether a matching print queue exists is exposed
        /// separately through IsEditPrinterPropertiesCommandEnabled, which SetView recomputes.
        /// </summary>
        public RelayCommand EditPrinterPropertiesCommand { get; set; }

        /// <summary>
        /// Unlike most setters here, this raises PropertyChanged even when the value is the same.
        /// </summary>
        public bool IsEditPrinterPropertiesCommandEnabled
        {
            get
            {
                return _isEditPrinterPropertiesCommandEnabled;
            }
            set
            {
                _isEditPrinterPropertiesCommandEnabled = value;
                RaisePropertyChanged("IsEditPrinterPropertiesCommandEnabled");
            }
        }

        /// <summary>
        /// Set only in the constructor and disposed in Dispose.
        /// </summary>
        public PrinterListSource PrintersSource
        {
            get { return _printersSource; }
            private set
            {
                _printersSource = value;
                RaisePropertyChanged("PrintersSource");
            }
        }

        /// <summary>
        /// A status that Equals the current one is ignored entirely. A status with no PrinterModel
        /// is stored and announced, but it changes nothing in the model.
        /// </summary>
        public PrinterSelectionStatus PrinterSelectionStatus
        {
            get { return _printerSelectionStatus; }
            set
            {
                if (Equals(_printerSelectionStatus, value))
                {
                    return;
                }

                _printerSelectionStatus = value;
                RaisePropertyChanged("PrinterSelectionStatus");

                if (_printerSelectionStatus.PrinterModel == null)
                    return;

                Model.ExtendedPrintOptions = ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter(_printerSelectionStatus?.PrinterModel?.PrinterId);

                // The name comparison ignores case, so "Label1" and "LABEL1" count as the same
                // printer: name and driver are kept and SetView receives false.
                bool isSelectedPrinterChanging = !string.Equals(Model.PrinterName, _printerSelectionStatus.PrinterModel.PrinterName, StringComparison.InvariantCultureIgnoreCase);
                if (isSelectedPrinterChanging)
                {
                    Model.PrinterName = _printerSelectionStatus.PrinterModel.PrinterName;
                    Model.DriverName = _printerSelectionStatus.PrinterModel.DriverName;
                    // A newly chosen J7300 or M811J printer gets its quality modes, and the quality
                    // control shows only for a J7300.
                    SetInkjectPrintQualityControlVisibility();
                    SetInkjectPrintQualityList();
                }

                // The changed flag is passed on to GetAdvancedSettingsPrintOptions inside SetView.
                SetView(isSelectedPrinterChanging);
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        public PrintOptions PrintOptions
        {
            get { return _printOptions; }
            set
            {
                _printOptions = value;
                RaisePropertyChanged("PrintOptions");
            }
        }

        public ReversablePrintRange PrintRange
        {
            get { return _printRange; }
            set
            {
                _printRange = value;
                RaisePropertyChanged("PrintRange");
            }
        }

        public JobFileItem JobFileItem
        {
            get { return _jobFileItem; }
            private set
            {
                _jobFileItem = value; 
                RaisePropertyChanged("JobFileItem");
            }
        }

        /// <summary>
        /// Only SetView assigns this, and the event fires only on a real change, so the user
        /// control rebuilds its page only when the kind differs.
        /// </summary>
        public AdvancedSettingsType AdvancedSettingsType
        {
            get { return _advancedSettingsType; }
            private set
            {
                if (_advancedSettingsType != value)
                {
                    _advancedSettingsType = value;
                    RaisePropertyChanged("AdvancedSettingsType");
                }
            }
        }

        private bool _isReversePrintingOptionEnabled = true;
        /// <summary>
        /// The new modifier hides the base member of the same name. Bindings and code that use this
        /// type see this property, while code that holds a base-class reference sees the base one.
        /// It starts enabled.
        /// </summary>
        public new bool IsReversePrintingOptionEnabled
        {
            get { return _isReversePrintingOptionEnabled; }
            set
            {
                if (_isReversePrintingOptionEnabled == value)
                {
                    return;
                }

                _isReversePrintingOptionEnabled = value;
                RaisePropertyChanged("IsReversePrintingOptionEnabled");
            }
        }

        /// <summary>
        /// SetInkjectPrintQualityControlVisibility sets this from Model.DriverName.
        /// </summary>
        public bool IsPrintQualityModeControlVisible
        {
            get { return _isPrintQualityModeControlVisible; }
            set
            {
                if (_isPrintQualityModeControlVisible == value)
                {
                    return;
                }

                _isPrintQualityModeControlVisible = value;
                RaisePropertyChanged("IsPrintQualityModeControlVisible");
            }
        }

        /// <summary>
        /// Compared by reference, so assigning the same collection again raises nothing.
        /// </summary>
        public ObservableCollection<PrintModeOptionViewModel> PrintModeOptions
        {
            get { return _printModeOptions; }
            set
            {
                if (value != _printModeOptions)
                {
                    _printModeOptions = value;
                    RaisePropertyChanged("PrintModeOptions");
                }
            }
        }

        public PrintModeOptionViewModel SelectedPrintModeOption
        {
            get { return _selectedPrintModeOption; }
            set
            {
                if (value != _selectedPrintModeOption)
                {
                    _selectedPrintModeOption = value;
                    RaisePropertyChanged("SelectedPrintModeOption");
                }
            }
        }

        /// <summary>
        /// Starts enabled; no code in this class changes it.
        /// </summary>
        private bool _isCollateOptionEnabled = true;
        public bool IsCollateOptionEnabled
        {
            get { return _isCollateOptionEnabled; }
            set
            {
                if (_isCollateOptionEnabled == value)
                {
                    return;
                }

                _isCollateOptionEnabled = value;
                RaisePropertyChanged("IsCollateOptionEnabled");
            }
        }

        /// <summary>
        /// Starts enabled; no code in this class changes it.
        /// </summary>
        private bool _isPrintCopiesSpinnerEnabled = true;
        public bool IsPrintCopiesSpinnerEnabled
        {
            get { return _isPrintCopiesSpinnerEnabled; }
            set
            {
                if (_isPrintCopiesSpinnerEnabled == value)
                {
                    return;
                }

                _isPrintCopiesSpinnerEnabled = value;
                RaisePropertyChanged("IsPrintCopiesSpinnerEnabled");
            }
        }

        /// <summary>
        /// The model must be a BPAdvancedSettingsModel, or the casts below throw. PrintModeOptions,
        /// JobFileItem and PrintOptions are set before PrinterSelectionStatus because its setter
        /// can clear the mode list, read JobFileItem and run SetView, which reads PrintOptions.
        /// </summary>
        public BPAdvancedSettingsViewModel(AdvancedSettingsModel model) : base(model)
        {
            PrintModeOptions = new ObservableCollection<PrintModeOptionViewModel>();
            _printerServicesWrapper = BWServiceLocator.Current.GetInstance<PrinterServicesWrapper>();
            // GetPrintersList is passed as the function that builds the printer entries.
            PrintersSource = new PrinterListSource(_printerServicesWrapper, GetPrintersList, null) ;

            FileName = ((BPAdvancedSettingsModel)model).JobFileItem.FileName;
            PrintRange = ((BPAdvancedSettingsModel)model).PrintRange;
            JobFileItem = ((BPAdvancedSettingsModel)model).JobFileItem;

            PrintOptions = model.PrintOptions;

            EditPrinterPropertiesCommand = new RelayCommand(ExecutedEditPrinterPropertiesCommand, CanExecuteEditPrinterPropertiesCommand);

            // When no printer matches, the status has a null PrinterModel and the setter stops
            // before SetView.
            PrinterSelectionStatus = new PrinterSelectionStatus(PrintersSource.FindMatchingPrinter(model.PrinterName, model.DriverName, false), StateChangeAction.EditStateOfCurrentLoadedJob);

            // When the matched printer has the model's own name, the setter sees no change and
            // skips the quality setup, so it is run here as well.
            SetInkjectPrintQualityControlVisibility();
            SetInkjectPrintQualityList();
        }

        /// <summary>
        /// Fills the mode list in three fallback steps. First come entries whose YNumbers contain
        /// the label part's DefaultYNumber. If none match and the printer was found, entries whose
        /// BNumbers contain the printer's substrate B number are used. If still none, the first
        /// entry marked IsDefault is used. Every setting of every matching entry is added in order.
        /// </summary>
        private void SetupInkjetPrintQualityControl(InkjetPrintQualityModeDatabase inkjetPrintQualityModeDatabase, JobFileItem jobItem)
        {
            PrintModeOptions.Clear();
            // Looked up only for its bidirectional info, which the B-number step reads.
            var selectedPrinter = _printerServicesWrapper.GetPrinterByName(PrinterSelectionStatus.PrinterModel.PrinterName);
            try
            {
                // With no database or no entries the list stays empty, and the selection becomes
                // null.
                if (inkjetPrintQualityModeDatabase?.InkjetPrintQualityInfos != null)
                {
                    foreach (var printQuality in inkjetPrintQualityModeDatabase.InkjetPrintQualityInfos)
                    {
                        if (printQuality.YNumbers.Contains(jobItem.LabelDesignFile.PartInfo.DefaultYNumber))
                        {
                            foreach (var printSetting in printQuality.Settings)
                            {
                                PrintModeOptions.Add(new PrintModeOptionViewModel(printSetting.PrintMode));
                            }
                        }
                    }

                    // The B-number step runs only when the Y-number step added nothing and the
                    // printer lookup succeeded.
                    if (PrintModeOptions.Count == 0 && selectedPrinter != null)
                    {
                        if (selectedPrinter.BidirectionalInfo?.SubstrateBNumber != null)
                        {
                            foreach (var printQuality in inkjetPrintQualityModeDatabase.InkjetPrintQualityInfos)
                            {
                                if (printQuality.BNumbers.Contains(selectedPrinter?.BidirectionalInfo?.SubstrateBNumber))
                                {
                                    foreach (var printSetting in printQuality.Settings)
                                    {
                                        PrintModeOptions.Add(new PrintModeOptionViewModel(printSetting.PrintMode));
                                    }
                                }
                            }

                        }
                    }

                    if (PrintModeOptions.Count == 0)
                    {
                        // FirstOrDefault means only the first entry marked as default is used,
                        // even if several are marked.
                        var defaultPrintModes = inkjetPrintQualityModeDatabase.InkjetPrintQualityInfos
                            .FirstOrDefault(x => x.IsDefault)?.Settings;
                        if (defaultPrintModes != null)
                        {
                            foreach (var printSetting in defaultPrintModes)
                            {
                                PrintModeOptions.Add(new PrintModeOptionViewModel(printSetting.PrintMode));
                            }
                        }
                    }
                }

                // For example, a Y match on one entry with settings A and B gives options A, B and
                // selects A. An exception thrown before this line keeps the previous selection.
                SelectedPrintModeOption = PrintModeOptions.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error setting up inkjet print quality control: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Chooses the quality database by driver name. The IsSyranexJ7300Printer test comes first,
        /// then IsSyranexM811JPrinter. For any other driver the current options and selection are
        /// left as they are.
        /// </summary>
        private void SetInkjectPrintQualityList()
        {
            // A status without a printer model has no driver name, so neither list is filled.
            if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(PrinterSelectionStatus.PrinterModel?.DriverName))
            {
                SetupInkjetPrintQualityControl(BWServiceLocator.Current?.GetInkjetPrintQualityModeDatabases().J7300PrintQualityDataBase, JobFileItem);
            }
            else
            {
                if (PrintEngine.Printing.Common.IsSyranexM811JPrinter(PrinterSelectionStatus.PrinterModel?.DriverName))
                {
                    SetupInkjetPrintQualityControl(BWServiceLocator.Current?.GetInkjetPrintQualityModeDatabases().M811JPrintQualityDataBase, JobFileItem);
                }
            }
        }

        /// <summary>
        /// Reads Model.DriverName rather than the selection status, so in the setter it must run
        /// after the driver name is copied into the model.
        /// </summary>
        private void SetInkjectPrintQualityControlVisibility()
        {
            IsPrintQualityModeControlVisible = PrintEngine.Printing.Common.IsSyranexJ7300Printer(Model.DriverName);
        }

        /// <summary>
        /// Only the printer list source is released, and only when disposing is true.
        /// </summary>
        protected override void Dispose(bool dispose)
        {
            if (dispose)
            {
                PrintersSource.Dispose();
            }
        }

        /// <summary>
        /// Only the print-to-file case is checked. Without it the settings are always valid; with
        /// it, AbsolutePathValidationRule decides whether PrintFileName is acceptable, using the
        /// installed UI culture.
        /// </summary>
        public override bool GetIsValid()
        {
            if (!Model.PrintOptions.PrintToFile)
            {
                return true;
            }

            var rule = new AbsolutePathValidationRule();
            var result = rule.Validate(Model.PrintOptions.PrintFileName, CultureInfo.InstalledUICulture);

            return result.IsValid;
        }

        /// <summary>
        /// Recomputes the command state first, then refreshes model.PrintOptions for the printer
        /// that matches the model's name and driver, passing on whether the printer changed.
        /// </summary>
        private void SetView(bool isSelectedPrinterChanging)
        {
            IsEditPrinterPropertiesCommandEnabled = CalculateIsEditPrinterPropertiesCommandEnabled();
            var model = (BPAdvancedSettingsModel) Model;
            var matchingPrinter =  PrintersSource.FindMatchingPrinter(model.PrinterName, model.DriverName, isCurrentlyDefault: false);
            model.ExtendedPrintOptions.GetAdvancedSettingsPrintOptions(matchingPrinter, _printerServicesWrapper, model.PrintOptions, true, isSelectedPrinterChanging);
            // When the view's options do not use the printer's own settings, the user's post-print
            // values are copied from the view-side PrintOptions over the refreshed model options,
            // so a reload does not replace them.
            if (!PrintOptions.PostPrintUsePrinterSettings)
            {
                model.PrintOptions.PostPrintEnergyValue = PrintOptions.PostPrintEnergyValue;
                model.PrintOptions.PostPrintSpeedValue = PrintOptions.PostPrintSpeedValue;
                model.PrintOptions.PostPrintUserSelectedMode = PrintOptions.PostPrintUserSelectedMode;
                model.PrintOptions.PostPrintUserSelectedPeelMode = PrintOptions.PostPrintUserSelectedPeelMode;
                model.PrintOptions.PostPrintCutAfterRowValue = PrintOptions.PostPrintCutAfterRowValue;
                model.PrintOptions.PostPrintPerfAfterRowValue = PrintOptions.PostPrintPerfAfterRowValue;
                model.PrintOptions.EndOfJobCutOption = PrintOptions.EndOfJobCutOption;
                model.PrintOptions.PostPrintUsePrinterSettings = PrintOptions.PostPrintUsePrinterSettings;
                model.PrintOptions.PostPrintAccessoryTypeInstalled = PrintOptions.PostPrintAccessoryTypeInstalled;
            }


            // From here on the view edits the model's own options object.
            PrintOptions = model.PrintOptions;
            InitializePrintOptionsVisibility();

            // With no printer model, the page choice treats the printer as direct.
            var isDirect = PrinterSelectionStatus.PrinterModel != null ? PrinterSelectionStatus.PrinterModel.IsDirectPrinter : true;
            var isContinuousPart = model.PartInfo.IsContinuous;
            var colorType = model.JobFileItem.LabelDesignFile.PartInfo.ColorType;
            // A driver that passes IsSyranexJ7300Printer takes the direct pages even when the
            // printer is not direct.
            var isJ7300Printer = PrintEngine.Printing.Common.IsSyranexJ7300Printer(PrinterSelectionStatus.PrinterModel.DriverName);
            // Runs before the page choice and may replace both model.PrintOptions and PrintOptions
            // with an adjusted clone.
            UpdateModelPartAdjustmentsFromSelectedPrinter(model);

            // For example, a direct printer with a die-cut spot-color part gets
            // DirectDieCutSpotAndMonoColor. A non-direct printer with a continuous part gets
            // DriverContinuous whatever its color type, because the driver pages do not split by
            // color.
            if ((isDirect || isJ7300Printer) && !isContinuousPart && colorType == ColorType.FullColor)
            {
                AdvancedSettingsType = AdvancedSettingsType.DirectDieCutFullColor;
            }
            else if ((isDirect || isJ7300Printer) && !isContinuousPart && colorType != ColorType.FullColor)
            {
                AdvancedSettingsType = AdvancedSettingsType.DirectDieCutSpotAndMonoColor;
            }
            else if ((isDirect || isJ7300Printer) && isContinuousPart && colorType == ColorType.FullColor)
            {
                AdvancedSettingsType = AdvancedSettingsType.DirectContinuousFullColor;
            }
            else if ((isDirect || isJ7300Printer) && isContinuousPart && colorType != ColorType.FullColor)
            {
                AdvancedSettingsType = AdvancedSettingsType.DirectContinuousSpotAndMonoColor;
            }
            else if (!isDirect  && !isContinuousPart)
            {
                AdvancedSettingsType = AdvancedSettingsType.DriverDieCut;
            }
            else if (!isDirect && isContinuousPart)
            {
                AdvancedSettingsType = AdvancedSettingsType.DriverContinuous;
            }
            else
            {
                Trace.TraceInformation("isDirect:{0}, isContinuousPart:{1} partColorType:{2}",isDirect, isContinuousPart, colorType);
            }
        }

        /// <summary>
        /// Builds a new LocalPrintServer on each call and searches local and connected queues. A
        /// queue whose FullName equals Model.PrinterName, ignoring case, enables editing.
        /// </summary>
        private bool CalculateIsEditPrinterPropertiesCommandEnabled()
        {
            var printServer = new LocalPrintServer();
            var queryPrintServer = new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections };
            var printerToEdit = printServer.GetPrintQueues(queryPrintServer).FirstOrDefault(q => string.Compare(Model.PrinterName, q.FullName, StringComparison.OrdinalIgnoreCase) == 0);
            if (printerToEdit == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the queue lookup at run time, so a queue removed since SetView simply ends the
        /// command. The queue is refreshed and the user print ticket is given the label copy count,
        /// so the properties dialog opens showing it.
        /// </summary>
        private void ExecutedEditPrinterPropertiesCommand(object par)
        {
            var printServer = new LocalPrintServer();
            var queryPrintServer = new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections };
            var printerToEdit = printServer.GetPrintQueues(queryPrintServer).FirstOrDefault(q => string.Compare(Model.PrinterName, q.FullName, StringComparison.OrdinalIgnoreCase) == 0);
            if (printerToEdit == null)
            {
                return;
            }

            try
            {
                printerToEdit.Refresh();
                printerToEdit.UserPrintTicket.CopyCount = Model.PrintOptions.LabelCopies;

                var dialogService = BWServiceLocator.Current.GetInstance<StandardWinDialogsService>();
                var isPropertiesUpdated = dialogService.ShowPrinterPropertiesModal(printerToEdit, Model.PrinterName);
                if (isPropertiesUpdated)
                {
                    // For example, if the user sets 5 copies in the dialog, LabelCopies becomes 5.
                    // If the ticket's count is null, the old value is kept.
                    Model.PrintOptions.LabelCopies = printerToEdit.UserPrintTicket.CopyCount ?? Model.PrintOptions.LabelCopies;
                }

                var bpSettingsModel = ((BPAdvancedSettingsModel)Model);                               
                // The label name is taken from the view-side PrintOptions and the mirror flag from
                // the model's JobFileItem; together they turn off the window label warning.
                if (PrintOptions.LabelPartInfo.Name.IsMirrorLabelPart() && bpSettingsModel.JobFileItem.DriverPrintMirrorFlag)
                {
                    JobFileItem.ShowWindowLabelWarningMessage = false;
                }
                
            }
            catch (Exception)
            {
            }
        }

        private bool CanExecuteEditPrinterPropertiesCommand(object par)
        {
            return true;
        }

        /// <summary>
        /// The incoming printers argument is not used. The list is rebuilt from the wrapper's full
        /// printer list, filtered against supportedprinters.xml, and passed through
        /// RemovePrintersThatHaveWindowsDriver. Only entries with Supported status in the Printers
        /// group are kept.
        /// </summary>
        private IEnumerable<PrinterComboBoxModel> GetPrintersList(IEnumerable<PrinterComboBoxModel> printers)
        {
            var printerList = FilteringPrinters.GetSupportedPrinters(_printerServicesWrapper.PrinterList.ToList(), "supportedprinters.xml");
            FilteringPrinters.RemovePrintersThatHaveWindowsDriver(printerList);

            return
                new ObservableCollection<PrinterComboBoxModel>(printerList.Where(
                    p => p.Status == PrinterStatus.Supported && p.PrinterGroupId == PrinterComboBoxGroup.Printers).ToList());
        }

        /// <summary>
        /// Works on a clone, so the model's options object is swapped only when the adjustment pass
        /// runs. It returns without changes when the model, status, printer model or print options
        /// are missing.
        /// </summary>
        private void UpdateModelPartAdjustmentsFromSelectedPrinter(BPAdvancedSettingsModel model)
        {
            if (model == null || PrinterSelectionStatus == null)
            {
                return;
            }

            var selectedPrinter = PrinterSelectionStatus.PrinterModel;
            if(selectedPrinter == null || model.PrintOptions == null)
            {
                return;
            }

            var printOptionsClone = model.PrintOptions.Clone();
            var customLabelPartsDatabase = BWServiceLocator.Current.GetCustomPartsDatabase();
            // Only need to update part adjustment if the temp part adjustment has not been applied.
            if(customLabelPartsDatabase != null && !printOptionsClone.HasPrintOffsetBeenApplied)
            {
                // Loop through the matching part adjustments and then set the value found
                var matchingPartAdjustments = customLabelPartsDatabase.StandardPartsAdjustments.Where(
                            a => a.PartId == printOptionsClone.LabelPartInfo.Id).OrderBy(a => a.Priority);

                // With no adjustments for this part, the model keeps its original options object.
                if(matchingPartAdjustments.Count() == 0)
                {
                    return;
                }

                foreach (var partAdjustment in matchingPartAdjustments)
                {
                    // If a printer with a matching part adjustment is found, then break out.
                    // This way, we don't overwrite the part adjustment if there is a printer match.
                    if (partAdjustment.PrinterName == selectedPrinter.PrinterName || partAdjustment.PrinterName == selectedPrinter.DriverName)
                    {
                        // Adjustments are ordered by ascending Priority, and the first one that
                        // names the printer or its driver wins; == is an exact, case-sensitive
                        // match. If priorities 1 and 2 both match, priority 1 is used. When none
                        // match, the clone keeps its old offsets but still replaces the model's
                        // options below.
                        printOptionsClone.PrintAdjustmentHorizontal = partAdjustment.HorizontalAdjustment.PartDimensionInInches();
                        printOptionsClone.PrintAdjustmentVertical = partAdjustment.VerticalAdjustment.PartDimensionInInches();
                        break;
                    }
                }

                // Set the model print options and then the view print options.  
                model.PrintOptions = printOptionsClone;
                PrintOptions = model.PrintOptions;
            }            
        }

    }
}
