using System;
using System.Collections.Generic;
using System.Linq;
namespace PrintEngine.UDF.Databinding
{
    /// <summary>
    /// Represents the table of the specific data source with metadata and the collection of <see cref="DataSourceColumnMetadata"/>.
    /// </summary>
    [Serializable]
    public class DataSourceTableMetadata : ICloneable, IUdfSerializable
    {
        #region Properties
        /// <summary>
        /// Gets the collection of the <see cref="DataSourceColumnMetadata"/> included in the table.
        /// </summary>
        public IList<DataSourceColumnMetadata> Columns { get; private set; }

        /// <summary>
        /// Gets the collection of names of the <see cref="DataSourceColumnMetadata"/> included in the table or view.
        /// </summary>
        public IEnumerable<string> ColumnNames => Columns.Select(col => col.Name);
        
        /// <summary>
        /// Table name as given by the data source.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Owning schema of the table; may be empty.
        /// </summary>
        public string Schema { get; set; }
        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceTableMetadata"/> class.
        /// </summary>
        /// <param name="name">The table name.</param>
        /// <param name="schema">The table schema.</param>
        public DataSourceTableMetadata(string name, string schema) : this(name, schema, null)
        {
            // Replaces the null list given by the chained constructor so the two-argument form
            // always has an empty, mutable list.
            Columns = new List<DataSourceColumnMetadata>();
        }
               
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceTableMetadata"/> class.
        /// </summary>
        /// <param name="name">The table name.</param>
        /// <param name="schema">The table schema.</param>
        /// <param name="columns">The collection of <see cref="DataSourceColumnMetadata"/>.</param>
        public DataSourceTableMetadata(string name, string schema, IList<DataSourceColumnMetadata> columns)
        {
            Name = name;
            Schema = schema;
            // The list is stored as given, not copied; with null, later access to Columns throws.
            Columns = columns;
        }

        
        #endregion

        /// <summary>
        /// Does nothing on an empty table.
        /// </summary>
        public void RemoveFirstColumn()
        {
            if (Columns.Count > 0) 
                Columns.RemoveAt(0);
        }


        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Clones the this instance.
        /// </summary>
        /// <returns>New instance of the <see cref="DataSourceTableMetadata"/>.</returns>
        public DataSourceTableMetadata Clone()
        {
            // The two-argument constructor supplies a new list, so the columns added below are
            // deep copies that do not share the source list.
            var clone = new DataSourceTableMetadata(Name, Schema);

            foreach (var column in this.Columns)
            {
                clone.Columns.Add(column.Clone());
            }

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
            Name = reader.ReadString();
            Schema = reader.ReadString();
            // Existing columns are cleared first, so loading into a reused instance does not
            // append.
            Columns.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var column = new DataSourceColumnMetadata();
                column.Deserialize(reader, context);
                Columns.Add(column);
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
            writer.Write(Schema);
            // Column count goes before the columns so Deserialize knows how many to read.
            writer.Write(Columns.Count);
            foreach (var col in Columns)
                col.Serialize(writer, context);
        }

        #endregion

    }
}
