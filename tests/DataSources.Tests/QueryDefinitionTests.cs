using System;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using Xunit;

namespace DataSources.Tests
{
    public class QueryDefinitionTests
    {
        [Fact]
        public void SelectTextCarriesColumnsFilterAndSort()
        {
            var query = new QueryDefinition { IsDistinct = true, QueryNotation = FieldSQLQueryNotation.Other };
            query.ColumnNames.AddRange(new[] { "Code", "Shipped" });
            query.FilterCriteria.Add(new FilterCriteria { Field = "Shipped", FieldType = typeof(DateTime), Operator = FilterOperator.LessThan, Value = "2021-03-04", AndOr = FilterCriteriaBoolean.Or });
            query.FilterCriteria.Add(new FilterCriteria { Field = "Code", FieldType = typeof(string), Operator = FilterOperator.In, Value = "('A','B')" });
            query.SortCriteria.Add(new SortCriteria { Field = "Code", SortOrder = FieldSortOrder.Descending });

            Assert.Equal("SELECT DISTINCT  `Code` , `Shipped` FROM `Sheet1$` WHERE ([Shipped] < #2021-03-04# OR [Shipped] IS NULL) OR [Code] IN ('A','B')  ORDER BY [Code] DESC",
                query.GetSqlSelectStatement("Sheet1$"));
        }

        [Fact]
        public void OracleNotationLeavesNamesBareAndQuotesDatesAndText()
        {
            var query = new QueryDefinition { QueryNotation = FieldSQLQueryNotation.Oracle };
            query.FilterCriteria.Add(new FilterCriteria { Field = "SHIPPED", FieldType = typeof(DateTime), Operator = FilterOperator.GreaterThanOrEqual, Value = "2021-03-04", AndOr = FilterCriteriaBoolean.And });
            query.FilterCriteria.Add(new FilterCriteria { Field = "NAME", FieldType = typeof(string), Operator = FilterOperator.Like, Value = "O'B%" });
            query.SortCriteria.Add(new SortCriteria { Field = "NAME", SortOrder = FieldSortOrder.Ascending });

            Assert.Equal("SHIPPED >= '2021-03-04' AND NAME LIKE 'O''B%' ", query.FilterCriteriaString);
            Assert.Equal("NAME", query.SortCriteriaString);
        }

        [Fact]
        public void LotusCloneKeepsQueryAndHeaderFlag()
        {
            var lotus = new LotusAdapter { DatabaseFile = "parts.wk3", IsFirstRowHeader = true };
            lotus.Query.IsDistinct = true;

            var clone = lotus.Clone();

            Assert.True(clone.IsFirstRowHeader);
            Assert.True(clone.Query.IsDistinct);
        }
    }
}
