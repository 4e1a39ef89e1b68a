using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.Common;
using PrintEngine.UDF.Databinding.LayoutManagers;

namespace PrintEngine.UDF.Databinding
{
    /// <summary>
    /// Represents data source and binding scheme (data layout transformation).
    /// </summary>
    [Serializable]
    public class UdfDataScheme : ICloneable, IUdfSerializable
    {
        /// <summary>
        /// Subset of TableToUse columns picked for binding; AddUdfDataColumnInfo keeps it free of
        /// duplicates.
        /// </summary>
        private readonly List<DataSourceColumnMetadata> _columns;
        private UdfDataTable _resultTable;
        private IUdfDataLayoutManager _dataLayoutManager;
        private bool _refreshDateWhenOpened = false;
        private bool _refreshDataBeforePrinted = false;

        #region .ctors
        /// <summary>
        /// Initializes a new instance of the <see cref="UdfDataScheme"/> class.
        /// </summary>
        /// <param name="typeId">The type ID of the data adapter.</param>
        public UdfDataScheme(Guid typeId, int[] desiredLabelNumbers = null)
        {
            TypeId = typeId;
            SchemeId = Guid.NewGuid();
            _columns = new List<DataSourceColumnMetadata>();
            DataPlacement = new DataPlacementInfo();            
            // The desired label numbers are copied, so later changes to the caller's array do not
            // affect the scheme.
            SelectedRecords = desiredLabelNumbers != null ? new List<int>(desiredLabelNumbers) : new List<int>();
            // Set after DynamicProperties would be needed; the basic manager's ID skips the
            // property write, so DynamicProperties may still be null here.
            LayoutManager = new BasicDataLayoutManager();
            EditorId = string.Empty;
            LabelCopiesColumnName = string.Empty;
            CreationDate = DateTime.Now;
            DynamicProperties = new DynamicPropertiesHolder();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the ID of a data considered by this <see cref="UdfDataScheme"/> instance.
        /// </summary>
        public Guid TypeId { get; private set; }

        /// <summary>
        /// Gets or sets the ID of this <see cref="UdfDataScheme"/> instance.
        /// </summary>
        public Guid SchemeId { get; set; }

        /// <summary>
        /// Gets or sets the editor ID that was used to create this scheme.
        /// </summary>
        public string EditorId { get; set; }

        /// <summary>
        /// Gets or sets the column name that determines how many labels should be printed.
        /// </summary>
        public string LabelCopiesColumnName { get; set; }

        /// <summary>
        /// Gets or sets the scheme creation date and time.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the data layout manager that transfer data to label entities.
        /// </summary>
        public IUdfDataLayoutManager LayoutManager
        {
            get
            {
                return _dataLayoutManager;
            }

            set
            {
                if (_dataLayoutManager != value)
                {
                    _dataLayoutManager = value;
                    // Only non-default managers are recorded in the dynamic properties; switching
                    // back to the basic manager leaves any earlier ID in place.
                    if (_dataLayoutManager.Id != PrintEngine.Common.Constants.BasicDataLayoutManagerId)
                    {
                        DynamicProperties.SetProperty("LayoutManagerId", _dataLayoutManager.Id.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the data adapter.
        /// </summary>
        public IUdfDataAdapter DataAdapter { get; set; }

        /// <summary>
        /// When true, RefreshData ignores SelectedRecords and keeps every row.
        /// </summary>
        public bool UseAllRecords { get; set; }

        /// <summary>
        /// Row numbers used as the filter for the result table.
        /// </summary>
        public List<int> SelectedRecords { get; private set; }

        /// <summary>
        /// Gets the result data table.
        /// </summary>
        /// <remarks>The table is used by UDF lib library to bind its columns with UDF entities.</remarks>
        public UdfDataTable ResultTable => _resultTable;

        /// <summary>
        /// Source table whose columns may be added to Columns; must be set before
        /// AddUdfDataColumnInfo is called.
        /// </summary>
        public DataSourceTableMetadata TableToUse { get; set; }

        /// <summary>
        /// Gets the collection of the columns of the selected data source table.
        /// </summary>
        public IEnumerable<DataSourceColumnMetadata> Columns => _columns;

        /// <summary>
        /// Gets or sets the data placement information.
        /// </summary>
        public DataPlacementInfo DataPlacement { get; set; }

        /// <summary>
        /// Gets or sets height this scheme need to refesh data when it opened.
        /// </summary>
        public bool RefreshDataWhenOpened
        {
            set
            {
                _refreshDateWhenOpened = value;
            }

            get
            {
                return _refreshDateWhenOpened;
            }
        }

        /// <summary>
        /// Gets or sets height this scheme need to refesh data before it printed.
        /// </summary>
        public bool RefreshDataBeforePrinted
        {
            set
            {
                _refreshDataBeforePrinted = value;
            }

            get
            {
                return _refreshDataBeforePrinted;
            }
        }

        /// <summary>
        /// Open key/value bag stored in the file from schema 57 on.
        /// </summary>
        public DynamicPropertiesHolder DynamicProperties { get; private set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Adds the reference to <see cref="DataSourceColumnMetadata"/> instance to the list of columns available for the addition of data to the current UDF.
        /// </summary>
        /// <param name="dataSourceColumnMetadata"><see cref="DataSourceColumnMetadata"/> instance.</param>
        public void AddUdfDataColumnInfo(DataSourceColumnMetadata dataSourceColumnMetadata)
        {
            // Membership uses Equals, so the column must match one held by TableToUse, not just
            // share its name.
            if (TableToUse != null && TableToUse.Columns.Any(c => c.Equals(dataSourceColumnMetadata)))
            {
                // Adding an already present column is a silent no-op.
                if (!_columns.Any(c=>c.Equals(dataSourceColumnMetadata)))
                {
                    _columns.Add(dataSourceColumnMetadata);
                }
            }
            else
            {
                throw new InvalidOperationException("The TableToUse is null or doesn't contain the specified 'udfDataColumnInfo'.");
            }
        }

        /// <summary>
        /// Removes the reference to the specified <see cref="DataSourceColumnMetadata"/> instance from the list of columns available for the addition of data to the current UDF.
        /// </summary>
        /// <param name="dataSourceColumnMetadata">The <see cref="DataSourceColumnMetadata"/> instance.</param>
        public void RemoveUdfDataColumnInfo(DataSourceColumnMetadata dataSourceColumnMetadata)
        {
            // List.Remove also uses Equals, so the check only avoids a pointless call.
            if (_columns.Any(c => c.Equals(dataSourceColumnMetadata)))
            {
                _columns.Remove(dataSourceColumnMetadata);
            }
        }

        /// <summary>
        /// Removes references to <see cref="DataSourceColumnMetadata"/> instances from the list of columns available for the addition of data to the current UDF.
        /// </summary>
        public void Reset()
        {
            LabelCopiesColumnName = string.Empty;
            _columns.Clear();
            SelectedRecords.Clear();
            // TableToUse, the adapter and the result table are kept; only selections and placement
            // go back to defaults.
            DataPlacement = new DataPlacementInfo();
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Clones the specified <see cref="UdfDataScheme"/> instance.
        /// </summary>
        /// <returns>New instance of the <see cref="UdfDataScheme"/>.</returns>
        public UdfDataScheme Clone()
        {
            // Passing null gives an empty SelectedRecords; it is refilled below.
            var clone = new UdfDataScheme(TypeId, null);
            clone.DataAdapter = (IUdfDataAdapter)DataAdapter.Clone();
            clone.SelectedRecords.AddRange(SelectedRecords);
            if (ResultTable == null)
            {
                // This refreshes the original, not only the clone, so the original's ResultTable
                // may change as a side effect.
                RefreshData();
            }
            clone._resultTable = ResultTable?.Clone();
            clone.TableToUse = TableToUse != null ? TableToUse.Clone() : null;
            // Columns are matched by name in the cloned table, because AddUdfDataColumnInfo only
            // accepts columns owned by the clone's TableToUse.
            if (clone.TableToUse != null)
            {
                foreach (var udfDataColumnInfo in Columns)
                {
                    var columnInfo = clone.TableToUse.Columns.FirstOrDefault(x=>x.Name == udfDataColumnInfo.Name);
                    if (columnInfo != null)
                        clone.AddUdfDataColumnInfo(columnInfo);
                }
            }
            // The layout manager instance is shared between the original and the clone.
            clone.LayoutManager = LayoutManager; 
            clone.DataPlacement = DataPlacement.Clone();
            clone.SchemeId = SchemeId;
            clone.EditorId = EditorId;
            clone.LabelCopiesColumnName = LabelCopiesColumnName;
            clone.CreationDate = CreationDate;
            clone.UseAllRecords = UseAllRecords;
            // Replaces the list filled earlier with an equal new copy.
            clone.SelectedRecords = SelectedRecords.ToList();
            clone.RefreshDataBeforePrinted = RefreshDataBeforePrinted;
            clone.RefreshDataWhenOpened = RefreshDataWhenOpened;
            clone.DynamicProperties = DynamicProperties.Clone();
            return clone;
        }

        #endregion

        #region IUdfSerializable Members

        /// <summary>
        /// Initializes the instance with data from the specified binary reader (deserialization).
        /// </summary>
        /// <param name="reader">Source binary reader.</param>
        /// <param name="context">Bag with some serialization-related information.</param>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Read order must mirror Serialize; newer fields are gated by schema version so older
            // files still load.
            SchemeId = reader.ReadGuid();
            var dataAdapterTypeId = reader.ReadGuid();

            try
            {
                // A null adapter from the factory fails on the next line and is reported through
                // the same wrapper exception.
                DataAdapter = DataBindingFactory.GetAdapter(dataAdapterTypeId);
                DataAdapter.Deserialize(reader, context);
            }
            catch (Exception e)
            {
                throw new Exception($"Cannot load data adapter with ID = {dataAdapterTypeId}", e);
            }
            SelectedRecords.Clear();
            // A negative count reads no records.
            int count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                int label = reader.ReadInt32();
                SelectedRecords.Add(label);
            }

            _resultTable = new UdfDataTable();
            _resultTable.Deserialize(reader, context);
            DataPlacement.Deserialize(reader, context);            

            // Before schema 40, TypeId keeps the value passed to the constructor.
            if (context.UdfSchemaVersion >= 40)
            {                
                TypeId = reader.ReadGuid();
            }
            if (context.UdfSchemaVersion >= 41)
            {
                bool isTableToUseSet = reader.ReadBoolean();
                if (isTableToUseSet)
                {
                    TableToUse = new DataSourceTableMetadata(string.Empty, string.Empty);
                    TableToUse.Deserialize(reader, context);
                }

                int columnsCount = reader.ReadInt32();

                for (int i = 0; i < columnsCount; i++)
                {
                    string columnName = reader.ReadString();                    
                    // Column names must exist in TableToUse; First throws on an unknown name, and
                    // on a missing table TableToUse is null.
                    DataSourceColumnMetadata columnInfo = TableToUse.Columns.First(x => x.Name == columnName);
                    AddUdfDataColumnInfo(columnInfo);
                }
            }

            if (context.UdfSchemaVersion >= 55)
            {
                RefreshDataWhenOpened = reader.ReadBoolean();
                RefreshDataBeforePrinted = reader.ReadBoolean();
            }

            if (context.UdfSchemaVersion >= 57)
            {
                EditorId = reader.ReadString();
                LabelCopiesColumnName = reader.ReadString();
                CreationDate = reader.ReadDateTime();
                UseAllRecords = reader.ReadBoolean();
                DynamicProperties.Deserialize(reader, context);
            }
        }

        /// <summary>
        /// Serializes the instance and writes it to the specified binary writer.
        /// </summary>
        /// <param name="writer">Target binary writer.</param>
        /// <param name="context">Bag with some serialization-related information.</param>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(SchemeId);
            // The adapter type ID is written ahead of its data so Deserialize can create the right
            // adapter before reading it.
            writer.Write(DataAdapter.TypeId);
            DataAdapter.Serialize(writer, context);
            int labelCount = SelectedRecords.Count;
            writer.Write(labelCount);

            foreach (int label in SelectedRecords)
            {
                writer.Write(label);
            }

            // Always writes a table, even if none was loaded, because the reader expects one; an
            // empty placeholder is created and kept.
            if (_resultTable == null)
            {
                _resultTable = new UdfDataTable();
                _resultTable.TableInfo = new DataSourceTableMetadata(string.Empty, string.Empty);
            }

            _resultTable.Serialize(writer, context);
            DataPlacement.Serialize(writer, context);
            writer.Write(TypeId);
            writer.Write(TableToUse != null);

            if (TableToUse != null)
            {
                TableToUse.Serialize(writer, context);
            }

            // Only names are stored; on load they are resolved against the restored TableToUse.
            writer.Write(Columns.Count());
            foreach (DataSourceColumnMetadata column in Columns)
            {
                writer.Write(column.Name);
            }
            writer.Write(RefreshDataWhenOpened);
            writer.Write(RefreshDataBeforePrinted);
            writer.Write(EditorId ?? string.Empty);
            writer.Write(LabelCopiesColumnName ?? string.Empty);
            writer.Write(CreationDate);
            writer.Write(UseAllRecords);
            DynamicProperties.Serialize(writer, context);
        }

        #endregion

        public IEnumerable<DataSourceTableMetadata> GetTablesInformation()
        {
            return DataAdapter.GetTablesInformation(this);
        }

        /// <summary>
        /// Refreshes data cached in the scheme (calls <see cref="IUdfDataAdapter.GetDataTable(DataSourceTableMetadata, UdfDataScheme)"/> on the scheme's
        /// <see cref="DataAdapter"/> instance and updates its <see cref="ResultTable"/>).
        /// </summary>
        /// <returns>_resultTable object before refresh.</returns>
        public UdfDataTable RefreshData()
        {
            UdfDataTable beforeRefresh = _resultTable;
            // Replaces the cache; the previous table is returned so callers can compare or
            // restore.
            _resultTable = DataAdapter.GetDataTable(TableToUse, this);
            
            // An empty selection means every row is kept, the same as UseAllRecords.
            if (!UseAllRecords && SelectedRecords != null && SelectedRecords.Count > 0)
            {
                _resultTable.ApplyRowRangesFilter(SelectedRecords);
            }

            return beforeRefresh;
        }

        /// <summary>
        /// Sets the value of the specified cell.
        /// </summary>
        /// <param name="col">Target column.</param>
        /// <param name="row">Target row.</param>
        /// <param name="data">Cell value.</param>
        public void SetRecordValue(int col, int row, RichTextDocument data)
        {
            // Writes are dropped silently when no data has been loaded.
            if (ResultTable == null) return;
            ResultTable.SetRecord(col, row, data);            
        }

        /// <summary>
        /// Gets the value of the specified cell.
        /// </summary>
        /// <param name="col">Target column.</param>
        /// <param name="row">Target row.</param>
        /// <returns></returns>
        public RichTextDocument GetRecordValue(int col, int row)
        {
            return ResultTable?.GetRecord(col, row);
        }

        [Obsolete]
        public void SetResultsTable(UdfDataTable table)
        {
            _resultTable = table;
        }

        /// <summary>
        /// Applies current data scheme to the specified design.
        /// </summary>
        /// <param name="design">The design where data scheme should be applied.</param>
        /// <param name="affectedLabelNumbers">Labels affected by bindings.</param>
        /// <returns>IEnumerabele DeletedEntity list.</returns>
        /// <remarks>After this method is invoked new data is bound to appropriate label entities. Old data is excluded. Old label entities bound to new data scheme remain intact.</remarks>
        public IEnumerable<DeletedEntity> ApplyDataSchemeToDesign(Design design, int[] affectedLabelNumbers)
        {
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();

            // This block prevents that no checkbox was set when apllying a scheme 
            // and hence no fields were being added to the design. This block ensures that 
            // atleast ine checkbox atleast will hte checked by defaukt
            if (!Columns.Any())
            {
                if (TableToUse != null)
                {
                    foreach (var udfDataColumnInfo in TableToUse.Columns)
                    {
                        AddUdfDataColumnInfo(udfDataColumnInfo);
                    }
                }
            }

            IEnumerable<DeletedEntity> deleted;

            // Reapplying a scheme with the same ID first removes its old entities; they are kept
            // to restore their layout below.
            if (design.GetDataScheme(SchemeId) != null)
            {

                // If data scheme with the specified Id exists then this ApplyDataSchemeToDesign will just update it.
                // But all the label entities previously bound to this data scheme must be removed first.

                foreach (Region region in design.Regions)
                {
                    deleted = region.RemoveBoundLabelEntities(SchemeId);
                    deletedEntities.AddRange(deleted);
                }
                design.RemoveDataScheme(SchemeId);
            }

            // Adding the scheme. If data scheme with the specified Id exists then it will just be updated.
            design.AddDataScheme(this);

            // Application of the layout. The result contains the list of bound entities that were updated/created during data scheme application.            
            IEnumerable<DeletedEntity> applied = this.LayoutManager.Apply(this, design, affectedLabelNumbers);
            
            // restoring text justivy rects from deleted elements
            var oldTextElements = deletedEntities.Where(r => r.LabelEntity is RichTextEntity).ToLookup(r =>
            {
                var text = (RichTextEntity)r.LabelEntity;
                return (text.DataRow, text.LineNumber);
            });
            // restoring z-order and position of bound entities from deleted elements
            var oldBoundElements = deletedEntities.Where(r => r.LabelEntity is IDataBoundEntity).ToLookup(r =>
            {
                var bound = (IDataBoundEntity)r.LabelEntity;
                return (bound.DataRow, bound.DataColumn);
            });
            foreach (Region region in design.Regions)
            {
                foreach (EntityBase ent in region.LabelEntities)
                {
                    if (ent is ZoneContainerEntity z)
                        foreach (var zEnt in z.LabelEntities)
                        {
                            if ( zEnt is RichTextEntity richText && richText.TextJustificationBounds == System.Windows.Rect.Empty)
                            {
                                var oldEnt = oldTextElements[(richText.DataRow, richText.LineNumber)].FirstOrDefault()?.LabelEntity as RichTextEntity;
                                if (oldEnt != null)                               
                                    richText.TextJustificationBounds = oldEnt.TextJustificationBounds;
                            }
                        }

                    if (ent is IDataBoundEntity boundEnt && SchemeId == boundEnt.DataSchemeId)
                    {
                        var oldBound = oldBoundElements[(boundEnt.DataRow, boundEnt.DataColumn)].FirstOrDefault()?.LabelEntity;
                        if (oldBound != null)
                        {
                            ent.ZOrder = oldBound.ZOrder;
                            ent.Position = oldBound.Position;
                        }
                    }
                }
            }


            // Union drops duplicates that appear both as deleted and as returned by the layout.
            return deletedEntities.Union(applied);
        }

        /// <summary>
        /// Builds the list of label numbers that are affected by the scheme.
        /// </summary>
        /// <param name="columnsPerSheet">Number of image columns per sheet.</param>
        /// <returns>The list of label numbers that are affected by the scheme.</returns>
        public int[] BuildListOfAffectedLabelNumbers(int columnsPerSheet)
        {
            // Returns null rather than an empty array when no data has been loaded.
            if (ResultTable != null)
            {

                return BuildListOfAffectedLabelNumbers(ResultTable.RowCount, columnsPerSheet);
            }
            else return null;
        }

        public int[] BuildListOfAffectedLabelNumbers(int rowCount, int columnsPerSheet)
        {
            int[] numbers = null;

            if (DataPlacement.RowMode)
            {
                // Row mode takes one label per sheet row: start 3, 2 rows, 1 copy, 1 repeat, 4
                // columns gives range 3..10 filtered to 3 and 7.
                numbers = Enumerable.Range(DataPlacement.StartLabelNumber, checked(DataPlacement.SequenceRepeats * rowCount * DataPlacement.NumberOfCopies * columnsPerSheet)).Where(x => (x - DataPlacement.StartLabelNumber) % columnsPerSheet == 0).ToArray();
            }
            else
            {
                if (DataPlacement.ProcessingDirection == LabelProcessingDirection.Horizontal || DataPlacement.ProcessingDirection == LabelProcessingDirection.Vertical && DataPlacement.VerticalLabelsDown == 1)
                {
                    // Serialized data skips SequenceRepeats so label positions keep matching the
                    // serialized records.
                    if (DataAdapter.TypeId == DataBindingConstants.SerializedDataAdapterTypeId)
                    {
                        // We should not apply SequenceRepeats for serialized print since it will break labels position feature
                        numbers = Enumerable.Range(DataPlacement.StartLabelNumber, checked(rowCount * DataPlacement.NumberOfCopies * DataPlacement.LabelStep)).Where(x => (x - DataPlacement.StartLabelNumber) % DataPlacement.LabelStep == 0).ToArray();
                    }
                    else
                    {
                        // Example: start 1, step 2, 3 rows, 1 copy, 1 repeat gives range 1..6
                        // filtered to 1, 3, 5.
                        numbers = Enumerable.Range(DataPlacement.StartLabelNumber, checked(DataPlacement.SequenceRepeats * rowCount * DataPlacement.NumberOfCopies * DataPlacement.LabelStep)).Where(x => (x - DataPlacement.StartLabelNumber) % DataPlacement.LabelStep == 0).ToArray();
                    }
                }
                else // vertical processing
                {
                    int step = DataPlacement.LabelStep;
                    int verticalStep = checked(DataPlacement.VerticalLabelsDown * step);
                    // checked arithmetic turns a product too large for int into an
                    // OverflowException instead of a wrong array size.
                    int size = checked(DataPlacement.SequenceRepeats * rowCount * DataPlacement.NumberOfCopies);
                    numbers = new int[size];

                    int current = 0;
                    int topLabelNumber = DataPlacement.StartLabelNumber;

                    while (current < size)
                    {
                        // Fills one column top-down: with 4 columns, 2 labels down and step 1 from
                        // label 0, it yields 0 then 4.
                        for (int j = 0; j < verticalStep; j += step)
                        {
                            numbers[current] = topLabelNumber + j * columnsPerSheet;
                            current++;

                            if (current >= size)
                            {
                                break;
                            }
                        }
                        // At the last column the next top label jumps down a full block of rows to
                        // the first column; otherwise it moves one column right.
                        if ((topLabelNumber + 1) % columnsPerSheet == 0)
                        {
                            topLabelNumber += verticalStep * columnsPerSheet - (topLabelNumber % columnsPerSheet);
                        }
                        else
                        {
                            topLabelNumber++;
                        }
                    }
                }
            }
            return numbers;
        }

        /// <summary>
        /// Updates the data returned by data adapter and compre it to result table.
        /// </summary>
        /// <returns> <see langword="true" /> if resulttable contains data from source, otherwise ,<see langword="false" />.</returns>
        public bool CheckHasUpdates()
        {
            // The refresh runs on a clone so the current ResultTable stays unchanged for the
            // comparison.
            var dataSchemeClone = Clone();
            dataSchemeClone.RefreshData();

            return !ResultTable.ContainsData(dataSchemeClone.ResultTable);
        }
    }
}
