using System.IO;
using System.Linq;
using PrintEngine.UDF.LegacyData;
using PrintEngine.UDF.Version1;
using PrintEngine.UDF.Version1.Subsystems.ParserDateTime;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using Xunit;

namespace UdfVersion1.Tests
{
    public class LegacyDataTests
    {
        [Fact]
        public void DelimitedFileReadsEveryRowUnderGeneratedColumnNames()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "a;b\r\n1;2\r\n");
                var source = new DelimitedTextFileDataSource(path, new[] { ';' });
                Table table = source.Tables.Single();
                Assert.Equal(new[] { "F1", "F2" }, table.ColumnNames.ToArray());

                var all = source.GetDataSet(table, new PrintEngine.UDF.DataAdapters.QueryDefinition()).Tables[0];
                Assert.Equal(2, all.Rows.Count);
                Assert.Equal("b", all.Rows[0]["F2"]);
                Assert.Equal("2", all.Rows[1]["F2"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ColumnWithANonDateFirstSampleStaysTextAndKeepsItsValues()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "Name,Code\r\nCable,abc\r\nDuct,2021-05-06\r\n");
                var source = new DelimitedTextFileDataSource(path, new[] { ',' }, true);
                var all = source.GetDataSet(source.Tables.Single(), new PrintEngine.UDF.DataAdapters.QueryDefinition()).Tables[0];
                Assert.Equal("abc", all.Rows[0]["Code"]);
                Assert.Equal("2021-05-06", all.Rows[1]["Code"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void StoredDateFormatReadsBack()
        {
            var stored = new DateTimeExpression();
            stored.Tokens.Add(new CommandToken { IsNumeric = true });
            stored.Tokens.Add(new LiteralToken());

            DateTimeExpression read;
            Assert.True(DateTimeExpressionExtensions.TryParseSerializedFormatForDataImport(stored.GetSerializedFormatStringForDataImport(), out read));
            Assert.True(((CommandToken)read.Tokens[0]).IsNumeric);
            Assert.IsType<LiteralToken>(read.Tokens[1]);
        }
    }
}
