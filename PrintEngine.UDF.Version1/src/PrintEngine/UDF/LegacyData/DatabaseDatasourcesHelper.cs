using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace PrintEngine.UDF.LegacyData
{


    /// <summary>
    /// Helper class containing methods for creating OleDB connectio string from ODBC connection string
    /// </summary>
    [System.Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.")]
    public static class DatabaseDataSourcesHelper
    {
        /// <summary>
        /// Converts ODBC connection string to Ole DB connection string.
        /// </summary>
        /// <param name="connectionString">connection string</param>
        /// <returns>
        /// converted connection string to Ole DB Connection string
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Not a valid issue, in our case we won't be using sql.")]
        public static string GetOleDBFromOdbcConnectionString(string connectionString)
        {
            // The last character is always dropped, so the input must not be empty. Null throws,
            // and an empty string throws ArgumentOutOfRangeException.
            connectionString = connectionString.Substring(0, connectionString.Length - 1);

            OdbcConnectionStringBuilder odbcConnStrBuilder = new OdbcConnectionStringBuilder(connectionString);
            StringBuilder connStringBuilder = new StringBuilder();
            OleDbConnectionStringBuilder connectionStringBuilder = new OleDbConnectionStringBuilder();

            // A FIL value selects the file branch, which takes Data Source from DBQ. Only "Excel
            // 8.0" and "MS Access" set a provider, and any other FIL value leaves it unset.
            string peName = GetValueByKey(odbcConnStrBuilder, "fil");
            //For Excel Connection
            if (!string.IsNullOrEmpty(peName))
            {
                string dataSource = GetValueByKey(odbcConnStrBuilder, "dbq");
                connectionStringBuilder.DataSource = dataSource;

                if (peName.Equals("Excel 8.0", StringComparison.OrdinalIgnoreCase))
                {
                    connectionStringBuilder.Provider = "Microsoft.Jet.OleDB.4.0";
                    // IMEX=1 makes Jet read columns of mixed type as text.
                    connectionStringBuilder.Add("Extended Properties", "Excel 8.0;IMEX=1");
                }
                if (peName.Equals("MS Access", StringComparison.OrdinalIgnoreCase))
                {
                    connectionStringBuilder.Provider = "Microsoft.Jet.OleDB.4.0";
                }
            }
            else //For SQL Connection
            {
                string extendedProperty = GetValueByKey(odbcConnStrBuilder, "extended properties");
                if (!string.IsNullOrEmpty(extendedProperty))
                {
                    // Values not starting with DSN lose their first character. A value shorter
                    // than three characters throws ArgumentOutOfRangeException here.
                    if (!extendedProperty.Substring(0, 3).Equals("DSN", StringComparison.OrdinalIgnoreCase))
                        extendedProperty = extendedProperty.Substring(1, extendedProperty.Length - 1);
                    connStringBuilder.AppendFormat("{0};", extendedProperty);
                }

                string userID = GetValueByKey(odbcConnStrBuilder, "uid");
                if (!string.IsNullOrEmpty(userID))
                {
                    connStringBuilder.AppendFormat("UID={0};", userID);
                    // The credentials go both into the ODBC string used to open the connection
                    // below and into the OLE DB result.
                    connectionStringBuilder.Add("User ID", userID);
                }

                string passWord = GetValueByKey(odbcConnStrBuilder, "pwd");
                if (!string.IsNullOrEmpty(passWord))
                {
                    connStringBuilder.AppendFormat("PWD={0};", passWord);
                    connectionStringBuilder.Add("Password", passWord);
                }

                string persistentSecurityInfo = GetValueByKey(odbcConnStrBuilder, "persist security info");
                if (!string.IsNullOrEmpty(persistentSecurityInfo))
                {
                    // Convert.ToBoolean accepts only "true" or "false" in any case, and any other
                    // text throws FormatException.
                    connectionStringBuilder.PersistSecurityInfo = Convert.ToBoolean(persistentSecurityInfo);
                }

                string applicationName = GetValueByKey(odbcConnStrBuilder, "app");
                if (!string.IsNullOrEmpty(applicationName))
                {
                    // The APP value is written out as Application Name.
                    connectionStringBuilder.Add("Application Name", applicationName);
                }

                connectionStringBuilder.Provider = "SQLOLEDB.1";

                // An ODBC connection is opened only to read the server name for Data Source. The
                // server must be reachable, and open failures reach the caller.
                using (OdbcConnection connection = new OdbcConnection(connStringBuilder.ToString()))
                {
                    connection.Open();
                    connectionStringBuilder.DataSource = connection.DataSource;
                }
            }
            return connectionStringBuilder.ToString();
        }

        /// <summary>
        /// Gets the value from the ODBC connection string object when given a connection string key
        /// </summary>
        /// <param name="source">source ODBC Connection string object</param>
        /// <param name="key">key - name of the value that should be retrieved from source</param>
        /// <returns>the value represented by the given key from the ODBC Connection string object</returns>
        private static string GetValueByKey(OdbcConnectionStringBuilder source, string key)
        {
            // Key lookup ignores case. A missing or empty key gives an empty string, and values
            // are trimmed.
            if (source.ContainsKey(key) && !string.IsNullOrEmpty(source[key].ToString()))
                return source[key].ToString().Trim();
            else
                return string.Empty;
        }

        /// <summary>
        /// Restores the table structure to the original/base version.
        /// </summary>
        /// <param name="tableToRestore">Table to restore.</param>
        /// <param name="tableToRestoreFrom">Table to restore from.</param>
        public static void RestoreTableStructure(Table tableToRestore, Table tableToRestoreFrom)
        {
            // Only removes columns whose names, ignoring case, are absent from tableToRestoreFrom.
            // Missing columns are not added and order is unchanged.
            List<ColumnInfo> original = tableToRestoreFrom.Columns.ToList<ColumnInfo>();
            List<ColumnInfo> toRemove = new List<ColumnInfo>();

            foreach (var column in tableToRestore.Columns)
            {
                if (original.Find((ColumnInfo c) => c.ColumnName.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase)) == null)
                    toRemove.Add(column);
            }

            // Removals are gathered first and applied after the loop, so Columns is not changed
            // while it is enumerated.
            toRemove.ForEach((ColumnInfo c) => tableToRestore.Columns.Remove(c));
        }
    }
}
