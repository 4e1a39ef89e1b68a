/*
 * Assembles the text of a SQL SELECT from a distinct flag, a list of filters and a list of sort
 * columns, quoting identifiers and literals according to QueryNotation. FilterCriteriaString and
 * SortCriteriaString build the WHERE and ORDER BY bodies, which GetSqlSelectStatement appends
 * after the column list and table name. Identifiers go through BracketIdentifier unless the
 * notation is Oracle, where they are inserted as given and no closing semicolon is added. The item
 * can be written in two binary layouts: one with null flags that Deserialize reads back, and a
 * store layout without them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrintEngine.UDF.Version1 {
    /// <summary>
    /// Defines the structure of a simple SQL query.
    /// </summary>
    [Serializable]
    public class QueryDefinition : ISqlSelect, ICloneable, IUdfSerializable {
        /// <summary>
        /// Whether the SELECT statement is DISTINCT or not
        /// </summary>
        public bool IsDistinct { get; set; }

        /// <summary>
        /// List of filters to use in the SELECT statement
        /// </summary>
        public List<FilterCriteria> FilterCriteria { get; set; }

        /// <summary>
        /// List of columns and their sort order to use in the SELECT statement
        /// </summary>
        public List<SortCriteria> SortCriteria { get; set; }

        /// <summary>
        /// Oracle turns off bracket quoting and the final semicolon, while Other switches date
        /// literals to #. The full constructor leaves this at the enum's default value.
        /// </summary>
        public FieldSQLQueryNotation QueryNotation { get; set; }

        /// <summary>
        /// Each filter becomes field, operator and value, followed by AND or OR from its AndOr.
        /// After the last filter, or when AndOr is None, a single space is added instead, so a
        /// non-empty result ends in a space; a null or empty list gives an empty string. For
        /// example, Name = O'Brien joined by And to an integer filter Age &gt; 30 gives "[Name] =
        /// 'O''Brien' AND [Age] &gt; 30 ".
        /// </summary>
        public string FilterCriteriaString {
            get {
                StringBuilder whereClause = new StringBuilder();
                if (FilterCriteria != null && FilterCriteria.Count > 0) {
                    foreach (FilterCriteria f in FilterCriteria) {
                        if (QueryNotation != FieldSQLQueryNotation.Oracle)
                            whereClause.Append(BracketIdentifier(f.Field));
                        else
                            whereClause.AppendFormat("{0}", f.Field);
                        // An operator outside the eight listed throws NotImplementedException, so
                        // no partial clause is returned.
                        switch (f.Operator) {
                            case FilterOperator.Equal:
                                whereClause.Append(" = ");
                                break;
                            case FilterOperator.NotEqual:
                                whereClause.Append(" <> ");
                                break;
                            case FilterOperator.GreaterThan:
                                whereClause.Append(" > ");
                                break;
                            case FilterOperator.LessThan:
                                whereClause.Append(" < ");
                                break;
                            case FilterOperator.GreaterThanOrEqual:
                                whereClause.Append(" >= ");
                                break;
                            case FilterOperator.LessThanOrEqual:
                                whereClause.Append(" <= ");
                                break;
                            case FilterOperator.In:
                                whereClause.Append(" IN ");
                                break;
                            case FilterOperator.Like:
                                whereClause.Append(" LIKE ");
                                break;
                            default:
                                throw new NotImplementedException();
                        }

                        // Strings get single quotes, and dates get single quotes except under the
                        // Other notation, which uses #; every other type is written bare.
                        string tick = string.Empty;
                        // for the In filters there will be no filter criteria on value here.  (it
                        // will be part of the value) So do not put data in quotes
                        if (f.Operator != FilterOperator.In) {
                            if (f.FieldType == typeof(string))
                                tick = "'";
                            else if (f.FieldType == typeof(DateTime)) {
                                if (QueryNotation != FieldSQLQueryNotation.Other)
                                    tick = "'";
                                else
                                    tick = "#";
                            }
                        } else {
                            //IN statement has multiple values, so we need to replace the single tick quotes with empty tick quotes.
                            if (f.FieldType != typeof(string) && f.FieldType != typeof(DateTime))
                                f.Value = f.Value.Replace("'", "");
                        }
                        // For IN on a type other than string or DateTime, the branch above has
                        // already removed single quotes from f.Value on the filter object itself,
                        // so the stored filter changes whenever this getter runs.
                        string value = f.Value;
                        // Only single-quoted values have embedded quotes doubled, so O'Brien
                        // becomes 'O''Brien'; # and bare values are written as they are.
                        if (tick == "'" && value != null)
                            value = value.Replace("'", "''");
                        whereClause.AppendFormat("{0}{1}{0}", tick, value);

                        // Comparing with FilterCriteria.Last() makes the final filter end with a
                        // space whatever its AndOr. An AndOr other than None, And or Or throws
                        // NotImplementedException.
                        if (f == FilterCriteria.Last() || f.AndOr == FilterCriteriaBoolean.None)
                            whereClause.Append(" ");
                        else if (f.AndOr == FilterCriteriaBoolean.And)
                            whereClause.Append(" AND ");
                        else if (f.AndOr == FilterCriteriaBoolean.Or)
                            whereClause.Append(" OR ");
                        else
                            throw new NotImplementedException();
                    }
                }
                return whereClause.ToString();
            }
        }

        public string SortCriteriaString {
            get {
                // Returns an empty string for a null list. Otherwise each field is written, with "
                // DESC" for any order other than Ascending, and the fields are joined by commas
                // without spaces, e.g. "[Name],[Created] DESC".
                if (SortCriteria == null) return string.Empty;
                var sortCsv = new List<string>(SortCriteria.Count());
                foreach (SortCriteria s in SortCriteria) {
                    if (s.SortOrder == FieldSortOrder.Ascending) {
                        if (QueryNotation != FieldSQLQueryNotation.Oracle)
                            sortCsv.Add(BracketIdentifier(s.Field));
                        else
                            sortCsv.Add(string.Format("{0}", s.Field));
                    }
                    else {
                        if (QueryNotation != FieldSQLQueryNotation.Oracle)
                            sortCsv.Add(BracketIdentifier(s.Field) + " DESC");
                        else
                            sortCsv.Add(string.Format("{0} DESC", s.Field));
                    }
                }
                return string.Join(",", sortCsv.ToArray());
            }
        }

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public QueryDefinition() {
        }

        /// <summary>
        /// Wraps a name in square brackets, doubling any closing bracket inside it.
        /// </summary>
        private static string BracketIdentifier(string name) {
            // A null name becomes "[]" and "a]b" becomes "[a]]b]", so the name stays a single
            // bracketed identifier.
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }
    
        /// <summary>
        /// Full constructor.
        /// </summary>
        public QueryDefinition(bool isDistinct, List<FilterCriteria> filterCriteria, List<SortCriteria> sortCriteria) {
            IsDistinct = isDistinct;
            FilterCriteria = filterCriteria;
            SortCriteria = sortCriteria;
        }

        /// <summary>
        /// Get a SQL SELECT statement for the query definition.
        /// </summary>
        /// <returns>SQL SELECT statement for the query definition</returns>
        public string GetSqlSelectStatement(string tableName, IEnumerable<string> columnNames) {
            // Builds SELECT, an optional DISTINCT, the columns or *, and FROM with the table;
            // WHERE and ORDER BY appear only for non-empty lists. For example, a distinct query on
            // columns A and B of table T, with filter A = 'x' and an ascending sort on B, gives
            // "SELECT DISTINCT [A],[B] FROM [T] WHERE [A] = 'x'  ORDER BY [B];". The double space
            // comes from the filter string's trailing space.
            StringBuilder sqlSelectStatement = new StringBuilder();
        
            sqlSelectStatement.Append("SELECT ");
            sqlSelectStatement.Append((IsDistinct) ? "DISTINCT " : string.Empty);
            // columnNames is enumerated twice, once by Count() and again by the loop below.
            if (columnNames == null || columnNames.Count() == 0) {
                sqlSelectStatement.Append("*");
            } else {
                foreach (string s in columnNames) {
                    if (QueryNotation != FieldSQLQueryNotation.Oracle)
                        sqlSelectStatement.Append(BracketIdentifier(s) + ",");
                    else
                        sqlSelectStatement.Append(s + ",");
                }
                // Each column was appended with a trailing comma, and this branch always has at
                // least one column, so dropping the last character removes the extra comma.
                sqlSelectStatement.Remove(sqlSelectStatement.Length - 1, 1);
            }
            if (QueryNotation != FieldSQLQueryNotation.Oracle)
                sqlSelectStatement.Append(" FROM " + BracketIdentifier(tableName));
            else
                sqlSelectStatement.AppendFormat(" FROM {0}", tableName);

            if (FilterCriteria != null && FilterCriteria.Count > 0) {
                sqlSelectStatement.Append(" WHERE ");
                sqlSelectStatement.Append(FilterCriteriaString);
            }

            if (SortCriteria != null && SortCriteria.Count > 0) {
                sqlSelectStatement.Append(" ORDER BY ");
                sqlSelectStatement.Append(SortCriteriaString);
            }


            if (QueryNotation != FieldSQLQueryNotation.Oracle)
                sqlSelectStatement.Append(";");
            return sqlSelectStatement.ToString();
        }

        /// <summary>
        /// Clones the item.
        /// </summary>
        /// <returns>Cloned instance of the item</returns>
        public object Clone() {
            // The filter and sort lists are rebuilt from each element's own Clone, so the copy's
            // lists are separate objects; a null list stays null.
            QueryDefinition queryDefinitionCopy = new QueryDefinition();
            queryDefinitionCopy.IsDistinct = IsDistinct;
            queryDefinitionCopy.QueryNotation = QueryNotation;
            if (FilterCriteria != null)
                queryDefinitionCopy.FilterCriteria = FilterCriteria.Select(item => (FilterCriteria)item.Clone()).ToList();
            if (SortCriteria != null)
                queryDefinitionCopy.SortCriteria = SortCriteria.Select(item => (SortCriteria)item.Clone()).ToList();
            return queryDefinitionCopy;
        }

        #region  IUdfSerializable implementation

        /// <summary>
        /// Deserialize the item.
        /// </summary>
        /// <param name="reader">Serialization store reader.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context) {
            // Registers with the context first, as Serialize does. Existing lists are cleared
            // rather than replaced, so an existing list whose stored flag says null ends up empty,
            // not null.
            context.Stack(this);
            if (FilterCriteria != null)
                FilterCriteria.Clear();
            if (SortCriteria != null)
                SortCriteria.Clear();
            
            IsDistinct = reader.ReadBoolean();
            QueryNotation = (FieldSQLQueryNotation)reader.ReadInt32();
        
            // Each list is preceded by a flag that is true when the list was null, then its count
            // and items. This must match the UdfSerializationContext overload of Serialize.
            var isNull = reader.ReadBoolean();
            if (isNull == false) {
                int count = reader.ReadInt32();
                if (FilterCriteria == null) {
                    FilterCriteria = new List<FilterCriteria>();
                }
                for (int loop = 0; loop < count; loop++) {
                    FilterCriteria e = new FilterCriteria();
                    e.Deserialize(reader, context);
                    FilterCriteria.Add(e);
                }
            }
            isNull = reader.ReadBoolean();
            if (isNull == false) {
                int count = reader.ReadInt32();
                if (SortCriteria == null) {
                    SortCriteria = new List<SortCriteria>();
                }
                for (int loop = 0; loop < count; loop++) {
                    SortCriteria e = new SortCriteria();
                    e.Deserialize(reader, context);
                    SortCriteria.Add(e);
                }
            }
        }

        /// <summary>
        /// Serialize the item
        /// </summary>
        /// <param name="writer">Serialization store writer.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context) {
            // Writes IsDistinct and QueryNotation as Int32, then for each list a null flag,
            // followed by the count and items when the list is not null.
            context.Stack(this);
            writer.Write(IsDistinct);
            writer.Write((int)QueryNotation);

            if (FilterCriteria == null) {
                writer.Write(true);
            } else {
                writer.Write(false);
                writer.Write(FilterCriteria.Count);
                foreach (FilterCriteria e in FilterCriteria) {
                    e.Serialize(writer, context);
                }
            }
            if (SortCriteria == null) {
                writer.Write(true);
            } else {
                writer.Write(false);
                writer.Write(SortCriteria.Count);
                foreach (SortCriteria e in SortCriteria) {
                    e.Serialize(writer, context);
                }
            }
        }

        /// <summary>
        /// Serialize entity to store.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="context">Context</param>
        public void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext context) {
            // In the store layout QueryNotation is one byte, there are no null flags, and a null
            // list is written as count 0, so this layout differs from what Deserialize reads. This
            // overload also does not call context.Stack.
            writer.Write(IsDistinct);
            writer.Write((byte)QueryNotation);

            int filterCount = FilterCriteria == null ? 0 : FilterCriteria.Count;
            writer.Write(filterCount);
            for (int loop = 0; loop < filterCount; loop++) {
                FilterCriteria filter = FilterCriteria[loop];
                filter.Serialize(writer, context);
            }
        
            int sortCount = SortCriteria == null ? 0 : SortCriteria.Count;
            writer.Write(sortCount);
            for (int loop = 0; loop < sortCount; loop++) {
                SortCriteria sort = SortCriteria[loop];
                sort.Serialize(writer, context);
            }
        }
        #endregion

    }
}
