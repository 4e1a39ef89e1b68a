/*
 * Serves a set of named value lists, held as XML text, as one table of string columns for the
 * built-in data type. Setting DatabaseFile parses the XML through XmlDataSerializer into a
 * name-to-values dictionary, and later calls read that dictionary. GetTablesInformation turns its
 * keys into the columns of a single table, and GetDataTable fills one row per value position.
 * Serialize writes the XML text itself, and Deserialize reads it back through the same setter, so
 * the dictionary is rebuilt on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PrintEngine.UDF.Databinding;

namespace PrintEngine.UDF.DataAdapters
{
    public class XmlDataAdapter : DatabaseAdapterBase
    {
        /// <summary>
        /// Raw XML text given through DatabaseFile rather than a path; Serialize and Clone
        /// reproduce the adapter from it.
        /// </summary>
        private string data;

        /// <summary>
        /// Field name mapped to its values, rebuilt by Initialize each time DatabaseFile changes.
        /// </summary>
        private IDictionary<string, IEnumerable<string>> dataSequences;

        public XmlDataAdapter() : base( DataBindingConstants.BuildInDataDataAdapterTypeId, DatabaseType.BuildInData )
        {
        }

        public override bool SupportTables
        {
            get
            {
                return false;
            }
        }

        public override bool SupportCustomSql
        {
            get
            {
                return false;
            }
        }

        public override string DatabaseFile
        {
            get { return data; }
            // Reparses only when the text differs, so assigning the same string again keeps the
            // current dictionary.
            set
            {
                if( data == value )
                    return;

                data = value;
                Initialize( data );
            }
        }

        public override IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            // One column per field name, in the dictionary's key order, which GetDataTable also
            // uses for cell positions; every column reports the type name System.String.
            IEnumerable<DataSourceColumnMetadata> columns = dataSequences.Keys.Select(x =>
            {
                DataSourceColumnMetadata result = new DataSourceColumnMetadata();
                result.Name = x;
                result.DataType = typeof(string).ToString();

                return result;
            });
            // All fields form one table named T1 with an empty schema.
            DataSourceTableMetadata table = new DataSourceTableMetadata("T1", string.Empty, columns.ToList());

            return new[] { table };
        }
        public override UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            // The returned table gets its own column list, built from each column's Clone().
            List<DataSourceColumnMetadata> columns = new List<DataSourceColumnMetadata>();
            foreach( DataSourceColumnMetadata column in tableInfo.Columns )
            {
                columns.Add( column.Clone() );
            }

            DataSourceTableMetadata clonedTableInfo = new DataSourceTableMetadata( tableInfo.Name, tableInfo.Schema, columns );
            UdfDataTable data = new UdfDataTable() { TableInfo = clonedTableInfo };

            int startNumber = scheme.DataPlacement.StartLabelNumber - 1;
            // Row count is the longest value list; for example, field A with 3 values and field B
            // with 1 value give 3 rows.
            int labels = dataSequences.Values.Max( x => x.Count() );
            for( int row = 0; row < labels; row++ )
            {
                UdfDataRow dataRow = data.AddNewRow();
                int currentColumn = 0;
                foreach( string columnName in dataSequences.Keys )
                {
                    RichTextDocument rtfData = new RichTextDocument();
                    string[] rowData = dataSequences[columnName].ToArray();
                    // Shorter lists are padded with a single space, so in that example B's rows 2
                    // and 3 hold " ".
                    if( rowData.Length > row )
                    {
                        rtfData.Text = rowData[row];
                    }
                    else
                    {
                        rtfData.Text = " ";
                    }
                    // Cells are placed by the key's position, matching the column order from
                    // GetTablesInformation.
                    dataRow.SetData( currentColumn, rtfData );
                    currentColumn += 1;
                }
            }

            return data;
        }

        public override DatabaseAdapterBase Clone()
        {
            XmlDataAdapter clone = new XmlDataAdapter();
            // Going through the setter makes the clone parse the XML into its own dictionary.
            clone.DatabaseFile = this.data;
            clone.Query = this.Query.Clone();

            return clone;
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Reads the length-prefixed string that Serialize wrote; assigning it to DatabaseFile
            // reparses the fields.
            DatabaseFile = ((BinaryReader)reader).ReadString();
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            ((BinaryWriter)writer).Write(this.data);
        }

        /// <summary>
        /// This adapter has no driver; its data comes only from the parsed XML.
        /// </summary>
        public override DriverAdapter CreateDriverAdapter()
        {
            throw new NotSupportedException();
        }

        public override bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            // True once the XML held at least one field, whatever table or scheme is passed.
            return dataSequences.Count > 0;
        }

        private void Initialize(string data)
        {
            try
            {
                dataSequences = XmlDataSerializer.Deserialize(data);
            }
            catch (Exception err)
            {
                // Any parse failure, including a duplicate field name, surfaces as
                // DataAdapterException with the original as its inner exception.
                throw new DataAdapterException("Can not parse Xml structure", this, err);
            }
        }
    }
}
