using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace SolriVia.Extensions
{
    public static  class DataTableExtensions
    {
        /// <summary>
        /// A field containing the delimiter is enclosed in double quotes; fields are not otherwise
        /// quoted or escaped, so a field containing a newline splits across lines.
        /// </summary>
        public static void WriteDataTableToCSVFile( this DataTable dataTable , string outputFile , char delimiter , bool writeHeader )
        {
            StringBuilder builder = new StringBuilder();

            if ( writeHeader )
            {
                var headerValues = dataTable.Columns.Cast<DataColumn>().Select( column => EncloseField( column.ColumnName , delimiter.ToString() ) );
                builder.AppendLine( string.Join( delimiter.ToString() , headerValues ) );
            }

            foreach ( DataRow row in dataTable.Rows )
            {
                var values = row.ItemArray.Select(field => EncloseField( field.ToString() , delimiter.ToString() ));
                builder.AppendLine( string.Join( delimiter.ToString() , values ) );
            }
            // Overwrites any existing file at outputFile.
            File.WriteAllText( outputFile , builder.ToString() );
        }

        /// <summary>
        /// Convert the datatable into a CSV output string
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="delimiter">valid delimiters are [comma,pipe, etc]</param>
        /// <param name="writeHeader"></param>
        public static string DataTableToCsvStringFormat( this DataTable dataTable , string delimiter , bool writeHeader )
        {
            var csvString = new StringBuilder();

            if ( writeHeader )
            {
                var headerValues = dataTable.Columns.Cast<DataColumn>().Select( column => EncloseField( column.ColumnName , delimiter.ToString() ) );
                csvString.AppendLine( string.Join( delimiter.ToString() , headerValues ) );
            }

            foreach ( DataRow row in dataTable.Rows )
            {
                var values = row.ItemArray.Select(field => EncloseField( field.ToString() , delimiter.ToString() ));

                csvString.AppendLine( string.Join( delimiter.ToString() , values ) );
            }

            return csvString.ToString();
        }

        /// <summary>
        /// Create a table where each record of the source is repeated as many times as its label count column asks for (or the default label count)
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="labelCountColumName"></param>
        /// <param name="defaultLabelCount"></param>
        /// <returns></returns>
        public static DataTable CreateDataTableWithCopies( this DataTable sourceTable , string labelCountColumName, int defaultLabelCount )
        {
            // Clone copies only the schema; Rows.Clear is a no-op kept so the result always starts
            // empty.
            var newDataTable = sourceTable.Clone();

            newDataTable.Rows.Clear();

            // for every row in the source add copies of the line.
            foreach ( DataRow row in sourceTable.Rows )
            {
                int labelCount = -1 ;
                var success = false;
                if ( !string.IsNullOrEmpty( labelCountColumName ) )
                {
                    // A missing column name throws here; a DBNull or non-numeric value just fails
                    // the parse.
                    success = int.TryParse( Convert.ToString( row[ labelCountColumName ] ) , out labelCount );
                }

                // Unparsable or negative counts fall back to the default; a parsed 0 is kept and
                // yields no rows for that record. Example: counts "3", "x", "-1" with default 1
                // give 3 + 1 + 1 = 5 rows.
                if ( !success  || labelCount < 0 )
                {
                    labelCount = defaultLabelCount;
                }

                for ( int newRecordCopy = 0 ; newRecordCopy < labelCount ; newRecordCopy++ )
                {
                    newDataTable.Rows.Add( row.ItemArray );
                }
            }

            return newDataTable;
        }

        /// <summary>
        /// Convert this data table with a given delimiter
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="delimiter"></param>
        /// <param name="writeHeader"></param>
        public static string ToString( this DataTable dataTable, char delimiter , bool writeHeader )
        {
            StringBuilder builder = new StringBuilder();
         
            if ( writeHeader )
            {
                var headerValues = dataTable.Columns.Cast<DataColumn>().Select( column => EncloseField( column.ColumnName , delimiter.ToString() ) );
                builder.AppendLine( string.Join( delimiter.ToString() , headerValues ) );
            }

            foreach ( DataRow row in dataTable.Rows )
            {
                var values = row.ItemArray.Select(field => EncloseField( field.ToString() , delimiter.ToString() ));

                var data = string.Join( delimiter.ToString() , values );

                builder.AppendLine( data );
            }

            return builder.ToString();
        }

        /// <summary>
        /// Encloses a field containing the delimiter in double quotes, which the delimited text
        /// reader takes as one field.
        /// </summary>
        private static string EncloseField( string field , string delimiter )
        {
            return field.Contains( delimiter ) ? "\"" + field + "\"" : field;
        }
    }
}
