/*
 * Names a table with its schema and holds its column descriptions. It exposes the column names and
 * a deep copy of the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    [Serializable]
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class Table
    {
        public IList<ColumnInfo> Columns { get; private set; }

        public IEnumerable<string> ColumnNames => Columns.Select( col => col.ColumnName );

        public string Name { get; set; }

        public string Schema { get; set; }

        /// <summary>
        /// The chained constructor first sets Columns to null, and this body then replaces it with
        /// an empty list. A table built from a name and schema therefore starts with an empty list
        /// that accepts new columns.
        /// </summary>
        public Table( string name, string schema )
            : this( name, schema, null )
        {
            Columns = new List<ColumnInfo>();
        }

        public Table( string name, string schema, IList<ColumnInfo> columns )
        {
            Name = name;
            Schema = schema;
            Columns = columns;
        }

        /// <summary>
        /// The copy starts with the empty list from the two-argument constructor and receives a
        /// clone of each column, so the copy shares no columns with the source.
        /// </summary>
        public Table Clone()
        {
            var clone = new Table( Name, Schema );

            if (Columns.Count > 0)
            {
                foreach (var column in Columns)
                {
                    clone.Columns.Add( column.Clone() );
                }
            }

            return clone;
        }
    }
}
