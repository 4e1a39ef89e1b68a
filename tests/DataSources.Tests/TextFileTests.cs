using System;
using System.IO;
using System.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.DateTimeData;
using Xunit;

namespace DataSources.Tests
{
    public class TextFileTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "parts_" + Guid.NewGuid().ToString("N") + ".csv");

        public void Dispose()
        {
            File.Delete(_file);
        }

        private static string[] Column(UdfDataTable table, int col)
        {
            return Enumerable.Range(0, table.RowCount).Select(row => table.GetRecord(col, row).Text).ToArray();
        }

        [Fact]
        public void DelimitedFileBecomesTableWithHeaderEncapsulatorAndInferredDates()
        {
            File.WriteAllText(_file,
                "Name,Shipped,Note\r\n" +
                "|Cable, red|,2021-03-04,first\r\n" +
                "Duct,2021-05-06,second\r\n" +
                "Rail,2022-01-02,third,extra\r\n" +
                "Tray,2022-02-03\r\n");
            var adapter = new DelimitedTextFileAdapter
            {
                DatabaseFile = _file,
                IsFirstRowHeader = true,
                Encapsulator = '|',
                DisableDateTimeFormatting = false,
            };

            var table = adapter.GetTablesInformation(new UdfDataScheme(adapter.TypeId)).Single();
            Assert.Equal(Path.GetFileName(_file), table.Name);
            Assert.Equal(new[] { "Name", "Shipped", "Note" }, table.ColumnNames);
            Assert.Equal(new[] { typeof(string).FullName, typeof(DateTime).FullName, typeof(string).FullName }, table.Columns.Select(c => c.DataType));

            var format = new DateTimeExpression();
            format.AddToken(new CommandToken("dd.MM.yyyy", false, 0));
            table.Columns[1].DateTimeFormatExpression = format;

            var data = adapter.GetDataTable(table, null);
            Assert.Equal(new[] { "Cable, red", "Duct", "Rail", "Tray" }, Column(data, 0));
            Assert.Equal(new[] { "04.03.2021", "06.05.2021", "02.01.2022", "03.02.2022" }, Column(data, 1));
            // The long row loses its extra token, the short row gets an empty cell.
            Assert.Equal(new[] { "first", "second", "third", "" }, Column(data, 2));
            Assert.True(adapter.TableHasData(table, null));
        }

        [Fact]
        public void SavedAndReloadedAdapterKeepsItsEncapsulatorAndDateInference()
        {
            File.WriteAllText(_file, "Name,Shipped\r\n|Cable, red|,2021-03-04\r\nDuct,2021-05-06\r\n");
            var saved = new DelimitedTextFileAdapter { DatabaseFile = _file, IsFirstRowHeader = true, Encapsulator = '|', DisableDateTimeFormatting = false };
            var stream = new MemoryStream();
            saved.Serialize(new UdfBinaryWriter(stream), new UdfSerializationContext());
            stream.Position = 0;
            var adapter = new DelimitedTextFileAdapter();
            adapter.Deserialize(new UdfBinaryReader(stream), new UdfSerializationContext { UdfSchemaVersion = Design.CurrentUdfSchemaVersion });

            var table = adapter.GetTablesInformation(null).Single();
            Assert.Equal(typeof(DateTime).FullName, table.Columns[1].DataType);
            Assert.Equal(new[] { "Cable, red", "Duct" }, Column(adapter.GetDataTable(table, null), 0));
        }

        [Fact]
        public void WithoutHeaderColumnsAreNumberedAndFilterSortDistinctApply()
        {
            File.WriteAllText(_file, "b\t2\na\t1\nb\t2\nc\t3\n");
            var adapter = new DelimitedTextFileAdapter { DatabaseFile = _file, Delimiters = "\t" };
            adapter.Query.IsDistinct = true;
            adapter.Query.FilterCriteria.Add(new FilterCriteria { Field = "F1", FieldType = typeof(string), Operator = FilterOperator.NotEqual, Value = "a" });
            adapter.Query.SortCriteria.Add(new SortCriteria { Field = "F1", SortOrder = FieldSortOrder.Descending });

            var table = adapter.GetTablesInformation(null).Single();
            Assert.Equal(new[] { "F1", "F2" }, table.ColumnNames);

            var data = adapter.GetDataTable(table, null);
            Assert.Equal(new[] { "c", "b" }, Column(data, 0));
            Assert.Equal(new[] { "3", "2" }, Column(data, 1));
        }

        [Fact]
        public void MissingFileIsReportedAsDataAdapterException()
        {
            var adapter = new DelimitedTextFileAdapter { DatabaseFile = _file };
            var ex = Assert.Throws<DataAdapterException>(() => adapter.GetTablesInformation(null).ToList());
            Assert.Same(adapter, ex.DataAdapter);
        }

        [Fact]
        public void SplitDelimitedDataKeepsQuotedDelimiters()
        {
            Assert.Equal(new[] { "a, b", "c,d", "“e,f”", "g" },
                TextFileDataParser.SplitDelimitedData("\"a, b\", 'c,d',“e,f”,g", ","));
            // A custom encapsulator replaces the usual quotes: they become plain characters.
            Assert.Equal(new[] { "x;y", "it's", "\"q\"" },
                TextFileDataParser.SplitDelimitedData("#x;y#;it's;\"q\"", ";", '#'));
            Assert.Empty(TextFileDataParser.SplitDelimitedData("  ", ","));
        }

        [Fact]
        public void ColumnWithANonDateSampleStaysTextAndKeepsItsValues()
        {
            File.WriteAllText(_file, "Name,Code\r\nCable,abc\r\nDuct,2021-05-06\r\n");
            var adapter = new DelimitedTextFileAdapter { DatabaseFile = _file, IsFirstRowHeader = true, DisableDateTimeFormatting = false };

            var table = adapter.GetTablesInformation(null).Single();
            Assert.Equal(typeof(string).FullName, table.Columns[1].DataType);
            Assert.Equal(new[] { "abc", "2021-05-06" }, Column(adapter.GetDataTable(table, null), 1));
        }
    }
}
