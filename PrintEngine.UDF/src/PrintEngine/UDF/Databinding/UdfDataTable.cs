/*
 * Holds a table of rich-text cells as a private list of rows plus column metadata in TableInfo,
 * and offers cell access by column and row index, row filtering, removal of the first column,
 * copying, binary reading and writing, and content comparison. Cell reads and writes go through
 * the row object at the given index. Serialize writes ID, metadata, row count, each row and then
 * dynamic properties; Deserialize reads them back in that order. AddNewRow and ColumnCount read
 * TableInfo, so it must be assigned or deserialized before they are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.Logging;

namespace PrintEngine.UDF.Databinding
{
    [Serializable]
    public class UdfDataTable : ICloneable, IUdfSerializable
    {
        #region Fields
        /// <summary>
        /// Created here so that RowCount, AddNewRow and Deserialize work right after either
        /// constructor; the RowData setter can replace this list.
        /// </summary>
        private List<UdfDataRow> _rowData = new List<UdfDataRow>();

        #endregion

        #region Properties

        /// <summary>
        /// Each call gets a new random ID; Clone uses this constructor, so a clone never keeps its
        /// source's ID.
        /// </summary>
        public UdfDataTable()
        {
            this.ID = Guid.NewGuid();
            this.DynamicProperties = new DynamicPropertiesHolder();
        }

        /// <summary>
        /// Deserialize overwrites this ID with the one read from the stream.
        /// </summary>
        public UdfDataTable(Guid id)
        {
            this.ID = id;
            this.DynamicProperties = new DynamicPropertiesHolder();
        }

        public Guid ID { get; private set; }

        /// <summary>
        /// Represents the table name and columns
        /// </summary>
        public DataSourceTableMetadata TableInfo { get; set; }
        
        /// <summary>
        /// Return the row count of the table.
        /// </summary>
        public int RowCount
        {
            get
            {
                // The list can only be null if the RowData setter was given null; the count then
                // reads as 0.
                if (_rowData == null) return 0;
                return _rowData.Count;
            }
        }

        /// <summary>
        /// Return the column count of the table.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                // Throws if TableInfo has not been set yet.
                return TableInfo.Columns.Count;
            }
        }

        public DynamicPropertiesHolder DynamicProperties { get; private set; }

        public IEnumerable<UdfDataRow> RowData
        {
            get
            {
                return _rowData;
            }
            set
            {
                // The cast keeps the given list itself rather than a copy, so later changes to
                // that list show in this table; any value that is not a List<UdfDataRow> throws
                // InvalidCastException.
                _rowData = (List<UdfDataRow>)value;
            }
        }

        #endregion

        #region Public API

        public int GetRowIndex(UdfDataRow rowData)
        {
            if (rowData == null) return -1;
            // IndexOf finds the row by Equals and gives -1 when it is not in the table.
            return _rowData.IndexOf(rowData);
        }

        /// <summary>
        /// Return the UDF data row given a row index.
        /// </summary>
        /// <param name="rowIndex"> An row index of the record to get. </param>
        /// <returns> The rows given a row index. </returns>
        public UdfDataRow GetRow(int rowIndex)
        {
            return _rowData[rowIndex];
        }

        /// <summary>
        /// Add new rows in the table using AddNewRow method.
        /// </summary>
        /// <returns>The added row.</returns>
        public UdfDataRow AddNewRow()
        {
            // Rows are sized from the current metadata, so a table with 3 columns gets rows of 3
            // cells.
            int columnCount = this.TableInfo.Columns.Count;
            UdfDataRow row = new UdfDataRow(columnCount);
            _rowData.Add(row);
            return row;
        }

        /// <summary>
        /// Set a record in an indexed location (row and column index).
        /// </summary>
        public void SetRecord(int col, int row, RichTextDocument data)
        {
            UdfDataRow rowData = _rowData[row];
            rowData.SetData(col, data);
        }

        /// <summary>
        /// Return a record at specified column and row location in the index.
        /// </summary>
        /// <param name="col"> Column index of the record to get. </param>
        /// <param name="row"> Row index of the record to get. </param>
        /// <returns> Rich text document object containing the specified index record.</returns>
        public RichTextDocument GetRecord(int col, int row)
        {
            UdfDataRow rowData = _rowData[row];
            return rowData.GetData(col);
        }

        /// <summary>
        /// Apply a filter to rows using row list iteration.
        /// </summary>
        /// <param name="rowsToKeep">A list of integer rows of type ICollection</param>
        public void ApplyRowRangesFilter(IList<int> rowsToKeep)
        {
            // Rows are collected first and removed afterwards, because removing from _rowData
            // inside its foreach would break the enumeration. Indices in rowsToKeep refer to
            // positions before any removal: with 4 rows and rowsToKeep {0, 2}, rows 1 and 3 go,
            // and former row 2 becomes row 1.
            List<UdfDataRow> rowsToDelete = new List<UdfDataRow>();
            int index = 0;
            foreach (UdfDataRow row in _rowData)
            {
                if (!(rowsToKeep.Contains(index)))
                {
                    try
                    {
                        rowsToDelete.Add(row);
                    }
                    catch(Exception ex)
                    {
                        ProxyLogger.Instance.Error(ex);
                    }
                }
                index++;
            }

            foreach (UdfDataRow row in rowsToDelete)
            {
                try
                {
                    _rowData.Remove(row);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
        }

        public void FilterRowDataUsingFirstColumn()
        {
            List<UdfDataRow> rowsToDelete = new List<UdfDataRow>();
            foreach (UdfDataRow row in this.RowData)
            {
                // Only the exact, case-sensitive text "False" removes a row; "false", empty text
                // or any other value keeps it.
                if (row.GetData(0).Text == "False")
                {
                    rowsToDelete.Add(row);
                }
            }
            foreach (UdfDataRow row in rowsToDelete)
            {
                try
                {
                    _rowData.Remove(row);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
        }

        public void RemoveFirstColumn()
        {
            List<UdfDataRow> rowsToKeep = new List<UdfDataRow>();
            foreach (UdfDataRow row in this.RowData)
            {
                // Each new row is one cell narrower; a 3-cell row becomes a 2-cell row holding
                // former cells 1 and 2 at positions 0 and 1.
                UdfDataRow newRow = new UdfDataRow(row.ColumnData.Count<RichTextDocument>() - 1);

                rowsToKeep.Add(newRow);

                for (int i = 1; i < row.ColumnData.Count<RichTextDocument>(); i++)
                {
                    newRow.SetData(i - 1, row.GetData(i));
                }
            }

            // Rows and metadata both drop their first column, so column indices still match the
            // metadata afterwards.
            RowData = rowsToKeep;
            TableInfo.RemoveFirstColumn();
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        public UdfDataTable Clone()
        {
            // The clone has its own row list filled with row.Clone() results and its own TableInfo
            // copy, so adding or removing rows in the clone leaves this table unchanged.
            UdfDataTable clone = new UdfDataTable();
            clone.TableInfo = this.TableInfo == null ? null : this.TableInfo.Clone();
            
            foreach (UdfDataRow row in this._rowData)
            {
                clone._rowData.Add(row.Clone());
            }

            // Replaces the holder made by the constructor with a copy of this table's holder.
            clone.DynamicProperties = this.DynamicProperties.Clone();

            return clone;
        }

        #endregion

        #region IUdfSerializable members

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            this.ID = reader.ReadGuid();
            // Metadata starts empty and is then filled from the stream; the row count comes right
            // after it.
            this.TableInfo = new DataSourceTableMetadata(string.Empty, string.Empty);
            this.TableInfo.Deserialize(reader, context);

            int rowCount = reader.ReadInt32();

            // Clearing first makes Deserialize replace any existing rows instead of appending to
            // them.
            _rowData.Clear();
            for (int indexRow = 0; indexRow < rowCount; indexRow++ )
            {
                // Each row starts with no cells and gets its content from its own Deserialize.
                UdfDataRow data = new UdfDataRow(0);
                data.Deserialize(reader, context);
                _rowData.Add(data);
            } 

            // Streams below schema version 57 carry no dynamic properties, so the holder keeps its
            // current contents for them.
            if(context.UdfSchemaVersion >= 57)
            {
                this.DynamicProperties.Deserialize(reader, context);
            }
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(this.ID);
            // Writing has no version check: it always writes the layout read at schema 57 and
            // later, dynamic properties included.
            this.TableInfo.Serialize(writer, context);

            // Write _rowData
            int rowCount = _rowData.Count;
            writer.Write(rowCount);

            foreach (UdfDataRow data in _rowData)
            {
                data.Serialize(writer, context);
            }

            this.DynamicProperties.Serialize(writer, context);
        }
        #endregion

        /// <summary>
        /// Returns true when both tables have the same row count and each column of otherTable has
        /// a column of the same name here whose cells are equal in every row. Column order may
        /// differ and this table may have extra columns: if this has A, B, C and otherTable has C,
        /// A, then C is matched to index 2 and A to index 0. Names are compared ordinally and
        /// case-sensitively, and the first matching name wins.
        /// </summary>
        public bool ContainsData(UdfDataTable otherTable)
        {
            if (this.RowCount != otherTable.RowCount)
            {
                return false;
            }

            IList<DataSourceColumnMetadata> columns = this.TableInfo.Columns;
            // index is the current column's position in otherTable, while columnIndex is its
            // position in this table.
            int index = 0;
            foreach (DataSourceColumnMetadata column in otherTable.TableInfo.Columns)
            {
                int columnIndex = -1;
                for (int i = 0; i < columns.Count; i++)
                {
                    DataSourceColumnMetadata info = columns[i];
                    if (string.Equals(info.Name, column.Name))
                    {
                        columnIndex = i;
                        break;
                    }
                }
                
                if (columnIndex == -1)
                {
                    return false;
                }

                for (int r = 0; r < RowCount; r++)
                {
                    RichTextDocument thisCell = this.GetRecord(columnIndex, r);
                    RichTextDocument otherCell = otherTable.GetRecord(index, r);
                    if (!thisCell.Equals(otherCell))
                    {
                        return false;
                    }
                }
                index++;
            }
            return true;
        }
    }
}
