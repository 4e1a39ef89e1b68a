/*
 * Provides a WPF control where the user picks a printer and sets print options, and exposes the
 * printer's state as bindable properties with change notification. The constructor first sets
 * defaults through the property setters. It then restores saved options from a per-user settings
 * store, subscribes to monitoring-engine and direct-print events, makes itself the data context
 * and builds its visual tree. Finally it connects the printer-info view models of the landscape
 * and portrait layouts to one records-available delegate and one analytics handler. The error
 * flags raise PropertyChanged for themselves and for the computed PrinterReturnedErrors, so views
 * bound to that aggregate re-evaluate whenever any input changes. The label client and the user
 * profile are looked up lazily.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Controls.PrintControl;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Helpers;
using TORVOVO.ShellAppCommunication;
using TORVOVO.ShellAppCommunication.AddInView;
using PrintEngine.Common;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.Printing.Direct;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.Caltenor;
using CartridgeType = PrintEngine.PrinterServices.Caltenor.CartridgeType;
using MonitoringEngineServiceSession = ME.MonitoringEngineShared.MonitoringEngineServiceSession;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintControl.xaml
    /// </summary>
    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged, IDataErrorInfo, IComponentConnector
    {
        private const string GM_MULITCOLOR = "Globalmark MultiColor";
        private const string GM_COLOR_AND_CUT = "Globalmark Color & Cut";
        private const string YNumberDelimiter = " : ";
        private const string CatalogIdNumberDelimiter = " | ";

        /// <summary>
        /// 0.4 inches times 25.4 mm per inch gives 10.16 mm, so this constant and the one below
        /// describe the same minimum length in two units.
        /// </summary>
        private const double MIN_LABEL_LENGTH_FOR_CUT_OPTION_INCHES = 0.4;

        private const double MIN_LABEL_LENGTH_FOR_CUT_OPTION_MM = 10.16;

        /// <summary>
        /// Each control instance resolves its own logger from the service locator while its fields
        /// are being initialized.
        /// </summary>
        private readonly log4net.ILog _logger = ServiceLocatorExtension.GetLogger<PrintControl>(BWServiceLocator.Current);

        private IPrintProcessor _printProcessor;

        private IUserInteractionService _uiService;

        private readonly MessageService _messageService;
        private readonly IProductEnvironmentService _productEnvironmentService;
        private IAnalyticsService _analyticsService;

        private IBidirectionalInformation _nativeBiDi;
        private PrinterServicesWrapper _printerServices;
        private CommonUserSettingsManager _commonSettings;

        private SplashScreenHelper PrintersListLoadingOverlay;

        private DirectPrintingNotificationHelper directPrintNotificationHelper;
        private MonitoringEngineServiceSession _monitoringEngineServiceSession;
        private bool _addedHandlers;
        private bool _isParsingPrinter;
        private bool _isCutAtEndOfJobSinceLabelTooSmall;
        private int _numberOfReprints;
        private bool _enforceAlternateColorMismatches;
        private string mirrorLabelWarningTextFormat;
        private bool _hasPrinterSelectionError;
        private bool _hasBatteryLowError;
        private bool _hasCutterJamError;
        private bool _hasLockLeverOpenError;
        private bool _hasLeadingEdgeError;
        private bool _hasSubstrateStallError;
        private bool _isM511PrintJobComplete;
        private int _ribbonRemainingPercent;
        private int _ribbonRemainingMils;
        private string _ribbonPartNumber;
        private bool? _isJ7300DriverMirroredPrint;
        private bool? _isJ7300DriverRotated180;
        private EndOfJobCutOption? _j7300DriverCutOption;
        private bool _isExtendedPrintOptionsPrinter;
        private Version _unsupportedJ7300DriverVersion;
        private SplashScreenHelper _printSpinner;
        /// <summary>
        /// This hash is the key used to look up _designFileLastPrintModeOptXref when the selected
        /// print mode changes.
        /// </summary>
        private long _currentDesignFileHash;
        /// <summary>
        /// Maps a design-file hash to the original name of the print mode last chosen for it. The
        /// SelectedPrintModeOption setter overwrites an existing entry but never adds one.
        /// </summary>
        private Dictionary<long, string> _designFileLastPrintModeOptXref;
        private PrinterInfoStatusAnalyticsData _lastSentPrinterStatusAnalyticsData;
        /// <summary>
        /// Backing store for the lazily created ToggleJ7300Popup command.
        /// </summary>
        private RelayCommand _toggleJ7300Popup;
        private bool _canStorePrintJob;
        private bool _showLowerPrintHeadDisabledCheckbox;
        private bool _lowerPrintHeadCheckboxEnabled;
        private ObservableCollection<PrintModeOptionViewModel> _printModeOptions;
        private PrintModeOptionViewModel _selectedPrintModeOption;
        private IEnterpriseLabelsClient _labelClient;
        private IUser _user;
        private CloudFileMetadata _cloudMetaData;
        private bool _storePrintJobOnPrinter;
        private bool _showWindowLabelWarningMessage;
        private bool _driverPrintMirrorFlag;
        private string _totalPrintedLabelCountString;
        private bool _invalidMedia;
        private bool _mediaInstalled;
        private bool _ribbonInstalled;
        private bool _ribbonPanelError;
        private bool _outOfMedia;
        private bool _outOfRibbon;
        private bool _installedLabelPartMismatch;
        private bool _printerNotAvailable;
        private bool _cartridgeBidiNotAvailable;
        private bool _colorModeMismatch;
        private Visibility _inkCartridgeErrorVisibility;
        private bool _installedRibbonMismatch;
        private Visibility _tilingErrorVisiblity;
        private Visibility _autoDiscoveredPrinterInfoVisibility;
        private bool _isPrintQualityModeControlVisible;
        private bool _cutObjectsError;
        private bool _flashManualPartInstalled;
        private bool _isUpdatingPrintControl;
        private string _printRangeString;
        private ExtendedPrintOptions _extendedPrintOptions;
        private PrinterComboBoxModel _selectedPrinter;
        private bool _showJ7300DriverWarningIcon;
        private bool _j7300DriverWarningPopupOpen;
        private PrinterListSource _printersSource;
        private PrintOptions _printOptions;
        private PrintControlOrientation _controlOrientation;
        private ReversablePrintRange _printRange;
        private List<ReversablePrintRange> _customPrintRanges;
        private SideToPrintCombination _selectedSideToPrintCombination;
        private LabelPartInfo _installedPart;
        private RibbonInfo _installedRibbon;
        private ECutCapability installedCutCapability;
        private bool _printSelectionEnabled;
        private CounterInTemplateXML _counterInTemplateXML;
        private bool _forceLabelsToPrintControlCollapsed;
        private Visibility _labelsToPrintControlVisibility;
        private bool? _forceSupplySaverControlCollapsed;
        private Visibility _supplySaverControlVisibility;
        private Visibility _inkCartridgeControlVisibility;
        private Visibility _inkjetQualityControlVisibility;
        private bool _forceBiDiPartInfoCollapsed;
        private bool _forcePrintCopiesControlCollapsed;
        private bool _forceCheckForErrorsControlCollapsed;
        private bool _printerControlEnabled;
        private bool _dontRemovePrintersThatHaveWindowsDriver;
        private Visibility _sendToBatchPrintButtonVisibility;
        private string _printSelectionComboBoxText;
        private LabelPartInfo _labelPartTape;
        private TapeColor _labelPartTapeColor;
        private string _labelPartTapeColorLocalizedName;
        private TapeColor _installedPartTapeColor;
        private string _installedLabelPartTapeColorLocalizedName;
        private bool _isDisplaySide2Preview;
        private bool _isTearOff;
        private CartridgeType _installedCartridgeType;
        private CartridgeType _displayedCartridgeType;
        private CounterPrintingHelper _counterHelper;
        private CounterHistoryManager _counterHistoryManager;
        private bool _isShowSplashScreenHelper;
        private bool _isPrinterSettingsDialogFirstInstance;
        // The window of a direct print's second stage. Nothing in this code base opens one, so it stays
        // unset and counts as hidden: the driver is then called once, before the printer checks.
        private Window _secondStageWindow;

        /// <summary>
        /// These field initializers run before the constructor body. The chained constructor can
        /// therefore still override _enforceAllCartridgeMismatches after this() has finished.
        /// </summary>
        private bool _resetPrintAdjustmentsOnSelectedPrinterChanged = true;
        private bool _updatePrinterMappingsOnSelectedPrinterChanged = true;
        private bool _loadCutOptions = true;
        private int _numberOfLabels = 1;
        private bool _enforceAllCartridgeMismatches = true;
        /// <summary>
        /// The resource string is read once, at construction, so it uses whatever UI culture is
        /// current at that moment.
        /// </summary>
        private string _cutAtEndOfLabelErrorMessage = Properties.Resources.PrintCopiesControl_CutAtEndOfLabelErrorMessage;
        private bool _isReversePrintingOptionEnabled = true;
        private bool _isCollateOptionEnabled = true;
        private string _filePath = string.Empty;
        private int _counterNumberOfLabels = 1;

        /// <summary>
        /// The order of steps matters here. Setters run before any binding exists, services are
        /// resolved before saved settings are read, DataContext is set before InitializeComponent,
        /// and handlers on named child elements are attached only after InitializeComponent has
        /// created those elements.
        /// </summary>
        public PrintControl()
        {
            SendToBatchPrintButtonVisibility = Visibility.Collapsed;
            TilingErrorVisibility = Visibility.Collapsed;
            ForceLabelsToPrintControlCollapsed = false;
            ForcePrintCopiesControlCollapsed = false;
            ForceBiDiPartInfoCollapsed = false;
            ForceCheckForErrorsControlCollapsed = false;
            PrinterControlEnabled = true;
            DontRemovePrintersThatHaveWindowsDriver = false;


            // These routed events are raised by child controls and bubble up to this element. The
            // handlers can be registered before the visual tree exists because they are attached
            // to this control itself.
            AddHandler(LabelPartControl.RefreshInstalledPartEvent, new RoutedEventHandler(OnRefreshInstalledPart));
            AddHandler(LabelsToPrintControl.PrintRangeChangedEvent, new RoutedEventHandler(OnPrintRangeChanged));

            // Each command calls an existing event handler, passing this control as sender and a
            // new empty RoutedEventArgs because no real routed event is involved.
            RefreshCartridge = new RelayCommand((obj) => { OnRefreshInstalledPart(this, new RoutedEventArgs()); });
            AdvancedSettingsLinkCommand = new RelayCommand((obj) => { advancedSettingsButton_Click(this, new RoutedEventArgs()); });
            EditPrinterPropertiesCommand = new RelayCommand((obj) => { EditPrintProperties(); });
            IsLowerPrintHeadDisabledCheckboxClick = new RelayCommand((obj) => { DisableLowerPrintHeadCheckBox_Checked(this, new RoutedEventArgs()); });

            // _selectedPrinter is still null at this point, so both capability checks receive a
            // null driver name.
            IsJ7300Printer = PrintEngine.Printing.Common.IsSyranexJ7300Printer(_selectedPrinter?.DriverName);
            IsEnhancedInkjetPrinter = PrintEngine.Printing.Common.IsEnhancedColorFeatureInkjetPrinter(_selectedPrinter?.DriverName);

            // Fixed driver version kept for later comparison with the installed J7300 driver.
            _unsupportedJ7300DriverVersion = new Version(5, 3, 2, 103);

            ControlOrientation = PrintControlOrientation.Auto;
            InstalledPart = new LabelPartInfo();
            PrintOptions = new PrintOptions();
            PrintRange = new ReversablePrintRange();
            TotalPrintedLabelCountString = Properties.Resources.PrintControl_TotalLabels;
            PrintRangeString = Properties.Resources.PrintControll_Range;
            PrintModeOptions = new ObservableCollection<PrintModeOptionViewModel>();
            _designFileLastPrintModeOptXref = new Dictionary<long, string>();
            // The factory also receives the still-null _selectedPrinter. The flag below is false
            // only when the factory returns an ExtendedPrintOptionsNotSupported instance, and true
            // for any other result.
            ExtendedPrintOptions = ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter(_selectedPrinter);
            _isExtendedPrintOptionsPrinter = (ExtendedPrintOptions is ExtendedPrintOptionsNotSupported) ? false : true;
            _lastSentPrinterStatusAnalyticsData = new PrinterInfoStatusAnalyticsData();
            _driverPrintMirrorFlag = false;
            _showWindowLabelWarningMessage = false;
            CustomPrintRanges = new List<ReversablePrintRange>();

            IsLayoutAcrossTerminalStripZones = false;

            _counterHelper = new CounterPrintingHelper();
            _counterHistoryManager = new CounterHistoryManager();

            _messageService = BWServiceLocator.Current.GetMessageService();

            // If no IHost is registered, both _productEnvironmentService and _commonSettings stay
            // null and the saved-option restore below is skipped.
            IHost hostService = BWServiceLocator.Current.GetInstance<IHost>();

            if (hostService != null)
            {
                _productEnvironmentService = hostService.GetProductEnvironmentService();
                // Settings are stored under the "PrintControl" name inside the add-ins common data
                // path supplied by the product environment.
                _commonSettings = new CommonUserSettingsManager("PrintControl", _productEnvironmentService.AddinsCommonDataPath);
            }

            if (_commonSettings != null)
            {
                PrintOptions.MirrorPrint = _commonSettings.IsMirrored;
                // Rotate180 is restored as true only when the saved setting says rotated and the
                // driver also passes the Is180Rotatable check. If either condition fails, it is
                // false.
                PrintOptions.Rotate180 = Is180Rotatable(SelectedPrinter?.DriverName) && _commonSettings.IsRotated180;
                PrintOptions.EndOfJobCutOption = _commonSettings.EndOfJobCutOption;
                PrintOptions.ColorQuality = _commonSettings.ColorQuality;
                // The saved print mode name is handed to PrintOptions here. The
                // SelectedPrintModeOption setter writes back to the same setting on every change.
                PrintOptions.SetQualityMode = _commonSettings.PrintModeOption;
            }

            directPrintNotificationHelper = new DirectPrintingNotificationHelper();

            UseDefaultPrintingDialogs = true;

            // These are static events, so they hold a reference to this instance for as long as
            // the handlers stay attached.
            MonitoringEngineServiceEvents.MonitoringEngineServiceConnectionStatusChangedEvent += OnMonitoringEngineServiceConnectionStatusChanged;
            MonitoringEngineServiceEvents.MonitoringEngineServiceDeviceRecordsAvailableEvent += OnMonitoringEngineServiceDeviceRecordsAvailable;

            // Setting DataContext before InitializeComponent means XAML bindings resolve against
            // this control's own properties from the moment they are created.
            DataContext = this;

            // InitializeComponent creates the named elements such as printControlLandscape,
            // printControlPortrait and ComboBoxSelectPrintOption. Every line below uses them, so
            // it must stay after this call.
            InitializeComponent();

            // Handlers for selection-state changes and popup closing from the printer selector
            // bubble up to this control.
            AddHandler(SelectPrinterControl.SelectedPrinterStateChangedEvent, new RoutedEventHandler(OnSelectedPrinterStateChanged));
            AddHandler(SelectPrinterControl.PopupClosedEvent, new RoutedEventHandler(OnPrinterSelectionPopupClosed));

            // notice here that we can have two different printerInfo buttons/popups, one for landscape and one for portrait
            OnPiclRecordsAvailable += printControlLandscape.printerSelectionControl.PrinterInfoButton.ViewModel.MapPiclPropertiesToModel;
            OnPiclRecordsAvailable += printControlPortrait.printerSelectionControl.PrinterInfoButton.ViewModel.MapPiclPropertiesToModel;
            // The multicast delegate invokes its handlers in the order they were added: the
            // landscape view model, then the portrait view model, then this control's
            // advanced-settings mapping. Each batch of records therefore reaches all three.
            OnPiclRecordsAvailable += MapPiclPropertiesToAdvancedSettings;

            // Both layouts report status errors and warnings to the same analytics handler, so one
            // handler serves whichever layout is showing.
            printControlLandscape.printerSelectionControl.PrinterInfoButton.ViewModel.OnPrinterStatusErrorOrWarningFound += HandlePrinterInfoStatusAnalytics;
            printControlPortrait.printerSelectionControl.PrinterInfoButton.ViewModel.OnPrinterStatusErrorOrWarningFound += HandlePrinterInfoStatusAnalytics;
            // Static event. Like the monitoring-engine events, it keeps this instance referenced
            // while subscribed.
            Type1DirectPrintProcessor.RibbonNotInstalled += Type1DirectPrintProcessor_RibbonNotInstalled;
            // Starts with the first entry of the print option combo box selected.
            ComboBoxSelectPrintOption.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs the full parameterless constructor first and then overrides the two enforcement
        /// flags. Without this overload, all mismatches are enforced by default and alternate-color
        /// mismatches are not.
        /// </summary>
        public PrintControl(bool enforceAllCartridgeMismatches, bool enforceAlternateCartridgeMismatches) : this()
        {
            _enforceAllCartridgeMismatches = enforceAllCartridgeMismatches;
            _enforceAlternateColorMismatches = enforceAlternateCartridgeMismatches;
        }

        /// <summary>
        /// Defaults to true, so ink cartridge support is on unless the host turns it off.
        /// </summary>
        public bool InkCartridgeSupportedApp { get; set; } = true;

        /// <summary>
        /// Delegate invoked when the monitoring-engine connection status changes.
        /// </summary>
        internal PiclConnectionStatusChanged OnPiclConnectionStatusChanged { get; set; }

        /// <summary>
        /// Multicast delegate that the constructor fills with three record-mapping handlers.
        /// </summary>
        internal PiclRecordsAvailable OnPiclRecordsAvailable { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Printing;

        /// <summary>
        /// The accessors store handlers in WPF's routed event system through AddHandler and
        /// RemoveHandler instead of in a delegate field, so listeners run when
        /// ShowPrintingPopupEvent is raised on or bubbles through this element.
        /// </summary>
        public event EventHandler<ShowPrintingPopupEventArgs> ShowPrintingPopup
        {
            add
            {
                AddHandler(ShowPrintingPopupEvent, value);
            }
            remove
            {
                RemoveHandler(ShowPrintingPopupEvent, value);
            }
        }

        /// <summary>
        /// Unlike most setters in this control, this one raises PropertyChanged even when the value
        /// does not change.
        /// </summary>
        public bool CanStorePrintJob
        {
            get { return _canStorePrintJob; }
            set
            {
                if (_canStorePrintJob != value)
                {
                    _canStorePrintJob = value;
                }

                NotifyPropertyChanged(nameof(CanStorePrintJob));
            }
        }

        public bool ShowLowerPrintHeadDisabledCheckbox
        {
            get { return _showLowerPrintHeadDisabledCheckbox; }
            set
            {
                if (value == _showLowerPrintHeadDisabledCheckbox) return;

                _showLowerPrintHeadDisabledCheckbox = value;
                NotifyPropertyChanged(nameof(ShowLowerPrintHeadDisabledCheckbox));
            }
        }

        public bool LowerPrintHeadCheckboxEnabled
        {
            get { return _lowerPrintHeadCheckboxEnabled; }
            set
            {
                if (value == _lowerPrintHeadCheckboxEnabled) return;

                _lowerPrintHeadCheckboxEnabled = value;
                NotifyPropertyChanged(nameof(LowerPrintHeadCheckboxEnabled));
            }
        }

        public ICommand RefreshCartridge { get; private set; }

        public ICommand AdvancedSettingsLinkCommand { get; private set; }

        public ICommand EditPrinterPropertiesCommand { get; private set; }

        public ICommand IsLowerPrintHeadDisabledCheckboxClick { get; set; }

        public RelayCommand ToggleJ7300Popup
        {
            // The command is created on first access and cached. Each execution flips
            // J7300DriverWarningPopupOpen and ignores its parameter.
            get { return _toggleJ7300Popup ?? (_toggleJ7300Popup = new RelayCommand(_ => { J7300DriverWarningPopupOpen = !J7300DriverWarningPopupOpen; })); }
        }

        public ObservableCollection<PrintModeOptionViewModel> PrintModeOptions
        {
            get { return _printModeOptions; }
            set
            {
                if (value != _printModeOptions)
                {
                    _printModeOptions = value;
                    NotifyPropertyChanged("PrintModeOptions");
                }
            }
        }

        /// <summary>
        /// Every real change saves the option's original mode name, or null when the selection is
        /// cleared, to the common settings and writes the settings to storage. The setter
        /// dereferences _commonSettings without a check.
        /// </summary>
        public PrintModeOptionViewModel SelectedPrintModeOption
        {
            get { return _selectedPrintModeOption; }
            set
            {
                if (value != _selectedPrintModeOption)
                {
                    _selectedPrintModeOption = value;
                    _commonSettings.PrintModeOption = value?.OriginalPrintModeName;
                    _commonSettings.SaveToStorage();

                    // The per-design memory is updated only for a known design. For example, if
                    // hash 42 already has an entry, that entry is overwritten; if it has none, the
                    // dictionary is left as it is.
                    if (_designFileLastPrintModeOptXref.ContainsKey(_currentDesignFileHash))
                    {
                        _designFileLastPrintModeOptXref[_currentDesignFileHash] = value?.OriginalPrintModeName;
                    }

                    NotifyPropertyChanged(nameof(SelectedPrintModeOption));
                }
            }
        }

        /// <summary>
        /// The client is resolved on first use. If the locator returns null, the lookup is repeated
        /// on the next access.
        /// </summary>
        private IEnterpriseLabelsClient LabelClient
        {
            get
            {
                if (_labelClient == null)
                {
                    _labelClient = BWServiceLocator.Current.GetEnterpriseLabelsClient();
                }

                return _labelClient;
            }
        }

        /// <summary>
        /// Same lazy pattern as LabelClient: the user profile is fetched once and reused, or
        /// fetched again on the next access while it is null.
        /// </summary>
        private IUser User
        {
            get
            {
                if (_user == null)
                {
                    _user = BWServiceLocator.Current.GetUserProfile();
                }

                return _user;
            }
        }

        /// <summary>
        /// Plain storage with no change notification, so bindings do not see updates to this value.
        /// </summary>
        public CloudFileMetadata CloudMetaData
        {
            get { return _cloudMetaData; }
            set { _cloudMetaData = value; }
        }

        public string OverriddenSupportedPrintersFileName { get; set; }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool StorePrintJobOnPrinter
        {
            get { return _storePrintJobOnPrinter; }
            set
            {
                if (_storePrintJobOnPrinter != value)
                {
                    _storePrintJobOnPrinter = value;
                }

                NotifyPropertyChanged("StorePrintJobOnPrinter");
            }
        }

        /// <summary>
        /// Defaults to true and raises notification on every assignment.
        /// </summary>
        public bool LoadCutOptions
        {
            get { return _loadCutOptions; }
            set
            {
                _loadCutOptions = value;
                NotifyPropertyChanged("LoadCutOptions");
            }
        }

        /// <summary>
        /// Also notifies unconditionally, so assigning the same value still refreshes bindings.
        /// </summary>
        public bool IsCutAtEndOfJobSinceLabelTooSmall
        {
            get { return _isCutAtEndOfJobSinceLabelTooSmall; }
            set
            {
                _isCutAtEndOfJobSinceLabelTooSmall = value;
                NotifyPropertyChanged(nameof(IsCutAtEndOfJobSinceLabelTooSmall));
            }
        }

        public string CutAtEndOfLabelErrorMessage
        {
            get { return _cutAtEndOfLabelErrorMessage; }
            set
            {
                _cutAtEndOfLabelErrorMessage = value;
                NotifyPropertyChanged(nameof(CutAtEndOfLabelErrorMessage));
            }
        }

        /// <summary>
        /// The bidirectional printer information is stored as given, and every assignment is
        /// announced.
        /// </summary>
        public IBidirectionalInformation BiDiInfo
        {
            get
            {
                return _nativeBiDi;
            }
            set
            {
                _nativeBiDi = value;
                NotifyPropertyChanged("BiDiInfo");
            }
        }

        /// <summary>
        /// A private auto-property used as the backing store. The public setter below raises
        /// notification only on a real change.
        /// </summary>
        private bool _isJ7300Printer { get; set; }

        public bool IsJ7300Printer
        {
            get { return _isJ7300Printer; }
            set
            {
                if (_isJ7300Printer == value) return;

                _isJ7300Printer = value;
                NotifyPropertyChanged(nameof(IsJ7300Printer));
            }
        }

        private bool _isEnhancedInkjetPrinter { get; set; }

        public bool IsEnhancedInkjetPrinter
        {
            get { return _isEnhancedInkjetPrinter; }
            set
            {
                if (_isEnhancedInkjetPrinter == value) return;

                _isEnhancedInkjetPrinter = value;
                NotifyPropertyChanged(nameof(IsEnhancedInkjetPrinter));
            }
        }

        private bool _isGS1BarcodeErrorVisible { get; set; }

        public bool IsGS1BarcodeErrorVisible
        {
            get { return _isGS1BarcodeErrorVisible; }
            set
            {
                if (_isGS1BarcodeErrorVisible == value) return;

                _isGS1BarcodeErrorVisible = value;
                NotifyPropertyChanged(nameof(IsGS1BarcodeErrorVisible));
            }
        }

        public bool IsFixUnsupportedObject { get; private set; }

        /// <summary>
        /// Backed by a dependency property, so bindings and styles can set it directly. The
        /// getter's cast expects the property to hold a bool.
        /// </summary>
        public bool CheckForErrorsBeforePrintingChecked
        {
            get { return (bool)GetValue(CheckForErrorsBeforePrintingCheckedProperty); }
            set { SetValue(CheckForErrorsBeforePrintingCheckedProperty, value); }
        }

        public bool ShowWindowLabelWarningMessage
        {
            get
            {
                return _showWindowLabelWarningMessage;
            }
            set
            {
                _showWindowLabelWarningMessage = value;
                NotifyPropertyChanged(nameof(ShowWindowLabelWarningMessage));
            }
        }

        public bool DriverPrintMirrorFlag
        {
            get { return _driverPrintMirrorFlag; }
            set
            {
                _driverPrintMirrorFlag = value;
                NotifyPropertyChanged(nameof(DriverPrintMirrorFlag));
            }
        }

        public string TotalPrintedLabelCountString
        {
            get { return _totalPrintedLabelCountString; }
            set
            {
                _totalPrintedLabelCountString = value;
                NotifyPropertyChanged("TotalPrintedLabelCountString");
            }
        }

        /// <summary>
        /// PrinterReturnedErrors is computed from this flag, so it is announced along with it. The
        /// other media and ribbon flags below follow the same pattern.
        /// </summary>
        public bool InvalidMedia
        {
            get { return _invalidMedia; }
            set
            {
                _invalidMedia = value;
                NotifyPropertyChanged("PrinterReturnedErrors");
                NotifyPropertyChanged("InvalidMedia");
            }
        }

        public bool MediaInstalled
        {
            get { return _mediaInstalled; }
            set
            {
                _mediaInstalled = value;
                NotifyPropertyChanged("PrinterReturnedErrors");
                NotifyPropertyChanged("MediaInstalled");
            }
        }

        public bool RibbonInstalled
        {
            get { return _ribbonInstalled; }
            set
            {
                _ribbonInstalled = value;
                NotifyPropertyChanged("PrinterReturnedErrors");
                NotifyPropertyChanged("RibbonInstalled");
            }
        }

        public bool RibbonPanelError
        {
            get { return _ribbonPanelError; }
            set
            {
                _ribbonPanelError = value;
                NotifyPropertyChanged("PrinterReturnedErrors");
                NotifyPropertyChanged("RibbonPanelError");
            }
        }

        public bool OutOfMedia
        {
            get { return _outOfMedia; }
            set
            {
                _outOfMedia = value;
                NotifyPropertyChanged("PrinterReturnedErrors");
                NotifyPropertyChanged("OutOfMedia");
            }
        }

        /// <summary>
        /// Besides its own name and PrinterReturnedErrors, this setter also announces
        /// InstalledRibbonMismatch.
        /// </summary>
        public bool OutOfRibbon
        {
            get { return _outOfRibbon; }
            set
            {
                _outOfRibbon = value;
                NotifyPropertyChanged("InstalledRibbonMismatch");
                NotifyPropertyChanged("PrinterReturnedErrors");
                NotifyPropertyChanged("OutOfRibbon");
            }
        }

        /// <summary>
        /// True when any failure flag is set, or when media or ribbon is not installed.
        /// _mediaInstalled and _ribbonInstalled start false, so a new control reports errors until
        /// both are set true, even if every other flag is clear.
        /// </summary>
        public bool PrinterReturnedErrors =>
            PrinterNotAvailable ||
            InstalledLabelPartMismatch ||
            InstalledRibbonMismatch ||
            CutObjectsError ||
            FlashManualPartInstalled ||
            InvalidMedia || !MediaInstalled || !RibbonInstalled || OutOfMedia || OutOfRibbon || RibbonPanelError;

        /// <summary>
        /// Also announces InstalledRibbonMismatch and the aggregate, so all three bindings refresh
        /// after each assignment.
        /// </summary>
        public bool InstalledLabelPartMismatch
        {
            get { return _installedLabelPartMismatch; }
            set
            {
                _installedLabelPartMismatch = value;
                NotifyPropertyChanged("InstalledLabelPartMismatch");
                NotifyPropertyChanged("InstalledRibbonMismatch");
                NotifyPropertyChanged("PrinterReturnedErrors");
            }
        }

        /// <summary>
        /// A change here also announces InstalledLabelPartMismatch and the aggregate.
        /// </summary>
        public bool PrinterNotAvailable
        {
            get { return _printerNotAvailable; }
            set
            {
                _printerNotAvailable = value;
                NotifyPropertyChanged("PrinterNotAvailable");
                NotifyPropertyChanged("InstalledLabelPartMismatch");
                NotifyPropertyChanged("PrinterReturnedErrors");
            }
        }

        /// <summary>
        /// Notifies only on a real change. This flag is not part of PrinterReturnedErrors.
        /// </summary>
        public bool CartridgeBidiNotAvailable
        {
            get { return _cartridgeBidiNotAvailable; }
            set
            {
                if (_cartridgeBidiNotAvailable == value) return;

                _cartridgeBidiNotAvailable = value;
                NotifyPropertyChanged("CartridgeBidiNotAvailable");
            }
        }

        /// <summary>
        /// Notifies only on a real change. It is also outside the PrinterReturnedErrors aggregate.
        /// </summary>
        public bool ColorModeMismatch
        {
            get { return _colorModeMismatch; }
            set
            {
                if (_colorModeMismatch == value) return;

                _colorModeMismatch = value;
                NotifyPropertyChanged("ColorModeMismatch");
            }
        }

        public Visibility InkCartridgeErrorVisibility
        {
            get { return _inkCartridgeErrorVisibility; }
            set
            {
                if (_inkCartridgeErrorVisibility == value) return;

                _inkCartridgeErrorVisibility = value;
                NotifyPropertyChanged("InkCartridgeErrorVisibility");
            }
        }

        /// <summary>
        /// Unlike the other error flags, this one notifies itself and the aggregate only when the
        /// value actually changes.
        /// </summary>
        public bool InstalledRibbonMismatch
        {
            get { return _installedRibbonMismatch; }
            set
            {
                if (_installedRibbonMismatch != value)
                {
                    _installedRibbonMismatch = value;
                    NotifyPropertyChanged("InstalledRibbonMismatch");
                    NotifyPropertyChanged("PrinterReturnedErrors");
                }
            }
        }

        public Visibility TilingErrorVisibility
        {
            get { return _tilingErrorVisiblity; }
            set
            {
                if (_tilingErrorVisiblity != value)
                {
                    _tilingErrorVisiblity = value;
                    NotifyPropertyChanged("TilingErrorVisibility");
                }
            }
        }

        public Visibility AutoDiscoveredPrinterInfoVisibility
        {
            get { return _autoDiscoveredPrinterInfoVisibility; }
            set
            {
                if (_autoDiscoveredPrinterInfoVisibility != value)
                {
                    _autoDiscoveredPrinterInfoVisibility = value;
                    NotifyPropertyChanged("AutoDiscoveredPrinterInfoVisibility");
                }
            }
        }

        /// <summary>
        /// Visible when any of the six printer-level flags is set, otherwise collapsed. It has no
        /// setter, so bindings update only when PropertyChanged is raised with this property's
        /// name.
        /// </summary>
        public Visibility PrinterLevelErrorVisibility
        {
            get
            {
                if (_hasBatteryLowError || _hasPrinterSelectionError || _hasCutterJamError || _hasLockLeverOpenError || _hasLeadingEdgeError || _hasSubstrateStallError)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public bool IsPrintQualityModeControlVisible
        {
            get { return _isPrintQualityModeControlVisible; }
            set
            {
                if (value == _isPrintQualityModeControlVisible) return;

                _isPrintQualityModeControlVisible = value;
                NotifyPropertyChanged(nameof(IsPrintQualityModeControlVisible));
            }
        }

        /// <summary>
        /// Recomputed by SetPrinterLevelErrorMessaging on every read. Nothing is cached.
        /// </summary>
        public string PrinterLevelErrorMessage
        {
            get
            {
                return SetPrinterLevelErrorMessaging();
            }
        }

        public bool CutObjectsError
        {
            get { return _cutObjectsError; }
            set
            {
                _cutObjectsError = value;
                NotifyPropertyChanged("CutObjectsError");
                NotifyPropertyChanged("PrinterReturnedErrors");
            }
        }

        public bool FlashManualPartInstalled
        {
            get { return _flashManualPartInstalled; }
            set
            {
                _flashManualPartInstalled = value;
                NotifyPropertyChanged("FlashManualPartInstalled");
                NotifyPropertyChanged("PrinterReturnedErrors");
            }
        }

        /// <summary>
        /// Only this class can set it, and the setter raises no notification, so a binding reads it
        /// just once.
        /// </summary>
        public bool IsUpdatingPrintControl
        {
            get { return _isUpdatingPrintControl; }
            private set
            {
                if (_isUpdatingPrintControl == value) return;

                _isUpdatingPrintControl = value;
            }
        }

        public string PrintRangeString
        {
            get { return _printRangeString; }
            set
            {
                _printRangeString = value;
                NotifyPropertyChanged(nameof(PrintRangeString));
            }
        }

        /// <summary>
        /// Assigned in the constructor from the factory. The setter raises no notification, so
        /// bindings do not see later replacements.
        /// </summary>
        public ExtendedPrintOptions ExtendedPrintOptions
        {
            get { return _extendedPrintOptions; }
            set
            {
                _extendedPrintOptions = value;
            }
        }
    }
}
