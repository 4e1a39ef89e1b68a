/*
 * Supplies a one-column data table of date/time text for data binding, with one row per label when
 * step increments are defined. The constructor fixes the column metadata. GetDataTable evaluates
 * Expression once per row against a date that advances through DateTimeIncrements. Clone,
 * Serialize and Deserialize copy or persist the settings that drive it, and Serialize and
 * Deserialize must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.Databinding.DateTimeData
{
    [Serializable]
    public class DateTimeDataAdapter : IUdfDataAdapter, ICloneable, IUdfSerializable
    {
        public static readonly int MaxLabelNumber = 9999;
        /// <summary>
        /// Holds one table with no name or schema and a single string column, built in the
        /// constructor and returned as is by GetTablesInformation.
        /// </summary>
        List<DataSourceTableMetadata> _tables;

        public DateTimeDataAdapter()
        {
            TypeId = DataBindingConstants.DateTimeDataAdapterTypeId;

            Expression = new DateTimeExpression();
            DateTimeIncrements = new List<DateTimeIncrement>();
            DataSourceColumnMetadata dateColumn =
                new DataSourceColumnMetadata
	            {
                    Name = "DateTimeData", 
                    DataType = typeof(String).ToString()
                };
                List<DataSourceColumnMetadata> columns = new List<DataSourceColumnMetadata> { dateColumn };
            DataSourceTableMetadata table = new DataSourceTableMetadata(string.Empty, string.Empty, columns);
            _tables = new List<DataSourceTableMetadata> { table };
        }

        #region IUdfDataAdapter Members

        public Guid TypeId { get; private set; }

        #endregion

        /// <summary>
        /// the datetime expression
        /// </summary>
        public DateTimeExpression Expression { get; set; }

        /// <summary>
        /// Gets or sets the DateTimeValue.
        /// </summary>
        public DateTime DateTimeValue { get; set; }

        public int NumberOfLabels { get; set; }

        public bool UseCustomFormat { get; set; }

        public bool UseCustomDateTimeValue { get; set; }

        public List<DateTimeIncrement> DateTimeIncrements { get; set; }

        #region IUdfDataAdapter Members

        public IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
           return _tables;
        }

        /// <summary>
        /// Ignores tableInfo and scheme and always answers from the constructor's column, using a
        /// clone of that column's metadata rather than the instance in _tables. With no increments
        /// the result has exactly one row holding Expression.Value. With increments it has
        /// NumberOfLabels rows, and none when NumberOfLabels is zero or less.
        /// </summary>
        public UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            UdfDataTable table = new UdfDataTable();

            List<DataSourceColumnMetadata> columns = new List<DataSourceColumnMetadata> { (DataSourceColumnMetadata)_tables[0].Columns[0].Clone() };

            DataSourceTableMetadata newTableInfo = new DataSourceTableMetadata(_tables[0].Name, _tables[0].Schema, columns);
            table.TableInfo = newTableInfo;

            if (DateTimeIncrements.Count > 0)
            {
                DateTime dateTimeToAdd;

                if (UseCustomDateTimeValue)
                    dateTimeToAdd = DateTimeValue;
                else
                    dateTimeToAdd = DateTime.Now;

                // An empty expression gets a default CommandToken so each row has a token to carry
                // the date; this changes the adapter's own Expression and stays after the call.
                if (Expression.Tokens.Count == 0)
                    Expression.Tokens.Add(new CommandToken());

                for (int i = 0; i < NumberOfLabels; i++)
                {
                    // Every command token gets the row's date and has UseSystemDateTime cleared
                    // before Expression.Value is read for this row.
                    foreach (var ct in Expression.Tokens.OfType<CommandToken>())
                    {
                        ct.Date = dateTimeToAdd;
                        ct.UseSystemDateTime = false;
                    }

                    UdfDataRow row = table.AddNewRow();
                    RichTextDocument data = new RichTextDocument();
                    data.Text = Expression.Value;

                    row.SetData(0, data);

                    // Increments run after the row is written and in list order, so they add up
                    // from row to row: starting at T with steps of 1 day and 2 hours, the rows
                    // hold T, T+26h, T+52h.
                    foreach (DateTimeIncrement incr in DateTimeIncrements)
                        dateTimeToAdd = incr.AddStepToDateTime(dateTimeToAdd);
                }
            }
            else
            {
                UdfDataRow row = table.AddNewRow();
                RichTextDocument data = new RichTextDocument();
                data.Text = Expression.Value;

                row.SetData(0, data);
            }

            return table;
        }

        /// <summary>
        /// Reports data for any table or scheme passed in.
        /// </summary>
        public bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            return true; 
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone() 
        {
            return Clone();
        }

        /// <summary>
        /// Builds the copy through the constructor so it gets its own column metadata, then copies
        /// the settings; the expression and each increment are cloned, not shared.
        /// </summary>
        public virtual DateTimeDataAdapter Clone()
        {
            DateTimeDataAdapter copy = new DateTimeDataAdapter();

            copy.DateTimeValue = DateTimeValue;
            copy.Expression = Expression.Clone();
            copy.NumberOfLabels = NumberOfLabels;
            copy.UseCustomDateTimeValue = UseCustomDateTimeValue;
            copy.UseCustomFormat = UseCustomFormat;
            copy.DateTimeIncrements = new List<DateTimeIncrement>();
            foreach (DateTimeIncrement dateTimeIncr in DateTimeIncrements)
            {
                copy.DateTimeIncrements.Add((DateTimeIncrement)dateTimeIncr.Clone());
            }

            return copy;
        }

        #endregion

        #region IUdfSerializable Members

        /// <summary>
        /// Reads in the order Serialize writes. Streams at schema version 57 or lower carry no
        /// increment list, so the list stays as it was; newer streams give a count followed by that
        /// many increments, which are appended to the existing list.
        /// </summary>
        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            DateTimeValue = reader.ReadDateTime();
            NumberOfLabels = reader.ReadInt32();
            UseCustomDateTimeValue = reader.ReadBoolean();
            UseCustomFormat = reader.ReadBoolean();
            Expression.Deserialize(reader, context);
            if (context.UdfSchemaVersion > 57)
            {
                int c = reader.ReadInt32();
                for (int i = 0; i < c; i++)
                {
                    DateTimeIncrement dateTimeIncrement = new DateTimeIncrement();
                    dateTimeIncrement.Deserialize(reader, context);
                    DateTimeIncrements.Add(dateTimeIncrement);
                }
            }
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(DateTimeValue);
            writer.Write(NumberOfLabels);
            writer.Write(UseCustomDateTimeValue);
            writer.Write(UseCustomFormat);
            Expression.Serialize(writer, context);
            // The count is always written, matching readers at schema version above 57.
            writer.Write(DateTimeIncrements.Count);
            foreach (DateTimeIncrement dateTimeIncrement in DateTimeIncrements)
                dateTimeIncrement.Serialize(writer, context);
        }

        #endregion
    }
}
