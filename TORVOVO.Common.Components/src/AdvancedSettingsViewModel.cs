/*
 * Drives the advanced print settings panel: it decides which cutting, accessory, colour,
 * where-to-print and page-layout controls are shown for the selected printer, fills the option
 * lists, and writes the user's choices into Model.PrintOptions. The constructor and
 * InitializePrintOptionsVisibility look up the printer's capabilities and pick a loader for
 * auto-cut, accessory, perforation-cutter or multi-mode options. Each loader fills
 * PostPrintModeOptions or CuttingOptions and selects the entry that matches the stored
 * EndOfJobCutOption. Combo-box, radio and checkbox commands then map each selection back to enum
 * values and reset the related visibility flags. Validation of the "after set" row counts does not
 * produce an error text; it sets Model.IsCutAtEndOfJobSinceLabelTooSmall from an estimated label
 * length.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Shapes;
using Ionic.Zlib;
using ImageProcessing;
using Ionic.Zip;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Controls.PrintControl;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Contracts;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Logic;
using PrintEngine.Printing.Direct;
using PrintEngine.UDF;
using Shape = System.Windows.Shapes.Shape;
using PrintEngine.Common;
using PrintEngine.Common.Extensions;
using PrintEngine.Common.ExtensionMethods;
using PrintEngine.Printing;
using log4net;
using PrintEngine.Common.Framework;
using System.Runtime.Serialization.Formatters.Binary;
using LabelPreview;
using System.Windows.Media.Effects;
using TORVOVO.Common.Components.Controls;
using TORVOVO.Common.Components.AEPPSupport;
using System.Collections.ObjectModel;
using System.Windows.Media.TextFormatting;

namespace TORVOVO.Common.Components 
{
    /// <summary>
    /// Implements IDataErrorInfo so that bindings on the two row-count properties run Validate,
    /// which in turn updates the model's "label too small" flag.
    /// </summary>
    public class AdvancedSettingsViewModel : ViewModelBase<AdvancedSettingsModel>, IDataErrorInfo
    {

        #region Private Constants
        /// <summary>
        /// Length in millimetres used as the cut threshold: when the estimated length of one set is
        /// at or below it, ValidateDataValue marks the job as cut at end of job.
        /// </summary>
        private const double maxLabelLengthForCutOptionInMM = 10;
        /// <summary>
        /// Divisor applied to part dimensions and override label lengths before they are compared
        /// with the inch threshold; for example, 25000 part units divided by it give 2.5.
        /// </summary>
        private const int partUnitsRatio = 10000;
        /// <summary>
        /// Lowest "cut after" row count for the auto cutter; it is also used for the cut-after-set
        /// entry of the non-accessory cutting list.
        /// </summary>
        private const int heavyCutterCutAfterRowIndexMin = 2;
        /// <summary>
        /// Lowest "cut after" row count when the perforation cutter is installed.
        /// </summary>
        private const int perforationCutterCutAfterRowIndexMin = 1;
        #endregion Private Constants
        #region Private Variables
        private bool _isCuttingOptionsVisible;
        private bool _isAccessoryOptionsVisible;
        private bool _isAccessoryTearOptionVisible;
        private bool _isNeverCutOptionVisible;
        private bool _isColorOptionsVisible;
        private bool _isWhereToPrintVisible;
        /// <summary>
        /// Starts out enabled; nothing in this class turns it off.
        /// </summary>
        private bool _isPostPrintOptionsComboBoxEnabled = true;
        private bool _isCutterComboPerfCutSelected;
        private bool _isPerfCutterCutAfterSetSelected;
        private bool _isPerfCutterModeSelectEndOfJobUserControlVisible;
        private bool _isHeavyCutterCutAfterSetSelected;
        private bool _isPerfCutterPerforationOptionSelected;
        private bool _isPerfCutterCutOptionSelected;
        private bool _showAlternatePageLayout;

        /// <summary>
        /// Stays null until the first toggle of "use printer settings"; after that it holds the
        /// values that were in effect before the most recent toggle, so the next toggle can bring
        /// them back.
        /// </summary>
        private CachedAdvancedSettings _cachedAdvancedSettings;
        private ObservableCollection<CuttingOption> _cuttingOptions;
        private CuttingOption _selectedPostPrintCuttingOption;
        /// <summary>
        /// These defaults of 1 are replaced in the constructor with the model's stored row counts.
        /// </summary>
        private int _postPrintCutAfterRowValue = 1;
        private int _postPrintPerfAfterRowValue = 1;

        private ObservableCollection<PostPrintAccessoryOption> _postPrintTearModeOptions;
        private PostPrintAccessoryOption _selectedPostPrintModeOption;
        private string _postPrintModeOptionHeader;
        private int _printSpeedValue;
        private int _printSpeedMaxValue;

        #endregion Private Variables
        #region Public Properties
        /// <summary>
        /// Gets or sets the is cutting options visible.
        /// </summary>
        /// <value>
        /// The is cutting options visible.
        /// </value>
        public bool IsCuttingOptionsVisible
        {
            get { return _isCuttingOptionsVisible; }
            set
            {
                _isCuttingOptionsVisible = value;
                RaisePropertyChanged("IsCuttingOptionsVisible");
            }
        }

        /// <summary>
        /// Gets or sets the cutting options.
        /// </summary>
        /// <value>
        /// The cutting options.
        /// </value>
        public ObservableCollection<CuttingOption> CuttingOptions
        {
            get { return _cuttingOptions; }
            set
            {
                // Reference comparison: assigning the same collection instance again raises no
                // notification.
                if (value == _cuttingOptions) return;
                _cuttingOptions = value;
                RaisePropertyChanged("CuttingOptions");
            }
        }

        /// <summary>
        /// Gets or sets the selected post print cutting option.
        /// </summary>
        /// <value>
        /// The selected post print cutting option.
        /// </value>
        public CuttingOption SelectedPostPrintCuttingOption
        {
            get { return _selectedPostPrintCuttingOption; }
            set
            {
                // Reference comparison, so replacing an option with an equal but separate instance
                // still notifies the view.
                if (value == _selectedPostPrintCuttingOption) return;
                _selectedPostPrintCuttingOption = value;
                RaisePropertyChanged("SelectedPostPrintCuttingOption");
            }
        }

        /// <summary>
        /// Gets or sets the post print cut after row.
        /// </summary>
        /// <value>
        /// The post print cut after row.
        /// </value>
        public int PostPrintCutAfterRowValue
        {
            get => _postPrintCutAfterRowValue;
            set
            {
                // The new value is written to Model.PrintOptions only when it changes, so a later
                // validation reads the same number the model holds.
                if (_postPrintCutAfterRowValue != value)
                {
                    _postPrintCutAfterRowValue = value;
                    Model.PrintOptions.PostPrintCutAfterRowValue = _postPrintCutAfterRowValue;
                    RaisePropertyChanged("PostPrintCutAfterRowValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the post print perforate after row.
        /// </summary>
        /// <value>
        /// The post print perforate after row.
        /// </value>
        public int PostPrintPerfAfterRowValue
        {
            get { return _postPrintPerfAfterRowValue; }
            set
            {
                // Like the cut row count, the new value is copied into the model before
                // PropertyChanged is raised.
                if (_postPrintPerfAfterRowValue != value)
                {
                    _postPrintPerfAfterRowValue = value;
                    Model.PrintOptions.PostPrintPerfAfterRowValue = _postPrintPerfAfterRowValue;
                    RaisePropertyChanged("PostPrintPerfAfterRowValue");
                }
            }
        }

        /// <summary>
        /// Builds the range label from the model's limits; with a minimum of 2 and a maximum of 50
        /// it reads "(2-50): ". Because it is computed, the loaders that change the minimum raise
        /// its change notification by hand.
        /// </summary>
        public string PostPrintCutAfterRowMinMaxValue =>
            $"({Model.PrintOptions.PostPrintCutAfterRowValueMin}-{Model.PrintOptions.PostPrintCutAfterRowValueMax}): ";

        /// <summary>
        /// Gets or sets the is accessory options visible.
        /// </summary>
        /// <value>
        /// The is accessory options visible.
        /// </value>
        public bool IsAccessoryOptionsVisible
        {
            get { return _isAccessoryOptionsVisible; }
            set
            {
                _isAccessoryOptionsVisible = value;
                RaisePropertyChanged("IsAccessoryOptionsVisible");
            }
        }

        public bool IsPerfCutterPerforationOptionSelected
        {
            get { return _isPerfCutterPerforationOptionSelected; }
            set
            {
                _isPerfCutterPerforationOptionSelected = value;
                RaisePropertyChanged("IsPerfCutterPerforationOptionSelected");
            }
        }

        public bool IsPerfCutterCutOptionSelected
        {
            get { return _isPerfCutterCutOptionSelected; }
            set
            {
                _isPerfCutterCutOptionSelected = value;
                RaisePropertyChanged("IsPerfCutterCutOptionSelected");
            }
        }

        /// <summary>
        /// Gets or sets the perf cutter combo mode selection user control visibility.
        /// </summary>
        /// <value>
        /// The perf cutter combo mode selection user control visibility.
        /// </value>
        public bool PerfCutterComboModeSelectionUserControlVisibility
        {
            // Backed by _isCutterComboPerfCutSelected; true only while the perforation cutter is
            // set to perforate and cut after a set.
            get { return _isCutterComboPerfCutSelected; }
            set
            {
                _isCutterComboPerfCutSelected = value;
                RaisePropertyChanged("PerfCutterComboModeSelectionUserControlVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the cut after set user control visibility.
        /// </summary>
        /// <value>
        /// The cut after set user control visibility.
        /// </value>
        public bool CutAfterSetUserControlVisibility
        {
            // Shared by the non-accessory cut-at-end-of-set mode and the auto cutter's
            // cut-after-set mode; both paths clear it first and then set it from the current
            // EndOfJobCutOption.
            get { return _isPerfCutterCutAfterSetSelected; }
            set
            {
                _isPerfCutterCutAfterSetSelected = value;
                RaisePropertyChanged("CutAfterSetUserControlVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the perf cutter cut after set mode selection user control visibility.
        /// </summary>
        /// <value>
        /// The perf cutter cut after set mode selection user control visibility.
        /// </value>
        public bool PerfCutterCutAfterSetModeSelectionUserControlVisibility
        {
            // Backed by _isHeavyCutterCutAfterSetSelected, but only the perforation-cutter
            // visibility method turns it on, for the perforate-after-set and perf-cut-after-set
            // modes.
            get { return _isHeavyCutterCutAfterSetSelected; }
            set
            {
                _isHeavyCutterCutAfterSetSelected = value;
                RaisePropertyChanged("PerfCutterCutAfterSetModeSelectionUserControlVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the perf cutter end of job mode select user control visibility.
        /// </summary>
        /// <value>
        /// The perf cutter end of job mode select user control visibility.
        /// </value>
        public bool PerfCutterEndOfJobModeSelectUserControlVisibility
        {
            get { return _isPerfCutterModeSelectEndOfJobUserControlVisible; }
            set
            {
                _isPerfCutterModeSelectEndOfJobUserControlVisible = value;
                RaisePropertyChanged("PerfCutterEndOfJobModeSelectUserControlVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the is accessory tear option visible.
        /// </summary>
        /// <value>
        /// The is accessory tear option visible.
        /// </value>
        public bool IsAccessoryTearOptionVisible
        {
            get { return _isAccessoryTearOptionVisible; }
            set
            {
                _isAccessoryTearOptionVisible = value;
                RaisePropertyChanged("IsAccessoryTearOptionVisible");
            }
        }

        /// <summary>
        /// Gets or sets the is never cut option visible.
        /// </summary>
        /// <value>
        /// The is never cut option visible.
        /// </value>
        public bool IsNeverCutOptionVisible
        {
            get { return _isNeverCutOptionVisible; }
            set
            {
                _isNeverCutOptionVisible = value;
                RaisePropertyChanged("IsNeverCutOptionVisible");
            }
        }

        /// <summary>
        /// Gets or sets the is color options visible.
        /// </summary>
        /// <value>
        /// The is color options visible.
        /// </value>
        public bool IsColorOptionsVisible
        {
            get { return _isColorOptionsVisible; }
            set
            {
                _isColorOptionsVisible = value;
                RaisePropertyChanged("IsColorOptionsVisible");
            }
        }

        /// <summary>
        /// Gets or sets the is where to print visible.
        /// </summary>
        /// <value>
        /// The is where to print visible.
        /// </value>
        public bool IsWhereToPrintVisible
        {
            get { return _isWhereToPrintVisible; }
            set
            {
                _isWhereToPrintVisible = value;
                RaisePropertyChanged("IsWhereToPrintVisible");
            }
        }

        /// <summary>
        /// Gets or sets whether the alternate page layout is shown.
        /// </summary>
        /// <value>
        /// Whether the alternate page layout is shown.
        /// </value>
        public bool ShowAlternatePageLayout
        {
            get { return _showAlternatePageLayout; }
            set
            {
                _showAlternatePageLayout = value;
                RaisePropertyChanged("ShowAlternatePageLayout");
            }
        }

        /// <summary>
        /// Gets or sets whether the post print options combo box is enabled.
        /// </summary>
        /// <value>
        /// Whether the post print options combo box is enabled.
        /// </value>
        public bool IsPostPrintOptionsComboBoxEnabled
        {
            get { return _isPostPrintOptionsComboBoxEnabled; }
            set
            {
                _isPostPrintOptionsComboBoxEnabled = value;
                RaisePropertyChanged("IsPostPrintOptionsComboBoxEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the post print tear option.
        /// </summary>
        /// <value>
        /// The post print tear option.
        /// </value>
        public ObservableCollection<PostPrintAccessoryOption> PostPrintModeOptions
        {
            get { return _postPrintTearModeOptions; }
            set
            {
                if (value == _postPrintTearModeOptions) return;
                _postPrintTearModeOptions = value;
                RaisePropertyChanged("PostPrintModeOptions");
            }
        }

        /// <summary>
        /// Gets or sets the selected post print tear option.
        /// </summary>
        /// <value>
        /// The selected post print tear option.
        /// </value>
        public PostPrintAccessoryOption SelectedPostPrintModeOption
        {
            get { return _selectedPostPrintModeOption; }
            set
            {
                if (value == _selectedPostPrintModeOption) return;
                _selectedPostPrintModeOption = value;
                RaisePropertyChanged("SelectedPostPrintModeOption");
            }
        }

        /// <summary>
        /// Gets or sets the post print tear option header.
        /// </summary>
        /// <value>
        /// The post print tear option header.
        /// </value>
        public string PostPrintModeOptionHeader
        {
            get { return _postPrintModeOptionHeader; }
            set
            {
                if (value == _postPrintModeOptionHeader) return;
                _postPrintModeOptionHeader = value;
                RaisePropertyChanged("PostPrintModeOptionHeader");
            }
        }

        /// <summary>
        /// Gets or sets the print speed value.
        /// </summary>
        /// <value>
        /// The print speed value.
        /// </value>
        public int PrintSpeedValue
        {
            get { return _printSpeedValue; }
            set
            {
                // Zero or negative speeds are dropped without notice: the field and the model keep
                // their old value, so a stored speed of 0 leaves the slider at its previous
                // position.
                if (value <= 0)
                    return;

                _printSpeedValue = value;
                // The speed goes to the model right away; there is no separate apply step.
                Model.PrintOptions.PostPrintSpeedValue = _printSpeedValue;
                RaisePropertyChanged("PrintSpeedValue");
            }
        }

        /// <summary>
        /// Gets or sets the print speed maximum value.
        /// </summary>
        /// <value>
        /// The print speed maximum value.
        /// </value>
        public int PrintSpeedMaxValue
        {
            get { return _printSpeedMaxValue; }
            set
            {
                // No range check here, unlike PrintSpeedValue; the value is only published for the
                // view's upper bound.
                _printSpeedMaxValue = value;
                RaisePropertyChanged("PrintSpeedMaxValue");
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Gets the file to print command.
        /// </summary>
        /// <value>
        /// The file to print command.
        /// </value>
        public RelayCommand FileToPrintCommand { get; set; }

        /// <summary>
        /// Gets the Use Printer Settings checkbox command.
        /// </summary>
        /// <value>
        /// The use printer settings checkbox command.
        /// </value>
        public RelayCommand UsePrinterSettingsCheckBoxCommand { get; set; }

        /// <summary>
        /// Gets the printer options changed combo box command.
        /// </summary>
        /// <value>
        /// The printer options changed combo box command.
        /// </value>
        public RelayCommand PrinterOptionsChangedComboBoxCommand { get; set; }

        public RelayCommand CuttingOptionsChangedComboBoxCommand { get; set; }
        public RelayCommand PerforationCutterPerforationCommand { get; set; }
        public RelayCommand PerforationCutterCutCommand { get; set; }

        /// <summary>
        /// The cached values must be swapped into the model before the visibility and option lists
        /// are rebuilt, because the rebuild reads the accessory type and cut option from
        /// Model.PrintOptions.
        /// </summary>
        private void OnUsePrinterSettingsCheckBox_Checked(object obj)
        {
            CacheAndRestorePrintOptions();
            InitializePrintOptionsVisibility();
        }

        private void OnPrinterOptionsComboBox_Changed(object obj)
        {
            // The selection has to reach the model first, because the branches below read
            // PostPrintAccessoryTypeInstalled and EndOfJobCutOption to decide what to show.
            SetSelectedItemIntoPrintOptions(obj);
            if (Model.PrintOptions.PostPrintAccessoryTypeInstalled == PostPrintAccessoryInstalled.PERF_99_CUTTER)
            {
                // With the perforation cutter a change of mode can reveal both row-count fields,
                // so both are validated again to refresh the "label too small" flag.
                SetPerforationCutterUserControlsVisibility();
                Validate("PostPrintCutAfterRowValue");
                Validate("PostPrintPerfAfterRowValue");
            }
            else if (Model.PrintOptions.PostPrintAccessoryTypeInstalled == PostPrintAccessoryInstalled.AUTO_CUTTER)
            {
                // For the auto cutter only visibility is refreshed; the multi-option accessory
                // modes need no further work once the model holds the selection.
                SetHeavyCutterUserControlVisibility();
            }
        }

        /// <summary>
        /// Both radio buttons share one handler: true means the perforate radio and false means the
        /// cut radio.
        /// </summary>
        private void OnPerforationCutterPerforationRadio_Clicked(object obj)
        {
            SetOptionRadioClickedIntoPrintOptions(true);
        }

        private void OnPerforationCutterCutRadio_Clicked(object obj)
        {
            SetOptionRadioClickedIntoPrintOptions(false);
        }

        /// <summary>
        /// The command passes the raw SelectionChangedEventArgs. A cleared selection arrives with
        /// no added items and is ignored, so the model keeps its last cut option.
        /// </summary>
        private void OnCuttingOptionsComboBox_SelectionChanged(object obj)
        {
            if (obj == null)
                return;

            var selectionChangedEventArgs = obj as SelectionChangedEventArgs;

            if (selectionChangedEventArgs == null || selectionChangedEventArgs.AddedItems.Count == 0)
                return;

            // Only the first added item is used; a combo box adds at most one item per single
            // selection change.
            var cuttingOption = selectionChangedEventArgs.AddedItems[0] as CuttingOption;
            if (cuttingOption != null)
            {
                switch (cuttingOption.OptionTag)
                {
                    case CuttingOptionTags.CUT_END_OF_LABEL:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CUT_END_OF_LABEL;
                        break;

                    case CuttingOptionTags.CUT_END_OF_JOB:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CUT_END_OF_JOB;
                        break;

                    case CuttingOptionTags.CUT_END_OF_SET:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CUT_END_OF_SET;
                        break;

                    case CuttingOptionTags.CUT_NEVER:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CUT_NEVER;
                        break;
                }

                // Runs for every option, not only cut-at-end-of-set, so choosing another mode
                // hides the row-count control again.
                SetNonAccessoryCutAfterSetUserControlVisibility();
            }
        }

        /// <summary>
        /// Shows the row-count editor only for the cut-at-end-of-set mode of the non-accessory
        /// list. When it becomes visible, the model's stored row count is pushed through the
        /// property setter so the view shows it, and Validate is called to refresh the label-length
        /// flag.
        /// </summary>
        private void SetNonAccessoryCutAfterSetUserControlVisibility()
        {
            CutAfterSetUserControlVisibility = Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CUT_END_OF_SET;
            if (CutAfterSetUserControlVisibility)
            {
                PostPrintCutAfterRowValue = Model.PrintOptions.PostPrintCutAfterRowValue;
                Validate("PostPrintCutAfterRowValue");
            }
        }
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedSettingsViewModel" /> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public AdvancedSettingsViewModel(AdvancedSettingsModel model)
        {
            // Model has to be set before any command or property below, since most setters write
            // through Model.PrintOptions.
            Model = model;
            FileToPrintCommand = new RelayCommand(ChooseFileToPrintIn);

            // Both collections must exist before InitializePrintOptionsVisibility runs, because
            // the loaders call Clear and Add on them instead of replacing them.
            PostPrintModeOptions = new ObservableCollection<PostPrintAccessoryOption>();
            CuttingOptions = new ObservableCollection<CuttingOption>();
            UsePrinterSettingsCheckBoxCommand = new RelayCommand(OnUsePrinterSettingsCheckBox_Checked);
            PrinterOptionsChangedComboBoxCommand = new RelayCommand(OnPrinterOptionsComboBox_Changed);
            CuttingOptionsChangedComboBoxCommand = new RelayCommand(OnCuttingOptionsComboBox_SelectionChanged);
            PerforationCutterPerforationCommand = new RelayCommand(OnPerforationCutterPerforationRadio_Clicked);
            PerforationCutterCutCommand = new RelayCommand(OnPerforationCutterCutRadio_Clicked);
            // Goes through the setter, which skips non-positive speeds and writes the value back
            // to the model.
            PrintSpeedValue = Model.PrintOptions.PostPrintSpeedValue;
            PrintSpeedMaxValue = Model.PrintOptions.PostPrintSpeedMaxValue;
            // The row counts are copied into the fields directly, so this raises no
            // PropertyChanged and does not write the model again.
            _postPrintCutAfterRowValue = Model.PrintOptions.PostPrintCutAfterRowValue;
            _postPrintPerfAfterRowValue = Model.PrintOptions.PostPrintPerfAfterRowValue;

            InitializePrintOptionsVisibility();
        }

        /// <summary>
        /// Initializes the print options visibility.
        /// </summary>
        public void InitializePrintOptionsVisibility()
        {
            // Each lookup below returns early on null and leaves every visibility flag at its
            // current value; on first construction all of them stay false.
            var partsDatabase = BWServiceLocator.Current.GetPartsDatabase();

            if (partsDatabase == null)
                return;

            var printerTypeInfo = partsDatabase.GetPrinterTypeInfoByName(Model.DriverName);
            if (printerTypeInfo == null)
                return;

            // A printer type with no specific-info record gets a reduced panel: no cut, never-cut
            // or accessory options, and colour only for full-colour printers with continuous
            // stock. Where-to-print and the alternate layout are left unchanged.
            var printerSpecificInfo = PrinterSpecificInfoDataBase.Instance.GetInfo(printerTypeInfo.Name);
            if (printerSpecificInfo == null)
            {
                IsCuttingOptionsVisible = false;
                IsNeverCutOptionVisible = false;
                IsAccessoryOptionsVisible = false;
                IsColorOptionsVisible = printerTypeInfo.CanPrintFullColor && Model.PartInfo.IsContinuous;
                return;
            }

            // The non-accessory cutting list is built whenever the printer has job cut options,
            // even when the accessory block below then hides it again.
            IsCuttingOptionsVisible = printerSpecificInfo.HasPrintJobCutOptions;
            if (IsCuttingOptionsVisible)
                InitializeNonAccessoryCuttingOptions();

            IsAccessoryOptionsVisible = printerSpecificInfo.HasFlashPostPrintAccessoryOption;
            // An accessory-capable printer shows the accessory panel instead of the plain cutting
            // combo, so cutting visibility is forced off and the accessory list, header and tear
            // option start empty or hidden before a loader fills them.
            if (IsAccessoryOptionsVisible)
            {
                IsCuttingOptionsVisible = false;
                IsAccessoryTearOptionVisible = false;
                PostPrintModeOptionHeader = "";
                // Clearing here is needed because LoadMultiOptions only appends entries; the two
                // cutter loaders also clear on their own.
                PostPrintModeOptions.Clear();
                PrintSpeedValue = Model.PrintOptions.PostPrintSpeedValue;
                PrintSpeedMaxValue = Model.PrintOptions.PostPrintSpeedMaxValue;
                if (Model.PrintOptions.PostPrintAccessoryTypeInstalled ==
                    PostPrintAccessoryInstalled.PERF_99_CUTTER)
                {
                    LoadPerforationCutterOption();
                }
                else if (Model.PrintOptions.PostPrintAccessoryTypeInstalled ==
                         PostPrintAccessoryInstalled.AUTO_CUTTER)
                {
                    LoadHeavyCutterOption();
                }
                else
                {
                    // Any other installed accessory type, including none, gets the tear, peel and
                    // rewind modes.
                    LoadMultiOptions();
                }
            }

            IsNeverCutOptionVisible = printerSpecificInfo.HasPrintJobCutOptionNever;
            // && binds tighter than ||, so colour is offered when the printer prints full colour
            // and either die-cut parts allow full colour or the part is continuous on a printer
            // whose id is not the one excluded constant.
            IsColorOptionsVisible = printerTypeInfo.CanPrintFullColor &&
                                    (printerSpecificInfo.CanPrintFullColorOnDieCuts ||
                                     Model.PartInfo.IsContinuous &&
                                     printerTypeInfo.Id != PrintEngine.Common.Framework.Constants.J7300PrinterID);
            IsWhereToPrintVisible = IsWhereToPrintEnabled(Model.DriverName);
            ShowAlternatePageLayout = printerSpecificInfo.Is180RotatablePrinter;
        }

        /// <summary>
        /// Where-to-print is offered only for direct printers, and never for the one model excluded
        /// by driver name.
        /// </summary>
        private bool IsWhereToPrintEnabled(string driverName)
        {
            return !PrintEngine.Printing.Common.IsSyranexM811JPrinter(driverName) && Model.IsDirectPrinter;
        }

        /// <summary>
        /// Rebuilds the plain cutting list each time, in the order end of label, end of job, never,
        /// with end of set inserted at index 2 by AddCutAfterSetOption when supported. It then
        /// selects the entry that matches the stored cut option.
        /// </summary>
        private void InitializeNonAccessoryCuttingOptions()
        {
            CuttingOptions.Clear();
            CuttingOptions.Add(new CuttingOption(CuttingOptionTags.CUT_END_OF_LABEL));
            CuttingOptions.Add(new CuttingOption(CuttingOptionTags.CUT_END_OF_JOB));
            CuttingOptions.Add(new CuttingOption(CuttingOptionTags.CUT_NEVER));
            AddCutAfterSetOption();
            // Stored values outside these four, such as the perforation modes, leave the previous
            // selection unchanged; cut-at-end-of-set finds no entry when AddCutAfterSetOption did
            // not add one, and the selection becomes null.
            switch (Model.PrintOptions.EndOfJobCutOption)
            {
                case EndOfJobCutOption.CUT_END_OF_LABEL:
                    SelectedPostPrintCuttingOption =
                        CuttingOptions.FirstOrDefault(x => x.OptionTag == CuttingOptionTags.CUT_END_OF_LABEL);
                    break;
                case EndOfJobCutOption.CUT_END_OF_JOB:
                    SelectedPostPrintCuttingOption =
                        CuttingOptions.FirstOrDefault(x => x.OptionTag == CuttingOptionTags.CUT_END_OF_JOB);
                    break;
                case EndOfJobCutOption.CUT_END_OF_SET:
                    SelectedPostPrintCuttingOption =
                        CuttingOptions.FirstOrDefault(x => x.OptionTag == CuttingOptionTags.CUT_END_OF_SET);
                    break;
                case EndOfJobCutOption.CUT_NEVER:
                    SelectedPostPrintCuttingOption =
                        CuttingOptions.FirstOrDefault(x => x.OptionTag == CuttingOptionTags.CUT_NEVER);
                    break;
            }

            SetNonAccessoryCutAfterSetUserControlVisibility();
        }

        /// <summary>
        /// For double-sided parts only the tear header is shown and the list stays empty. Otherwise
        /// it offers tear off, manual peel, auto peel (only with a winder installed) and internal
        /// rewind, and selects the entry that matches the stored mode.
        /// </summary>
        private void LoadMultiOptions()
        {
            if (Model.PrintOptions.LabelPartInfo.IsDoubleSided)
            {
                PostPrintModeOptionHeader = Properties.Resources.PrintAdvancedSettingsControl_PostPrintOptionTear;
                IsAccessoryTearOptionVisible = true;
            }
            else
            {
                PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.TEAR_OFF));
                PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.PEEL_AND_PRESENT_MANUAL));
                if (Model.PrintOptions.PostPrintAccessoryTypeInstalled ==
                    PostPrintAccessoryInstalled.WINDER)
                {
                    PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.PEEL_AND_PRESENT_AUTO));
                }
                PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.INTERNAL_REWIND));

                // With no accessory installed and no accessory mode stored, only the tear header
                // is shown and no entry is selected.
                if (Model.PrintOptions.PostPrintUserSelectedMode == PostPrintUserSelectedMode.NoAccessoryPresent &&
                    Model.PrintOptions.PostPrintAccessoryTypeInstalled == PostPrintAccessoryInstalled.None)
                {
                    PostPrintModeOptionHeader = Properties.Resources.PrintAdvancedSettingsControl_PostPrintOptionTear;
                    IsAccessoryTearOptionVisible = true;
                }
                else if (Model.PrintOptions.PostPrintUserSelectedMode == PostPrintUserSelectedMode.PeelAndPresent)
                {
                    // Any peel mode other than manual maps to the auto-peel entry; without a
                    // winder that entry is missing, FirstOrDefault gives null and nothing is
                    // selected.
                    if (Model.PrintOptions.PostPrintUserSelectedPeelMode == PostPrintUserSelectedPeelMode.ManualPeel)
                    {
                        SelectedPostPrintModeOption =
                            PostPrintModeOptions.FirstOrDefault(
                                x => x.OptionTag == PostPrintOptionTags.PEEL_AND_PRESENT_MANUAL);
                    }
                    else
                    {
                        SelectedPostPrintModeOption =
                            PostPrintModeOptions.FirstOrDefault(
                                x => x.OptionTag == PostPrintOptionTags.PEEL_AND_PRESENT_AUTO);
                    }
                }
                else if (Model.PrintOptions.PostPrintUserSelectedMode == PostPrintUserSelectedMode.InternalRewind)
                {
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(
                            x => x.OptionTag == PostPrintOptionTags.INTERNAL_REWIND);
                }
                else
                {
                    // This also covers NoAccessoryPresent when an accessory is installed, which
                    // then shows as tear off.
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(x => x.OptionTag == PostPrintOptionTags.TEAR_OFF);
                }
            }
        }

        /// <summary>
        /// Sets up the auto-cutter list: raises the cut row minimum to 2, rebuilds the four cut
        /// entries and selects the one that matches EndOfJobCutOption. Perforation values find no
        /// case here and keep the previous selection. Visibility is refreshed last because it
        /// depends on the same stored option.
        /// </summary>
        private void LoadHeavyCutterOption()
        {
            // The minimum is written to the model, so it also applies when the user switches away;
            // only the perforation-cutter loader and AddCutAfterSetOption set it again.
            Model.PrintOptions.PostPrintCutAfterRowValueMin = heavyCutterCutAfterRowIndexMin;
            RaisePropertyChanged(nameof(PostPrintCutAfterRowMinMaxValue));
            PostPrintModeOptionHeader =
                Properties.Resources.PrintAdvancedSettingsControl_PostPrintOptionAutoCutter;
            PostPrintModeOptions.Clear();
            PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.CUT_END_OF_LABEL));
            PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.CUT_END_OF_JOB));
            PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.CUT_AFTER_SETTING));
            PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.CUT_NEVER));

            switch (Model.PrintOptions.EndOfJobCutOption)
            {
                case EndOfJobCutOption.CUT_END_OF_LABEL:
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(x => x.OptionTag == PostPrintOptionTags.CUT_END_OF_LABEL);
                    break;
                case EndOfJobCutOption.CUT_END_OF_JOB:
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(x => x.OptionTag == PostPrintOptionTags.CUT_END_OF_JOB);
                    break;
                case EndOfJobCutOption.CUT_NEVER:
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(x => x.OptionTag == PostPrintOptionTags.CUT_NEVER);
                    break;
                case EndOfJobCutOption.CUT_AFTER_SET:
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(x => x.OptionTag == PostPrintOptionTags.CUT_AFTER_SETTING);
                    break;
            }

            SetHeavyCutterUserControlVisibility();
        }

        /// <summary>
        /// Sets up the perforation-cutter list. The first two entries depend on whether the stored
        /// mode cuts; the perf-and-cut-after-set and never entries are always added. It then sets
        /// the perforate/cut radio pair and the matching row-count controls.
        /// </summary>
        private void LoadPerforationCutterOption()
        {
            Model.PrintOptions.PostPrintCutAfterRowValueMin = perforationCutterCutAfterRowIndexMin;
            RaisePropertyChanged(nameof(PostPrintCutAfterRowMinMaxValue));
            PostPrintModeOptionHeader =
                Properties.Resources.PrintAdvancedSettingsControl_PostPrintOptionPerforationCutter;
            PostPrintModeOptions.Clear();
            // The perforation-and-cut modes, and plain cut-at-end-of-job and cut-after-set, are
            // shown as the perforation-and-cut variants, because the perforation cutter has no
            // plain cut entries. The plain cut values do not appear in the switch below, so no
            // entry is selected for them.
            if (Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.PERFCUT_END_OF_JOB ||
                Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.PERFCUT_AFTER_SET ||
                Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CUT_END_OF_JOB ||
                Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CUT_AFTER_SET)
            {
                PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.PERFCUT_END_OF_JOB));
                PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.PERFCUT_AFTER_SETTING));
            }
            else
            {
                PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.PERF_END_OF_JOB));
                PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.PERF_AFTER_SETTING));
            }

            PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.PERF_AND_CUT_AFTER_SETTING));
            PostPrintModeOptions.Add(new PostPrintAccessoryOption(PostPrintOptionTags.CUT_NEVER));
            // Perforate is the default radio; only the two perf-cut modes below switch it to cut.
            IsPerfCutterPerforationOptionSelected = true;


            switch (Model.PrintOptions.EndOfJobCutOption)
            {
                case EndOfJobCutOption.PERFCUT_END_OF_JOB:
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(x => x.OptionTag == PostPrintOptionTags.PERFCUT_END_OF_JOB);
                    IsPerfCutterPerforationOptionSelected = false;
                    break;
                case EndOfJobCutOption.PERFCUT_AFTER_SET:
                    SelectedPostPrintModeOption = PostPrintModeOptions.FirstOrDefault(x =>
                        x.OptionTag == PostPrintOptionTags.PERFCUT_AFTER_SETTING);
                    IsPerfCutterPerforationOptionSelected = false;
                    break;
                case EndOfJobCutOption.PERF_END_OF_JOB:
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(x => x.OptionTag == PostPrintOptionTags.PERF_END_OF_JOB);
                    break;
                case EndOfJobCutOption.PERF_AFTER_SET:
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(x => x.OptionTag == PostPrintOptionTags.PERF_AFTER_SETTING);
                    break;
                case EndOfJobCutOption.PERF_AND_CUT_AFTER_SET:
                    SelectedPostPrintModeOption = PostPrintModeOptions.FirstOrDefault(x =>
                        x.OptionTag == PostPrintOptionTags.PERF_AND_CUT_AFTER_SETTING);
                    break;
                case EndOfJobCutOption.CUT_NEVER:
                    SelectedPostPrintModeOption =
                        PostPrintModeOptions.FirstOrDefault(x => x.OptionTag == PostPrintOptionTags.CUT_NEVER);
                    break;
            }

            // The two radio flags are kept opposite here; the visibility call below only sets one
            // of them to true, which matches the state already chosen.
            IsPerfCutterCutOptionSelected = !IsPerfCutterPerforationOptionSelected;

            SetPerforationCutterUserControlsVisibility();
        }

        /// <summary>
        /// Resets all four row-count panels, then shows the cut-after-set editor only for
        /// CUT_AFTER_SET, after pushing the model's stored row count through the setter so the
        /// editor shows it.
        /// </summary>
        private void SetHeavyCutterUserControlVisibility()
        {
            CutAfterSetUserControlVisibility = false;
            PerfCutterEndOfJobModeSelectUserControlVisibility = false;
            PerfCutterCutAfterSetModeSelectionUserControlVisibility = false;
            PerfCutterComboModeSelectionUserControlVisibility = false;
            // Perforation values and any others fall through with every panel hidden and the radio
            // flags unchanged.
            switch (Model.PrintOptions.EndOfJobCutOption)
            {
                case EndOfJobCutOption.CUT_END_OF_LABEL:
                    IsPerfCutterPerforationOptionSelected = false;
                    break;
                case EndOfJobCutOption.CUT_END_OF_JOB:
                    IsPerfCutterPerforationOptionSelected = false;
                    break;
                case EndOfJobCutOption.CUT_AFTER_SET:
                    PostPrintCutAfterRowValue = Model.PrintOptions.PostPrintCutAfterRowValue;
                    IsPerfCutterPerforationOptionSelected = false;
                    CutAfterSetUserControlVisibility = true;
                    break;
                case EndOfJobCutOption.CUT_NEVER:
                    break;
            }
        }

        /// <summary>
        /// Hides all perforation-cutter panels first, so a mode change never leaves an old panel
        /// open, and then shows the one for the stored mode. Row counts are synced through the
        /// setters, which copy the same value back to the model and raise PropertyChanged.
        /// </summary>
        private void SetPerforationCutterUserControlsVisibility()
        {
            CutAfterSetUserControlVisibility = false;
            PerfCutterEndOfJobModeSelectUserControlVisibility = false;
            PerfCutterCutAfterSetModeSelectionUserControlVisibility = false;
            PerfCutterComboModeSelectionUserControlVisibility = false;
            switch (Model.PrintOptions.EndOfJobCutOption)
            {
                // The end-of-job modes share one panel; only the radio flag differs between
                // perforate and perf-cut.
                case EndOfJobCutOption.PERF_END_OF_JOB:
                    PerfCutterEndOfJobModeSelectUserControlVisibility = true;
                    IsPerfCutterPerforationOptionSelected = true;
                    break;
                case EndOfJobCutOption.PERFCUT_END_OF_JOB:
                    PerfCutterEndOfJobModeSelectUserControlVisibility = true;
                    IsPerfCutterCutOptionSelected = true;
                    break;
                case EndOfJobCutOption.PERF_AFTER_SET:
                    PerfCutterCutAfterSetModeSelectionUserControlVisibility = true;
                    PostPrintPerfAfterRowValue = Model.PrintOptions.PostPrintPerfAfterRowValue;
                    break;
                // Perf-cut after set syncs both counts, because the same panel can show both row
                // fields.
                case EndOfJobCutOption.PERFCUT_AFTER_SET:
                    PerfCutterCutAfterSetModeSelectionUserControlVisibility = true;
                    PostPrintPerfAfterRowValue = Model.PrintOptions.PostPrintPerfAfterRowValue;
                    PostPrintCutAfterRowValue = Model.PrintOptions.PostPrintCutAfterRowValue;
                    break;
                case EndOfJobCutOption.PERF_AND_CUT_AFTER_SET:
                    PerfCutterComboModeSelectionUserControlVisibility = true;
                    PostPrintCutAfterRowValue = Model.PrintOptions.PostPrintCutAfterRowValue;
                    PostPrintPerfAfterRowValue = Model.PrintOptions.PostPrintPerfAfterRowValue;
                    break;
                case EndOfJobCutOption.CUT_NEVER:
                    break;
            }
        }

        /// <summary>
        /// Maps a chosen accessory entry to model values. Cut and perforation entries set
        /// EndOfJobCutOption; tear, peel and rewind entries set both the mode and the peel mode, so
        /// the two are never left out of step. Null, non-SelectionChangedEventArgs and empty
        /// selections change nothing.
        /// </summary>
        private void SetSelectedItemIntoPrintOptions(object selectionChangedEventArgs)
        {
            if (selectionChangedEventArgs == null)
                return;

            var scChangedEventArgs = selectionChangedEventArgs as SelectionChangedEventArgs;

            if (scChangedEventArgs == null || scChangedEventArgs.AddedItems.Count == 0)
                return;

            var postPrintAccessoryOption = scChangedEventArgs.AddedItems[0] as PostPrintAccessoryOption;
            if (postPrintAccessoryOption != null)
            {
                switch (postPrintAccessoryOption.OptionTag)
                {
                    // The accessory-type tags have no mode of their own and leave the model
                    // unchanged.
                    case PostPrintOptionTags.AUTO_CUTTER:
                        break;
                    case PostPrintOptionTags.PERF_CUTTER:
                        break;
                    case PostPrintOptionTags.CUT_END_OF_LABEL:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CUT_END_OF_LABEL;
                        break;
                    case PostPrintOptionTags.CUT_END_OF_JOB:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CUT_END_OF_JOB;
                        break;
                    case PostPrintOptionTags.CUT_AFTER_SETTING:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CUT_AFTER_SET;
                        break;
                    case PostPrintOptionTags.CUT_NEVER:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CUT_NEVER;
                        break;
                    case PostPrintOptionTags.PERF_END_OF_JOB:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PERF_END_OF_JOB;
                        break;
                    case PostPrintOptionTags.PERFCUT_END_OF_JOB:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PERFCUT_END_OF_JOB;
                        break;
                    case PostPrintOptionTags.PERF_AFTER_SETTING:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PERF_AFTER_SET;
                        break;
                    case PostPrintOptionTags.PERFCUT_AFTER_SETTING:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PERFCUT_AFTER_SET;
                        break;
                    case PostPrintOptionTags.PERF_AND_CUT_AFTER_SETTING:
                        Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PERF_AND_CUT_AFTER_SET;
                        break;
                    case PostPrintOptionTags.TEAR_OFF:
                        Model.PrintOptions.PostPrintUserSelectedPeelMode = PostPrintUserSelectedPeelMode.None;
                        Model.PrintOptions.PostPrintUserSelectedMode = PostPrintUserSelectedMode.NoAccessoryPresent;
                        break;
                    case PostPrintOptionTags.PEEL_AND_PRESENT_MANUAL:
                        Model.PrintOptions.PostPrintUserSelectedPeelMode = PostPrintUserSelectedPeelMode.ManualPeel;
                        Model.PrintOptions.PostPrintUserSelectedMode = PostPrintUserSelectedMode.PeelAndPresent;
                        break;
                    case PostPrintOptionTags.PEEL_AND_PRESENT_AUTO:
                        Model.PrintOptions.PostPrintUserSelectedPeelMode  = PostPrintUserSelectedPeelMode.AutomaticPeel;
                        Model.PrintOptions.PostPrintUserSelectedMode = PostPrintUserSelectedMode.PeelAndPresent;
                        break;
                    case PostPrintOptionTags.INTERNAL_REWIND:
                        Model.PrintOptions.PostPrintUserSelectedPeelMode  = PostPrintUserSelectedPeelMode.None;
                        Model.PrintOptions.PostPrintUserSelectedMode = PostPrintUserSelectedMode.InternalRewind;
                        break;
                }
            }
        }

        /// <summary>
        /// Flips the end-of-job or after-set mode between its perforate-only and perf-cut forms to
        /// match the radio, and updates the selected entry's tag in place. At most one of the two
        /// checks in a branch can match, since the first rewrite produces a value the second does
        /// not test.
        /// </summary>
        private void SetOptionRadioClickedIntoPrintOptions(bool perfCutClicked)
        {
            if (perfCutClicked)
            {
                Model.PrintOptions.IsPerfCutterPerforationOptionSelected = true;
                if (Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.PERFCUT_END_OF_JOB)
                {
                    Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PERF_END_OF_JOB;
                    // The tag of the existing selected object is changed directly; no
                    // PropertyChanged is raised for SelectedPostPrintModeOption, so the combo
                    // keeps the same item.
                    SelectedPostPrintModeOption.OptionTag = PostPrintOptionTags.PERF_END_OF_JOB;
                }

                if (Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.PERFCUT_AFTER_SET)
                {
                    Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PERF_AFTER_SET;
                    SelectedPostPrintModeOption.OptionTag = PostPrintOptionTags.PERF_AFTER_SETTING;
                }

                // Perforate mode relies on the perforation row count, so that is the value
                // validated again.
                Validate("PostPrintPerfAfterRowValue");
            }
            else
            {
                Model.PrintOptions.IsPerfCutterPerforationOptionSelected = false;
                if (Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.PERF_END_OF_JOB)
                {
                    Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PERFCUT_END_OF_JOB;
                    SelectedPostPrintModeOption.OptionTag = PostPrintOptionTags.PERFCUT_END_OF_JOB;
                }

                if (Model.PrintOptions.EndOfJobCutOption == EndOfJobCutOption.PERF_AFTER_SET)
                {
                    Model.PrintOptions.EndOfJobCutOption = EndOfJobCutOption.PERFCUT_AFTER_SET;
                    SelectedPostPrintModeOption.OptionTag = PostPrintOptionTags.PERFCUT_AFTER_SETTING;
                }

                // Cut mode relies on the cut row count, so that count is validated again.
                Validate("PostPrintCutAfterRowValue");
            }
        }

        /// <summary>
        /// Swaps post-print values when "use printer settings" is toggled. The current model values
        /// are read first, replacement values are picked, the old values are stored in the cache,
        /// and only then is the model overwritten, so nothing is lost between the reads and writes.
        /// </summary>
        private void CacheAndRestorePrintOptions()
        {
            var postPrintEnergyValue = Model.PrintOptions.PostPrintEnergyValue;
            var postPrintSpeedValue = Model.PrintOptions.PostPrintSpeedValue;
            var postPrintUserSelectedMode = Model.PrintOptions.PostPrintUserSelectedMode;
            var postPrintUserSelectedPeelMode = Model.PrintOptions.PostPrintUserSelectedPeelMode;
            var postPrintAccessoryTypeInstalled = Model.PrintOptions.PostPrintAccessoryTypeInstalled;
            var endOfJobCutOption = Model.PrintOptions.EndOfJobCutOption;
            var postPrintCutAfterRowValue = Model.PrintOptions.PostPrintCutAfterRowValue;
            var postPrintPerfAfterRowValue = Model.PrintOptions.PostPrintPerfAfterRowValue;
            var isPerfCutterComboModeSelected = Model.PrintOptions.IsPerfCutterPerforationOptionSelected;

            // Turning printer settings on prefers the printer's values, then the cache, then the
            // current value; turning them off prefers the cache, which holds the user's values
            // from before they were switched on.
            if (Model.PrintOptions.PostPrintUsePrinterSettings)
            {
                postPrintEnergyValue =
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintEnergyValue ??
                    _cachedAdvancedSettings?.PostPrintEnergyValue ?? postPrintEnergyValue;
                postPrintSpeedValue = Model.ExtendedPrintOptions.PrinterSettings?.PostPrintSpeedValue ??
                                      _cachedAdvancedSettings?.PostPrintSpeedValue ?? postPrintSpeedValue;
                postPrintUserSelectedMode =
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintUserSelectedMode ??
                    _cachedAdvancedSettings?.PostPrintUserSelectedMode ?? postPrintUserSelectedMode;
                postPrintUserSelectedPeelMode =
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintUserSelectedPeelMode ??
                    _cachedAdvancedSettings?.PostPrintUserSelectedPeelMode ?? postPrintUserSelectedPeelMode;
                postPrintAccessoryTypeInstalled =
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintAccessoryTypeInstalled ??
                    _cachedAdvancedSettings?.PostPrintAccessoryTypeInstalled ?? postPrintAccessoryTypeInstalled;
                endOfJobCutOption = Model.ExtendedPrintOptions.PrinterSettings?.EndOfJobCutOption ??
                                    _cachedAdvancedSettings?.EndOfJobCutOption ?? endOfJobCutOption;
                postPrintCutAfterRowValue =
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintCutAfterRowValue ??
                    _cachedAdvancedSettings?.PostPrintCutAfterRowValue ?? postPrintCutAfterRowValue;
                postPrintPerfAfterRowValue =
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintPerfCutAfterRowValue ??
                    _cachedAdvancedSettings?.PostPrintPerfCutAfterRowValue ?? postPrintPerfAfterRowValue;
                isPerfCutterComboModeSelected =
                    Model.ExtendedPrintOptions.PrinterSettings?.IsPerforationCutterPerforationOptionSelected ??
                    _cachedAdvancedSettings?.IsPerforationCutterPerforationOptionSelected ??
                    isPerfCutterComboModeSelected;
            }
            else
            {
                postPrintEnergyValue = _cachedAdvancedSettings?.PostPrintEnergyValue ??
                                       Model.ExtendedPrintOptions.PrinterSettings?.PostPrintEnergyValue ??
                                       postPrintEnergyValue;
                postPrintSpeedValue = _cachedAdvancedSettings?.PostPrintSpeedValue ??
                                      Model.ExtendedPrintOptions.PrinterSettings?.PostPrintSpeedValue ??
                                      postPrintSpeedValue;
                postPrintUserSelectedMode =
                    _cachedAdvancedSettings?.PostPrintUserSelectedMode ??
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintUserSelectedMode ??
                    postPrintUserSelectedMode;
                postPrintUserSelectedPeelMode =
                    _cachedAdvancedSettings?.PostPrintUserSelectedPeelMode ??
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintUserSelectedPeelMode ??
                    postPrintUserSelectedPeelMode;
                postPrintAccessoryTypeInstalled =
                    _cachedAdvancedSettings?.PostPrintAccessoryTypeInstalled ??
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintAccessoryTypeInstalled ??
                    postPrintAccessoryTypeInstalled;
                endOfJobCutOption = _cachedAdvancedSettings?.EndOfJobCutOption ??
                                    Model.ExtendedPrintOptions.PrinterSettings?.EndOfJobCutOption ??
                                    endOfJobCutOption;
                postPrintCutAfterRowValue =
                    _cachedAdvancedSettings?.PostPrintCutAfterRowValue ??
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintCutAfterRowValue ??
                    postPrintCutAfterRowValue;
                postPrintPerfAfterRowValue =
                    _cachedAdvancedSettings?.PostPrintPerfCutAfterRowValue ??
                    Model.ExtendedPrintOptions.PrinterSettings?.PostPrintPerfCutAfterRowValue ??
                    postPrintPerfAfterRowValue;
                isPerfCutterComboModeSelected =
                    _cachedAdvancedSettings?.IsPerforationCutterPerforationOptionSelected ??
                    Model.ExtendedPrintOptions.PrinterSettings?.IsPerforationCutterPerforationOptionSelected ??
                    isPerfCutterComboModeSelected;
            }

            // The cache is written only after all replacements have been computed, because the
            // lines above still read its previous contents.
            if (_cachedAdvancedSettings == null)
                _cachedAdvancedSettings = new CachedAdvancedSettings();

            // The cache receives the model values from before the swap, so toggling twice returns
            // the original values.
            _cachedAdvancedSettings.PostPrintEnergyValue = Model.PrintOptions.PostPrintEnergyValue;
            _cachedAdvancedSettings.PostPrintSpeedValue = Model.PrintOptions.PostPrintSpeedValue;
            _cachedAdvancedSettings.PostPrintUserSelectedMode = Model.PrintOptions.PostPrintUserSelectedMode;
            _cachedAdvancedSettings.PostPrintUserSelectedPeelMode = Model.PrintOptions.PostPrintUserSelectedPeelMode;
            _cachedAdvancedSettings.PostPrintAccessoryTypeInstalled = Model.PrintOptions.PostPrintAccessoryTypeInstalled;
            _cachedAdvancedSettings.PostPrintCutAfterRowValue = Model.PrintOptions.PostPrintCutAfterRowValue;
            _cachedAdvancedSettings.EndOfJobCutOption = Model.PrintOptions.EndOfJobCutOption;
            _cachedAdvancedSettings.PostPrintPerfCutAfterRowValue = Model.PrintOptions.PostPrintPerfAfterRowValue;
            _cachedAdvancedSettings.IsPerforationCutterPerforationOptionSelected =
                Model.PrintOptions.IsPerfCutterPerforationOptionSelected;

            Model.PrintOptions.PostPrintEnergyValue = postPrintEnergyValue;
            Model.PrintOptions.PostPrintSpeedValue = postPrintSpeedValue;
            // The setter publishes the restored speed to the view and skips it when it is not
            // positive.
            PrintSpeedValue = Model.PrintOptions.PostPrintSpeedValue;
            Model.PrintOptions.PostPrintUserSelectedMode = postPrintUserSelectedMode;
            Model.PrintOptions.PostPrintUserSelectedPeelMode = postPrintUserSelectedPeelMode;
            Model.PrintOptions.PostPrintAccessoryTypeInstalled = postPrintAccessoryTypeInstalled;
            Model.PrintOptions.PostPrintCutAfterRowValue = postPrintCutAfterRowValue;
            Model.PrintOptions.EndOfJobCutOption = endOfJobCutOption;
            Model.PrintOptions.PostPrintPerfAfterRowValue = postPrintPerfAfterRowValue;
            Model.PrintOptions.IsPerfCutterPerforationOptionSelected = isPerfCutterComboModeSelected;
        }

        /// <summary>
        /// Adds the cut-at-end-of-set entry only for three printer models recognised by driver
        /// name, with a non-empty firmware version whose sanitized form is at least 1.1. In that
        /// case it also raises the cut row minimum to 2.
        /// </summary>
        private void AddCutAfterSetOption()
        {
            if (!PrintEngine.Printing.Common.IsBradyi4311Printer(Model.DriverName) &&
                !PrintEngine.Printing.Common.IsBradyi5311Printer(Model.DriverName) &&
                !PrintEngine.Printing.Common.IsBradyi3311Printer(Model.DriverName))
                return;

            if (String.IsNullOrEmpty(Model.PrintOptions.FirmwareVersion))
                return;

            if (AEPPSupportHelper.GetSanitizedVersion(Model.PrintOptions.FirmwareVersion) >= new Version(1, 1))
            {
                Model.PrintOptions.PostPrintCutAfterRowValueMin = heavyCutterCutAfterRowIndexMin;
                RaisePropertyChanged(nameof(PostPrintCutAfterRowMinMaxValue));
                // Index 2 puts the entry between end of job and never, which relies on the three
                // entries added just before this call.
                CuttingOptions.Insert(2, new CuttingOption(CuttingOptionTags.CUT_END_OF_SET));
            }
        }

        #endregion Construction

        #region Methods
        /// <summary>
        /// Choose the file to print in.
        /// </summary>
        private void ChooseFileToPrintIn(object obj)
        {
            SaveFileDialogViewModel saveFileDialogViewModel;
            // IPP printers get the IPP file filter and extension; all other drivers get the
            // generic printer-file filter.
            if (PrintEngine.Printing.Common.IsInternetPrintingProtocolPrinter(Model.DriverName))
            {
                saveFileDialogViewModel = new SaveFileDialogViewModel(Properties.Resources.WhereToPrintSettingControl_BrowseForFile_InternetPrintingProtocolFilesFilter, Properties.Resources.FileExtension_IPP);
            }
            else
            {
                saveFileDialogViewModel = new SaveFileDialogViewModel(Properties.Resources.WhereToPrintSettingControl_BrowseForFile_PrinterFilesFilter, Properties.Resources.FileExtension_PRN);
            }

            // The file name is stored only when the dialog reports success; cancelling leaves
            // PrintFileName unchanged.
            if (BWServiceLocator.Current.GetUserInteractionService().Show(saveFileDialogViewModel))
            {
                Model.PrintOptions.PrintFileName = saveFileDialogViewModel.FileName;
            }
        }
        #endregion Methods

        #region IDataErrorInfo Realization

        public string Error { get; protected set; }

        /// <summary>
        /// WPF asks for errors through this indexer for each bound property name, so every binding
        /// check also recomputes the label-length flag.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return Validate(columnName);
            }
        }

        /// <summary>
        /// Only the two row-count names are checked; any other name returns an empty string, which
        /// means no error.
        /// </summary>
        public string Validate(string columnName)
        {
            var errorResult = string.Empty;
            ValidationResult result = null;

            if (columnName == "PostPrintCutAfterRowValue")
            {
                result = this.ValidateDataValue(PostPrintCutAfterRowValue);
            }
            else if (columnName == "PostPrintPerfAfterRowValue")
            {
                result = this.ValidateDataValue(PostPrintPerfAfterRowValue);
            }

            // The ErrorContent cast is reached only for a result that is not valid; a null result
            // yields an empty string.
            if ((result != null) && !result.IsValid)
                errorResult = (string)result.ErrorContent;

            return errorResult;
        }

        /// <summary>
        /// Estimates the length of one "after set" group and sets
        /// Model.IsCutAtEndOfJobSinceLabelTooSmall when it does not exceed the threshold. It acts
        /// only when the selected mode is cut-after-set or perforation-cut-after-set, matched by
        /// localized name. Every path returns null, so its only effect is that flag.
        /// </summary>
        ValidationResult ValidateDataValue(double AfterSetRowValue)
        {
            if (SelectedPostPrintModeOption?.LocalizedOptionName ==
                Properties.Resources.PrintAdvancedSettingsControl_PostPrintOptionCutAfterSetting ||
                SelectedPostPrintModeOption?.LocalizedOptionName ==
                Properties.Resources.PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAfterSetting)
            {
                Model.IsCutAtEndOfJobSinceLabelTooSmall = false;
                var errorResult = default(ValidationResult);
                // Portrait output measures labels by height, other orientations by width.
                var isPortraitOrientation = Model.PartInfo.OutputOrientation == LabelOutputOrientation.PORTRAIT;
                var totalLabelLengthInInches = 0.0;
                var maxLabelLengthInInches = maxLabelLengthForCutOptionInMM.MMToInches();
                double labelDimension = isPortraitOrientation
                    ? Model.PartInfo.Height
                    : Model.PartInfo.Width;
                // Length of one full sheet in inches. For example, a top margin of 500, label
                // height 10000, 3 rows and a gap of 1000 give (1000 + 30000 + 2000) / 10000 = 3.3.
                var defaultLabelLength = (Model.PartInfo.MarginTop * 2 +
                                        labelDimension * Model.PartInfo.RowsPerSheet +
                                        Model.PartInfo.GapVertical * (Model.PartInfo.RowsPerSheet - 1)) /
                                       partUnitsRatio;
                // The scan-and-print application reads label lengths from the first region's
                // contents; other hosts read them from the print preview list.
                if (AppDomain.CurrentDomain.FriendlyName == ApplicationConstants.SCANANDPRINT)
                {
                    var regionCollection = Model.RegionCollection;

                    if (Model.PartInfo != null)
                    {
                        // Only entries with an override length and label entities are counted, so
                        // each remaining entry has a length to add.
                        var labelContents = regionCollection.FirstOrDefault().LabelContents
                            .Where(item => item != null && item.OverrideLabelLength.HasValue &&
                                           item.LabelEntities != null).ToList();

                        if (Model.PartInfo.IsContinuous)
                        {
                            if (labelContents != null)
                            {
                                try
                                {
                                    // If there are fewer labels than the row count, the average
                                    // length is scaled up. For example, lengths 2000 and 4000 with
                                    // a row count of 3 give an average of 0.3 times 3 = 0.9.
                                    if (labelContents.Count < AfterSetRowValue)
                                    {
                                        totalLabelLengthInInches = labelContents.Select(lc => 
                                            ((double)lc.OverrideLabelLength / partUnitsRatio)).Average() * AfterSetRowValue;

                                    }
                                    else
                                    {
                                        // Otherwise the first N labels are summed. A row count of
                                        // 0 or less skips the loop and leaves the total at 0.
                                        for (int i = 0; i < AfterSetRowValue; i++)
                                        {
                                            totalLabelLengthInInches = totalLabelLengthInInches +
                                                                       (((double)labelContents[i].OverrideLabelLength / partUnitsRatio));
                                        }
                                    }
                                }
                                catch (InvalidOperationException)
                                {
                                    //sequence contains no elements                                    
                                }
                            }
                        }
                        else
                        {
                            // Die-cut parts use whole sheet lengths: 2 rows times 3.3 gives 6.6.
                            totalLabelLengthInInches = AfterSetRowValue * defaultLabelLength;
                        }
                    }
                }
                else
                {
                    if (Model.PartInfo != null)
                    {
                        var printLabelPreviewList = Model.PrintPreviewList;

                        if (Model.PartInfo.IsContinuous)
                        {
                            if (printLabelPreviewList != null)
                            {
                                try
                                {
                                    if (printLabelPreviewList.Count < AfterSetRowValue)
                                    {
                                        // Reading .Value on a missing override length throws
                                        // InvalidOperationException, which the catch below absorbs
                                        // and leaves the total at 0.
                                        totalLabelLengthInInches = 0.0 + (printLabelPreviewList.Select(lc =>
                                                                              (double)lc.CurrentLabelContent
                                                                                  .OverrideLabelLength.Value /
                                                                              partUnitsRatio)).Average()
                                                                          * AfterSetRowValue;
                                    }
                                    else
                                    {
                                        // A missing override length here also throws
                                        // InvalidOperationException, which keeps the sum of the
                                        // labels already added.
                                        for (int i = 0; i < AfterSetRowValue; i++)
                                        {
                                            totalLabelLengthInInches = totalLabelLengthInInches +
                                                                       (((double)printLabelPreviewList[i]
                                                                           .CurrentLabelContent.OverrideLabelLength /
                                                                         partUnitsRatio));
                                        }
                                    }
                                }
                                catch (InvalidOperationException)
                                {
                                    //sequence contains no elements                                    
                                }
                            }
                            else
                            {
                                // Without a preview list, continuous stock uses the part's page
                                // length for each row.
                                totalLabelLengthInInches = AfterSetRowValue * Model.PartInfo.LabelPageLength;
                            }
                        }
                        else
                        {
                            totalLabelLengthInInches = AfterSetRowValue * defaultLabelLength;
                        }
                    }
                }

                // Equal to the threshold still counts as too small; only a strictly longer group
                // avoids the forced end-of-job cut.
                if (totalLabelLengthInInches > maxLabelLengthInInches)
                {
                    Model.IsCutAtEndOfJobSinceLabelTooSmall = false;
                }
                else
                {
                    Model.IsCutAtEndOfJobSinceLabelTooSmall = true;
                }

                // errorResult is never assigned, so this returns null and Validate reports no
                // error text.
                return errorResult;
            }

            // For any other selected mode, and when nothing is selected, the flag is left as it
            // was.
            return null;
        }

        #endregion
    }
}
