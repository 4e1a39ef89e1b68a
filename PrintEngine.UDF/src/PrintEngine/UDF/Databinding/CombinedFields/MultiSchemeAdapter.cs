using PrintEngine.UDF.Databinding.DateTimeData;
using PrintEngine.UDF.Databinding.SerializedData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrintEngine.UDF.Databinding.CombinedFields
{
    /// <summary>
    /// Combines several child data schemes into one text column, producing one concatenated string
    /// per row for batch printing.
    /// </summary>
    [Serializable]
    public class MultiSchemeAdapter : IUdfDataAdapter, ICloneable, IUdfSerializable
    {
        private const string ADVANCED_IMPORT_ID = "AdvancedImport";
        private const string COMBINE_FIELD_ID = "CombineFields";

        private readonly List<DataSourceTableMetadata> _tables;
        private readonly List<UdfDataScheme> _schemes;

        private const string _defaultTableName = "T1";
        private const string _defaultColumnName = "C1";

        /// <summary>
        /// Always exposes a single table with one string column, so every combined row lands in
        /// column 0 of that table.
        /// </summary>
        public MultiSchemeAdapter()
        {
            var columnMetadata = new DataSourceColumnMetadata()
            {
                Name = _defaultColumnName,
                DataType = typeof(string).ToString()
            };

            List<DataSourceColumnMetadata> columns = new List<DataSourceColumnMetadata>() {columnMetadata};

            var tableMetadata = new DataSourceTableMetadata(_defaultTableName, string.Empty, columns);

            _tables = new List<DataSourceTableMetadata>() { tableMetadata };

            CombineFields = new SerializedCombinedFields();
            _schemes = new List<UdfDataScheme>();
        }

        public IList<UdfDataScheme> Schemes
        {
            get
            {
                return _schemes;
            }
        }

        public SerializedCombinedFields CombineFields { get; private set; }

        #region IDataAdapter Members

        public Guid TypeId
        {
            get
            {
                return DataBindingConstants.MultiSchemeAdapterTypeId;
            }
        }

        /// <summary>
        /// Builds a fresh adapter and copies fields and schemes into it, so the clone shares no
        /// child scheme or field with this instance.
        /// </summary>
        public object Clone()
        {
            MultiSchemeAdapter newAdapter = new MultiSchemeAdapter();
            newAdapter.CombineFields = this.CombineFields.Clone();
            newAdapter._schemes.AddRange(this.Schemes.Select(item => (UdfDataScheme)item.Clone()));
            return newAdapter;
        }

        /// <summary>
        /// The table and scheme arguments only feed the refresh; the result always uses the
        /// adapter's own single-column layout.
        /// </summary>
        public UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            UdfDataTable retValue = new UdfDataTable();
            // Columns are cloned so callers editing the returned metadata do not alter the
            // adapter's table.
            var columns = _tables.First().Columns.Select(col => col.Clone()).ToList();
            DataSourceTableMetadata newTableInfo = new DataSourceTableMetadata(_tables.First().Name,
                _tables.First().Schema, columns);
            retValue.TableInfo = newTableInfo;

            // Child data is refreshed here only when exactly one scheme is held; with several, the
            // caller must refresh first.
            if (Schemes.Any() && Schemes.Count == 1)
                RefreshData(scheme);

            IEnumerable<string> combinedRows = GetCombinedStringRows();

            foreach (var rowValue in combinedRows)
            {
                UdfDataRow row = retValue.AddNewRow();

                RichTextDocument richTextData = new RichTextDocument() { Text = rowValue };

                row.SetData(0, richTextData);
            }

            return retValue;
        }


        public IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            return _tables;
        }



        /// <summary>
        /// Reports data whenever any child scheme exists, even if every child table is empty.
        /// </summary>
        public bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            return Schemes.Any();
        }
        #endregion

        /// <summary>
        /// Date and time values are copied into their fields after each refresh so the stored value
        /// tracks the current expression.
        /// </summary>
        public void RefreshCombinedFieldsData() 
        {
            foreach (var childScheme in Schemes)
            {
                childScheme.RefreshData();

                if (childScheme.DataAdapter is DateTimeDataAdapter)
                {
                    var field = CombineFields.Where(a => a.SchemeId == childScheme.SchemeId).FirstOrDefault();
                    if (field != null)
                        field.Value = ((childScheme.DataAdapter as DateTimeDataAdapter).Expression.Value);
                }
            }    
        }
        /// <summary>
        /// Reads in the same order Serialize writes: the fields first, then a scheme count and each
        /// scheme.
        /// </summary>
        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            this.CombineFields.Deserialize(reader, context);


            int schemesCount = reader.ReadInt32();

            this.Schemes.Clear();
            for (int i = 0; i < schemesCount; i++)
            {
                // A placeholder scheme is created and then filled from the stream.
                UdfDataScheme scheme = new UdfDataScheme(Guid.Empty, null);
                scheme.Deserialize(reader, context);
                this.Schemes.Add(scheme);

            }
        }

        /// <summary>
        /// The write order must match Deserialize exactly, or loading reads the wrong values.
        /// </summary>
        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            this.CombineFields.Serialize(writer, context);

            writer.Write(Schemes.Count);
            foreach(var scheme in Schemes)
            {
                scheme.Serialize(writer, context);
            }
        }

        #region private methods
        /// <summary>
        /// Refreshes child schemes and trims advanced-import results to a single column; any
        /// failure is wrapped in MultiSchemeAdapterException.
        /// </summary>
        private void RefreshData(UdfDataScheme scheme = null)
        {
            foreach (UdfDataScheme childScheme in Schemes)
            {
                try
                {
                    // Counters are skipped here because GenerateCounterTemporalTable refreshes
                    // them itself and restores their state afterwards.
                    if (!(childScheme.DataAdapter is SerializedCounterDataAdapter) && childScheme.EditorId != COMBINE_FIELD_ID)
                        childScheme.RefreshData();

                    //if a scheme is specified for the multischemeadapter update the refresh properties
                    // to reflect the child values
                    if (scheme != null)
                    {
                        // With several children the last one processed decides the refresh flags
                        // of the combined scheme.
                        scheme.RefreshDataWhenOpened = childScheme.RefreshDataWhenOpened;
                        scheme.RefreshDataBeforePrinted = childScheme.RefreshDataBeforePrinted;
                    }

                    //if the scheme is using the advanced import we need to find the right column
                    //because after every refresh this column may change
                    if (childScheme.EditorId.Equals(ADVANCED_IMPORT_ID))
                    {
                        //get the column we should use to refresh
                        var columnInfo = childScheme.TableToUse.Columns.Where(c => c.Name.Trim().Equals(childScheme.Columns.FirstOrDefault().Name.Trim())).FirstOrDefault();
                        // IndexOf returns -1 when no column matches, which makes
                        // ElementAtOrDefault yield null below and drop every row.
                        int newColumnIndex = childScheme.TableToUse.Columns.IndexOf(columnInfo);
                        //if there's a combined field that points to a specidic column use that index
                        if(childScheme.Columns.Count() > 1)
                        {
                            var combinedField = CombineFields.Where(a => a.SchemeId == childScheme.SchemeId).FirstOrDefault();
                            // A per-entity column index stored in the dynamic properties overrides
                            // the name match.
                            if (combinedField != null && childScheme.DynamicProperties.ContainsStringPropertyKey(combinedField.LabelEntityId.ToString()))
                                newColumnIndex = childScheme.DynamicProperties.GetIntProperty(combinedField.LabelEntityId.ToString());
                        }

                        var rowCount = childScheme.ResultTable.RowCount;
                        List<UdfDataRow> newRows = new List<UdfDataRow>();
                        for (int i = 0; i < rowCount; i++)
                        {
                            //only store the data contained in the right column selected by advanced import
                            UdfDataRow added = new UdfDataRow(1);
                            // Rows without a value in the chosen column are dropped, so the result
                            // table can end up shorter than before.
                            var currentColumn = childScheme.ResultTable.RowData.ElementAtOrDefault(i).ColumnData.ElementAtOrDefault(newColumnIndex);
                            added.SetData(0, currentColumn);
                            if(currentColumn != null)
                                newRows.Add(added);
                        }
                        // Overwrites the child result with one-column rows; the result holds only
                        // the chosen column afterwards.
                        childScheme.ResultTable.RowData = newRows;
                    }
                }
                catch (Exception ex)
                {
                    throw new MultiSchemeAdapterException("Cannot get tables information", this, ex);
                }
            }

        }
        /// <summary>
        /// Row count is the largest of all child row counts and counter lengths, at least 1; e.g.
        /// tables of 3 and 5 rows with a 7-row counter give 7 rows.
        /// </summary>
        private IEnumerable<string> GetCombinedStringRows()
        {
            int minRows = 1;

            if (Schemes.Count > 0)
            {
                //calculate the maxrows between all non-counter schemes
                var normalSchemes = Schemes.Where(s => !(s.DataAdapter is SerializedCounterDataAdapter));
                if (normalSchemes.Count() > 0)
                {
                    int maxRowsWithoutCounter = normalSchemes.Max(s => s.ResultTable.RowCount);
                    minRows = minRows < maxRowsWithoutCounter ? maxRowsWithoutCounter : minRows;
                }
                //if there's counters then we need to calculate the max rows of these ones too
                // it will be the maximum between the counters length and the current maxrows
                var countersSchemes = Schemes.Where(s => (s.DataAdapter is SerializedCounterDataAdapter));
                if (countersSchemes.Count() > 0)
                {
                    int maxRowsForCounters = countersSchemes.Max(s => (s.DataAdapter as SerializedCounterDataAdapter).CounterTable.RowCount);
                    minRows = minRows < maxRowsForCounters ? maxRowsForCounters : minRows;
                }
     
            }

            //generate a temp table to handle counter data because it may contain more rows if it's configured
            GenerateCounterTemporalTable(Schemes, minRows);

            //obtain the list of results rows for each scheme
            List<IEnumerable<UdfDataRow>> listOfResultsRows = new List<IEnumerable<UdfDataRow>>();
            foreach(var scheme in Schemes)
            {
                listOfResultsRows.Add(scheme.ResultTable.RowData);
            }

            List<string> combinedStrings = new List<string>();
            for (int row = 0; row < minRows; row++)
            {
                //in every row, concatenate the rows of each result table
                StringBuilder rowValue = new StringBuilder();
                foreach (var field in CombineFields)
                {
                    // A field with no scheme is fixed text and repeats unchanged on every row.
                    if (field.SchemeId == Guid.Empty)
                    {
                        if (field.IsUnique)
                            rowValue.Append(field.UniqueValue);
                        else
                            rowValue.Append(field.Value);
                    }
                    else
                    {

                        var currentScheme = Schemes.FirstOrDefault(s => s.SchemeId == field.SchemeId);
                        //if there re more than one scheme with the same id, we should tanke the current scheme from the index
                        if (Schemes.Where(s => s.SchemeId == field.SchemeId).Count() > 1)
                        {
                            // When several schemes share an id, SchemeIndex picks the one; an
                            // index outside Schemes throws.
                            currentScheme = Schemes[field.SchemeIndex];
                        }

                        if (currentScheme != null)
                        {
                            // the datetime dynamic data is an exception in this row concatenation.
                            // in this case, the value is always the value in the first row
                            // because the value won't change in the next rows
                            if (currentScheme.DataAdapter is DateTimeDataAdapter)
                            {
                                // A date and time value is taken from the first row on every
                                // output row.
                                var automtablRow = currentScheme.ResultTable.RowData.ElementAtOrDefault(0);
                                if(automtablRow != null)
                                {
                                    var temporalTableValue = automtablRow.GetData(0).Text;
                                    rowValue.Append(temporalTableValue);
                                }
                            }
                            else
                            {
                                // Shorter child tables yield null past their end, so that field
                                // adds nothing to later rows.
                                var automatableRow = currentScheme.ResultTable.RowData.ElementAtOrDefault(row);

                                //is adavanced import the scheme should store it's original data that contains all columns
                                if (currentScheme.EditorId == ADVANCED_IMPORT_ID && listOfResultsRows.Any())
                                    automatableRow = listOfResultsRows[field.SchemeIndex].ElementAtOrDefault(row);

                                if (automatableRow != null)
                                {
                                    int columnIndex = 0;
                                    if (automatableRow.ColumnData.Count() > 1)
                                    {
                                        // A column index of 0 means unset, so the first column of
                                        // a multi-column row can only be chosen by name.
                                        if (field.ColumnIndex != 0)
                                            columnIndex = field.ColumnIndex;
                                        else
                                        {
                                            columnIndex = currentScheme.TableToUse.Columns.IndexOf(currentScheme.TableToUse.Columns.Where(c => c.Name.Trim().Equals(currentScheme.Columns.FirstOrDefault()?.Name.Trim()))
                                                    .FirstOrDefault());
                                        }
                                    }

                                    var value = automatableRow.GetData(columnIndex).Text;
                                    //only the advanced import (input maually) should set the value
                                    //so then is exported to the db/excel
                                    if(currentScheme.EditorId != ADVANCED_IMPORT_ID)
                                        field.Value = value;

                                    rowValue.Append(value);
                                }

                            }
                        }
                    }
                }

                combinedStrings.Add(rowValue.ToString());

            }

            return combinedStrings;
        }

        /// <summary>
        ///     Counters has an special behaviour in a multischema field because when the multischema 
        ///     increments, the counter also should be incremented even if the actual multischema 
        ///     row is not consumed
        /// 
        /// </summary>
        private void GenerateCounterTemporalTable(IList<UdfDataScheme> schemesInMultiScheme, int maxRows)
        {
            foreach (var scheme in schemesInMultiScheme)
            {
                bool isCounterdataAdapter = scheme.DataAdapter is SerializedCounterDataAdapter;

                if (isCounterdataAdapter)
                {
                    //get the current start and increment values before refresh the counter
                    var continuation = CounterHelper.GetCounterCurrentValues(scheme);
                    // Restoring before generating starts the preview from the counter's current
                    // value.
                    CounterHelper.RestoreCounterCurrentValues(scheme, continuation);


                    //the first row always should be the current value
                    //the cached Temporal table already has the current value in this table
                    //call for getting the nextvalue like this is only a way to store the
                    //state of the current and increments

                    //this is to preview the number for the next row to print in all schemes
                    //then restore the counter back to it's current state
                    //the temporal table would be used during the current session
                    //so the user will be
                    // able to see what would be a discrepancy between counters and autobatching rows
                    for (int i = 0; i < maxRows; i++)
                    {
                        var counter = scheme.DataAdapter as SerializedCounterDataAdapter;
                        var temporalCounter = counter.AddNextValue();
                    }

                    // The flag makes the refresh load the table of previewed values.
                    scheme.DynamicProperties.SetProperty("UseCurrentDataTable", true);
                    scheme.RefreshData();
                    // Restored again so printing later starts from the same value as before the
                    // preview.
                    CounterHelper.RestoreCounterCurrentValues(scheme, continuation);

                }
            }
        }


        #endregion

    }
}
