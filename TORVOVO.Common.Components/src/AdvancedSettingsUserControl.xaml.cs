/*
 * Hosts the advanced print settings dialog: from the printer kind, whether the part is continuous
 * and its color type, it picks one view model and exposes it as ActiveViewModel for the XAML. The
 * constructor sets units, step size and decimal places, copies its arguments into properties and
 * into one AdvancedSettingsModel handed to the view model, then calls SetView. Binding validation
 * errors enable or disable saving. On save, the spot and mono direct view models get an end-of-job
 * cut check against a minimum label length. The active view model's GetIsValid then decides
 * whether the host gets a true result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LabelPreview;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Presentation;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.UDF;
using MessageBoxImage = System.Windows.MessageBoxImage;
using RadioButton = System.Windows.Controls.RadioButton;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using Region = PrintEngine.UDF.Region;

namespace TORVOVO.Common.Components
{
    public partial class AdvancedSettingsUserControl : HostableControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set in the constructor only when the running application's friendly name is not listed
        /// in NO_MESSAGE_SERVICE_APP_NAMES; otherwise it stays null.
        /// </summary>
        private readonly MessageService _messageService;
        /// <summary>
        /// The same minimum length in two units (0.4 in × 25.4 = 10.16 mm); OnSaveClick only puts
        /// one of them into the warning text, chosen by UnitOfMeasure.
        /// </summary>
        private const double MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES = 0.4;
        private const double MIN_LABEL_LENGTH_FOR_CUT_OPTION_MM = 10.16;

        public event EventHandler<CloseableDialogContentEventArgs> Closed;

        // Using a DependencyProperty as the backing store for UnitOfMeasure.
        public static readonly DependencyProperty UnitOfMeasureProperty =
            UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(AdvancedSettingsUserControl),
                new FrameworkPropertyMetadata(UnitPropertyChangedCallback));

        // Using a DependencyProperty as the backing store for NumberOfDecimalPlaces.
        public static readonly DependencyProperty NumberOfDecimalPlacesProperty =
            DependencyProperty.RegisterAttached("NumberOfDecimalPlaces", typeof(int?), typeof(AdvancedSettingsUserControl),
                new FrameworkPropertyMetadata { Inherits = true, DefaultValue = null });
        // Using a DependencyProperty as the backing store for Increment.
        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.RegisterAttached("Increment", typeof(double), typeof(AdvancedSettingsUserControl),
                new FrameworkPropertyMetadata { Inherits = true, DefaultValue = 0.0 });

        private bool _isSelectedCutOptionInvalid;
        private bool _isCutAtEndOfJobSinceLabelTooSmall;

        /// <summary>
        /// Set only in the SCANANDPRINT branch of OnSaveClick; every set raises PropertyChanged,
        /// even when the value is unchanged.
        /// </summary>
        public bool IsSelectedCutOptionInvalid
        {
            get => _isSelectedCutOptionInvalid;
            set
            {
                _isSelectedCutOptionInvalid = value;
                NotifyPropertyChanged("IsSelectedCutOptionInvalid");
            }
        }

        /// <summary>
        /// Starts from the constructor argument and is recomputed on save by IsCutOptionInvalid or
        /// ValidateLabelSize; the view model's model keeps its own copy of this flag, which the
        /// checks read separately.
        /// </summary>
        public bool IsCutAtEndOfJobSinceLabelTooSmall
        {
            get => _isCutAtEndOfJobSinceLabelTooSmall;
            set
            {
                _isCutAtEndOfJobSinceLabelTooSmall = value;
                NotifyPropertyChanged("IsCutAtEndOfJobSinceLabelTooSmall");
            }
        }

        private bool _displayEndofJobDisabledTooltip;
        /// <summary>
        /// Computed once in the constructor and copied into the model; notifies only when the value
        /// actually changes.
        /// </summary>
        public bool DisplayEndofJobDisabledTooltip
        {
            get => _displayEndofJobDisabledTooltip;
            set
            {
                if (_displayEndofJobDisabledTooltip != value)
                {
                    _displayEndofJobDisabledTooltip = value;
                    NotifyPropertyChanged("DisplayEndofJobDisabledTooltip");
                }
            }
        }   

        /// <summary>
        /// Binding errors currently reported through the ValidationError routed event; saving is
        /// enabled only while this list is empty.
        /// </summary>
        private readonly List<ValidationError> _validationErrors = new List<ValidationError>();
        private ViewModelBase _activeViewModel;

        /// <summary>
        /// Chosen by SetView and left null when no case there matches; notifying lets bindings that
        /// display it pick up the new view model.
        /// </summary>
        public ViewModelBase ActiveViewModel
        {
            get => _activeViewModel;
            set
            {
                _activeViewModel = value;
                NotifyPropertyChanged("ActiveViewModel");
            }
        }

        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        /// <summary>
        /// Assigns the new value back to the same property; because it equals the current value,
        /// WPF raises no further change, so this does not recurse.
        /// </summary>
        private static void UnitPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var control = (AdvancedSettingsUserControl) d;
            control.UnitOfMeasure = (RulerUnit) e.NewValue;
        }

        /// <summary>
        /// Inherited attached property, so child controls in the XAML can read it; null unless the
        /// printer is a J1000 using millimeters, where it is 1.
        /// </summary>
        public int? NumberOfDecimalPlaces
        {
            get => (int?)GetValue(NumberOfDecimalPlacesProperty);
            set => SetValue(NumberOfDecimalPlacesProperty, value);
        }

        /// <summary>
        /// Step size always held in inches: millimeter steps are converted, e.g. 1 mm becomes about
        /// 0.0394 in and 0.1 mm about 0.00394 in; inch units use 0.1 in.
        /// </summary>
        public double Increment
        {
            get => (double)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        public AdvancedSettingsModel AdvancedSettingsModel { get; set; }

        public bool IsDirectPrinter { get; set; }

        public string DriverName { get; set; }

        public PrintOptions PrintOptions { get; set; }

        public ExtendedPrintOptions ExtendedPrintOptions { get; set; }

        public bool IsContinuousPart { get; set; }

        public ColorType PartColorType { get; set; }

        public bool HasCutEntities { get; set; }

        /// <summary>
        /// Forwards to the other constructor with a null preview list, so ValidateLabelSize later
        /// clears the too-small flag outside the terminal-block application.
        /// </summary>
        public AdvancedSettingsUserControl(
            string printerName,
            string driverName,
            PrintOptions printOptions,
            bool isDirectPrinter,
            LabelPartInfo partInfo,
            ColorType partColorType,
            string printerNameWithIndex,
            bool hasCutEntities,
            bool isCutAtEndOfJobSinceLabelTooSmall,
            RulerUnit unit,
            ExtendedPrintOptions extendedPrintOptions,
            double currentPrintJobLengthForContinuous,
            RegionCollection regionCollection = null,
            Region region = null)
            : this(printerName, driverName, printOptions, isDirectPrinter, partInfo, partColorType, printerNameWithIndex, hasCutEntities, isCutAtEndOfJobSinceLabelTooSmall, unit,
                  extendedPrintOptions, null, regionCollection, region) { }

        public AdvancedSettingsUserControl(
            string printerName,
            string driverName,
            PrintOptions printOptions,
            bool isDirectPrinter,
            LabelPartInfo partInfo,
            ColorType partColorType,
            string printerNameWithIndex,
            bool hasCutEntities,
            bool isCutAtEndOfJobSinceLabelTooSmall,
            RulerUnit unit,
            ExtendedPrintOptions extendedPrintOptions,
            List<PrintLabelPreview> printPreviewList = null,
            RegionCollection regionCollection = null,
            Region region = null)
        {
            if (!ApplicationConstants.NO_MESSAGE_SERVICE_APP_NAMES.Contains(AppDomain.CurrentDomain.FriendlyName))
            {
                _messageService = BWServiceLocator.Current.GetMessageService();
            }
            // Unit, step size and decimal places are set before InitializeComponent, so inherited
            // values already exist when the XAML children are created.
            UnitOfMeasure = unit;
            // Bindings in the XAML resolve against this control's own properties, including
            // ActiveViewModel.
            DataContext = this;

            // J1000 in millimeters: 0.1 mm steps shown with one decimal; other millimeter printers
            // use 1 mm steps; anything else uses 0.1 in steps with decimal places cleared.
            if (PrintEngine.Printing.Common.IsJ1000Printer(driverName) && UnitOfMeasure == RulerUnit.Millimeters)
            {
                Increment = 0.1.MMToInches();
                NumberOfDecimalPlaces = 1;
            }
            else if ( UnitOfMeasure == RulerUnit.Millimeters)
            {
                Increment = 1.0.MMToInches();
            }
            else
            {
                Increment = 0.1;
                NumberOfDecimalPlaces = null;
            }
            InitializeComponent();

            IsDirectPrinter = isDirectPrinter;
            IsContinuousPart = partInfo.IsContinuous;
            PartColorType = partColorType;
            HasCutEntities = hasCutEntities;
            DriverName = driverName;
            PrintOptions = printOptions;
            ExtendedPrintOptions = extendedPrintOptions;
            IsCutAtEndOfJobSinceLabelTooSmall = isCutAtEndOfJobSinceLabelTooSmall;

            var isJ7300Printer = PrintEngine.Printing.Common.IsSyranexJ7300Printer(DriverName);
            DisplayEndofJobDisabledTooltip = ShouldDisplayTooltipForDisabledEOJ(isJ7300Printer, printOptions);

            // Collects every input in one model that SetView hands to the chosen view model; the
            // too-small flag is copied here once, and later save checks update the control's and
            // the model's copies separately.
            AdvancedSettingsModel = new AdvancedSettingsModel
            {
                PrinterName = printerName,
                DriverName = driverName,
                PrintOptions = printOptions,
                ExtendedPrintOptions = extendedPrintOptions,
                PrintPreviewList = printPreviewList,
                PartInfo = partInfo,
                PrinterNameWithIndex = printerNameWithIndex,
                HasCutEntities = HasCutEntities,
                RegionCollection = regionCollection,
                IsCutAtEndOfJobSinceLabelTooSmall = isCutAtEndOfJobSinceLabelTooSmall,
                Region = region,
                IsDirectPrinter = IsDirectPrinter,
                DisplayDisabledEndofJobTooltip = DisplayEndofJobDisabledTooltip,
            };

            // Must run after the model exists, because every view model is constructed from it.
            SetView(isDirectPrinter, isJ7300Printer, partInfo.IsContinuous, partColorType, printerName);
        }

        /// <summary>
        /// Direct and J7300 printers are treated alike. Die-cut parts split by full color versus
        /// spot and mono. Continuous parts use the full-color view model only when extended print
        /// options are unsupported, so a full-color continuous part with supported options gets the
        /// spot and mono one. Other printers get DriverDieCutViewModel for die-cut parts; for
        /// continuous parts no case matches and ActiveViewModel stays null.
        /// </summary>
        private void SetView(bool isDirectPrinter, bool isJ7300Printer, bool isContinuousPart, ColorType partColorType, string printerName)
        {
            // True unless ExtendedPrintOptions is an ExtendedPrintOptionsNotSupported; a null
            // value also gives true, since the type test fails on null.
            var ecutOutputSpecificInfo = this.ExtendedPrintOptions is ExtendedPrintOptionsNotSupported ? false : true;

            if ((isDirectPrinter || isJ7300Printer) && !isContinuousPart && partColorType == ColorType.FullColor)
            {
                ActiveViewModel = new DirectDieCutFullColorViewModel(AdvancedSettingsModel);
                return;
            }

            if ((isDirectPrinter || isJ7300Printer) && !isContinuousPart && partColorType != ColorType.FullColor)
            {
                ActiveViewModel = new DirectDieCutSpotAndMonoColorViewModel(AdvancedSettingsModel);
                return;
            }

            if ((isDirectPrinter || isJ7300Printer) && isContinuousPart && partColorType == ColorType.FullColor && (!ecutOutputSpecificInfo))
            {
                ActiveViewModel = new DirectContinuousFullColorViewModel(AdvancedSettingsModel);
                return;
            }

            if ((isDirectPrinter || isJ7300Printer) && isContinuousPart && (partColorType != ColorType.FullColor || ecutOutputSpecificInfo))
            {
                ActiveViewModel = new DirectContinuousSpotAndMonoColorViewModel(AdvancedSettingsModel);
                return;
            }

            if (!isDirectPrinter && !isContinuousPart)
            {
                ActiveViewModel = new DriverDieCutViewModel(AdvancedSettingsModel);
            }

        }

        /// <summary>The part of the dialog that shows the settings of the active view model (this plain dialog shows them itself).</summary>
        public AdvancedSettingsUserControl SettingsControl => this;

        /// <summary>Reads the post-print and cutting options again for the printer (the print page's refresh button).</summary>
        public void RefreshPrintModeOptions()
        {
            (ActiveViewModel as AdvancedSettingsViewModel)?.InitializePrintOptionsVisibility();
        }

        /// <summary>
        /// Reports a false result to the host; no settings are checked.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Host.DialogResult = false;
        }

        /// <summary>
        /// Keeps _validationErrors in step with the routed error events: e.g. two errors added
        /// disable Save, removing one leaves it disabled, removing the second enables it. The spot
        /// and mono view models' post-print combo box flag follows the same rule; marking the event
        /// handled stops it bubbling further.
        /// </summary>
        private void OnValidationErrorsEventHandler(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                _validationErrors.Add(e.Error);
            }
            else if (e.Action == ValidationErrorEventAction.Removed)
            {
                _validationErrors.Remove(e.Error);
            }

            SaveSettingsButton.IsEnabled = _validationErrors.Count == 0;

            if (ActiveViewModel is DirectContinuousSpotAndMonoColorViewModel activeDirectContinuousViewModel)
            {
                activeDirectContinuousViewModel.IsPostPrintOptionsComboBoxEnabled = _validationErrors.Count == 0;
            }
            if (ActiveViewModel is DirectDieCutSpotAndMonoColorViewModel activeDirectDieCutViewModel)
            {
                activeDirectDieCutViewModel.IsPostPrintOptionsComboBoxEnabled = _validationErrors.Count == 0;
            }

            e.Handled = true;
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // Cut checks run only when the extended print options say the selected cut option
            // needs checking; otherwise only GetIsValid below decides.
            if (ExtendedPrintOptions.ShouldCheckSelectedCutOption(PrintOptions))
            {
                // In this application the result is only stored in IsSelectedCutOptionInvalid for
                // the view; it does not stop the save below.
                if (AppDomain.CurrentDomain.FriendlyName == ApplicationConstants.SCANANDPRINT)
                {
                    if (ActiveViewModel is DirectContinuousSpotAndMonoColorViewModel activeDirectContinuousViewModel)
                    {
                        IsSelectedCutOptionInvalid = IsCutOptionInvalid(activeDirectContinuousViewModel);
                    }

                    if (ActiveViewModel is DirectDieCutSpotAndMonoColorViewModel activeDirectDieCutViewModel)
                    {
                        IsSelectedCutOptionInvalid = IsCutOptionInvalid(activeDirectDieCutViewModel);
                    }
                }
                else
                {
                    // Starts as true so that view models without a cut check continue to the final
                    // validation.
                    bool? validationWarningResult = true;

                    // Inches show 0.4 with the inch abbreviation; any other unit shows 10.16 with
                    // the millimeter abbreviation. The computed checks themselves use
                    // GetMinLabelLengthForCutOptionInches, not these constants.
                    var minimumLabelLength = UnitOfMeasure == RulerUnit.Inches ? MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES : MIN_LABEL_LENGTH_FOR_CUT_OPTION_MM;
                    var unitLabelText = UnitOfMeasure == RulerUnit.Inches
                        ? Properties.Resources.UnitsIndicationLabel_InchesShortForm
                        : Properties.Resources.UnitsIndicationLabel_MillimetersShortForm;
                    var validationMessage = string.Format(Properties.Resources.PrintCopiesControl_CutAtEndOfLabelErrorMessageForI7500,
                        minimumLabelLength, unitLabelText);
                    if (ActiveViewModel is DirectContinuousSpotAndMonoColorViewModel activeDirectContinuousViewModel)
                    {
                        validationWarningResult = ValidateLabelSize(activeDirectContinuousViewModel, validationMessage);
                    }

                    if (ActiveViewModel is DirectDieCutSpotAndMonoColorViewModel activeDirectDieCutViewModel)
                    {
                        validationWarningResult = ValidateLabelSize(activeDirectDieCutViewModel, validationMessage);
                    }

                    // Only an explicit false aborts the save; null, meaning no warning was shown,
                    // or true from the warning's proceed button, go on to GetIsValid.
                    if (validationWarningResult == false)
                    {
                        return;
                    }
                }
            }

            // With no active view model (a driver printer with a continuous part) the host gets
            // true without any view model validation.
            if (ActiveViewModel == null || ActiveViewModel.GetIsValid())
            {
                Host.DialogResult = true;
            }
        }

        /// <summary>
        /// Recomputes the control's flag from the first region and the copy count, then reports
        /// invalid in two cases: CutAfterLastCopy with the model's stored flag set, or any option
        /// other than CutAfterLastCopy and CutAfterEachLabel with the freshly computed flag set.
        /// CutAfterEachLabel is never invalid.
        /// </summary>
        private bool IsCutOptionInvalid(DirectContinuousSpotAndMonoColorViewModel viewModel)
        {
            IsCutAtEndOfJobSinceLabelTooSmall =
                    ExtendedPrintOptionsHelper.IsCutOptionTooSmall(
                        viewModel.Model.PrintOptions, viewModel.Model.RegionCollection.FirstOrDefault(),
                        ExtendedPrintOptions.GetMinLabelLengthForCutOptionInches(), viewModel.Model.PrintOptions.LabelCopies);
            var endOfJobCutOption = viewModel.Model.PrintOptions.EndOfJobCutOption;
            bool isEndOfJobOptionChanged = endOfJobCutOption != EndOfJobCutOption.CutAfterLastCopy && endOfJobCutOption != EndOfJobCutOption.CutAfterEachLabel;
            if ((viewModel.Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterLastCopy
                 && viewModel.Model.IsCutAtEndOfJobSinceLabelTooSmall) ||
                (isEndOfJobOptionChanged && IsCutAtEndOfJobSinceLabelTooSmall))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same body and rules as the continuous overload, applied to a die-cut view model's model.
        /// </summary>
        private bool IsCutOptionInvalid(DirectDieCutSpotAndMonoColorViewModel viewModel)
        {
            IsCutAtEndOfJobSinceLabelTooSmall =
                    ExtendedPrintOptionsHelper.IsCutOptionTooSmall(
                        viewModel.Model.PrintOptions, viewModel.Model.RegionCollection.FirstOrDefault(),
                        ExtendedPrintOptions.GetMinLabelLengthForCutOptionInches(), viewModel.Model.PrintOptions.LabelCopies);
            var endOfJobCutOption = viewModel.Model.PrintOptions.EndOfJobCutOption;
            bool isEndOfJobOptionChanged = endOfJobCutOption != EndOfJobCutOption.CutAfterLastCopy && endOfJobCutOption != EndOfJobCutOption.CutAfterEachLabel;
            if ((viewModel.Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterLastCopy
                 && viewModel.Model.IsCutAtEndOfJobSinceLabelTooSmall) ||
                (isEndOfJobOptionChanged && IsCutAtEndOfJobSinceLabelTooSmall))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when no warning is needed, else the warning box's answer. The flag comes
        /// from PrintOptions alone in the terminal-block application, from the preview labels'
        /// content and the region height when a preview list exists, and is cleared otherwise.
        /// Unlike the die-cut overload, a result computed from the preview list is stored on this
        /// control only, so the model's flag keeps its earlier value.
        /// </summary>
        private bool? ValidateLabelSize(DirectContinuousSpotAndMonoColorViewModel viewModel, string message)
        {
            bool? messageBoxResult = null;

            if (AppDomain.CurrentDomain.FriendlyName == ApplicationConstants.TERMINAL_BLOCK_ID)
            {
                IsCutAtEndOfJobSinceLabelTooSmall = ExtendedPrintOptionsHelper.IsCutOptionTooSmall(PrintOptions, ExtendedPrintOptions.GetMinLabelLengthForCutOptionInches());
            }
            else
            {
                if (viewModel.Model.PrintPreviewList != null)
                {

                    var cutOptionResult = ExtendedPrintOptionsHelper.IsCutOptionTooSmall(viewModel.Model.PrintPreviewList.Select(item => item.CurrentLabelContent).ToList(), viewModel.Model.Region.Height, PrintOptions, ExtendedPrintOptions.GetMinLabelLengthForCutOptionInches());
                    IsCutAtEndOfJobSinceLabelTooSmall = cutOptionResult.IsCutAtEndOfJobSinceLabelTooSmall;
                }
                else
                {
                    IsCutAtEndOfJobSinceLabelTooSmall = false;
                    viewModel.Model.IsCutAtEndOfJobSinceLabelTooSmall = false;
                }
            }

            // Three options count as cutting at end of job. A warning shows when one of them is
            // selected and the model's flag is set, or when the option is neither these nor
            // CutAfterEachLabel and the control's flag is set; e.g. CutAfterEachLabel alone never
            // warns.
            bool isCutAtEndOfJobSelected = viewModel.Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterLastCopy
                || viewModel.Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterLastCopyAndEachLabel
                || viewModel.Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterLastCopyAndEachCopy;
            bool isCutAtEOJOptionDifferent = !isCutAtEndOfJobSelected && viewModel.Model.PrintOptions.EndOfJobCutOption != EndOfJobCutOption.CutAfterEachLabel;

            if ((isCutAtEndOfJobSelected && viewModel.Model.IsCutAtEndOfJobSinceLabelTooSmall) || (isCutAtEOJOptionDifferent && IsCutAtEndOfJobSinceLabelTooSmall))
            {
                messageBoxResult = _messageService.ShowMessageBoxWithCustomOKButton(null, message,
                    Properties.Resources.AdvancedSettings_Label_Size_Too_Small_Title,
                    Properties.Resources.AdvancedSettings_Proceed_Anyway_Button, MessageBoxImage.Warning);
            }

            return messageBoxResult;
        }

        /// <summary>
        /// Same checks as the continuous overload, but here a result computed from the preview list
        /// is also written to the model's flag, so the end-of-job test below sees it.
        /// </summary>
        private bool? ValidateLabelSize(DirectDieCutSpotAndMonoColorViewModel viewModel, string message)
        {
            bool? messageBoxResult = null;

            if (AppDomain.CurrentDomain.FriendlyName == ApplicationConstants.TERMINAL_BLOCK_ID)
            {
                IsCutAtEndOfJobSinceLabelTooSmall = ExtendedPrintOptionsHelper.IsCutOptionTooSmall(PrintOptions, ExtendedPrintOptions.GetMinLabelLengthForCutOptionInches());
            }
            else
            {
                if (viewModel.Model.PrintPreviewList != null)
                {

                    var cutOptionResult = ExtendedPrintOptionsHelper.IsCutOptionTooSmall(viewModel.Model.PrintPreviewList.Select(item => item.CurrentLabelContent).ToList(), viewModel.Model.Region.Height, PrintOptions, ExtendedPrintOptions.GetMinLabelLengthForCutOptionInches());
                    IsCutAtEndOfJobSinceLabelTooSmall = cutOptionResult.IsCutAtEndOfJobSinceLabelTooSmall;
                    viewModel.Model.IsCutAtEndOfJobSinceLabelTooSmall = IsCutAtEndOfJobSinceLabelTooSmall;
                }
                else
                {
                    IsCutAtEndOfJobSinceLabelTooSmall = false;
                    viewModel.Model.IsCutAtEndOfJobSinceLabelTooSmall = false;
                }
            }

            bool isCutAtEndOfJobSelected = viewModel.Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterLastCopy
                || viewModel.Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterLastCopyAndEachLabel
                || viewModel.Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterLastCopyAndEachCopy;
            bool isCutAtEOJOptionDifferent = !isCutAtEndOfJobSelected && viewModel.Model.PrintOptions.EndOfJobCutOption != EndOfJobCutOption.CutAfterEachLabel;

            if ((isCutAtEndOfJobSelected && viewModel.Model.IsCutAtEndOfJobSinceLabelTooSmall) || (isCutAtEOJOptionDifferent && IsCutAtEndOfJobSinceLabelTooSmall))
            {
                messageBoxResult = _messageService.ShowMessageBoxWithCustomOKButton(null, message,
                    Properties.Resources.AdvancedSettings_Label_Size_Too_Small_Title,
                    Properties.Resources.AdvancedSettings_Proceed_Anyway_Button, MessageBoxImage.Warning);
            }

            return messageBoxResult;
        }

        /// <summary>
        /// True only for a J7300 whose options have AllowEndOfJob explicitly false; null options
        /// give false because null == false is false.
        /// </summary>
        private bool ShouldDisplayTooltipForDisabledEOJ(bool isJ7300, PrintOptions printOptions)
        {
            if (isJ7300 && printOptions?.AllowEndOfJob == false)
            {
                return true;
            }

            return false;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the hand-written property setters; a null handler means no binding has
        /// subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
