/*
 * Holds the parts of a select query and renders them as SQL text: the distinct flag, filter and
 * sort criteria, column list, identifier notation and optional custom SQL. FilterCriteriaString
 * and SortCriteriaString build the WHERE and ORDER BY bodies. The GetSql methods wrap those bodies
 * with SELECT or COUNT and a table name, quoting either through a DriverAdapter and its open
 * connection or, in the one-argument overload, with backticks. When IsCustomSql is set, both
 * select overloads return CustomSql untouched. Serialize writes every part in a fixed order that
 * Deserialize reads back, with branches on the schema version for older layouts.
 */
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
namespace PrintEngine.UDF.DataAdapters
{
    /// <summary>
    /// Represents the definition of a select query
    /// Can generate an SQL query statement based on the defined filter and sort criterias
    /// </summary>
    [Serializable]
    public class QueryDefinition : ICloneable, IUdfSerializable
    {
        /// <summary>
        /// Starts every list empty rather than null, so Deserialize can add to FilterCriteria,
        /// SortCriteria and ColumnNames without null checks.
        /// </summary>
        public QueryDefinition()
        {
            this.FilterCriteria = new List<FilterCriteria>();
            this.SortCriteria = new List<SortCriteria>();
            ColumnNames = new List<string>();
        }

        /// <summary>
        /// Copies the given lists into new List instances, so later adds or removes on the caller's
        /// lists don't change this query, while the criteria objects themselves are shared. A null
        /// list makes the List constructor throw ArgumentNullException.
        /// </summary>
        public QueryDefinition(bool isDistinct, List<FilterCriteria> filterCriteria,
            List<SortCriteria> sortCriteria, bool isCustomSql, string customSql)
            : this()
        {
            IsDistinct = isDistinct;
            this.FilterCriteria = new List<FilterCriteria>(filterCriteria);
            this.SortCriteria = new List<SortCriteria>(sortCriteria);
            IsCustomSql = isCustomSql;
            CustomSql = customSql;
        }

        public List<string> ColumnNames { get; private set; }
        public bool IsDistinct { get; set; }
        public List<FilterCriteria> FilterCriteria { get; set; }
        public List<SortCriteria> SortCriteria { get; set; }
        public FieldSQLQueryNotation QueryNotation { get; set; }
        public bool IsCustomSql { get; set; }
        public string CustomSql { get; set; }

        /// <summary>
        /// Builds the WHERE body with one fragment per criterion: the field, bracketed unless
        /// QueryNotation is Oracle, then the operator, the value and a joiner. With non-Oracle
        /// notation, Age (int) LessThan 30 joined by And, followed by Name (string) Equal O'Brien,
        /// gives "([Age] &lt; 30 OR [Age] IS NULL) AND [Name] = 'O''Brien' ". An operator outside
        /// the eight listed, or a joiner outside None, And and Or, throws NotSupportedException.
        /// With no criteria the result is empty text.
        /// </summary>
        public string FilterCriteriaString
        {
            get
            {
                StringBuilder criteriaBuilder = new StringBuilder();
                string strFieldNameWithAnnotation = "{0}";
                string strFieldNameWithSquareBrackets = "[{0}]";
                string strFilterValueAndNullCheck = "({0} OR {1} IS NULL)";

                if (this.FilterCriteria != null && this.FilterCriteria.Count > 0)
                {
                    foreach (FilterCriteria filterCriterion in this.FilterCriteria)
                    {
                        StringBuilder singleFilterBuilder = new StringBuilder();
                        string nativeNameTypeCheck = strFieldNameWithAnnotation;

                        if (QueryNotation != FieldSQLQueryNotation.Oracle)
                        {
                            nativeNameTypeCheck = strFieldNameWithSquareBrackets;
                        }
                        singleFilterBuilder.AppendFormat(nativeNameTypeCheck, filterCriterion.Field);

                        // operator
                        string quotationMark = string.Empty;

                        switch (filterCriterion.Operator)
                        {
                            case FilterOperator.Equal:
                                singleFilterBuilder.Append(" = ");
                                break;
                            case FilterOperator.NotEqual:
                                singleFilterBuilder.Append(" <> ");
                                break;
                            case FilterOperator.GreaterThan:
                                singleFilterBuilder.Append(" > ");
                                break;
                            case FilterOperator.LessThan:
                                singleFilterBuilder.Append(" < ");
                                break;
                            case FilterOperator.GreaterThanOrEqual:
                                singleFilterBuilder.Append(" >= ");
                                break;
                            case FilterOperator.LessThanOrEqual:
                                singleFilterBuilder.Append(" <= ");
                                break;
                            case FilterOperator.In:
                                singleFilterBuilder.Append(" IN ");
                                break;
                            case FilterOperator.Like:
                                singleFilterBuilder.Append(" LIKE ");
                                break;
                            default:
                                throw new NotSupportedException();
                        }

                        // value
                        string valueQuote = string.Empty;
                        // The quote character depends on FieldType. Strings take single quotes,
                        // and DateTime takes single quotes except under Other notation, where it
                        // takes '#'. Numbers and other types go unquoted. Type equality is exact,
                        // so a null FieldType also stays unquoted.
                        if (filterCriterion.Operator != FilterOperator.In)
                        {
                            if (filterCriterion.FieldType == typeof(string))
                                valueQuote = "'";
                            else if (filterCriterion.FieldType == typeof(DateTime))
                            {
                                if (QueryNotation != FieldSQLQueryNotation.Other)
                                    valueQuote = "'";
                                else
                                    valueQuote = "#";
                            }
                        }
                        else
                        {
                            // For IN the value is written as given, so it must hold the whole
                            // list, such as (1,2). For non-text types every single quote is
                            // stripped, and the result is written back into the criterion's Value,
                            // which changes the object itself.
                            if (filterCriterion.FieldType != typeof(string) &&
                                filterCriterion.FieldType != typeof(DateTime))
                                filterCriterion.Value = filterCriterion.Value.Replace("'", "");
                        }
                        string filterValue = filterCriterion.Value;
                        // Embedded single quotes are doubled only when the value is wrapped in
                        // single quotes, so O'Brien becomes 'O''Brien'. A null value prints as
                        // nothing.
                        if (valueQuote == "'" && filterValue != null)
                            filterValue = filterValue.Replace("'", "''");
                        singleFilterBuilder.AppendFormat("{0}{1}{0}", valueQuote, filterValue);

                        // null check for not equal and less than
                        if (filterCriterion.Operator != FilterOperator.In &&
                            (filterCriterion.Operator == FilterOperator.NotEqual ||
                             filterCriterion.Operator == FilterOperator.LessThan ||
                             filterCriterion.Operator == FilterOperator.LessThanOrEqual))
                        {
                            // NotEqual, LessThan and LessThanOrEqual also accept NULL fields,
                            // because a plain comparison against NULL is never true in SQL. The
                            // fragment therefore becomes (condition OR field IS NULL).
                            criteriaBuilder.AppendFormat(strFilterValueAndNullCheck,
                                                         singleFilterBuilder,
                                                         String.Format(nativeNameTypeCheck, filterCriterion.Field));
                        }
                        else
                        {
                            criteriaBuilder.Append(singleFilterBuilder);
                        }

                        // and or criteria
                        if (filterCriterion == this.FilterCriteria.Last() ||
                            filterCriterion.AndOr == FilterCriteriaBoolean.None)
                            criteriaBuilder.Append(" ");
                        else if (filterCriterion.AndOr == FilterCriteriaBoolean.And)
                            criteriaBuilder.Append(" AND ");
                        else if (filterCriterion.AndOr == FilterCriteriaBoolean.Or)
                            criteriaBuilder.Append(" OR ");
                        else
                            throw new NotSupportedException();
                    }
                }
                return criteriaBuilder.ToString();
            }
        }

        /// <summary>
        /// Joins sort fields with commas and no spaces, brackets them unless notation is Oracle,
        /// and adds DESC for any order other than Ascending. For example, Name ascending then Age
        /// descending gives "[Name],[Age] DESC". A null list gives empty text.
        /// </summary>
        public string SortCriteriaString
        {
            get
            {
                if (this.SortCriteria == null)
                    return string.Empty;
                
                List<string> sortFields =
                    new List<string>(this.SortCriteria.Count());
                foreach (var sortCriterion in this.SortCriteria)
                {
                    if (sortCriterion.SortOrder == FieldSortOrder.Ascending)
                        if (QueryNotation != FieldSQLQueryNotation.Oracle)
                        {
                            sortFields.Add(string.Format("[{0}]", sortCriterion.Field));
                        }
                        else
                        {
                            sortFields.Add(string.Format("{0}", sortCriterion.Field));
                        }
                    else
                        if (QueryNotation != FieldSQLQueryNotation.Oracle)
                        {
                            sortFields.Add(string.Format("[{0}] DESC", sortCriterion.Field));
                        }
                        else
                        {
                            sortFields.Add(string.Format("{0} DESC", sortCriterion.Field));
                        }
                }
                return string.Join(",", sortFields.ToArray());
            }
        }

        /// <summary>
        /// Returns CustomSql unchanged when IsCustomSql is set, before any connection is made.
        /// Otherwise it opens a connection from the adapter, because every column, schema and table
        /// name is quoted through that adapter and connection, and the connection is disposed once
        /// the text is built. It uses the columnNames argument rather than ColumnNames, and null or
        /// empty means *.
        /// </summary>
        public string GetSqlSelectStatement(string tableName, string schema,
            IEnumerable<string> columnNames, DriverAdapter adapter)
        {
            if (IsCustomSql)
                return CustomSql;

            using (DbConnection conn = adapter.CreateConnection())
            {
                conn.Open();

                StringBuilder builder = new StringBuilder();
                builder.Append("SELECT ");
                builder.Append(IsDistinct ? "DISTINCT " : string.Empty);

                if (columnNames == null || columnNames.Count() == 0)
                {
                    builder.Append("*");
                }
                else
                {
                    builder.Append(string.Join(", ", columnNames.Select(x => adapter.QuoteIdentifier(x, conn))));
                }

                builder.Append(" FROM ");
                AppendTableName(builder, tableName, schema, adapter, conn);
                // WHERE and ORDER BY are added only for non-empty lists, so an empty filter list
                // never leaves a dangling WHERE.
                if (this.FilterCriteria != null && this.FilterCriteria.Count > 0)
                {
                    builder.Append(" WHERE ");
                    builder.Append(this.FilterCriteriaString);
                }

                if (this.SortCriteria != null && this.SortCriteria.Count > 0)
                {
                    builder.Append(" ORDER BY ");
                    builder.Append(this.SortCriteriaString);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// This variant needs no adapter: it takes columns from ColumnNames and wraps each name and
        /// the table in backticks, with no schema. For ColumnNames A and B and table T it yields
        /// "SELECT  `A` , `B` FROM `T`". Filter and sort text come from the same properties as in
        /// the other overload.
        /// </summary>
        public string GetSqlSelectStatement(string tableName)
        {
            if (IsCustomSql)
                return CustomSql;

            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            builder.Append(IsDistinct ? "DISTINCT " : string.Empty);

            if (ColumnNames == null || ColumnNames.Count() == 0)
            {
                builder.Append("*");
            }
            else
            {
                for (int iIndex = 0; iIndex < ColumnNames.Count(); iIndex++)
                {
                    if (iIndex == ColumnNames.Count() - 1)
                        builder.Append(
                           " `" +
                            ColumnNames.ElementAt(iIndex) +
                            "`");
                    else
                        builder.Append(
                            " `" +
                            ColumnNames.ElementAt(iIndex) +
                            "` ,");
                }
            }

            builder.Append(" FROM ");
            builder.Append("`"+tableName+"`");
            if (this.FilterCriteria != null && this.FilterCriteria.Count > 0)
            {
                builder.Append(" WHERE ");
                builder.Append(this.FilterCriteriaString);
            }

            if (this.SortCriteria != null && this.SortCriteria.Count > 0)
            {
                builder.Append(" ORDER BY ");
                builder.Append(this.SortCriteriaString);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Counts every row of the schema-qualified table. Filters, sorting and custom SQL play no
        /// part here.
        /// </summary>
        public string GetSqlCountStatement(string tableName, string schema, DriverAdapter adapter)
        {
            using (DbConnection conn = adapter.CreateConnection())
            {
                conn.Open();

                StringBuilder builder = new StringBuilder();
                builder.Append("SELECT COUNT(*) FROM ");
                AppendTableName(builder, tableName, schema, adapter, conn);
                return builder.ToString();
            }
        }

        /// <summary>
        /// Quotes the table name through the adapter. When schema is not null or empty, it puts the
        /// quoted schema and a dot in front of it.
        /// </summary>
        private void AppendTableName(StringBuilder builder, string tableName, string schema, DriverAdapter adapter,
            DbConnection connection)
        {
            string quotedTableName = adapter.QuoteIdentifier(tableName, connection);
            if (string.IsNullOrEmpty(schema))
            {
                builder.Append(quotedTableName);
            }
            else
            {
                builder.AppendFormat("{0}.{1}", adapter.QuoteIdentifier(schema, connection), quotedTableName);
            }
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Copies the scalar settings and applies the List Clone extension to each non-null list. A
        /// null list leaves the clone's fresh empty list in place.
        /// </summary>
        public QueryDefinition Clone()
        {
            QueryDefinition cloned = new QueryDefinition();
            cloned.IsDistinct = this.IsDistinct;
            cloned.QueryNotation = this.QueryNotation;

            if (this.FilterCriteria != null)
                cloned.FilterCriteria = (List<FilterCriteria>)this.FilterCriteria.Clone();

            if (this.SortCriteria != null)
                cloned.SortCriteria = (List<SortCriteria>)this.SortCriteria.Clone();

            if (this.ColumnNames != null)
                cloned.ColumnNames = (List<string>)this.ColumnNames.Clone();

            cloned.IsCustomSql = this.IsCustomSql;
            cloned.CustomSql = this.CustomSql;
            return cloned;
        }

        #endregion

        #region IUdfSerializable Members

        /// <summary>
        /// Writes, in order: the distinct flag, the notation as one byte, the filter count and each
        /// filter, the sort count and each sort, the custom-SQL flag with the SQL only when it is
        /// set, then the column count and names. Deserialize must read in exactly this order.
        /// FilterCriteria, SortCriteria and ColumnNames must be non-null, because their Count is
        /// read directly.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(IsDistinct);
            writer.Write((byte)QueryNotation);
            writer.Write(this.FilterCriteria.Count);
            foreach (FilterCriteria filterCriterion in this.FilterCriteria)
            {
                filterCriterion.Serialize(writer, context);
            }

            writer.Write(this.SortCriteria.Count);
            foreach (SortCriteria sortCriterion in this.SortCriteria)
            {
                sortCriterion.Serialize(writer, context);
            }
            writer.Write(IsCustomSql);
            if (IsCustomSql)
            {
                writer.Write(CustomSql);
            }

            writer.Write(ColumnNames.Count);
            foreach (string colNames in ColumnNames)
            {
                writer.Write(colNames);
            }
        }

        /// <summary>
        /// Reads the layout Serialize writes, gated by context.UdfSchemaVersion. Up to version 36
        /// the criteria fields are read inline: field, type name, operator byte, value and joiner
        /// byte for each filter, then field and order byte for each sort. Above 36 each criterion
        /// reads itself. The custom-SQL flag exists only above 14 and column names only above 36,
        /// so version 20 reads inline criteria and custom SQL but leaves ColumnNames as they were.
        /// </summary>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            IsDistinct = reader.ReadBoolean();
            QueryNotation = (FieldSQLQueryNotation)reader.ReadByte();
            if (context.UdfSchemaVersion <= 36)
            {
                // deserialize filter criterias
                int iCount = reader.ReadInt32();
                for (int index = 0; index < iCount; index++)
                {
                    FilterCriteria criteria = new FilterCriteria();
                    this.FilterCriteria.Add(criteria);
                    criteria.Field = reader.ReadString();
                    // Type.GetType returns null for a name it can't resolve, which leaves
                    // FieldType null and the value unquoted when filters are rendered.
                    criteria.FieldType = Type.GetType(reader.ReadString());
                    criteria.Operator = (FilterOperator)reader.ReadByte();
                    criteria.Value = reader.ReadString();
                    criteria.AndOr = (FilterCriteriaBoolean)reader.ReadByte();
                }

                // deserialize sort criterias
                iCount = reader.ReadInt32();
                for (int index = 0; index < iCount; index++)
                {
                    SortCriteria criteria = new SortCriteria();
                    this.SortCriteria.Add(criteria);
                    criteria.Field = reader.ReadString();
                    criteria.SortOrder = (FieldSortOrder)reader.ReadByte();
                }
            }
            else
            {
                // Clearing first makes the newer path replace existing criteria rather than append
                // to them.
                this.FilterCriteria.Clear();
                int criteriaCount = reader.ReadInt32();
                for (int crtiCnt = 0; crtiCnt < criteriaCount; crtiCnt++)
                {
                    FilterCriteria newFilterCriteria = new FilterCriteria();
                    newFilterCriteria.Deserialize(reader, context);
                    this.FilterCriteria.Add(newFilterCriteria);
                }

                this.SortCriteria.Clear();
                int sortCount = reader.ReadInt32();
                for (int sortCounIndex = 0; sortCounIndex < sortCount; sortCounIndex++)
                {
                    SortCriteria sortCriteria = new SortCriteria();
                    sortCriteria.Deserialize(reader, context);
                    this.SortCriteria.Add(sortCriteria);
                }
            }
            
            if (context.UdfSchemaVersion > 14)
            {
                IsCustomSql = reader.ReadBoolean();
                if (IsCustomSql)
                    CustomSql = reader.ReadString();
            }

            if (context.UdfSchemaVersion > 36)
            {
                ColumnNames.Clear();
                int column = reader.ReadInt32();
                for (int col = 0; col < column; col++)
                {
                    string item = reader.ReadString();
                    ColumnNames.Add(item);
                }
            }
        }

        #endregion
    }
}
