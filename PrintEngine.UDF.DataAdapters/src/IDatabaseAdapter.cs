namespace PrintEngine.UDF.DataAdapters
{
    /// <summary>
    /// Store information about data location, how get data from source and manage it
    /// </summary>
    public interface IDatabaseAdapter
    {
        bool SupportFirstRowAsHeader { get; }
        
        bool SupportDataDelimiter { get; }

        bool SupportTables { get; }

        bool SupportCustomSql { get; }

        DatabaseType SupportedDatabase { get; }
        
        string ConnectionString { get; set; }

        /// <summary>
        /// For some adapters this carries the data itself rather than a file path.
        /// </summary>
        string DatabaseFile { get; set; }

        /// <summary>
        /// Query definition applied when reading data.
        /// </summary>
        QueryDefinition Query { get; set; }
        
        string Delimiters { get; set; }

        bool IsFirstRowHeader { get; set; }

        /// <summary>
        /// Checks if tableName is valid for Adaper. 
        /// Works only if for SupportTables == true.
        /// tableName present with TableName or with Alias
        /// </summary>
        bool IsTableNameValid(string tableName);

        /// <summary>
        /// Adapters with no driver-based access may throw instead of returning an adapter.
        /// </summary>
        DriverAdapter CreateDriverAdapter();
    }
}
