using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using TORVOVO.Common.Components.Enums;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme
{
    /// <summary>
    /// A data import scheme (.lmd/.BWAI, read and written by DataImportSchemeSerializer): the data
    /// source and table, the chosen columns, filter and sort criteria, the records used and how
    /// they are laid out on labels. The source's tables are read through the PrintEngine.UDF.DataAdapters adapter for
    /// its DataSourceType.
    /// </summary>
    public partial class DataImportScheme
    {
        /// <summary>
        /// AddColumn ignores nulls and columns already listed. Adding through SelectedColumns
        /// directly does no such check.
        /// </summary>
        private readonly List<DataSourceColumnMetadata> _selectedColumns = new List<DataSourceColumnMetadata>();

        public DataImportScheme(string name)
        {
            // New schemes start with single counts, all records and empty strings rather than
            // nulls, so the adapter receives empty settings.
            Name = name;
            DataSourceType = DatabaseType.Unknown;
            NumberOfCopies = 1;
            SequenceRepeats = 1;
            LabelStep = 1;
            VerticalLabelsDown = 1;
            UseAllRecords = true;
            TargetObject = DataElementTypeEnum.Text;
            ConnectionString = string.Empty;
            Database = string.Empty;
            Delimiter = string.Empty;
            CustomSqlQuery = string.Empty;
            TargetSubObject = string.Empty;
        }

        public string Name { get; }
        public string Author { get; set; }
        public string Description { get; set; }

        public DatabaseType DataSourceType { get => _dataSourceType; set => SetData(ref _dataSourceType, value); }
        public string ConnectionString { get; set; }
        public string Database { get => _database; set => SetData(ref _database, value); }
        /// <summary>
        /// The table is re-read only when SetData reports a change, so assigning the same value
        /// does nothing more.
        /// </summary>
        public string Delimiter { get => _delimiter; set { if (SetData(ref _delimiter, value)) ReadSelectedTableAgain(); } }
        public bool IsFirstRowHeader { get => _isFirstRowHeader; set { if (SetData(ref _isFirstRowHeader, value)) ReadSelectedTableAgain(); } }

        /// <summary>
        /// Whether the loaded file stated IsFirstRowHeader (older files do not).
        /// </summary>
        public bool WasSavedFirstRowHeader { get; set; }

        public bool UseCustomSqlQuery { get; set; }
        public string CustomSqlQuery { get; set; }

        public DataSourceTableMetadata SelectedTable { get => _selectedTable; set => SetData(ref _selectedTable, value); }
        public bool DuplicateDataOnSecondSide { get; set; }
        public IList<DataSourceColumnMetadata> SelectedColumns => _selectedColumns;

        public int NumberOfCopies { get; set; }
        public int SequenceRepeats { get; set; }
        public int LabelStep { get; set; }
        public int VerticalLabelsDown { get; set; }
        public LabelProcessingDirection ProcessingDirection { get; set; }

        public bool ExcludeDuplicateRows { get; set; }
        public IEnumerable<FilterCriteria> FilterCriteriaCollection { get; set; } = new List<FilterCriteria>();
        public IEnumerable<SortCriteria> SortCriteriaCollection { get; set; } = new List<SortCriteria>();

        public bool UseAllRecords { get; set; }
        public List<int> SelectedRecords { get; } = new List<int>();

        public DataElementTypeEnum TargetObject { get; set; }
        public string TargetSubObject { get; set; }

        /// <summary>
        /// The tables of the data source, read through its adapter each time.
        /// </summary>
        public IEnumerable<DataSourceTableMetadata> AvailableTablesInformation
        {
            get
            {
                // A new adapter is built on every read, so changes to type, file, connection or
                // delimiter apply next time. Every read queries the source again, and ToList makes
                // that query happen here rather than when the result is enumerated.
                DatabaseAdapterBase adapter = CreateDataAdapter();
                // Unknown and unlisted source types give no tables.
                return adapter == null
                    ? Enumerable.Empty<DataSourceTableMetadata>()
                    : adapter.GetTablesInformation(new UdfDataScheme(adapter.TypeId)).ToList();
            }
        }

        public void AddColumn(DataSourceColumnMetadata column)
        {
            // Duplicates are judged by DataSourceColumnMetadata's own Equals.
            if (column != null && !_selectedColumns.Contains(column))
            {
                _selectedColumns.Add(column);
            }
        }

        private DatabaseAdapterBase CreateDataAdapter()
        {
            DatabaseAdapterBase adapter;
            switch (DataSourceType)
            {
                case DatabaseType.Text:
                    adapter = new DelimitedTextFileAdapter();
                    break;
                case DatabaseType.Excel:
                    adapter = new ExcelAdapter();
                    break;
                case DatabaseType.Lotus:
                    adapter = new LotusAdapter();
                    break;
                case DatabaseType.Access:
                    adapter = new AccessAdapter();
                    break;
                case DatabaseType.SQL:
                    adapter = new SqlAdapter();
                    break;
                case DatabaseType.Json:
                    adapter = new TORVOVO.CommonData.EPlanJsonDataAdapter();
                    break;
                default:
                    return null;
            }

            // Every adapter is given all four settings; which of them it uses depends on the
            // adapter.
            adapter.DatabaseFile = Database;
            adapter.ConnectionString = ConnectionString;
            adapter.Delimiters = Delimiter;
            adapter.IsFirstRowHeader = IsFirstRowHeader;
            return adapter;
        }
    }
}
