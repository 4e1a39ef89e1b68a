using System.IO;
using System.Linq;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.LegacyData;
using Xunit;

namespace UdfVersion1.Tests
{
    public class DelimitedHeaderTests
    {
        [Fact]
        public void HeaderRowNamesTheColumnsAndIsNoDataRow()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "a;b\r\n1;2\r\n3;4\r\n");
                // The third argument marks the first line as a header, so "a;b" names the columns
                // instead of being read as data.
                var source = new DelimitedTextFileDataSource(path, new[] { ';' }, true);
                var table = source.Tables.Single();
                Assert.Equal(new[] { "a", "b" }, table.ColumnNames.ToArray());

                var rows = source.GetDataSet(table, new QueryDefinition()).Tables[0].Rows;
                // Only "1" and "3" may appear under column "a"; a leading "a" would mean the
                // header row was returned as data.
                Assert.Equal(new[] { "1", "3" }, rows.Cast<System.Data.DataRow>().Select(row => (string)row["a"]));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
