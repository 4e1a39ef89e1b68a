/*
 * Holds the bound values of a label design as a DataTable whose column 0 carries the label numbers
 * and is the unique primary key. Each further column holds RichTextDocument cells and has its own
 * ColumnId. Label numbers are kept in step with label inserts and deletes by shifting column 0.
 * Clone keeps the table's ID and its column IDs, while Copy issues new ones and reports a map from
 * the old column IDs to the new ones. Serialize and Deserialize use one binary layout: the ID, the
 * scheme type and its data, the column names and IDs, then each row's label number and its cells,
 * each cell preceded by a null flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using PrintEngine.UDF.Obsolete.LinkedData;

namespace PrintEngine.UDF.LinkedData
{
    [Serializable]
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class DataboundTable : IDataboundTable, ICloneable
    {
        public const string LabelNumberColumnName = "Label_Number_Column";

        /// <summary>
        /// Each new instance gets a fresh ID and starts with only the label-number column.
        /// </summary>
        public DataboundTable()
        {
            ID = Guid.NewGuid();
            PreInitTable();
        }

        /// <summary>
        /// Set privately again by Clone and Deserialize.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// Returns Guid.Empty while no scheme is assigned.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                if (Scheme != null)
                    return Scheme.TypeId;

                return Guid.Empty;
            }
        }

        public SchemeObjectBase Scheme { get; set; }

        public DataTable Table { get; private set; }

        /// <summary>
        /// Yields column 0 of each row in row order. This relies on every row having an int label
        /// number.
        /// </summary>
        public IEnumerable<int> LabelNumbers
        {
            get
            {
                foreach (DataRow row in Table.AsEnumerable())
                    yield return (int) row[0];
            }
        }

        /// <summary>
        /// Returns null when no column has the ID. Cast throws if any column in the table is not a
        /// DataboundColumn.
        /// </summary>
        public DataboundColumn FindDataboundColumnById(Guid columnId)
        {
            return Table.Columns.Cast<DataboundColumn>().Where(column => column.ColumnId.Equals(columnId))
                               .FirstOrDefault();
        }

        /// <summary>
        /// The name match ignores case, so "Price" finds a column named "PRICE".
        /// </summary>
        public DataboundColumn FindDataboundColumnByName(string columnName)
        {
            return Table.Columns.Cast<DataboundColumn>().Where(column => column.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

        }

        /// <summary>
        /// Raises by one every label number at or above labelNumber. For example, labels 3, 4, 7
        /// with an insert at 4 become 3, 5, 8. The change runs inside DisableConstraints because a
        /// single shift can meet a key that still exists, such as 4 moving to 5 while 5 is not yet
        /// moved.
        /// </summary>
        public void AdjustDataForInsertedLabels(int labelNumber)
        {
            using (Table.DisableConstraints())
            {
                foreach (DataRow row in Table.AsEnumerable())
                {
                    int currentLabelNumber = (int) row[0];
                    if (currentLabelNumber >= labelNumber)
                    {
                        row[0] = currentLabelNumber + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the row for labelNumber, keeping a copy of its values, then lowers every higher
        /// label by one. For example, labels 3, 4, 7 with 4 deleted return row 4's values and leave
        /// 3, 6. With no matching row it returns null but still shifts the higher labels.
        /// </summary>
        public object[] AdjustDataForDeletedLabels(int labelNumber)
        {
            object[] savedRowData = null;
            DataRow labelDataRow = FindRowByLabelNumber(labelNumber);
            if (labelDataRow != null)
            {
                savedRowData = (object[]) labelDataRow.ItemArray.Clone();
                Table.Rows.Remove(labelDataRow);
            }

            using (Table.DisableConstraints())
            {
                foreach (DataRow row in Table.AsEnumerable())
                {
                    int currentLabelNumber = (int) row[0];
                    if (currentLabelNumber > labelNumber)
                    {
                        row[0] = currentLabelNumber - 1;
                    }
                }
            }
            return savedRowData;
        }

        /// <summary>
        /// rowData[0] is the label number. The values fill the row from the first column onward,
        /// overwriting an existing row with that label number or creating a new one. A new row is
        /// added only after all values are set, so it enters the table with its key already in
        /// place.
        /// </summary>
        public void UpdateOrCreateRowData(Object[] rowData)
        {
            int labelNumber = (int) rowData[0];
            bool needToAdd = false;
            DataRow labelDataRow = FindRowByLabelNumber(labelNumber);
            if (labelDataRow == null)
            {
                labelDataRow = Table.NewRow();
                needToAdd = true;
            }

            for (int i = 0; i < rowData.Length; i++)
                labelDataRow[i] = rowData[i];

            if (needToAdd)
                Table.Rows.Add(labelDataRow);
        }

        private DataRow FindRowByLabelNumber(int labelNumber)
        {
            // Linear scan comparing the boxed column-0 value with the int; returns null when there
            // is no match.
            return Table.AsEnumerable().Where(row => row[0].Equals(labelNumber)).FirstOrDefault();
        }

        public IEnumerable<string> ColumnNames
        {
            get
            {
                foreach (DataColumn column in Table.Columns)
                {
                    yield return column.ColumnName;
                }
            }
        }

        #region IDataboundTable Members

        Guid IDataboundTable.ID
        {
            get { throw new NotImplementedException(); }
        }

        Guid IDataboundTable.TypeId
        {
            get { throw new NotImplementedException(); }
        }

        SchemeObjectBase IDataboundTable.Scheme
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Object IDataboundTable.Table
        {
            get { throw new NotImplementedException(); }
        }

        IEnumerable<int> IDataboundTable.LabelNumbers
        {
            get { throw new NotImplementedException(); }
        }

        IEnumerable<string> IDataboundTable.ColumnNames
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        /// <summary>
        /// Column 0 is made unique and is the primary key, so two rows can never keep the same
        /// label number once constraints are in force.
        /// </summary>
        private void PreInitTable()
        {
            Table = new DataTable();
            DataboundColumn labelNumberColumn = new DataboundColumn(LabelNumberColumnName, typeof(int));
            labelNumberColumn.Unique = true;
            Table.Columns.Add(labelNumberColumn);
            Table.PrimaryKey = new DataColumn[] { labelNumberColumn };
        }

        #region IDataboundTable Members

        IDataboundColumn IDataboundTable.FindDataboundColumnById(Guid columnId)
        {
            return FindDataboundColumnById(columnId);
        }

        IDataboundColumn IDataboundTable.FindDataboundColumnByName(string columnName)
        {
            return FindDataboundColumnByName(columnName);
        }

        void IDataboundTable.AdjustDataForInsertedLabels(int labelNumber)
        {
            AdjustDataForInsertedLabels(labelNumber);
        }

        object[] IDataboundTable.AdjustDataForDeletedLabels(int labelNumber)
        {
            return AdjustDataForDeletedLabels(labelNumber);
        }

        void IDataboundTable.UpdateOrCreateRowData(Object[] rowData)
        {
            UpdateOrCreateRowData(rowData);
        }

        #endregion

        /// <summary>
        /// Returns false if the region does not hold this table. Returns true if some region of the
        /// design lacks the table. When every region holds it, only the design's first region
        /// counts as the main owner.
        /// </summary>
        public bool IsMainOwner(Region region)
        {
            if (!region.DataboundTables.Contains(this))
                return false;

            if (!region.OwnerDesign.Regions.All(currentRegion => currentRegion.DataboundTables.Contains(this)))
                return true;

            return region.OwnerDesign.Regions.First() == region;
        }

        bool IDataboundTable.IsMainOwner(Region region)
        {
            return IsMainOwner(region);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Keeps the same ID, and copies the scheme and all rows. After Table.Copy, each copied
        /// column's ColumnId is set back to the source's, matched by column name. Scheme has to be
        /// non-null.
        /// </summary>
        public DataboundTable Clone()
        {
            DataboundTable result = new DataboundTable();

            result.ID = ID;
            result.Scheme = Scheme.Clone();
            result.Table = Table.Copy();
            foreach (DataboundColumn column in Table.Columns)
                ((DataboundColumn)result.Table.Columns[column.ColumnName]).ColumnId = column.ColumnId;

            return result;
        }

        IDataboundTable IDataboundTable.Copy(out Dictionary<Guid, Guid> columnIdsMap)
        {
            return Copy(out columnIdsMap);
        }

        /// <summary>
        /// Like Clone, but the copy gets a new ID, and the copied columns keep whatever IDs they
        /// received. columnIdsMap maps each source ColumnId to the ColumnId of the same-named
        /// column in the copy, so callers can redirect references.
        /// </summary>
        public DataboundTable Copy(out Dictionary<Guid, Guid> columnIdsMap)
        {
            DataboundTable result = new DataboundTable();

            result.ID = Guid.NewGuid();
            result.Scheme = Scheme.Clone();
            result.Table = Table.Copy();
            columnIdsMap = new Dictionary<Guid, Guid>(Table.Columns.Count);
            foreach (DataboundColumn column in Table.Columns)
                columnIdsMap.Add(column.ColumnId, ((DataboundColumn)result.Table.Columns[column.ColumnName]).ColumnId);

            return result;
        }

        internal void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            writer.Write(ID);
            writer.Write(Scheme.TypeId);
            // The scheme's type ID is written before its data, so Deserialize can pick the scheme
            // class before reading that data.
            Scheme.Serialize(writer, fileContext);
            // Because the label numbers column is automatically added when the table is created, start writing
            // from the column after this one.
            writer.Write(Table.Columns.Count);
            for (int i = 1; i < Table.Columns.Count; i++)
            {
                DataboundColumn column = Table.Columns[i] as DataboundColumn;
                writer.Write(column.ColumnName);
                writer.Write(column.ColumnId);
            }

            writer.Write(Table.Rows.Count);
            for (int j = 0; j < Table.Rows.Count; j++)
            {
                for (int i = 0; i < Table.Columns.Count; i++)
                {
                    // Now serialize the label numbers, writing only an int32. 
                    if (i == 0)
                    {
                        int labelNbr = (int)Table.Rows[j][i];
                        writer.Write(labelNbr);
                    }
                    else
                    {
                        // A one-byte null flag precedes each value cell, so DBNull cells take up
                        // no document data.
                        bool IsNull = (Table.Rows[j][i] == DBNull.Value ? true: false);
                        writer.Write(IsNull);

                        if (IsNull == false)
                        {
                            RichTextDocument current = (RichTextDocument)Table.Rows[j][i];
                            current.Serialize(writer, fileContext);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects a freshly constructed instance, holding only the label-number column, and reads
        /// the layout that Serialize writes. An unknown scheme type ID throws
        /// InvalidFileFormatException before anything else is read.
        /// </summary>
        internal void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            ID = reader.ReadGuid();
            Guid boundDataType = reader.ReadGuid();


           if (boundDataType == BoundDataType.DataImportBoundDataType)
            {
                Scheme = new LegacyData.DataImportSchemeObject();
            }
            else if (boundDataType == BoundDataType.SerializationBoundDataType)
            {
                Scheme = new SchemeObjects.SerializationSchemeObject();
            }
            else if (boundDataType == BoundDataType.DateTimeBoundDataType)
            {
                Scheme = new SchemeObjects.DateTimeSchemeObject();
            }
            else
            {
                throw new InvalidFileFormatException("Unknown bound data scheme type");
            }

            Scheme.Deserialize(reader, fileContext);
            // The count includes the label-number column, which already exists, so the loop starts
            // at 1.
            int numColumns = reader.ReadInt32();

            // The label numbers column was automatically added, add the remaining columns.
            for (int i = 1; i < numColumns; i++)
            {
                String columnName = reader.ReadString();
                Guid columnId = reader.ReadGuid();
                // The stored ColumnId is reused, so references to columns by ID still resolve
                // after loading.
                DataboundColumn column = new DataboundColumn(columnName, typeof(RichTextDocument), columnId);
                Table.Columns.Add(column);
            }

            int numRows = reader.ReadInt32();
            for (int j = 0; j < numRows; j++)
            {
                DataRow currentRow = Table.NewRow();
                for (int i = 0; i < Table.Columns.Count; i++)
                {
                    // First deserialize the label numbers, they'll only take int32
                    if (i == 0)
                    {
                        int currentValue = reader.ReadInt32();
                        currentRow[i] = currentValue;
                    }
                    else
                    {
                        bool IsNull = false;
                        // Only files with schema version above 26 carry the null flag. Older files
                        // hold a document for every cell.
                        if (fileContext.UdfSchemaVersion > 26)
                            IsNull = reader.ReadBoolean();

                        // A flagged null cell is not assigned, so it keeps the new row's default
                        // value.
                        if (IsNull == false)
                        {
                            RichTextDocument current = new RichTextDocument();
                            current.Deserialize(reader, fileContext);
                            currentRow[i] = current;
                        
                        }
                    }
                }
                Table.Rows.Add(currentRow);
            }
        }

        /// <summary>
        /// Returns -1 when no column has the ID, because IndexOf is given null.
        /// </summary>
        internal int GetColumnIndex(Guid columnId)
        {
            var column = Table.Columns.Cast<DataboundColumn>().Where(col => col.ColumnId.Equals(columnId)).FirstOrDefault();
            return Table.Columns.IndexOf(column);
        }
    }
}
