/*
 * Presents one data scheme of a label design as a list item, with a Source label, a Details
 * summary, an Objects list of the design entities bound to the scheme, and an icon chosen by
 * editor id. The parent DataSourceControlViewModel supplies the sequence type for the icon and the
 * editor surface used for selection. After construction and any AddRelatedDataScheme calls,
 * RefreshUIProperties picks one Init method by editor id or type id, and that method writes the
 * display properties. OpenDataSourceCommand upgrades legacy Excel adapters, reloads file sources
 * that still exist, and shows a file-not-found message on any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Common.Components.Properties;
using TORVOVO.CommonData;
using TORVOVO.CommonData.Services;
using TORVOVO.Core;
using TORVOVO.Enterprise.Contracts.Services;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using TORVOVO.Common.Components.Commands;

namespace TORVOVO.Common.Components
{
    using TORVOVO.Presentation.Interfaces;
    using TORVOVO.Presentation.Controls;
    using Prism.Mvvm;
    using log4net;

    public class DataSourceItemViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Display strings start empty rather than null, so bindings show nothing until
        /// RefreshUIProperties fills them.
        /// </summary>
        private string _source = string.Empty;
        private string _details = string.Empty;
        private string _objects = string.Empty;
        /// <summary>
        /// Extra schemes shown under this item. AddRelatedDataScheme keeps them unique by SchemeId,
        /// and the Excel and import paths list them after DataScheme when building Objects and
        /// Details.
        /// </summary>
        private List<UdfDataScheme> _relatedSchemes = new List<UdfDataScheme>();
        private ILog _logger;

        private DataSourceControlViewModel _dataSourceControlViewModel;

        /// <summary>
        /// Design whose regions are scanned for entities bound to a scheme; it is set only by the
        /// three-argument constructor, which SetObjectsFromDataScheme depends on.
        /// </summary>
        private Design _design;

        private UdfDataScheme _dataScheme;

        public UdfDataScheme DataScheme
        {
            get
            {
                return _dataScheme;
            }
            set
            {
                // Null assignments are ignored, so once a scheme is set it can only be replaced by
                // another non-null scheme; assigning the same reference raises no notification.
                if (_dataScheme == value || value == null)
                    return;
                _dataScheme = value;
                RaisePropertyChanged("DataScheme");
            }
        }

        public string Source
        {
            get { return _source; }
            private set
            {
                _source = value;
                RaisePropertyChanged("Source");
            }
        }

        public string Details
        {
            get { return _details; }
            private set
            {
                _details = value;
                RaisePropertyChanged("Details");
            }
        }

        public string Objects
        {
            get { return _objects; }
            private set
            {
                _objects = value;
                RaisePropertyChanged("Objects");
            }
        }

        /// <summary>
        /// Returns the live list, so callers that add to it directly bypass the SchemeId check and
        /// raise no change notification.
        /// </summary>
        public List<UdfDataScheme> RelatedSchemes
        {
            get { return _relatedSchemes; }
        }

        private byte[] _imageSource;

        /// <summary>
        /// Icon bytes built once in the constructor from the scheme's editor id and sequence type.
        /// </summary>
        public byte[] ImageSource
        {
            get
            {
                return _imageSource;
            }

            private set
            {
                _imageSource = value;
                RaisePropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// Parent list view model; its EditorControl surface is used to find and select bound
        /// shapes when the source is opened.
        /// </summary>
        private DataSourceControlViewModel ParentVM { get; set; }

        /// <summary>
        /// A command that open the data source file
        /// </summary>
        public ICommand OpenDataSourceCommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceItemViewModel" /> class.
        /// </summary>
        public DataSourceItemViewModel()
        {
            OpenDataSourceCommand = new RelayCommand(OpenDataSourceExecuted);
            // The logger is only used by GetUpdatedTableInfo to record failures while reading
            // table metadata.
            _logger = BWServiceLocator.Current.GetLogger<ILog>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceItemViewModel" /> class.
        /// </summary>
        /// <param name="design">The design.</param>
        /// <param name="scheme">The scheme.</param>
        public DataSourceItemViewModel(DataSourceControlViewModel parentViewModel, Design design, UdfDataScheme scheme) : this()
        {
            ParentVM = parentViewModel;
            _design = design;
            DataScheme = scheme;

            // The sequence type is resolved by the parent, so the icon can tell sequence variants
            // apart even when they share an editor id.
            string sequenceType = parentViewModel.GetSequenceTypeFromScheme(scheme);
            ImageSource = EditorsIndicatorsFactory.CreateIconForEditorId(scheme.EditorId, sequenceType);
        }

        /// <summary>
        /// Add a related data scheme to this collection
        /// </summary>
        /// <param name="scheme">The <see cref="UdfDataScheme"/> to be added.</param>
        public void AddRelatedDataScheme(UdfDataScheme scheme)
        {
            // A duplicate SchemeId is dropped silently and raises no notification; otherwise the
            // notification makes bindings re-read the same list instance.
            if (RelatedSchemes.Any(x => x.SchemeId == scheme.SchemeId))
                return;

            RelatedSchemes.Add(scheme);

            RaisePropertyChanged("RelatedSchemes");
        }

        /// <summary>
        /// Determines whether the specified scheme, is sequence data scheme.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified scheme is sequence data scheme; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSequenceDataScheme()
        {
            // Exact, case-sensitive comparison of the editor id; a null DataScheme or a null
            // EditorId gives false, as in the three checks below.
            if (DataScheme?.EditorId != null &&
                DataScheme.EditorId == "Sequence")
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether the specified scheme, is advanced sequence data scheme.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the specified scheme is advanced sequence data scheme; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAdvancedSequenceDataScheme()
        {
            if (DataScheme?.EditorId != null &&
                DataScheme.EditorId == "AdvancedSequence")
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether the specified schem is excel data scheme.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified schem is excel data scheme; otherwise, <c>false</c>.
        /// </returns>
        public bool IsExcelImportDataScheme()
        {
            if (DataScheme?.EditorId != null &&
                DataScheme.EditorId == "ExcelImport")
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether the specified scheme, is advanced import data scheme.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified scheme is advanced import data scheme; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAdvancedImportDataScheme()
        {
            if (DataScheme?.EditorId != null &&
                DataScheme.EditorId == "AdvancedImport")
                return true;

            return false;
        }

        /// <summary>
        /// Clears the data scheme
        /// </summary>
        public void ClearSchemes()
        {
            DataScheme = null;
            RelatedSchemes.Clear();
        }

        /// <summary>
        /// Refreshes some Ui related properties
        /// </summary>
        public void RefreshUIProperties()
        {
            
            // The order of checks decides the branch: any scheme whose TypeId is SerializedData
            // takes the sequence path whatever its editor id, and a scheme matching none of the
            // three cases leaves all display properties unchanged.
            if (IsSequenceDataScheme() || IsAdvancedSequenceDataScheme() || DataScheme.TypeId == BoundDataTypeGuids.SerializedData)
            {
                InitSequenceAdvanceSequenceProperties();
                return;
            }

            if (IsExcelImportDataScheme())
            {
                InitExcelProperties();
                return;
            }

            if (IsAdvancedImportDataScheme())
            {
                InitAdvancedImportProperties();
                return;
            }
            
        }

        /// <summary>
        /// Refreshes Source and Details properties, if the Main load is null, attempt to refresh
        /// </summary>
        private void InitSequenceAdvanceSequenceProperties()
        {
            // When the adapter is not a SerializedDataAdapter, only Details is reset to empty, and
            // Source and Objects keep their previous values.
            var dataAdapter = DataScheme.DataAdapter as SerializedDataAdapter;
            string detailsText = string.Empty;

            if (dataAdapter != null)
            {
                // Fill object names
                SetObjectsFromDataScheme(DataScheme);

                // A counter adapter always shows the counter label; otherwise a recognised editor
                // id maps to a localized name, and any other id is shown as it stands.
                if (DataScheme.DataAdapter is SerializedCounterDataAdapter)
                    Source = Resources.Wizard_CounterType;
                else
                {
                    if (DataScheme.EditorId == "Advanced Sequence")
                        Source = Resources.DataSourcesTab_AdvancedSequence;
                    else if (DataScheme.EditorId == "Sequence")
                        Source = Resources.DataSourcesTab_Sequence;
                    else
                        Source = DataScheme.EditorId;
                }

                detailsText += Resources.SequenceSettingsControl_TypeHeader + " ";

                // The summary describes only the first counter, so the adapter must hold at least
                // one.
                var counter = dataAdapter.Counters[0];
                // A base type that matches none of these branches adds no type name, and the
                // header is still written.
                if (counter.BaseSequenceType == PrintEngine.UDF.Enumerations.BaseSequenceType.Alphabetic)
                {
                    detailsText += PrintEngine.UDF.Properties.Resources.BaseSequenceType_Alphabetic;
                }
                else if (counter.BaseSequenceType == PrintEngine.UDF.Enumerations.BaseSequenceType.AlphaNumeric)
                {
                    detailsText += PrintEngine.UDF.Properties.Resources.BaseSequenceType_AlphaNumeric;
                }
                else if (counter.BaseSequenceType == PrintEngine.UDF.Enumerations.BaseSequenceType.Binary)
                {
                    detailsText += PrintEngine.UDF.Properties.Resources.BaseSequenceType_Binary;
                }
                else if (counter.BaseSequenceType == PrintEngine.UDF.Enumerations.BaseSequenceType.Constant)
                {
                    detailsText += PrintEngine.UDF.Properties.Resources.BaseSequenceType_Constant;
                }
                else if (counter.BaseSequenceType == PrintEngine.UDF.Enumerations.BaseSequenceType.Custom)
                {
                    detailsText += PrintEngine.UDF.Properties.Resources.BaseSequenceType_Custom;
                }
                else if (counter.BaseSequenceType == PrintEngine.UDF.Enumerations.BaseSequenceType.Hex)
                {
                    detailsText += PrintEngine.UDF.Properties.Resources.BaseSequenceType_Hex;
                }
                else if (counter.BaseSequenceType == PrintEngine.UDF.Enumerations.BaseSequenceType.Numeric)
                {
                    detailsText += PrintEngine.UDF.Properties.Resources.BaseSequenceType_Numeric;
                }
                else if (counter.BaseSequenceType == PrintEngine.UDF.Enumerations.BaseSequenceType.Octal)
                {
                    detailsText += PrintEngine.UDF.Properties.Resources.BaseSequenceType_Octal;
                }

                // Example: a numeric counter from 1 to 100 with step 1 gives "<type header>
                // Numeric | <start header> 1 | <end> 100 | <step header> 1".
                detailsText += " | ";

                detailsText += Resources.SequenceSettingsControl_StartHeader + " ";
                detailsText += counter.StartValue;

                detailsText += " | ";

                detailsText += Resources.DataSourcesControl_End + " ";
                detailsText += counter.EndValue;

                detailsText += " | ";

                detailsText += Resources.SequenceSettingsControl_StepHeader + " ";
                detailsText += counter.StepValue.ToString();

            }
            Details = detailsText;
        }


        /// <summary>
        /// Refreshes the excel properties.
        /// </summary>
        private void InitExcelProperties()
        {
            // Only ExcelDataReaderAdapter is handled here; for any other adapter Details becomes
            // empty and Source and Objects are left as they were.
            var dataAdapter = DataScheme.DataAdapter as ExcelDataReaderAdapter;
            string detailsText = string.Empty;

            if (dataAdapter != null)
            {
                // DataScheme goes first, so iteration 0 (counter == 0) always describes the main
                // scheme and the related schemes follow.
                var allRelatedSchemes = new List<UdfDataScheme> {DataScheme};
                allRelatedSchemes.AddRange(RelatedSchemes);

                // blank collects object names across all schemes. Each SetObjectsFromDataScheme
                // call appends to it and also writes Objects, so after the loop Objects holds the
                // full list, e.g. "Text1, Barcode1, Text2" for a main scheme bound to two entities
                // and a related scheme bound to one.
                var blank = string.Empty;
                var counter = 0;

                // Table metadata is read once, for the main scheme only; it is null when reading
                // fails.
                IEnumerable<DataSourceTableMetadata> fileTables = GetUpdatedTableInfo(DataScheme);
                foreach (var item in allRelatedSchemes)
                {
                    blank = SetObjectsFromDataScheme(item, blank);

                    // A separator is added after every scheme except the last.
                    if (allRelatedSchemes.Count - 1 > counter)
                    {
                        blank += ", ";
                    }

                    // Source and the bracketed table name come only from the main scheme's adapter
                    // and table.
                    if (counter == 0)
                    {
                        Source = Path.GetFileName(dataAdapter.FileLocation);
                        detailsText += "[" + DataScheme.TableToUse.Name + "]";
                    }

                    // this block gets file table and column info since
                    // the data scheme table to use and column to use 
                    // are just dummies with names only
                    if (fileTables == null || fileTables.Count() == 0)
                    {
                        // Without table metadata, each scheme's own column names are appended;
                        // columnCounter restarts for each scheme.
                        int columnCounter = 0;
                        foreach (var col in item.Columns)
                        {
                            if (columnCounter != 0)
                            {
                                detailsText += ",";
                            }

                            detailsText += " " + col.Name;
                            columnCounter++;
                        }
                    }
                    else
                    {
                        // The table is matched by the main scheme's TableToUse name, and only
                        // iteration 0 lists its columns, so in this branch related schemes add
                        // object names but no columns.
                        var targetTable = fileTables != null && DataScheme.TableToUse != null ? fileTables.FirstOrDefault(x => x.Name == DataScheme.TableToUse.Name) : null;
                        var cols = targetTable?.Columns;

                        if (counter == 0 && cols != null)
                        {
                            int columnCounter = 0;
                            foreach (var col in cols)
                            {
                                if (columnCounter != 0)
                                {
                                    detailsText += ",";
                                }

                                detailsText += " " + col.Name;
                                columnCounter++;
                            }
                        }
                    }

                    counter++;
                }
            }
            Details = detailsText;
        }

        private void InitAdvancedImportProperties()
        {
            // A non-database adapter clears Details and leaves Source and Objects as they were.
            var dataAdapter = DataScheme.DataAdapter as DatabaseAdapterBase;
            string detailsText = string.Empty;

            if (dataAdapter == null)
            {
                Details = detailsText;
                return;
            }

            var allRelatedSchemes = new List<UdfDataScheme> {DataScheme};
            allRelatedSchemes.AddRange(RelatedSchemes);

            var blank = string.Empty;
            var counter = 0;

            IEnumerable<DataSourceTableMetadata> fileTables = GetUpdatedTableInfo(DataScheme);

            foreach (var item in allRelatedSchemes)
            {
                blank = SetObjectsFromDataScheme(item, blank);

                if (allRelatedSchemes.Count - 1 > counter)
                {
                    blank += ", ";
                }

                // Source is chosen in this order: the database file name if set; for PostgreSQL
                // the "Data Source" key; otherwise the OLE DB Database and then DataSource values;
                // and as a last resort Path.GetFileName of the connection string. The value
                // depends only on the main adapter, so every iteration writes the same Source.
                if (string.IsNullOrWhiteSpace(dataAdapter.DatabaseFile))
                {
                    if (DriverAdapter.IsPostGresSqlAdapter(dataAdapter.ConnectionString))
                    {
                        Dictionary<string, string> connStringInfo =
                            PostGresSqlAdapter.ParseConnectionString(dataAdapter.ConnectionString);
                        if (connStringInfo.ContainsKey("Data Source"))
                        {
                            string dataSource = connStringInfo["Data Source"];
                            Source = dataSource;
                        }
                        else
                        {
                            // Path.GetFileName returns the text after the last path separator; a
                            // connection string with no separator comes back whole.
                            Source = Path.GetFileName(dataAdapter.ConnectionString);
                        }

                    }
                    else
                    {
                        // The connection is only constructed so that its connection string is
                        // parsed into Database and DataSource; it is never opened.
                        var connection = new System.Data.OleDb.OleDbConnection(dataAdapter.ConnectionString);
                        if (!string.IsNullOrWhiteSpace(connection.Database))
                        {
                            Source = connection.Database;
                        }
                        else if (!string.IsNullOrWhiteSpace(connection.DataSource))
                        {
                            Source = connection.DataSource;
                        }
                        else
                        {
                            Source = Path.GetFileName(dataAdapter.ConnectionString);
                        }
                    }

                }
                else
                {
                    Source = Path.GetFileName(dataAdapter.DatabaseFile);
                }

                if (counter == 0)
                {
                    detailsText += "[" + DataScheme.TableToUse.Name + "]";
                }

                // this block gets file table and column info since
                // the data scheme table to use and column to use 
                // are just dummies with names only
                if (fileTables == null || fileTables.Count() == 0)
                {
                    int columnCounter = 0;
                    // For DatabaseData schemes only the main scheme's columns are listed; other
                    // types list the columns of every scheme.
                    if (DataScheme.TypeId == BoundDataTypeGuids.DatabaseData)
                    {
                        if (counter == 0)
                        {
                            foreach (var col in item.Columns)
                            {
                                if (columnCounter != 0)
                                {
                                    detailsText += ",";
                                }

                                detailsText += " " + col.Name;
                                columnCounter++;
                            }
                        }
                    }
                    else
                    {
                        foreach (var col in item.Columns)
                        {
                            if (columnCounter != 0)
                            {
                                detailsText += ",";
                            }

                            detailsText += " " + col.Name;
                            columnCounter++;
                        }
                    }
                    
                }
                else
                {
                    // Columns come from the metadata table named like the main scheme's TableToUse
                    // and are listed on iteration 0 only; a missing table adds no columns.
                    var cols = fileTables?.FirstOrDefault(x => x.Name == DataScheme.TableToUse.Name)?.Columns;

                    if (counter == 0 && cols != null)
                    {
                        int columnCounter = 0;
                        foreach (var col in cols)
                        {
                            if (columnCounter != 0)
                            {
                                detailsText += ",";
                            }

                            detailsText += " " + col.Name;
                            columnCounter++;
                        }
                    }
                    
                }

                counter++;
            }
            Details = detailsText;
        }

        /// <summary>
        /// Sets the objects name from data scheme.
        /// </summary>
        /// <param name="scheme">The scheme.</param>
        /// <param name="objectNames">The object names.</param>
        private string SetObjectsFromDataScheme(UdfDataScheme scheme, string objectNames = "")
        {
            // Appends the names of design entities bound to the scheme onto objectNames, publishes
            // the result as Objects and returns it. The scan covers non-container data-bound
            // entities in every region of _design.
            var listOfObjectNames = new List<string>();

            foreach (var region in _design.Regions)
            {
                foreach (var entity in region.LabelEntities.GetNonContainerEntities().OfType<IDataBoundEntity>())
                {
                    if (entity.DataSchemeId == scheme.SchemeId)
                    {
                        // Every data-bound entity is assumed to derive from EntityBase; the cast
                        // throws otherwise.
                        listOfObjectNames.Add(((EntityBase)entity).Name);
                    }
                }
            }

            // The same entity name found in several regions is listed once.
            listOfObjectNames = listOfObjectNames.Distinct().ToList();

            // The names are joined with ", " and appended after any text the caller passed in.
            for (int i = 0; i < listOfObjectNames.Count; i++)
            {
                if (i == listOfObjectNames.Count - 1)
                {
                    objectNames += listOfObjectNames[i];
                }
                else
                {
                    objectNames += listOfObjectNames[i];
                    objectNames += ", ";
                }
            }

            // The placeholder is used only when the accumulated text is blank. It is the
            // object-name label with trailing ':' and '*' removed, wrapped in brackets.
            if (string.IsNullOrWhiteSpace(objectNames))
            {
                objectNames = "["+Resources.TemplateControls_ObjectName.TrimEnd(':', '*')+"]";
            }

            // Objects is overwritten on each call, so when several schemes are merged, the last
            // call's accumulated string is what is shown.
            Objects = objectNames;
            return objectNames;
        }

        /// <summary>
        /// Gets the updated table information.
        /// </summary>
        private IEnumerable<DataSourceTableMetadata> GetUpdatedTableInfo(UdfDataScheme scheme)
        {
            // Returns the adapter's table metadata for the scheme, or null if reading it throws;
            // the error is logged rather than rethrown.
            IEnumerable<DataSourceTableMetadata> fileTables = null;
            try
            {
                fileTables = scheme.DataAdapter.GetTablesInformation(scheme);

                // Counting forces a lazily built sequence to run inside the try, so its errors are
                // caught here; a null result also throws on Count and ends up as null.
                var count = fileTables.Count();
            }
            catch (Exception ex)
            {
                fileTables = null;
                _logger.Error("Failure Getting table info for datasource item.", ex);
            }
            return fileTables;
        }

        /// <summary>
        /// Opens the data source.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OpenDataSourceExecuted(object obj)
        {
            // Any exception from conversion, the file check or the refresh leads to the same
            // file-not-found message.
            try
            {
                //old excel file conversion
                if (DataScheme.DataAdapter is ExcelAdapter)
                {
                    // The legacy adapter is replaced before the next line reads
                    // DataScheme.DataAdapter, so the type checks below see the converted adapter.
                    ConvertFromExcelAdapter();
                }

                var dataAdapter = DataScheme.DataAdapter;

                // Exact type comparison, so subclasses of these adapters skip the existence check
                // and the refresh.
                if (dataAdapter.GetType() == typeof(ExcelDataReaderAdapter) ||
                    dataAdapter.GetType() == typeof(AdvancedExcelDataReaderAdapter) ||
                    dataAdapter.GetType() == typeof(DelimitedTextFileAdapter))

                {
                    // if the file or file path is being used
                    // check if the file is available first
                    var excelAdapter = dataAdapter as ExcelDataReaderAdapter;
                    var advancedExcelDataReaderAdapter = dataAdapter as AdvancedExcelDataReaderAdapter;
                    var delimitedTextFileAdapter = dataAdapter as DelimitedTextFileAdapter;

                    // Each clause pairs an adapter type with its own path property; data is
                    // reloaded only when that file exists.
                    if ((excelAdapter != null && File.Exists(excelAdapter.FileLocation)) ||
                        advancedExcelDataReaderAdapter != null &&
                        File.Exists(advancedExcelDataReaderAdapter.DatabaseFile) ||
                       delimitedTextFileAdapter != null && File.Exists(delimitedTextFileAdapter.DatabaseFile))
                    {
                        DataScheme.RefreshData();
                    }
                    else
                    {
                        // Throwing sends a missing file down the same catch path as any other
                        // failure.
                        throw new ArgumentException("File no longer exist");
                    }
                }
            }
            catch (Exception)
            {
                // The path shown in the message is the import adapter's database file (or its
                // connection string when there is no file) or the Excel file location; for other
                // schemes it stays empty.
                string filePath = "";
                if (IsAdvancedImportDataScheme())
                {
                    var dataAdapter = DataScheme.DataAdapter as DatabaseAdapterBase;
                    if (dataAdapter != null)
                    {
                        if (!string.IsNullOrEmpty(dataAdapter.DatabaseFile))
                        {
                            filePath = dataAdapter.DatabaseFile;
                        }
                        else
                        {
                            filePath = dataAdapter.ConnectionString;
                        }
                    }
                   
                }
                else if (IsExcelImportDataScheme())
                {
                    var dataAdapter = DataScheme.DataAdapter as ExcelDataReaderAdapter;
                    if (dataAdapter != null)
                    {
                        filePath = dataAdapter.FileLocation;
                    }
                }
                
                var messageViewModel = new MessageViewModel(string.Format(TORVOVO.Presentation.Properties.Resources.Common_ErrorMessages_FileNotFound, filePath), MessageBoxButton.OK,
                    MessageBoxImage.Hand, userInteraction: null);
                BWServiceLocator.Current.GetUserInteractionService().Show(messageViewModel, CommonData.Properties.Resources.CommonData_FileUnavailable);

                // Returning here skips the shape selection and the data-bound object action.
                return;
            }

            // Select the first entity that uses the selected data scheme
            var firstMatchingEntity = GetFirstMatchingEntityToScheme(DataScheme);

            // For sequence schemes only, the selection is cleared and the first bound shape is
            // selected on the first selected label surface, or on surface 0 if none is selected.
            if (firstMatchingEntity != null)
            {
                // see if there are selected entities
                // and if there is, unselect it
                if (IsAdvancedSequenceDataScheme() ||
                    IsSequenceDataScheme())
                {
                    ParentVM.EditorControl.EditorSurface.DeselectAllShapes();
                    ParentVM.EditorControl.EditorSurface.SelectShapeOnLabel(firstMatchingEntity.ID,
                        ParentVM.EditorControl.EditorSurface.SelectedLabelSurfaceNumbers.Any()
                            ? ParentVM.EditorControl.EditorSurface.SelectedLabelSurfaceNumbers.First()
                            : 0);
                }
            }
            // This runs after every successful open, whether or not a bound entity was found.
            DataBoundObjectIndicatorControl.DataBoundObjectAction.Execute(this, null);
        }

        /// <summary>
        /// Replaces a legacy ExcelAdapter with the reader adapter for the scheme's editor id and
        /// copies its settings across. It is only called when the adapter is an ExcelAdapter, so
        /// the casts hold; any other editor id keeps the legacy adapter.
        /// </summary>
        private void ConvertFromExcelAdapter()
        {
            if (DataScheme.EditorId == "AdvancedImport")
            {
                AdvancedExcelDataReaderAdapter da = new AdvancedExcelDataReaderAdapter();
                PrintEngine.UDF.DataAdapters.ExcelAdapter ea = (PrintEngine.UDF.DataAdapters.ExcelAdapter) DataScheme.DataAdapter;
                da.DatabaseFile = ea.DatabaseFile;
                da.Delimiters = ea.Delimiters;
                da.IsFirstRowHeader = ea.IsFirstRowHeader;
                da.Query = ea.Query;
                da.ConnectionString = ea.ConnectionString;
                DataScheme.DataAdapter = da;
            }
            if (DataScheme.EditorId == "ExcelImport")
            {
                ExcelDataReaderAdapter da = new ExcelDataReaderAdapter();
                PrintEngine.UDF.DataAdapters.ExcelAdapter ea = (PrintEngine.UDF.DataAdapters.ExcelAdapter) DataScheme.DataAdapter;
                // The legacy DatabaseFile becomes the reader's FileLocation, and only the header
                // flag is carried over with it.
                da.FileLocation = ea.DatabaseFile;
                da.FirstRowIsColumnHeader = ea.IsFirstRowHeader;
                DataScheme.DataAdapter = da;
            }
        }

        /// <summary>
        /// Gets the first matching entity to scheme.
        /// </summary>
        /// <param name="scheme">The scheme.</param>
        /// <returns></returns>
        private EntityBase GetFirstMatchingEntityToScheme(UdfDataScheme scheme)
        {
            // Searches the live editor surface rather than _design and returns the first bound
            // entity in region order. It returns null when nothing matches, or when the first
            // match is not an EntityBase.
            foreach (var region in ParentVM.EditorControl.EditorSurface.Regions)
            {
                foreach (var entity in region.LabelEntities.GetNonContainerEntities().OfType<IDataBoundEntity>())
                {
                    if (entity.DataSchemeId == scheme.SchemeId)
                    {
                        return entity as EntityBase;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Releases this instance to be destroyed by GC.
        /// </summary>
        public void Dispose()
        {
            // Clears the related list and drops references. The fields are written directly, so no
            // change notifications are raised during disposal.
            ClearSchemes();

            _design = null;
            _source = null;
            _details = null;
            _objects = null;
            _imageSource = null;
            ParentVM = null;
        }
    }
}
