using System;
using System.Collections.Generic;
using System.IO;
using PrintEngine.UDF.Version1;
using Xunit;

namespace UdfVersion1.Tests
{
    public class QueryDefinitionTests
    {
        [Fact]
        public void SelectStatementHasFilterAndSortInBracketNotation()
        {
            var query = new QueryDefinition(true,
                new List<FilterCriteria>
                {
                    new FilterCriteria { Field = "Name", FieldType = typeof(string), Operator = FilterOperator.Like, Value = "A%", AndOr = FilterCriteriaBoolean.And },
                    new FilterCriteria { Field = "Qty", FieldType = typeof(int), Operator = FilterOperator.GreaterThan, Value = "3" },
                },
                new List<SortCriteria> { new SortCriteria { Field = "Name", SortOrder = FieldSortOrder.Descending } });

            // The string is pinned exactly, including the double space before ORDER BY: DISTINCT
            // comes from the first argument, the string value is quoted, the int value is not.
            Assert.Equal("SELECT DISTINCT [Name],[Qty] FROM [Parts] WHERE [Name] LIKE 'A%' AND [Qty] > 3  ORDER BY [Name] DESC;",
                query.GetSqlSelectStatement("Parts", new[] { "Name", "Qty" }));
        }

        [Fact]
        public void DatesAreQuotedByNotationAndOracleNamesStayBare()
        {
            var filter = new FilterCriteria { Field = "Made", FieldType = typeof(DateTime), Operator = FilterOperator.Equal, Value = "2020-01-02" };
            var query = new QueryDefinition(false, new List<FilterCriteria> { filter }, null) { QueryNotation = FieldSQLQueryNotation.Other };
            // With the Other notation, dates are wrapped in # and names stay in brackets.
            Assert.Equal("SELECT * FROM [T] WHERE [Made] = #2020-01-02# ;", query.GetSqlSelectStatement("T", null));

            query.QueryNotation = FieldSQLQueryNotation.Oracle;
            // Oracle notation drops the brackets, single-quotes the date and ends without a
            // semicolon.
            Assert.Equal("SELECT * FROM T WHERE Made = '2020-01-02' ", query.GetSqlSelectStatement("T", null));
        }

        [Fact]
        public void UnknownOperatorThrows()
        {
            // Operator 99 is not handled by the statement builder, which must throw rather than
            // emit partial SQL.
            var filter = new FilterCriteria { Field = "F", FieldType = typeof(string), Operator = (FilterOperator)99, Value = "x" };
            var query = new QueryDefinition(false, new List<FilterCriteria> { filter }, null);
            Assert.Throws<NotImplementedException>(() => query.GetSqlSelectStatement("T", null));
        }

        [Fact]
        public void SerializedQueryReadsBack()
        {
            var query = new QueryDefinition(true,
                new List<FilterCriteria> { new FilterCriteria { Field = "Name", FieldType = typeof(string), Operator = FilterOperator.In, Value = "('a','b')" } },
                new List<SortCriteria> { new SortCriteria { Field = "Name" } });
            var stream = new MemoryStream();
            query.Serialize(new PrintEngine.UDF.UdfBinaryWriter(stream), new PrintEngine.UDF.UdfSerializationContext());
            // Rewind before reading, or the reader starts at the end of what was just written.
            stream.Position = 0;
            var read = new QueryDefinition();
            read.Deserialize(new PrintEngine.UDF.UdfBinaryReader(stream), new PrintEngine.UDF.UdfSerializationContext());

            // The round trip is judged by the SQL it produces, covering DISTINCT, the In filter
            // and the sort.
            Assert.Equal(query.GetSqlSelectStatement("T", null), read.GetSqlSelectStatement("T", null));
        }
    }
}
