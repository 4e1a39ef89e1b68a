using PrintEngine.UDF.Databinding.DateTimeData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.Databinding
{
    /// <summary>
    /// Represents a data column of the specific data source table.
    /// </summary>
    [Serializable]
    public class DataSourceColumnMetadata :  ICloneable, IUdfSerializable
    {
        /// <summary>
        /// Each format holds a back reference to this column, set in AddColumnFormat.
        /// </summary>
        private readonly List<ColumnFormat> columnFormats;
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceColumnMetadata"/> class.
        /// </summary>
        public DataSourceColumnMetadata()
        {
            columnFormats = new List<ColumnFormat>();
            DynamicProperties = new DynamicPropertiesHolder();
        }

        #region Public properties

        /// <summary>
        /// Read-only view; changes must go through AddColumnFormat and RemoveColumnFormat to keep
        /// the back references right.
        /// </summary>
        public IEnumerable<ColumnFormat> ColumnFormats => columnFormats;

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the data type of the column.
        /// </summary>
        /// <remarks>Data should be serialized to the Type name strings (<see cref="Type.FullName"/> property) when set in this property.</remarks>
        public string DataType { get; set; }

        /// <summary>
        /// Stored in the file from schema 57 on.
        /// </summary>
        public DynamicPropertiesHolder DynamicProperties { get; private set; }

        /// <summary>
        /// Null means no date/time format; it is written as a token count of 0.
        /// </summary>
        public DateTimeExpression DateTimeFormatExpression { get; set; }
        #endregion

        #region ICloneable Members
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <returns>New instance of the <see cref="DataSourceColumnMetadata"/>.</returns>
        public DataSourceColumnMetadata Clone()
        {
            DataSourceColumnMetadata clone = new DataSourceColumnMetadata();
            clone.Name = this.Name;
            clone.DataType = this.DataType;

            // Null stays null in the clone instead of becoming an empty expression.
            if (DateTimeFormatExpression != null)
            {
                clone.DateTimeFormatExpression = DateTimeFormatExpression.Clone();
            }

            foreach (var format in ColumnFormats)
            {
                // Formats are added through AddColumnFormat so each clone points back at the
                // cloned column.
                clone.AddColumnFormat(format.Clone());
            }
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
            // Read order must match Serialize.
            Name = reader.ReadString();
            DataType = reader.ReadString();
            int count = reader.ReadInt32();

            for (int formatIndex = 0; formatIndex < count; formatIndex++)
            {
                ColumnFormat columnFormat = new ColumnFormat();
                columnFormat.Deserialize(reader, context);
                AddColumnFormat(columnFormat);
            }

            if (context.UdfSchemaVersion >= 44)
            {
                int dateTimeTokensCount = reader.ReadInt32();
                // A count of 0 or less leaves the expression null, which matches how Serialize
                // writes a missing expression.
                DateTimeFormatExpression = dateTimeTokensCount > 0 ? new DateTimeExpression() : null;

                for (int t = 0; t < dateTimeTokensCount; t++)
                {
                    DateTimeToken token = null;
                    Guid typeId = reader.ReadGuid();
                    if (typeId == CommandToken.TokenGuid)
                    {
                        // Each token starts at the total length of the tokens already read, so
                        // tokens are placed one after another.
                        token = new CommandToken(string.Empty, false, DateTimeFormatExpression.Sum(existing => existing.Length));
                    }
                    else if (typeId == LiteralToken.TokenGuid)
                    {
                        token = new LiteralToken(string.Empty, DateTimeFormatExpression.Sum(existing => existing.Length));
                    }

                    // An unknown token type ID cannot be skipped because its length is not known,
                    // so loading stops.
                    if (token == null)
                    {
                        throw new InvalidFileFormatException("invalid command token id: " + typeId.ToString());
                    }

                    token.Deserialize(reader, context);
                    DateTimeFormatExpression.AddToken(token);
                }
            }

            if (context.UdfSchemaVersion >= 57)
            {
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
            writer.Write(Name);
            writer.Write(DataType);
            writer.Write(columnFormats.Count);

            foreach (var format in ColumnFormats)
            {
                format.Serialize(writer, context);
            }

            // The tokens are written with their type ID first so Deserialize can pick the token
            // class.
            int dateTimeTokensCount = DateTimeFormatExpression != null ? DateTimeFormatExpression.Tokens.Count : 0;
            writer.Write(dateTimeTokensCount);

            for (int t = 0; t < dateTimeTokensCount; t++)
            {
                writer.Write(DateTimeFormatExpression.Tokens[t].TypeId);
                DateTimeFormatExpression.Tokens[t].Serialize(writer, context);
            }

            DynamicProperties.Serialize(writer, context);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds new instance of column format for this column.
        /// </summary>        
        /// <param name="columnFormat">The instance of <see cref="ColumnFormat"/> to add.</param>        
        /// <remarks>It's up to data scheme to decide what to write into the resulting file.</remarks>
        public void AddColumnFormat(ColumnFormat columnFormat)
        {
            columnFormats.Add(columnFormat);
            // Re-parents the format; a format added to two columns keeps only the last one as its
            // Column.
            columnFormat.Column = this;            
        }

        /// <summary>
        /// Removes the specified instance of <see cref="ColumnFormat"/> from the list of formats of this instance of <see cref="DataSourceColumnMetadata"/>.
        /// </summary>
        /// <param name="columnFormat">The <see cref="ColumnFormat"/> instance.</param>
        public void RemoveColumnFormat(ColumnFormat columnFormat)
        {
            // Column is not cleared on the removed format, so it still points here.
            columnFormats.Remove(columnFormat);            
        }

        public void ClearColumnFormats()
        {
            // Removes all formats; their Column references are left as they were.
            columnFormats.Clear();
        }

        /// <summary>
        /// Returns the index of the specified <c>ColumnFormat</c>.
        /// </summary>
        /// <param name="columnFormat">The column format.</param>
        /// <returns>The index of the specified <c>ColumnFormat</c> or -1 if no such entity is present.</returns>
        public int GetFormatIndex(ColumnFormat columnFormat)
        {
            return columnFormats.IndexOf(columnFormat);
        }
        #endregion
    }
}
