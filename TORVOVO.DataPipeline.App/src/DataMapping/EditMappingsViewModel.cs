/*
 * Holds the state behind a dialog that maps the columns of a sample data source onto the fields of
 * a label template, and writes many of its choices straight into a DataImportScheme. Many setters
 * cascade. Changing the header-row flag, switching to the master template, or picking a template
 * override reloads fields from the template, regenerates the working field map in _TempFieldMap
 * and redraws the template preview in TemplatePreviewEditor. CanBeMapped is recomputed whenever
 * either of the two loaded flags changes. Several members read Scheme,
 * SpreadsheetDataSourceViewModel, LabelFile or TemplatePreviewEditor without a null check, so
 * those must be assigned before the matching properties are used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SolriVia;
using SolriVia.DataMapping;
using TORVOVO.Common.Barcode;
using TORVOVO.Common.Components;
using LabelDesignFile = TORVOVO.Common.Components.LabelDesignFile;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme;
using TORVOVO.Common.Components.Enums;
using TORVOVO.Common.Interfaces.LabelTemplate;
using TORVOVO.CommonData;
using TORVOVO.CommonData.DataMapping;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.DataPipeline.App.Properties;
using Resources = TORVOVO.DataPipeline.App.Properties.Resources;
using TORVOVO.DataPipeline.App.Validations;
using TORVOVO.Presentation;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Logic;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    public partial class EditMappingsViewModel : ViewModel, IDragSourceController
    {
        private const string DefaultColorTheme = "/TORVOVO.Presentation;component/ResourceDictionaries/Brushes/DefaultColorTheme.xaml";
        private const string TemplateShapeXml = "Shapes/ManuallyEnterDataTemplateShapes/Editor.xml";

        /// <summary>
        /// Key under which the DataPreviewVisualState getter caches its DataColumnVisualState in
        /// SharedState. Any holder of the same dictionary sees the same instance.
        /// </summary>
        private const string DataPreviewVisualStateSharedStateKey = "DataPreviewVisualState";
        private const string TemplateBackgroundColor = "L360BkgdSecondaryColor";
        private const string TEMPLATE_PROMPT_KEY = "TEMPLATE_PROMPT";
        private const string TemplateOverrideDataColumn = "TemplateOverrideDataColumn";
        private const string LabelCountCopiesCombo = "CopiesCombo";
        private const string PrinterControlCombo = "PrinterCombo";
        /// <summary>
        /// Fallback returned by CalculatedDelimiter when the option is not Tab, Comma or Semicolon
        /// and no user-defined delimiter text is set.
        /// </summary>
        private const char DefaultDelimiter = ',';
        private const int ZOOM_STEP = 5;
        protected const int MinimumZoomFactor = 30;

        private static string HeaderKeyPrinterName;
        private static List<string> _designOnlyPrinters;

        private static readonly string[] ExcelExtensions = new string[2] { ".xls", ".xlsx" };

        private static readonly string[] JsonExtensions = new string[1] { ".json" };

        private static readonly string[] ValidTemplateFileExtensions = new string[1] { ".udf" };

        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection on the
        /// current method.
        /// </summary>
        internal static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly BarcodeType[] TwoDSquareBarcodeTypes;

        /// <summary>
        /// Each command is held in a Lazy, so its DelegateCommand is created the first time Value
        /// is read rather than when this view model is built.
        /// </summary>
        private readonly Lazy<DelegateCommand> _browseCommand;

        private readonly Lazy<DelegateCommand> _browseTemplateCommand;

        private readonly Lazy<DelegateCommand> _addTemplateFileToOverrideListCommand;

        private readonly Lazy<DelegateCommand> _deleteDataCommand;

        private readonly Lazy<DelegateCommand> _deleteTemplateCommand;

        private readonly Lazy<DelegateCommand> _mapAllFieldsCommand;

        private readonly Lazy<DelegateCommand> _clearAllMappedFieldsCommand;

        private readonly Lazy<DelegateCommand> _refreshFileCommand;

        private readonly Lazy<DelegateCommand<IModalDialogContent>> _readSampleFileCommand;

        private readonly Lazy<DelegateCommand<IModalDialogContent>> _readTemplateFileCommand;

        private readonly Lazy<DelegateCommand<IModalDialogContent>> _cancelCommand;

        private readonly Lazy<DelegateCommand<IModalDialogContent>> _saveCommand;

        private readonly ObservableCollection<DataColumnViewModel> _dataColumns;

        private readonly ObservableCollection<MappedPairViewModel> _mappings;

        private readonly ObservableCollection<MappedPairViewModel> _controlVariableMappings;

        private ObservableCollection<TemplateOverrideViewModel> _templateOverrideViewModels;

        private List<KeyValuePair<EPlanSampleCategory, string>> _ePlanSampleCategories;

        private DataDelimiterViewModel _selectedDelimitType;

        private DataDelimiterCustomViewModel _customDelimeter;

        private SpreadsheetDataSourceViewModel _spreadsheetDataSourceViewModel;

        private bool _isFirstRowHeader;

        private ChannelConfigExDto _config;

        private EPlanSampleCategory _ePlanSampleCategorySelected;

        private DelimiterOption _selectedDelimiter;

        private EncapsulatorOption _selectedEncapsulator;

        private string _userDefinedEncapsulation;

        private string _userDefinedDelimiter;

        /// <summary>
        /// Readonly, so it can only be set during construction. UseMultipleTemplates and
        /// ShowMultipleTemplatesRadioButtons read it to decide between list-only override and
        /// list-or-master override.
        /// </summary>
        private readonly TemplateOverrideMode _templateOverrideMode;

        private readonly DefaultTemplateSelectionMode _defaultTemplateSelectionMode;

        private MappedPairViewModel _printerControlMapping;

        private MappedPairViewModel _labelCountMapping;

        private MappedPairViewModel _templateControlMapping;

        private DataColumnViewModel _printerSelectedColumn;

        private DataColumnViewModel _labelCopiesSelectedColumn;

        private DataColumnViewModel _templateOverrideSelectedColumn;

        private TemplateOverrideViewModel _selectedTemplateOverrideViewModel;

        private readonly bool _enableTemplateOverrideByRow;

        /// <summary>
        /// Working field map. GenerateFieldMapResult rebuilds it after each change to mappings,
        /// template or header row, and it is then passed to PopulateSampleFileTemplate to refresh
        /// the preview.
        /// </summary>
        private SolriVia.DataMapping.FieldMap _TempFieldMap;

        /// <summary>
        /// Written through TempTemplateOverrideFieldMaps so that every assignment also runs
        /// UpdateDefaultTemplateFile.
        /// </summary>
        private TemplateOverrideFieldMaps _tempTemplateOverrideFieldMaps;

        private List<KeyValuePair<string, string>> _cachedBarcodeTemplates;

        private DataImportScheme _scheme;

        /// <summary>
        /// This flag and _isTemplateLoaded are combined by UpdateCanBeMapped, and both must be true
        /// before mapping is enabled.
        /// </summary>
        private bool _isDataLoaded;

        private bool _isIPAddressRoute;

        private bool _isTemplateLoaded;

        private bool canBeMapped;

        private bool _isOtherCategorySelected;

        private bool _isConnectionsCategorySelected;

        private bool _hasDragDropped;

        private bool _hasMatchedFields;

        private string _sampleFilePath;

        private string _sampleFileName;

        private string _templateFilePath;

        private string _templateFileName;

        private EditorControl _templatePreviewEditor;

        private Color _templateBackground;

        private int _fieldMapDtoCount;

        private string _defaultFileLocation;

        /// <summary>
        /// Kept apart from _sampleFilePath so the last accepted path is still known while the user
        /// edits the current one.
        /// </summary>
        private string _lastValidSampleFilePath;

        private string _lastValidTemplateFilePath;

        private DataSourceColumnMetadata _selectedColumn;

        private IReadOnlyCollection<DataSourceColumnMetadata> _availableColumns;

        private DataSourceColumnMetadata _selectedRowCopiesColumn;

        private bool _isCopiesColumnInvalid;

        private UIElement _dragDropPreviewVisual;

        private Cursor _linkCursor;

        private Cursor _noneCursor;

        private DataElementTypeEnum _dataElementType;

        private DragDropEditorSurfaceVisualHelper _dragAndDropVisualHelper;

        private LabelDesignFile _labelFile;

        private ObservableCollection<bool?> _isColumnMapped;

        private bool _isMEF;

        private string _graphicDirectory;

        private BarcodeType _barcodeType;

        private bool _useMultipleTemplates;

        private bool _useSelectedTemplatesOverrideList;

        private bool _useMasterTemplateOverride;

        private string _templateColumnName;

        private bool _isTemplateSettingsVisible;

        private bool _isContorlVariablesVisible;

        private ICommand _zoomOutCommand;

        private ICommand _zoomInCommand;

        /// <summary>
        /// DataSourceType, SelectedTable, AvailableTables, Database and SupportDataDelimiter
        /// dereference this directly, so they throw while it is null. SelectedDelimitType and
        /// IsFirstRowHeader check for null first.
        /// </summary>
        public DataImportScheme Scheme
        {
            get
            {
                return _scheme;
            }
            set
            {
                if (_scheme != value)
                {
                    _scheme = value;
                    OnPropertyChanged(() => Scheme);
                }
            }
        }

        public IEnumerable<DataDelimiterViewModel> DelimitTypes
        {
            get;
            private set;
        }

        public DataDelimiterViewModel SelectedDelimitType
        {
            get
            {
                return _selectedDelimitType;
            }
            set
            {
                // The setter does nothing while Scheme is null.
                if (_selectedDelimitType == value || Scheme == null)
                {
                    return;
                }
                _selectedDelimitType = value;
                // The exact-type test means only a DataDelimiterCustomViewModel instance is stored
                // without calling SetupScheme. Every other delimiter type, subclasses of the
                // custom one included, applies itself to the scheme at once.
                if (value != null && value.GetType() != typeof(DataDelimiterCustomViewModel))
                {
                    _selectedDelimitType.SetupScheme();
                }
            }
        }

        public DatabaseType DataSourceType
        {
            get
            {
                return Scheme.DataSourceType;
            }
            // Also notifies IsFirstRowHeader so its bindings re-read it after the source type
            // changes.
            set
            {
                Scheme.DataSourceType = value;
                OnPropertyChanged(() => DataSourceType);
                OnPropertyChanged(() => IsFirstRowHeader);
            }
        }

        public string DataSourceLocation
        {
            get
            {
                // With no spreadsheet view model there is no location to show. Otherwise the
                // scheme's adapter is cast to DatabaseAdapterBase, and the cast throws if the
                // adapter is some other type.
                if (SpreadsheetDataSourceViewModel == null)
                {
                    return string.Empty;
                }
                DatabaseAdapterBase databaseAdapterBase = (DatabaseAdapterBase)Scheme.UdfDataScheme.DataAdapter;
                return SpreadsheetDataSourceViewModel.FormatDataSourceLocation(databaseAdapterBase);
            }
        }

        public DataTableViewModel SelectedTable
        {
            get
            {
                // The getter wraps the scheme's table in a new DataTableViewModel on each read, so
                // the setter compares the wrapped TableInfo rather than the wrapper.
                if (Scheme.SelectedTable == null)
                {
                    return null;
                }
                return new DataTableViewModel(Scheme.SelectedTable);
            }
            set
            {
                // Null clears the scheme's selection. PropertyChanged is raised in every case,
                // even when the table was already selected.
                if (value == null)
                {
                    Scheme.SelectedTable = null;
                }
                else if (Scheme.SelectedTable != value.TableInfo)
                {
                    Scheme.SelectedTable = value.TableInfo;
                }
                OnPropertyChanged(() => SelectedTable);
            }
        }

        /// <summary>
        /// Null when the scheme has no table information. Select is deferred, so each enumeration
        /// creates new wrappers.
        /// </summary>
        public IEnumerable<DataTableViewModel> AvailableTables => Scheme.AvailableTablesInformation?.Select((DataSourceTableMetadata x) => new DataTableViewModel(x));

        public string Database
        {
            get
            {
                return Scheme.Database;
            }
            set
            {
                // Without a spreadsheet view model the assignment and the notifications run even
                // when the value is unchanged. With one, they run only on a real change. For
                // example, setting the same database name twice refreshes twice in the first case
                // and once in the second.
                if (SpreadsheetDataSourceViewModel == null || Scheme.Database != value)
                {
                    Scheme.Database = value;
                    OnPropertyChanged(() => Database);
                    OnPropertyChanged(() => DataSourceLocation);
                    OnPropertyChanged(() => AvailableTables);
                    // The selection is cleared when the new database has no tables or the scheme
                    // has no table information.
                    SelectedTable = AvailableTables?.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Dictionary keyed by string that holds objects created on demand, such as the data
        /// preview visual state.
        /// </summary>
        protected IDictionary<string, object> SharedState { get; private set; }

        public DataColumnVisualState DataPreviewVisualState
        {
            get
            {
                object value;
                // The first read creates the DataColumnVisualState and stores it under the key,
                // and later reads return that same instance.
                if (!SharedState.TryGetValue(DataPreviewVisualStateSharedStateKey, out value))
                {
                    value = new DataColumnVisualState();
                    SharedState[DataPreviewVisualStateSharedStateKey] = value;
                }
                return (DataColumnVisualState)value;
            }
        }

        public SpreadsheetDataSourceViewModel SpreadsheetDataSourceViewModel
        {
            get
            {
                return _spreadsheetDataSourceViewModel;
            }
            set
            {
                if (_spreadsheetDataSourceViewModel != value)
                {
                    _spreadsheetDataSourceViewModel = value;
                    OnPropertyChanged(() => SpreadsheetDataSourceViewModel);
                }
            }
        }

        public bool SupportDataDelimiter => Scheme.SupportDataDelimiter;

        public EditorControl TemplatePreviewEditor
        {
            get
            {
                return _templatePreviewEditor;
            }
            set
            {
                if (_templatePreviewEditor != value)
                {
                    _templatePreviewEditor = value;
                    OnPropertyChanged(() => TemplatePreviewEditor);
                }
            }
        }

        public ChannelConfigExDto Config
        {
            get
            {
                return _config;
            }
            private set
            {
                _config = value;
            }
        }

        /// <summary>
        /// Any assignment, even of the same value, recomputes the default template file through
        /// UpdateDefaultTemplateFile.
        /// </summary>
        private TemplateOverrideFieldMaps TempTemplateOverrideFieldMaps
        {
            get
            {
                return _tempTemplateOverrideFieldMaps;
            }
            set
            {
                _tempTemplateOverrideFieldMaps = value;
                UpdateDefaultTemplateFile();
            }
        }

        /// <summary>
        /// Checked by the static ValidateFilePath method on this type through the DataAnnotations
        /// custom validation attribute.
        /// </summary>
        [CustomValidation(typeof(EditMappingsViewModel), "ValidateFilePath")]
        public string SampleFileFullPath
        {
            get
            {
                return _sampleFilePath;
            }
            set
            {
                // The incoming path passes through MappedDriveHelper.MapToUNC before it is stored.
                // Delimiter detection then runs only for a non-blank path when the route is not
                // the IP address route.
                value = MappedDriveHelper.MapToUNC(value);
                SetProperty(ref _sampleFilePath, value, "SampleFileFullPath");
                if (!IsIPAddressRoute && !string.IsNullOrWhiteSpace(_sampleFilePath))
                {
                    DetermineSelectedDelimiterForUI();
                }
            }
        }

        public string LastValidSampleFilePath
        {
            get
            {
                return _lastValidSampleFilePath;
            }
            set
            {
                SetProperty(ref _lastValidSampleFilePath, value, "LastValidSampleFilePath");
            }
        }



        public string LastValidTemplateFilePath
        {
            get
            {
                return _lastValidTemplateFilePath;
            }
            set
            {
                SetProperty(ref _lastValidTemplateFilePath, value, "LastValidTemplateFilePath");
            }
        }

        public string SampleFileName
        {
            get
            {
                return _sampleFileName;
            }
            set
            {
                SetProperty(ref _sampleFileName, value, "SampleFileName");
            }
        }

        [CustomValidation(typeof(EditMappingsViewModel), "ValidateFilePath")]
        public string TemplateFilePath
        {
            get
            {
                return _templateFilePath;
            }
            set
            {
                // Same conversion through MapToUNC as for the sample path, but no delimiter
                // detection follows.
                value = MappedDriveHelper.MapToUNC(value);
                SetProperty(ref _templateFilePath, value, "TemplateFilePath");
            }
        }

        public string TemplateFileName
        {
            get
            {
                return _templateFileName;
            }
            set
            {
                SetProperty(ref _templateFileName, value, "TemplateFileName");
            }
        }

        private List<KeyValuePair<string, string>> CachedBarcodeTemplates
        {
            get
            {
                return _cachedBarcodeTemplates;
            }
            set
            {
                SetProperty(ref _cachedBarcodeTemplates, value, "CachedBarcodeTemplates");
            }
        }

        public DataPreviewViewModel DataPreview
        {
            get;
            private set;
        }

        public ObservableCollection<TemplateOverrideViewModel> TemplateOverrideModels
        {
            get
            {
                return _templateOverrideViewModels;
            }
            set
            {
                // SetProperty already notifies for this name, so bindings receive the change
                // notification twice.
                SetProperty(ref _templateOverrideViewModels, value, "TemplateOverrideModels");
                OnPropertyChanged(() => TemplateOverrideModels);
            }
        }

        public List<KeyValuePair<EPlanSampleCategory, string>> EPlanSampleCategories
        {
            get
            {
                return _ePlanSampleCategories;
            }
            set
            {
                SetProperty(ref _ePlanSampleCategories, value, "EPlanSampleCategories");
            }
        }

        public EPlanSampleCategory EPlanSampleCategorySelected
        {
            get
            {
                return _ePlanSampleCategorySelected;
            }
            set
            {
                // The SetProperty result is ignored. The two category flags are recomputed and
                // OnEPlanCategoryChanged runs on every assignment, even when the category is
                // unchanged.
                SetProperty(ref _ePlanSampleCategorySelected, value, "EPlanSampleCategorySelected");
                IsOtherCategorySelected = _ePlanSampleCategorySelected == EPlanSampleCategory.Other;
                IsConnectionsCategorySelected = _ePlanSampleCategorySelected == EPlanSampleCategory.Connections;
                OnEPlanCategoryChanged();
            }
        }

        public TemplateOverrideViewModel SelectedTemplateOverrideModel
        {
            get
            {
                return _selectedTemplateOverrideViewModel;
            }
            set
            {
                // Null clears the items and labels from the preview surface and removes blank
                // labels, then returns before the stored selection or its notification is touched.
                // TemplatePreviewEditor must already be set.
                if (value == null)
                {
                    TemplatePreviewEditor.EditorSurface.DeleteItems();
                    TemplatePreviewEditor.EditorSurface.DeleteLabels();
                    TemplatePreviewEditor.EditorSurface.RemoveBlankLabels();
                    return;
                }
                else
                {
                    // Order matters. Field names are loaded from the override's own template with
                    // mappings cleared, then mappings are registered for it and the field map is
                    // built from them. The preview is filled only when at least one mapping
                    // exists, and missing template files are pruned before the selection is
                    // stored.
                    LoadFieldNamesFromUdf(value.TemplateOverrideFilePath, clearMappings: true, value.LabelFile);
                    value.Mappings = RegisterMappings(value);
                    _TempFieldMap = GenerateFieldMapResult(value.Mappings);
                    if (value.Mappings != null && value.Mappings.Count > 0)
                    {
                        PopulateSampleFileTemplate(value.LabelFile.UDFDesign, _TempFieldMap, value.Mappings);
                    }
                    RemoveMissingTemplateFiles();
                }
                SetProperty(ref _selectedTemplateOverrideViewModel, value, "SelectedTemplateOverrideModel");
                OnPropertyChanged(() => SelectedTemplateOverrideModel);
            }
        }

        public Color TemplateBackground
        {
            get
            {
                return _templateBackground;
            }
            set
            {
                SetProperty(ref _templateBackground, value, "TemplateBackground");
            }
        }

        public bool IsTemplateSettingsVisible
        {
            get
            {
                return _isTemplateSettingsVisible;
            }
            set
            {
                SetProperty(ref _isTemplateSettingsVisible, value, "IsTemplateSettingsVisible");
                OnPropertyChanged(() => IsTemplateSettingsVisible);
            }
        }

        public bool IsContorlVariablesVisible
        {
            get
            {
                return _isContorlVariablesVisible;
            }
            set
            {
                SetProperty(ref _isContorlVariablesVisible, value, "IsContorlVariablesVisible");
                OnPropertyChanged(() => IsContorlVariablesVisible);
            }
        }

        public int FieldMapDtoCount
        {
            get
            {
                return _fieldMapDtoCount;
            }
            set
            {
                if (_fieldMapDtoCount != value)
                {
                    _fieldMapDtoCount = value;
                    OnPropertyChanged(() => FieldMapDtoCount);
                }
            }
        }

        public string PrinterColumnName
        {
            get;
            set;
        }

        public string LabelCountColumnName
        {
            get;
            set;
        }

        public string TemplateColumnName
        {
            get
            {
                return _templateColumnName;
            }
            set
            {
                if (_templateColumnName == value)
                {
                    return;
                }
                // A non-empty name switches multi-template mode on. Null or empty leaves
                // UseMultipleTemplates as it was and only stores the name.
                if (!string.IsNullOrEmpty(value))
                {
                    UseMultipleTemplates = value != null;
                }
                _templateColumnName = value;
                OnPropertyChanged(() => TemplateColumnName);
            }
        }

        public bool UseMultipleTemplates
        {
            get
            {
                return _useMultipleTemplates;
            }
            set
            {
                if (_useMultipleTemplates == value)
                {
                    return;
                }
                _useMultipleTemplates = value;
                // In ExplicitListOnly mode the list flag simply follows the value and master
                // override is forced off. In any other mode, turning multiple templates on with
                // neither option chosen defaults to the list. Turning it off leaves both flags
                // untouched.
                if (_templateOverrideMode == TemplateOverrideMode.ExplicitListOnly)
                {
                    UseSelectedTemplatesOverrideList = value;
                    UseMasterTemplateOverride = false;
                }
                else if (_useMultipleTemplates && !UseSelectedTemplatesOverrideList && !UseMasterTemplateOverride)
                {
                    UseSelectedTemplatesOverrideList = true;
                }
                OnPropertyChanged(() => UseMultipleTemplates);
                OnPropertyChanged(() => UseSingleTemplate);
                OnPropertyChanged(() => ShowMultipleTemplatesRadioButtons);
            }
        }

        public bool UseSingleTemplate => !_useMultipleTemplates;

        public bool ShowMultipleTemplatesRadioButtons
        {
            get
            {
                // The radio buttons that choose between list and master override appear only in
                // All mode, and only while multiple templates are on.
                if (UseMultipleTemplates)
                {
                    return _templateOverrideMode == TemplateOverrideMode.All;
                }
                return false;
            }
        }

        public bool UseMasterTemplateOverride
        {
            get
            {
                return _useMasterTemplateOverride;
            }
            set
            {
                if (_useMasterTemplateOverride != value)
                {
                    // Turning master override on reloads fields from TemplateFilePath,
                    // re-registers mappings, rebuilds the field map and redraws the preview from
                    // LabelFile. This happens before the flag is stored, so code called during the
                    // reload still sees the old value. Turning it off only stores the flag.
                    if (value)
                    {
                        LoadFieldNamesFromUdf(TemplateFilePath, clearMappings: true, null);
                        RegisterMappings();
                        _TempFieldMap = GenerateFieldMapResult(Mappings);
                        if (Mappings != null)
                        {
                            PopulateSampleFileTemplate(LabelFile.UDFDesign, _TempFieldMap, null);
                        }
                    }
                    _useMasterTemplateOverride = value;
                    OnPropertyChanged(() => UseMasterTemplateOverride);
                }
            }
        }

        public bool UseSelectedTemplatesOverrideList
        {
            get
            {
                return _useSelectedTemplatesOverrideList;
            }
            set
            {
                if (_useSelectedTemplatesOverrideList != value)
                {
                    _useSelectedTemplatesOverrideList = value;
                    // Enabling the list selects its first entry. That assignment goes through
                    // SelectedTemplateOverrideModel, which loads that template and its mappings
                    // into the preview.
                    if (value && TemplateOverrideModels.Any())
                    {
                        SelectedTemplateOverrideModel = TemplateOverrideModels[0];
                    }
                    OnPropertyChanged(() => UseSelectedTemplatesOverrideList);
                }
            }
        }

        /// <summary>
        /// True when the loaded template produced at least one mapping row.
        /// </summary>
        public bool HasTemplateFields => Mappings.Count > 0;

        public bool HasDuplicateTemplateFields => false;

        [CustomValidation(typeof(EditMappingsViewModel), "ValidateMappings")]
        public ObservableCollection<MappedPairViewModel> Mappings => _mappings;

        public ObservableCollection<MappedPairViewModel> ControlVariableMappings => _controlVariableMappings;

        /// <summary>
        /// DataAnnotations range check that rejects a column count of zero or less with the
        /// resource message.
        /// </summary>
        [Range(1, int.MaxValue, ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = "EditMappingsViewModel_DataColumnCount_ColumnCountMustBeGreaterThanZero")]
        public int DataColumnCount
        {
            get
            {
                return _dataColumnCount;
            }
            set
            {
                SetProperty(ref _dataColumnCount, value, "DataColumnCount");
            }
        }

        public DelimiterOption SelectedDelimiter
        {
            get
            {
                return _selectedDelimiter;
            }
            set
            {
                // SetProperty returns true only when the value actually changed, so the save
                // command's CanExecute is re-evaluated only then. The next three setters follow
                // the same pattern.
                if (SetProperty(ref _selectedDelimiter, value, "SelectedDelimiter"))
                {
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public EncapsulatorOption SelectedEncapsulator
        {
            get
            {
                return _selectedEncapsulator;
            }
            set
            {
                if (SetProperty(ref _selectedEncapsulator, value, "SelectedEncapsulator"))
                {
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string UserDefinedEncapsulation
        {
            get
            {
                return _userDefinedEncapsulation;
            }
            set
            {
                if (SetProperty(ref _userDefinedEncapsulation, value, "UserDefinedEncapsulation"))
                {
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        [CustomDAValidation(OtherProperty = "SelectedDelimiter")]
        public string UserDefinedDelimiter
        {
            get
            {
                return _userDefinedDelimiter;
            }
            set
            {
                if (SetProperty(ref _userDefinedDelimiter, value, "UserDefinedDelimiter"))
                {
                    // Typing "," or ";" as a custom delimiter switches to the matching predefined
                    // option. The delimiter selection command then runs with SelectedDelimiter as
                    // it stands after that switch.
                    if (_userDefinedDelimiter == "," || _userDefinedDelimiter == ";")
                    {
                        AutoSelectPredefinedDelimiter();
                    }
                    DataModelDelimiterSelectionCommand.Execute(SelectedDelimiter);
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The sample-file picker is shown for the Other category or whenever the route is not the
        /// IP address route.
        /// </summary>
        public bool IsSelectASampleFileShowing => _isOtherCategorySelected || !_isIPAddressRoute;

        public bool IsFirstRowHeader
        {
            get
            {
                return _isFirstRowHeader;
            }
            set
            {
                // The local flag is stored first. The scheme is updated only when a scheme exists
                // and its value differs, and then columns, column image, field map and template
                // preview are rebuilt. That rebuild reads LabelFile.UDFDesign, so LabelFile must
                // be set.
                SetProperty(ref _isFirstRowHeader, value, "IsFirstRowHeader");
                if (Scheme != null && Scheme.IsFirstRowHeader != value)
                {
                    Scheme.IsFirstRowHeader = value;
                    OnPropertyChanged(() => IsFirstRowHeader);
                    SetDataColumns();
                    UpdateColumnImage();
                    _TempFieldMap = GenerateFieldMapResult();
                    PopulateSampleFileTemplate(LabelFile.UDFDesign, _TempFieldMap, (ObservableCollection<MappedPairViewModel>)null);
                }
            }
        }

        public bool IsDataLoaded
        {
            get
            {
                return _isDataLoaded;
            }
            set
            {
                SetProperty(ref _isDataLoaded, value, "IsDataLoaded");
                UpdateCanBeMapped();
            }
        }

        public bool CanBeMapped
        {
            get
            {
                return canBeMapped;
            }
            set
            {
                SetProperty(ref canBeMapped, value, "CanBeMapped");
            }
        }

        private void UpdateCanBeMapped()
        {
            // Both a data source and a template must be loaded. Both IsDataLoaded and
            // IsTemplateLoaded call this after storing their value, so the two flags stay in step.
            CanBeMapped = _isDataLoaded && _isTemplateLoaded;
        }

        public bool IsIPAddressRoute
        {
            get
            {
                return _isIPAddressRoute;
            }
            set
            {
                SetProperty(ref _isIPAddressRoute, value, "IsIPAddressRoute");
            }
        }

        public bool IsTemplateLoaded
        {
            get
            {
                return _isTemplateLoaded;
            }
            set
            {
                SetProperty(ref _isTemplateLoaded, value, "IsTemplateLoaded");
                UpdateCanBeMapped();
            }
        }

        public bool IsOtherCategorySelected
        {
            get
            {
                return _isOtherCategorySelected;
            }
            set
            {
                if (SetProperty(ref _isOtherCategorySelected, value, "IsOtherCategorySelected"))
                {
                    OnPropertyChanged(() => IsSelectASampleFileShowing);
                }
            }
        }

        public bool IsConnectionsCategorySelected
        {
            get
            {
                return _isConnectionsCategorySelected;
            }
            set
            {
                SetProperty(ref _isConnectionsCategorySelected, value, "IsConnectionsCategorySelected");
            }
        }

        public char CalculatedDelimiter
        {
            get
            {
                // Predefined options map to fixed characters, for example Tab to '\t' and
                // Semicolon to ';'. For any other option, user text "|" yields '|' and empty text
                // yields ','. Convert.ToChar throws unless the text is exactly one character.
                switch (SelectedDelimiter)
                {
                    case DelimiterOption.Tab:
                        return '\t';
                    case DelimiterOption.Comma:
                        return ',';
                    case DelimiterOption.Semicolon:
                        return ';';
                    default:
                        if (string.IsNullOrEmpty(UserDefinedDelimiter))
                        {
                            return DefaultDelimiter;
                        }
                        return Convert.ToChar(UserDefinedDelimiter);
                }
            }
        }

        public char? CalculatedEncapsulator
        {
            get
            {
                // None means no encapsulation character. Any other option converts
                // UserDefinedEncapsulation through StringToEncapsulationChar.
                if (SelectedEncapsulator == EncapsulatorOption.None)
                {
                    return null;
                }
                return StringToEncapsulationChar(UserDefinedEncapsulation);
            }
        }

        public AdvancedExcelDataReaderAdapter ExcelDataReaderAdapter
        {
            get;
            set;
        }

        public EditMappingsResult Results
        {
            get;
            private set;
        }

        public ObservableCollection<DataColumnViewModel> DataColumns => _dataColumns;

        public LabelDesignFile LabelFile
        {
            get
            {
                return this._labelFile;
            }
            // The setter raises no change notification, so bindings do not see a new file until
            // another property triggers a refresh.
            set
            {
                this._labelFile = value;
            }
        }

        public ObservableCollection<bool?> IsColumnMapped
        {
            get
            {
                return this._isColumnMapped;
            }
            set
            {
                this._isColumnMapped = value;
                OnPropertyChanged(() => IsColumnMapped);
            }
        }

        public DataSourceColumnMetadata SelectedColumn
        {
            get
            {
                return _selectedColumn;
            }
            set
            {
                // The comparison is by reference, so assigning a different but equal metadata
                // object still raises PropertyChanged.
                if (value != _selectedColumn)
                {
                    _selectedColumn = value;
                    OnPropertyChanged(() => SelectedColumn);
                }
            }
        }

        public UIElement DragDropPreviewVisual
        {
            get
            {
                return _dragDropPreviewVisual;
            }
            set
            {
                // Notifies only when a different element is assigned, so re-setting the same
                // preview visual does not re-render it.
                if (_dragDropPreviewVisual != value)
                {
                    _dragDropPreviewVisual = value;
                    OnPropertyChanged(() => DragDropPreviewVisual);
                }
            }
        }

    }
}
