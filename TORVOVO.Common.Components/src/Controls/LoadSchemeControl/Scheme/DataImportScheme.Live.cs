using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme
{
    /// <summary>
    /// The live side of a data import scheme (used by the data pipeline's field-mapping editor): the
    /// PrintEngine.UDF data scheme that reads the chosen source through its adapter, the records and column
    /// values read from it, change and error events for the views that show the data, copy and reset.
    /// </summary>
    public partial class DataImportScheme : ICloneable
    {
        private DatabaseType _dataSourceType;
        private string _database;
        private string _delimiter;
        private bool _isFirstRowHeader;
        private DataSourceTableMetadata _selectedTable;
        private bool _shouldTriggerIOMessages = true;
        private bool _changeHeldBack;
        private UdfDataScheme _udfDataScheme;
        private DatabaseType _udfDataSourceType;

        /// <summary>The source, file, delimiter, header row or table changed (the data must be read again).</summary>
        public event EventHandler<DataSchemeChangeEventArgs> OnChanged;

        /// <summary>Reading the source's tables failed, or works again.</summary>
        public event EventHandler<DataSchemeErrorEventArgs> OnError;

        /// <summary>The scheme was set up from a new sample file rather than loaded.</summary>
        public bool IsNew { get; set; }

        /// <summary>The column that gives each record's label copies; empty when copies are fixed.</summary>
        public string LabelCopiesColumnName { get; set; } = string.Empty;

        public bool SupportDataDelimiter => (UdfDataScheme.DataAdapter as DatabaseAdapterBase)?.SupportDataDelimiter == true;

        /// <summary>
        /// Whether changes raise OnChanged and OnError. Switched off while a source is set up field by
        /// field; switching it back on reports a change held back meanwhile once.
        /// </summary>
        public bool ShouldTriggerIOMessages
        {
            get { return _shouldTriggerIOMessages; }
            set
            {
                _shouldTriggerIOMessages = value;
                if (value && _changeHeldBack)
                {
                    RaiseChanged();
                }
            }
        }

        /// <summary>
        /// The PrintEngine.UDF data scheme of the source: its adapter (made for DataSourceType; delimited text while
        /// the type is still unknown) set to the file, delimiter and header row, the selected table and
        /// its columns (the selected ones, else all).
        /// </summary>
        public UdfDataScheme UdfDataScheme
        {
            get
            {
                if (_udfDataScheme == null || _udfDataSourceType != DataSourceType)
                {
                    IUdfDataAdapter newAdapter = CreateDataAdapter() ?? new DelimitedTextFileAdapter();
                    _udfDataScheme = new UdfDataScheme(newAdapter.TypeId) { DataAdapter = newAdapter };
                    _udfDataSourceType = DataSourceType;
                }

                var adapter = (DatabaseAdapterBase)_udfDataScheme.DataAdapter;
                adapter.DatabaseFile = Database;
                adapter.ConnectionString = ConnectionString;
                adapter.Delimiters = Delimiter;
                adapter.IsFirstRowHeader = IsFirstRowHeader;
                if (!ReferenceEquals(_udfDataScheme.TableToUse, SelectedTable))
                {
                    _udfDataScheme.Reset();
                    _udfDataScheme.TableToUse = SelectedTable;
                    var columns = SelectedTable == null ? Enumerable.Empty<DataSourceColumnMetadata>()
                        : SelectedColumns.Count > 0 ? SelectedColumns.Where(c => SelectedTable.Columns.Contains(c)) : SelectedTable.Columns;
                    foreach (var column in columns.ToList())
                    {
                        _udfDataScheme.AddUdfDataColumnInfo(column);
                    }
                }

                _udfDataScheme.LabelCopiesColumnName = LabelCopiesColumnName ?? string.Empty;
                _udfDataScheme.UseAllRecords = UseAllRecords;
                return _udfDataScheme;
            }
        }

        /// <summary>All records of the selected table, read from the source now.</summary>
        public UdfDataTable GetRecordsTable()
        {
            var scheme = UdfDataScheme;
            if (SelectedTable == null)
            {
                throw new InvalidOperationException("No table of the data source is selected.");
            }

            return scheme.DataAdapter.GetDataTable(SelectedTable, scheme);
        }

        /// <summary>The text of each record in the named column.</summary>
        public IReadOnlyList<string> GetColumnValues(string columnName)
        {
            var table = GetRecordsTable();
            int column = table.TableInfo.ColumnNames.ToList().IndexOf(columnName);
            if (column < 0)
            {
                throw new ArgumentException("The data source has no column '" + columnName + "'.", nameof(columnName));
            }

            return Enumerable.Range(0, table.RowCount).Select(row => table.GetRecord(column, row)?.Text ?? string.Empty).ToList();
        }

        /// <summary>Reads the source's tables and reports through OnError whether that works.</summary>
        public void CheckTablesInformationIsAccessible()
        {
            Exception error = null;
            try
            {
                AvailableTablesInformation.ToList();
            }
            catch (Exception e)
            {
                error = e;
            }

            if (ShouldTriggerIOMessages)
            {
                OnError?.Invoke(this, new DataSchemeErrorEventArgs(error != null, error));
            }
        }

        /// <summary>Drops the chosen columns, records, copies column, filters and sort order.</summary>
        public void ResetAll()
        {
            _selectedColumns.Clear();
            SelectedRecords.Clear();
            UseAllRecords = true;
            FilterCriteriaCollection = new List<FilterCriteria>();
            SortCriteriaCollection = new List<SortCriteria>();
            ExcludeDuplicateRows = false;
            LabelCopiesColumnName = string.Empty;
            _udfDataScheme?.Reset();
            RaiseChanged();
        }

        public object Clone()
        {
            var clone = new DataImportScheme(Name)
            {
                Author = Author,
                Description = Description,
                DataSourceType = DataSourceType,
                ConnectionString = ConnectionString,
                Database = Database,
                Delimiter = Delimiter,
                IsFirstRowHeader = IsFirstRowHeader,
                WasSavedFirstRowHeader = WasSavedFirstRowHeader,
                UseCustomSqlQuery = UseCustomSqlQuery,
                CustomSqlQuery = CustomSqlQuery,
                SelectedTable = SelectedTable,
                DuplicateDataOnSecondSide = DuplicateDataOnSecondSide,
                NumberOfCopies = NumberOfCopies,
                SequenceRepeats = SequenceRepeats,
                LabelStep = LabelStep,
                VerticalLabelsDown = VerticalLabelsDown,
                ProcessingDirection = ProcessingDirection,
                ExcludeDuplicateRows = ExcludeDuplicateRows,
                FilterCriteriaCollection = FilterCriteriaCollection.ToList(),
                SortCriteriaCollection = SortCriteriaCollection.ToList(),
                UseAllRecords = UseAllRecords,
                TargetObject = TargetObject,
                TargetSubObject = TargetSubObject,
                IsNew = IsNew,
                LabelCopiesColumnName = LabelCopiesColumnName,
            };
            clone._selectedColumns.AddRange(_selectedColumns);
            clone.SelectedRecords.AddRange(SelectedRecords);
            return clone;
        }

        private bool SetData<T>(ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaiseChanged();
                return true;
            }

            return false;
        }

        /// <summary>The selected table read from the source again, so that its columns follow the delimiter and header row.</summary>
        private void ReadSelectedTableAgain()
        {
            if (SelectedTable != null)
            {
                SelectedTable = AvailableTablesInformation.FirstOrDefault(t => t.Name == SelectedTable.Name && t.Schema == SelectedTable.Schema);
            }
        }

        private void RaiseChanged()
        {
            _changeHeldBack = !ShouldTriggerIOMessages;
            if (ShouldTriggerIOMessages)
            {
                OnChanged?.Invoke(this, new DataSchemeChangeEventArgs(DataSchemeChangeType.Data));
            }
        }
    }
}
