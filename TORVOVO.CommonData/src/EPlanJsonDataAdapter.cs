/*
 * Exposes one JSON object, read from the EplanJsonData text when it is set and from the
 * DatabaseFile path otherwise, as a one-row table for the print engine's data binding.
 * GetTablesInformation calls LoadColumns, which turns each top-level property into a column with a
 * converted name and a type inferred from its value. LoadColumns also refills a shared map from
 * column name back to the original property name. GetDataTable reads that map when building its
 * row, so it uses whatever the most recent LoadColumns call on this instance left there.
 * GetDataTable then applies the query's filter, sort and distinct setting through the table's
 * DefaultView.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TORVOVO.Core;
using Newtonsoft.Json.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.CommonData
{
    public class EPlanJsonDataAdapter : DatabaseAdapterBase
    {
        /// <summary>
        /// Keyed by converted column name, valued by original JSON property name. It is cleared and
        /// refilled on every LoadColumns call. If two properties convert to the same column name,
        /// the later property's original name replaces the earlier one.
        /// </summary>
        private Dictionary<string, string> _propertyNameMap = new Dictionary<string, string>();

        public EPlanJsonDataAdapter() : base(DataBindingConstants.JsonAdapterTypeId, DatabaseType.Json)
        {
        }

        public override bool SupportFirstRowAsHeader => true;
        public override bool SupportDataDelimiter => false;
        public override bool SupportCustomSql => false;

        public string EplanJsonData { get; set; }

        public override IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            DataSourceTableMetadata tableMetadata;
            try
            {
                // With in-memory JSON there is no file, so the table name is empty; otherwise the
                // table is named after the file name of DatabaseFile.
                tableMetadata = string.IsNullOrEmpty(EplanJsonData)
                    ? new DataSourceTableMetadata(Path.GetFileName(DatabaseFile), string.Empty, LoadColumns())
                    : new DataSourceTableMetadata(string.Empty, string.Empty, LoadColumns());
            }
            catch (Exception e)
            {
                throw new DataAdapterException("Can not get table information from JSON file.", this, e);
            }

            // Because this method is an iterator, the try block and any DataAdapterException only
            // run once the caller starts enumerating, not when the method is called.
            yield return tableMetadata;
        }

        private List<DataSourceColumnMetadata> LoadColumns()
        {
            var columns = new List<DataSourceColumnMetadata>();
            _propertyNameMap.Clear();
            try
            {
                JObject dataElement;
                if (string.IsNullOrEmpty(EplanJsonData))
                {
                    dataElement = DataAdaptersCommonHelper.LoadJsonDataElement(DatabaseFile);
                }
                else
                {
                    dataElement = DataAdaptersCommonHelper.LoadJsonDataElementFromString(EplanJsonData);
                }

                foreach (var prop in dataElement.Properties())
                {
                    var originalName = prop.Name;
                    var columnName = DataAdaptersCommonHelper.EplanDataCamelCaseToNormal(originalName);
                    var column = new DataSourceColumnMetadata
                    {
                        Name = columnName,
                        DataType = GetClrType(prop.Value).FullName,
                    };
                    columns.Add(column);
                    _propertyNameMap[columnName] = originalName;
                }
            }
            catch (Exception e) when (e is DirectoryNotFoundException || e is FileNotFoundException ||
                                      e is PathTooLongException || e is IOException || e is System.Security.SecurityException ||
                                      e is NotSupportedException || e is UnauthorizedAccessException ||
                                      e is ArgumentOutOfRangeException)
            {
                // Only the listed I/O, security and argument exceptions are rewrapped here; any
                // other exception propagates unchanged. When called from GetTablesInformation,
                // both kinds end up wrapped in DataAdapterException.
                throw new InvalidOperationException(e.Message, e);
            }

            return columns;
        }

        public override UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            var table = new DataTable(tableInfo.Name);
            foreach (var column in tableInfo.Columns)
            {
                var dataColumn = new DataColumn
                {
                    ColumnName = column.Name,
                    DataType = Type.GetType(column.DataType) ?? typeof(string)
                };
                table.Columns.Add(dataColumn);
            }

            try
            {
                JObject dataElement;
                if (string.IsNullOrEmpty(EplanJsonData))
                {
                    dataElement = DataAdaptersCommonHelper.LoadJsonDataElement(DatabaseFile);
                }
                else
                {
                    dataElement = DataAdaptersCommonHelper.LoadJsonDataElementFromString(EplanJsonData);
                }

                // The helper receives the column-to-property map so each column can be filled from
                // its original JSON property name.
                var dataRow = DataAdaptersCommonHelper.CreateDataRowFromJson(dataElement, table, _propertyNameMap);
                table.Rows.Add(dataRow);
            }
            catch (Exception e)
            {
                throw new DataAdapterException("Cannot get data table from JSON", this, e);
            }

            if (Query?.FilterCriteria != null)
            {
                try
                {
                    table.DefaultView.RowFilter = Query.FilterCriteriaString;
                }
                catch (EvaluateException e)
                {
                    // The failing filter expression is cleared before rethrowing, so the table's
                    // view is not left holding the rejected filter.
                    table.DefaultView.RowFilter = null;
                    throw e;
                }
            }

            if (Query?.SortCriteria != null)
            {
                table.DefaultView.Sort = Query.SortCriteriaString;
            }

            var distinctColumns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            // Distinct rows are compared across every column; when IsDistinct is false or Query is
            // null, all rows are kept.
            return CreatUdfDataTable(tableInfo,
                table.DefaultView.ToTable(tableInfo.Name, Query?.IsDistinct ?? false, distinctColumns));
        }

        /// <summary>
        /// For example, 42 maps to long, 3.5 to double and true to bool; strings, nulls, arrays and
        /// nested objects all map to string.
        /// </summary>
        private static Type GetClrType(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Integer: return typeof(long);
                case JTokenType.Float: return typeof(double);
                case JTokenType.Boolean: return typeof(bool);
                case JTokenType.Date: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        public override DatabaseAdapterBase Clone()
        {
            // EplanJsonData is copied, so a clone reads from the same source.
            return new EPlanJsonDataAdapter
            {
                ConnectionString = this.ConnectionString,
                DatabaseFile = this.DatabaseFile,
                IsFirstRowHeader = this.IsFirstRowHeader,
                Query = Query?.Clone(),
                EplanJsonData = this.EplanJsonData
            };
        }

        /// <summary>
        /// This adapter reads JSON directly and offers no driver-based access.
        /// </summary>
        public override DriverAdapter CreateDriverAdapter() => throw new NotSupportedException();
    }
}
