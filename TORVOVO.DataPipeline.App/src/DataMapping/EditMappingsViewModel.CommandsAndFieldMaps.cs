/*
 * Holds the properties, commands and helpers of the mapping editor that map data-source columns
 * onto template fields. Setters for element type, barcode type and graphic directory write the
 * choice into Scheme's target object and sub-object, and the column-selection setters feed the
 * control variables and the copies-column check. Mapping lists (Mappings, or the per-template
 * override models in multi-template mode) are turned into FieldMap objects and counted into
 * FieldMapDtoCount. The same lists drive the column indicators and the choice of default template.
 * Delete, refresh and browse helpers reset or reload file state, then reload template field names
 * and re-register mappings, and many steps end by refreshing SaveCommand's can-execute state.
 */
using SolriVia;
using SolriVia.Config;
using SolriVia.DataMapping;
using TORVOVO.Common.Components.Enums;
using TORVOVO.DataPipeline.App.ChannelSetup;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.DataPipeline.App.Properties;
using Resources = TORVOVO.DataPipeline.App.Properties.Resources;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Link360.Common;
using TORVOVO.Presentation;
using Microsoft.Win32;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    public partial class EditMappingsViewModel : ViewModel, IDragSourceController
    {
        /// <summary>
        /// Setting a different value writes it to Scheme.TargetObject and brings TargetSubObject in
        /// line: empty for Text, the barcode type name for Barcode, the graphic directory for
        /// Graphic. Any other element type leaves TargetSubObject as it was, and an equal value
        /// returns before anything is written or raised.
        /// </summary>
        public DataElementTypeEnum DataElementType
        {
            get { return _dataElementType; }
            set
            {
                if (_dataElementType == value)
                {
                    return;
                }

                _dataElementType = value;
                Scheme.TargetObject = _dataElementType;
                if (_dataElementType == DataElementTypeEnum.Text)
                {
                    Scheme.TargetSubObject = string.Empty;
                }
                else if (_dataElementType == DataElementTypeEnum.Barcode)
                {
                    Scheme.TargetSubObject = _barcodeType.ToString();
                }
                else if (_dataElementType == DataElementTypeEnum.Graphic)
                {
                    Scheme.TargetSubObject = _graphicDirectory;
                }

                OnPropertyChanged(() => DataElementType);
            }
        }

        /// <summary>
        /// Has no equality guard, so every assignment rewrites Scheme.TargetSubObject with the
        /// barcode type name and raises a change. This happens whatever DataElementType currently
        /// is.
        /// </summary>
        public BarcodeType BarcodeType
        {
            get { return _barcodeType; }
            set
            {
                _barcodeType = value;
                // The preview editor's default barcode type is only updated when IsMEF is false;
                // in MEF mode _templatePreviewEditor is not touched here.
                if (!IsMEF)
                {
                    _templatePreviewEditor.EditorSurface.DefaultProperties.BarcodeProperties.BarcodeType = value;
                }

                Scheme.TargetSubObject = _barcodeType.ToString();
                OnPropertyChanged(() => BarcodeType);
            }
        }

        /// <summary>
        /// A different directory becomes Scheme.TargetSubObject straight away, independent of the
        /// current DataElementType.
        /// </summary>
        public string GraphicDirectory
        {
            get { return _graphicDirectory; }
            set
            {
                if (_graphicDirectory == value)
                {
                    return;
                }

                _graphicDirectory = value;
                Scheme.TargetSubObject = _graphicDirectory;
                OnPropertyChanged(() => GraphicDirectory);
            }
        }

        /// <summary>
        /// Plain flag with no change notification; the BarcodeType setter reads it to decide
        /// whether to touch the preview editor.
        /// </summary>
        public bool IsMEF
        {
            get { return _isMEF; }
            set { _isMEF = value; }
        }

        /// <summary>
        /// Private setter: only code in this class can replace the list, and a change is raised
        /// only when object.Equals reports a different value.
        /// </summary>
        public IReadOnlyCollection<DataSourceColumnMetadata> AvailableColumns
        {
            get { return _availableColumns; }
            private set
            {
                if (Equals(_availableColumns, value))
                {
                    return;
                }

                _availableColumns = value;
                OnPropertyChanged(() => AvailableColumns);
            }
        }

        /// <summary>
        /// Derived entirely from Scheme.LabelCopiesColumnName: true when that name is null or
        /// empty. The setter discards whatever is assigned, so the value only changes through the
        /// copies column name.
        /// </summary>
        public bool IsRowCopiesAlways
        {
            get { return string.IsNullOrEmpty(Scheme.LabelCopiesColumnName); }
            set { }
        }

        public DataSourceColumnMetadata SelectedRowCopiesColumn
        {
            get { return _selectedRowCopiesColumn; }
            set
            {
                if (_selectedRowCopiesColumn == value)
                {
                    return;
                }

                _selectedRowCopiesColumn = value;
                // The copies column name is taken from the new selection. A null selection
                // clears it.
                Scheme.LabelCopiesColumnName = SelectedRowCopiesColumn != null ? SelectedRowCopiesColumn.Name : string.Empty;
                // Validation runs after the new name has been written to Scheme, so it sees the
                // current selection. Its result is stored before this property's own change is
                // raised.
                IsCopiesColumnValid = ValidateCopiesColumn();
                OnPropertyChanged(() => SelectedRowCopiesColumn);
            }
        }

        /// <summary>
        /// Raises a change only when the stored flag actually flips. SelectedRowCopiesColumn
        /// recomputes it on every new selection.
        /// </summary>
        public bool IsCopiesColumnValid
        {
            get { return _isCopiesColumnInvalid; }
            set
            {
                if (_isCopiesColumnInvalid == value)
                {
                    return;
                }

                _isCopiesColumnInvalid = value;
                OnPropertyChanged(() => IsCopiesColumnValid);
            }
        }

        public double DefaultDensity
        {
            // Looks up the barcode library's info for the current BarcodeType and casts the
            // density default to double, so a default boxed as another type would throw here. It
            // raises no notification of its own.
            get { return (double)PrintEngine.BarcodeLibrary.BarcodeTypeInfo.GetInfo(BarcodeType).DensityProperty.DefaultValue; }
        }

        public DataColumnViewModel TemplateOverrideSelectedColumn
        {
            get { return _templateOverrideSelectedColumn; }
            set
            {
                // Null is ignored, so this setter cannot clear the selection. A new column also
                // copies its ColumnHeader into TemplateColumnName.
                if (_templateOverrideSelectedColumn == value || value == null)
                {
                    return;
                }

                _templateOverrideSelectedColumn = value;
                TemplateColumnName = value.ColumnHeader;
                OnPropertyChanged(() => TemplateOverrideSelectedColumn);
            }
        }

        public DataColumnViewModel PrinterSelectedColumn
        {
            get { return _printerSelectedColumn; }
            set
            {
                if (_printerSelectedColumn == value)
                {
                    return;
                }

                // SetControlVariables writes this backing field directly, bypassing this setter
                // and its change notification.
                _printerSelectedColumn = value;
                OnPropertyChanged(() => PrinterSelectedColumn);
            }
        }

        public DataColumnViewModel LabelCopiesSelectedColumn
        {
            get { return _labelCopiesSelectedColumn; }
            set
            {
                if (_labelCopiesSelectedColumn == value)
                {
                    return;
                }

                // Also written directly by SetControlVariables, without raising
                // LabelCopiesSelectedColumn.
                _labelCopiesSelectedColumn = value;
                OnPropertyChanged(() => LabelCopiesSelectedColumn);
            }
        }

        private readonly string _countersCommonDataFolderPath;
        /// <summary>
        /// Names of every LabelMarkFileFormat member, computed once per instance from the enum.
        /// </summary>
        private readonly string[] LabelMarkFileFormats = Enum.GetNames(typeof(LabelMarkFileFormat));
        private readonly Dictionary<EPlanSampleCategory, string> _ePlanSampleFileResources;
        private HashSet<string> _labelPartNumbers;
        private int _dataColumnCount;
        #region Command Properties

        /// <summary>
        /// Each command property below returns .Value of its backing field, so the command object
        /// itself is produced and held by that field.
        /// </summary>
        public DelegateCommand<IModalDialogContent> SaveCommand
        {
            get { return _saveCommand.Value; }
        }

        public DelegateCommand<IModalDialogContent> CancelCommand
        {
            get { return _cancelCommand.Value; }
        }

        public DelegateCommand BrowseCommand
        {
            get { return _browseCommand.Value; }
        }

        public DelegateCommand RefreshFileCommand
        {
            get { return _refreshFileCommand.Value; }
        }    
        /// <summary>Command to specify a file path to the template file used by the Send to Printer routing channel</summary>
        public DelegateCommand BrowseTemplateCommand
        {
            get { return _browseTemplateCommand.Value; }
        }

        /// <summary>Command to add a new field to the template override list.</summary>
        public DelegateCommand AddTemplateFileToOverrideListCommand
        {
            get { return _addTemplateFileToOverrideListCommand.Value; }
        }

        public DelegateCommand DeleteDataCommand
        {
            get
            {
                return _deleteDataCommand.Value;
            }
        }

        public DelegateCommand DeleteTemplateCommand
        {
            get
            {
                return _deleteTemplateCommand.Value;
            }
        }

        /// <summary>Validate the selected file as data file</summary>
        public DelegateCommand<IModalDialogContent> ReadSampleFileCommand
        {
            get { return _readSampleFileCommand.Value; }
        }

        /// <summary>Validate the selected file as a template file</summary>
        public DelegateCommand<IModalDialogContent> ReadTemplateFileCommand
        {
            get { return _readTemplateFileCommand.Value; }
        }

        /// <summary>Maps all fields from the left pane to the center pane on the Edit Template UI.</summary>
        public DelegateCommand MapAllFieldsCommand
        {
            get { return _mapAllFieldsCommand.Value; }
        }

        /// <summary>Remove all mappings from the center pane on the Edit Template UI.</summary>
        public DelegateCommand ClearAllMappedFieldsCommand
        {
            get { return _clearAllMappedFieldsCommand.Value; }
        }
        #endregion

        public ICommand ControlVariablesCommand { get; private set; }

        public ICommand DataModelDelimiterSelectionCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public ICommand ZoomOutCommand
        {
            // Replacing the command raises a change so bound buttons pick up the new instance.
            get => _zoomOutCommand;
            set
            {
                _zoomOutCommand = value;
                OnPropertyChanged(() => ZoomOutCommand);
            }
        }

        /// <summary>
        /// Steps down by ZOOM_STEP but never below MinimumZoomFactor. For example, with a step of
        /// 0.1, a factor of 0.15 and a minimum of 0.1, 0.05 would undershoot, so the factor is set
        /// to exactly 0.1.
        /// </summary>
        private void ZoomOutExecute()
        {
            if (TemplatePreviewEditor.EditorSurface.ZoomFactor - ZOOM_STEP >= TemplatePreviewEditor.EditorSurface.MinimumZoomFactor)
                TemplatePreviewEditor.EditorSurface.ZoomFactor -= ZOOM_STEP;
            else
                TemplatePreviewEditor.EditorSurface.ZoomFactor = TemplatePreviewEditor.EditorSurface.MinimumZoomFactor;
        }

        private bool CanZoomOut()
        {
            // Exact equality works because ZoomOutExecute clamps to the minimum itself. Once
            // there, this returns false and zoom-out is disabled.
            return TemplatePreviewEditor.EditorSurface.ZoomFactor != TemplatePreviewEditor.EditorSurface.MinimumZoomFactor;
        }

        public ICommand ZoomInCommand
        {
            get => _zoomInCommand;
            set
            {
                _zoomInCommand = value;
                OnPropertyChanged(() => ZoomInCommand);
            }
        }

        private void ZoomInExecute()
        {
            // Mirror of ZoomOutExecute: steps up by ZOOM_STEP and clamps to exactly
            // MaximumZoomFactor when the step would overshoot.
            if (TemplatePreviewEditor.EditorSurface.ZoomFactor + ZOOM_STEP <= TemplatePreviewEditor.EditorSurface.MaximumZoomFactor)
                TemplatePreviewEditor.EditorSurface.ZoomFactor += ZOOM_STEP;
            else
                TemplatePreviewEditor.EditorSurface.ZoomFactor = TemplatePreviewEditor.EditorSurface.MaximumZoomFactor;
        }

        private bool CanZoomIn()
        {
            // Turns false only when ZoomInExecute has clamped the factor to exactly the maximum.
            return TemplatePreviewEditor.EditorSurface.ZoomFactor != TemplatePreviewEditor.EditorSurface.MaximumZoomFactor;
        }
        #region CommandExec

        /// <summary>
        /// Resets all variables associated with selecting and storing template files
        /// </summary>
        private void DeleteTemplateFile()
        {
            TemplateFilePath = string.Empty;
            LastValidTemplateFilePath = string.Empty;
            TemplateFileName = null;
            IsTemplateLoaded = false;
            // Mappings and indicators are cleared before UpdateColumnImage runs, so the indicators
            // rebuild as all unmapped when there are data columns. They stay empty when there are
            // one or none.
            Mappings.Clear();
            IsColumnMapped.Clear();
            UpdateColumnImage();
            // Called for its side effects only: it recomputes FieldMapDtoCount from the now-empty
            // Mappings (or from the selected override model in override mode) and refreshes
            // SaveCommand. The returned map is dropped.
            GenerateFieldMapResult();
            // The preview surface is emptied last, after the view-model state is reset.
            TemplatePreviewEditor.EditorSurface.DeleteItems();
            TemplatePreviewEditor.EditorSurface.DeleteLabels();
            TemplatePreviewEditor.EditorSurface.RemoveBlankLabels();
        }

        /// <summary>
        /// Resets all variables associated with selecting and storing spreadsheet data files
        /// </summary>
        private void DeleteSampleFile()
        {
            SampleFileFullPath = string.Empty;
            LastValidSampleFilePath = string.Empty;
            SampleFileName = null;
            IsDataLoaded = false;
            Mappings.Clear();
            IsColumnMapped.Clear();
            // The mapped count is zeroed directly here rather than recomputed, since Mappings was
            // just cleared.
            FieldMapDtoCount = 0;
            // When a template design is still loaded, its field names are reloaded from the
            // current template path so the template side of the mapping survives the loss of the
            // data file.
            if (LabelFile.UDFDesign != null)
            {
                LoadFieldNamesFromUdf(TemplateFilePath, true);
            }

            // Raised last so save availability reflects the zeroed count.
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Only an ObservableCollection&lt;object&gt; is handled; anything else does nothing. The
        /// first item is cast to DataColumnViewModel and becomes null for an empty collection. The
        /// target mapping is chosen by which combo object the collection also contains, checked in
        /// order printer, label count, template override, and the first match wins.
        /// </summary>
        private void OnControlVariablesSelect(object selection)
        {
            ObservableCollection<object> selectedItems = selection as ObservableCollection<object>;
            if (selectedItems != null)
            {
                DataColumnViewModel selectedConstantField = (DataColumnViewModel)selectedItems.FirstOrDefault();
                if (selectedItems.Contains(PrinterControlCombo))
                {
                    _printerControlMapping.DataColumn = selectedConstantField;
                }
                else if (selectedItems.Contains(LabelCountCopiesCombo))
                {
                    _labelCountMapping.DataColumn = selectedConstantField;
                }
                else if (selectedItems.Contains(TemplateOverrideDataColumn))
                {
                    _templateControlMapping.DataColumn = selectedConstantField;
                }
            }
        }

        private void SelectDataSourceForUI()
        {
            // Spreadsheet selection is set up only for adapters SpreadsheetDataSourceViewModel
            // supports. The table accessibility check on Scheme runs for every adapter.
            if (SpreadsheetDataSourceViewModel.IsSupportedDataAdapter(Scheme.UdfDataScheme.DataAdapter.TypeId))
                SpreadsheetDataSourceViewModel.SetupSelectionForScheme(this);

            Scheme.CheckTablesInformationIsAccessible();
        }

        private void DetermineSelectedDelimiterForUI()
        {
            // Needs both a config and a sample file path; without either, SelectedDelimiter is
            // left as it is.
            if (Config == null || string.IsNullOrWhiteSpace(SampleFileFullPath))
            {
                return;
            }

            // A temporary settings view model over _config supplies the extension configured for
            // the watch folder.
            WatchFolderSettingsViewModel watchFolderSettings = new WatchFolderSettingsViewModel { Config = _config };

            // Extension without its dot and in lower case, so "Orders.CSV" gives "csv".
            string fileExt = Path.GetExtension(SampleFileFullPath).TrimStart('.').ToLowerInvariant();

            // The delimiter is inferred only when the file's extension matches the configured one
            // (compared case-sensitively against the combo value). csv and txt map to Comma, tab
            // to Tab, and anything else, or a mismatch, to UserDefined.
            if (watchFolderSettings.FileExtensionComboBoxValue.Equals(fileExt))
            {
                switch (fileExt)
                {
                    case "csv":
                        SelectedDelimiter = DelimiterOption.Comma;
                        break;
                    case "tab":
                        SelectedDelimiter = DelimiterOption.Tab;
                        break;
                    case "txt":
                        SelectedDelimiter = DelimiterOption.Comma;
                        break;
                    default:
                        SelectedDelimiter = DelimiterOption.UserDefined;
                        break;
                }
            }
            else
            {
                SelectedDelimiter = DelimiterOption.UserDefined;
            }
        }

        private void Mappings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset on the mapping collection trigger work; Move and Replace,
            // and events from other senders, are ignored.
            if (!(sender is ObservableCollection<MappedPairViewModel>) || e.Action == NotifyCollectionChangedAction.Move || e.Action == NotifyCollectionChangedAction.Replace)
            {
                return;
            }

            // Revalidates Mappings and raises HasTemplateFields so the view recomputes it after
            // the list changed.
            ValidateProperty(() => Mappings);
            OnPropertyChanged(() => HasTemplateFields);
        }

        private void TemplateOverrideViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Cast with as, so a sender of another type yields null and the update below is
            // skipped.
            ObservableCollection<TemplateOverrideViewModel> templateOverrideModels = sender as ObservableCollection<TemplateOverrideViewModel>;

            // The default template is recomputed only in multi-template override mode. An empty
            // list is handled by UpdateDefaultTemplateFile.
            if (templateOverrideModels != null && UseMultipleTemplates && UseSelectedTemplatesOverrideList)
            {
                UpdateDefaultTemplateFile();
            }
        }

        /// <summary>
        /// Generates Template Field Mappings for the Data Model Tab
        /// </summary>
        /// <returns></returns>
        private FieldMap GenerateFieldMapResult()
        {
            FieldMap result = new FieldMap();

            // The source list is the selected override model's mappings when the override list is
            // in use and one is selected. Otherwise it is the main Mappings list.
            if (UseSelectedTemplatesOverrideList && SelectedTemplateOverrideModel != null)
            {
                // Only pairs with a data column whose Index is above 0 are added. For example,
                // pairs with a null column, Index 0 and Index 2 produce a one-entry map and
                // FieldMapDtoCount 1.
                SelectedTemplateOverrideModel.Mappings.Where(p => p.DataColumn != null && p.DataColumn.Index > 0).ForEach(
                    mapping =>
                    {
                        result.Add(
                            new SolriVia.DataMapping.ColumnSource { Name = mapping.DataColumn.ColumnHeader, Index = mapping.DataColumn.Index },
                            new EntityTarget(mapping.TemplateFieldName));
                    });

                FieldMapDtoCount = result.Count;
            }
            else
            {
                Mappings.Where(p => p.DataColumn != null && p.DataColumn.Index > 0).ForEach(mapping =>
                        result.Add(
                            new SolriVia.DataMapping.ColumnSource { Name = mapping.DataColumn.ColumnHeader, Index = mapping.DataColumn.Index },
                            new EntityTarget(mapping.TemplateFieldName)));

                FieldMapDtoCount = result.Count;
            }

            // Save availability depends on FieldMapDtoCount, so it is refreshed after both
            // branches have set the count.
            SaveCommand.RaiseCanExecuteChanged();

            return result;

        }

        /// <summary>
        /// Generates Template Field Mappings for the Data Model Tab
        /// </summary>
        /// <returns></returns>
        private FieldMap GenerateFieldMapResult(ObservableCollection<MappedPairViewModel> input)
        {
            FieldMap result = new FieldMap();

            input.Where(p => p.DataColumn != null && p.DataColumn.Index > 0).ForEach(mapping =>
                    result.Add(
                        new SolriVia.DataMapping.ColumnSource { Name = mapping.DataColumn.ColumnHeader, Index = mapping.DataColumn.Index },
                        new EntityTarget(mapping.TemplateFieldName)));

            FieldMapDtoCount = result.Count;

            SaveCommand.RaiseCanExecuteChanged();
            return result;
        }
        #endregion CommandExec

        private TemplateOverrideFieldMaps GenerateTemplateOverrideFieldMapResult()
        {
            TemplateOverrideFieldMaps templateOverrideFieldMaps = new TemplateOverrideFieldMaps();

            // Builds one FieldMap per override model, keyed by its template file path. A model
            // whose Mappings is null is skipped; one whose mappings are all filtered out still
            // gets an empty map.
            foreach (TemplateOverrideViewModel tempOverride in TemplateOverrideModels)
            {
                // Same filter as GenerateFieldMapResult: the pair needs a data column with Index
                // above 0. The query is lazy and is run by the ForEach below.
                IEnumerable<BindingDto> mappings = tempOverride.Mappings?.Where(p => p.DataColumn != null && p.DataColumn.Index > 0)
                                                                         .Select(mapping => new BindingDto { Index = mapping.DataColumn.Index, Source = mapping.DataColumn.ColumnHeader, Target = mapping.TemplateFieldName });
                if (mappings != null)
                {
                    FieldMap fieldmap = new FieldMap();
                    mappings.ForEach(mapping =>
                        fieldmap.Add(
                        new SolriVia.DataMapping.ColumnSource { Name = mapping.Source, Index = mapping.Index },
                        new EntityTarget(mapping.Target)));

                    templateOverrideFieldMaps.Add(tempOverride.TemplateOverrideFilePath, fieldmap);
                }
            }

            // In multi-template override mode the count is the largest map size across templates.
            // For example, maps of 3 and 5 fields give 5, and DefaultIfEmpty(0) makes it 0 when
            // there are no maps.
            if (UseSelectedTemplatesOverrideList && UseMultipleTemplates)
            {
                FieldMapDtoCount = templateOverrideFieldMaps.TemplateOverrideMappings.Values.Select(templateValue => templateValue.Count).DefaultIfEmpty(0).Max();
            }

            SaveCommand.RaiseCanExecuteChanged();

            return templateOverrideFieldMaps;
        }

        /// <summary>
        /// We either use the user defined value of the Default Override Selection option as defined in the Data Model tab...
        /// ... or we find one of the valid override template file paths.
        /// </summary>
        private void UpdateDefaultTemplateFile()
        {
            // Does nothing unless multiple templates are enabled.
            if (!UseMultipleTemplates)
            {
                return;
            }

            // With no override templates left, the main template path and name are cleared rather
            // than kept pointing at a removed file.
            if (TemplateOverrideModels == null || TemplateOverrideModels.Count == 0)
            {
                TemplateFilePath = string.Empty;
                TemplateFileName = string.Empty;
                return;
            }

            string selectedTemplateFilePath = String.Empty;

            switch (_defaultTemplateSelectionMode)
            {
                case DefaultTemplateSelectionMode.HighestMappedFieldsCount:
                    {
                        // Considers only cached maps whose path is still in
                        // TemplateOverrideModels. It picks the highest mapped-field count, and
                        // ties go to the path that sorts first: A.udf with 4, B.udf with 4 and
                        // C.udf with 2 selects A.udf.
                        if (_tempTemplateOverrideFieldMaps != null && _tempTemplateOverrideFieldMaps.TemplateOverrideMappings.Any())
                        {
                            HashSet<string> existingPaths = new HashSet<string>(
                                TemplateOverrideModels.Select(m => m.TemplateOverrideFilePath)
                            );

                            selectedTemplateFilePath = _tempTemplateOverrideFieldMaps.TemplateOverrideMappings
                                .Where(x => existingPaths.Contains(x.Key))
                                .OrderByDescending(x => x.Value.Count)
                                .ThenBy(x => x.Key)
                                .Select(x => x.Key)
                                .FirstOrDefault();
                        }
                    }
                    break;
                default:
                    break;
            }

            // Falls back to the first override model's path when the mode is not
            // HighestMappedFieldsCount, the cache is empty, or no cached path remains in the list.
            if (string.IsNullOrEmpty(selectedTemplateFilePath))
            {
                selectedTemplateFilePath = TemplateOverrideModels[0].TemplateOverrideFilePath;
            }

            TemplateFilePath = selectedTemplateFilePath;
            // The file name is derived from the chosen path so the two always stay in step.
            TemplateFileName = Path.GetFileName(selectedTemplateFilePath);
        }

        /// <summary>
        /// Updates colors for data model indicators in UI based on if the field is mapped in the current tab
        /// </summary>
        internal void UpdateColumnImage()
        {
            // loop through all data columns: gray out all indicators
            // loop through all mapping: update all columns which are mapped
            if (DataColumns.Count <= 1)
            {
                // With one data column or none, IsColumnMapped is left exactly as it was, which is
                // why callers clear it beforehand.
                return;
            }

            // Rebuilt with one false per data column, so positions line up with DataColumn.Index
            // values.
            IsColumnMapped.Clear();
            foreach (DataColumnViewModel column in DataColumns)
            {
                IsColumnMapped.Add(false);
            }

            List<MappedPairViewModel> mappedData = new List<MappedPairViewModel>();

            // In multi-template mode, mappings from every override model are gathered, unmapped
            // pairs and repeated pair objects are dropped, and then only the first pair per column
            // header is kept.
            if (UseSelectedTemplatesOverrideList && UseMultipleTemplates)
            {
                foreach (TemplateOverrideViewModel item in TemplateOverrideModels)
                {
                    foreach (MappedPairViewModel mapping in item.Mappings)
                    {

                        if (!mappedData.Contains(mapping) && mapping.DataColumn != null)
                        {
                            mappedData.Add(mapping);
                        }

                    }
                }
                mappedData = mappedData.GroupBy(x => x.DataColumn.ColumnHeader).Select(x => x.First()).ToList();
            }
            else
            {
                mappedData = Mappings.Where(m => m.DataColumn != null).ToList();
            }


            // Marks each mapped column by its DataColumn.Index, which must be below
            // DataColumns.Count to address a flag. The loop runs only when there are no more
            // mapped pairs than flags.
            if (mappedData.Count <= IsColumnMapped.Count)
            {
                foreach (MappedPairViewModel mapping in mappedData)
                {
                    IsColumnMapped[mapping.DataColumn.Index] = true;
                }
            }

            // The list is changed in place, so the change is raised explicitly to make bindings
            // re-read it.
            OnPropertyChanged(() => IsColumnMapped);
        }

        #region Methods and Functions
        private void SetControlVariables()
        {
            // With a header row the stored name is the column header; without one it is the column
            // index as text. For example, index 3 without a header row gives "3".
            if (!string.IsNullOrEmpty(_printerControlMapping?.DataColumn?.ColumnHeader))
            {
                PrinterColumnName = IsFirstRowHeader ? _printerControlMapping.DataColumn.ColumnHeader : _printerControlMapping.DataColumn.Index.ToString();
                // Writes the backing field, so PrinterSelectedColumn raises no change here.
                _printerSelectedColumn = _printerControlMapping.DataColumn;
            }
            else
            {
                PrinterColumnName = string.Empty;
            }
            if (!string.IsNullOrEmpty(_labelCountMapping?.DataColumn?.ColumnHeader))
            {
                LabelCountColumnName = IsFirstRowHeader ? _labelCountMapping.DataColumn.ColumnHeader : _labelCountMapping.DataColumn.Index.ToString();
                _labelCopiesSelectedColumn = _labelCountMapping.DataColumn;
            }
            else
            {
                LabelCountColumnName = string.Empty;
            }
            // The template column name is kept only in multi-template mode.
            // _templateControlMapping itself is dereferenced unconditionally, so it must be set
            // before this runs.
            if (_templateControlMapping.DataColumn != null && UseMultipleTemplates)
            {
                TemplateColumnName = IsFirstRowHeader ? _templateControlMapping.DataColumn.ColumnHeader : _templateControlMapping.DataColumn.Index.ToString();
            }
            else
            {
                TemplateColumnName = string.Empty;
            }
        }
        private void SetAdapterSettings()
        {
            ChannelConfig channelConfig = Config.ChannelConfig;
            // Both adapter settings objects must exist; if either is missing, neither is updated.
            if (channelConfig.AdapterSettings == null || channelConfig.ExcelAdapterSettings == null)
            {
                return;
            }

            // The delimited-text settings and the Excel settings share the same first-row-header
            // flag.
            channelConfig.AdapterSettings.Encapsulator = CalculatedEncapsulator;
            channelConfig.AdapterSettings.Delimiter = CalculatedDelimiter;
            channelConfig.AdapterSettings.HasHeaderRow = _isFirstRowHeader;
            channelConfig.ExcelAdapterSettings.IsFirstRowHeader = _isFirstRowHeader;
        }

        private void RefreshSelectedFile()
        {
            ReadSampleFileCommand.RaiseCanExecuteChanged();

            // Columns are reloaded only for a valid sample path, and this happens before any
            // mappings are rebuilt below.
            if (IsValidSampleFilePath())
            {
                OnUpdateColumns();
            }

            // Existing mappings are thrown away and rebuilt. Template field names are reloaded,
            // mappings are registered for the main list and for any selected override model, and
            // the cached _TempFieldMap is reapplied to both the mappings and the preview.
            if (Mappings.Count >= 1)
            {
                Mappings.Clear();
                IsColumnMapped.Clear();
                LoadFieldNamesFromUdf(TemplateFilePath, true);
                RegisterMappings();

                if (SelectedTemplateOverrideModel != null)
                {
                    RegisterMappings(SelectedTemplateOverrideModel);
                }

                LoadMappings(_TempFieldMap);
                PopulateSampleFileTemplate(LabelFile.UDFDesign, _TempFieldMap);

                UpdateColumnImage();
            }
        }

        private void OnBrowseForSampleFile()
        {
            // The current path is recorded before the dialog opens, so the comparison after
            // selection detects whether the file actually changed.
            LastValidSampleFilePath = SampleFileFullPath;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            string watchFileFilter = _config.ChannelConfig.WatchFileFilter;
            // The dialog filter is built from the channel's watch-file filter through the resource
            // format string.
            openFileDialog.Filter = string.Format(Resources.EditMappingsBrowseForSampleFileFilterTextFormat, watchFileFilter);
            openFileDialog.CheckFileExists = true;

            // For IP address routes the dialog's starting folder is chosen for ePlan, depending on
            // whether a previous sample path exists.
            if (IsIPAddressRoute)
            {
                bool hasLastValidPath = !string.IsNullOrEmpty(LastValidSampleFilePath);
                SetInitialBrowseDirectoryForEPlan(openFileDialog, hasLastValidPath);
            }

            bool? dialogResult = openFileDialog.ShowDialog();
            // A cancelled or closed dialog returns with the sample path and mappings unchanged.
            if (dialogResult != true)
            {
                return;
            }

            SampleFileFullPath = openFileDialog.FileName;
            ValidateSampleFileIsJsonForEPlan();
            SampleFileName = Path.GetFileName(SampleFileFullPath);
            ReadSampleFileCommand.RaiseCanExecuteChanged();

            // Mappings are reset only when mappings exist and a different file was picked;
            // choosing the same file keeps them.
            if (Mappings.Count >= 1 && LastValidSampleFilePath != SampleFileFullPath)
            {
                Mappings.Clear();
                IsColumnMapped.Clear();
                LoadFieldNamesFromUdf(TemplateFilePath, true);
                RegisterMappings();
            }

            // For a valid path mappings are registered again and the columns are reloaded, so
            // RegisterMappings can run twice when the file also changed.
            if (IsValidSampleFilePath())
            {
                RegisterMappings();
                OnUpdateColumns();
            }

            // The chosen path becomes the last valid one even if it failed IsValidSampleFilePath.
            LastValidSampleFilePath = SampleFileFullPath;
        }
        #endregion
    }
}
