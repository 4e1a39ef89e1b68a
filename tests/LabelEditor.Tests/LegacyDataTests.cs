using System;
using System.IO;
using System.Linq;
using PrintEngine.DataProviders;
using PrintEngine.LabelEditor;
using QueryDefinition = PrintEngine.UDF.DataAdapters.QueryDefinition;
using Xunit;

namespace LabelEditor.Tests
{
    // The delimited-text data source of LM 5.0-5.11 files and its line parser.
    public class LegacyDataTests
    {
        [Fact]
        public void SplitDelimitedData_KeepsQuotedDelimitersAndDropsLeadingSpaces()
        {
            var fields = TextFileDataParser.SplitDelimitedData("a, \"b,c\" ,d", new[] { ',' });

            Assert.Equal(new[] { "a", "b,c ", "d" }, fields);
        }

        [Fact]
        public void SplitDelimitedData_PutsBackAnUnclosedQuoteAndOmitsTrailingEmptyField()
        {
            Assert.Equal(new[] { "x", "'ab" }, TextFileDataParser.SplitDelimitedData("x;'ab", new[] { ';' }));
            Assert.Equal(new[] { "x" }, TextFileDataParser.SplitDelimitedData("x;", new[] { ';' }));
        }

        [Fact]
        public void DelimitedTextFile_WithHeader_NamesColumnsFromFirstRowAndReadsTheRest()
        {
            string path = WriteFile("Name,Born\r\nBob,2020-01-02\r\nAnn,2021-03-04\r\n");
            try
            {
                var source = new DelimitedTextFileDataSource(path, new[] { ',' }, true);
                var table = source.Tables.Single();

                var data = source.GetDataSet(table, new QueryDefinition()).Tables[0];

                Assert.Equal(new[] { "Name", "Born" }, data.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(typeof(DateTime), data.Columns["Born"].DataType);
                Assert.Equal(new[] { "Bob", "Ann" }, data.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Name"]));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DelimitedTextFile_WithoutHeader_NamesColumnsF1AndPadsShortRows()
        {
            string path = WriteFile("a;b;c\r\nd\r\n");
            try
            {
                var source = new DelimitedTextFileDataSource(path, new[] { ';' });

                var data = source.GetDataSet(source.Tables.Single(), new QueryDefinition()).Tables[0];

                Assert.Equal(new[] { "F1", "F2", "F3" }, data.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(2, data.Rows.Count);
                Assert.Equal("d", data.Rows[1]["F1"]);
                Assert.Equal(DBNull.Value, data.Rows[1]["F3"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DelimitedTextFile_ColumnWithANonDateSample_StaysTextAndKeepsItsValues()
        {
            string path = WriteFile("Name,Born\r\nBob,unknown\r\nAnn,2021-03-04\r\n");
            try
            {
                var source = new DelimitedTextFileDataSource(path, new[] { ',' }, true);

                var data = source.GetDataSet(source.Tables.Single(), new QueryDefinition()).Tables[0];

                Assert.Equal(typeof(string), data.Columns["Born"].DataType);
                Assert.Equal("unknown", data.Rows[0]["Born"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static string WriteFile(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SplitDelimitedData_KeepsAQuoteThatDoesNotOpenTheField()
        {
            Assert.Equal(new[] { "Pipe", "12\" long" }, TextFileDataParser.SplitDelimitedData("Pipe;12\" long", new[] { ';' }));
        }
    }
}
