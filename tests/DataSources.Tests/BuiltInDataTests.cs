using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using TORVOVO.CommonData;
using Xunit;

namespace DataSources.Tests
{
    public class BuiltInDataTests
    {
        [Fact]
        public void XmlDataIsTableT1AndSurvivesTheUdfBinaryRoundTrip()
        {
            // The columns have unequal lengths: three parts and one color.
            string xml = XmlDataSerializer.Serialize(new Dictionary<string, IEnumerable<string>>
            {
                { "Part", new[] { "P-1", "P-2", "P-3" } },
                { "Color", new[] { "red" } },
            });
            var adapter = new XmlDataAdapter { DatabaseFile = xml };

            var stream = new MemoryStream();
            adapter.Serialize(new UdfBinaryWriter(stream), new UdfSerializationContext());
            // The stream must be rewound before the reader starts, or it would read from the end.
            stream.Position = 0;
            var loaded = new XmlDataAdapter();
            loaded.Deserialize(new UdfBinaryReader(stream), new UdfSerializationContext());

            var scheme = new UdfDataScheme(DataBindingConstants.BuildInDataDataAdapterTypeId);
            var table = loaded.GetTablesInformation(scheme).Single();
            // Built-in data is always a single table named T1, with columns in insertion order.
            Assert.Equal("T1", table.Name);
            Assert.Equal(new[] { "Part", "Color" }, table.ColumnNames);

            var data = loaded.GetDataTable(table, scheme);
            // The row count follows the longest column. GetRecord takes the column first, then the
            // row. A missing cell in a short column reads as a single space, not an empty string.
            Assert.Equal(3, data.RowCount);
            Assert.Equal("P-3", data.GetRecord(0, 2).Text);
            Assert.Equal("red", data.GetRecord(1, 0).Text);
            Assert.Equal(" ", data.GetRecord(1, 2).Text);
        }

        [Fact]
        public void MalformedXmlIsRejectedWhenAssigned()
        {
            // Malformed XML is rejected as soon as it is assigned, not on first read.
            Assert.Throws<DataAdapterException>(() => new XmlDataAdapter { DatabaseFile = "<fields><field>" });
        }

        [Fact]
        public void Gs1ListIsServedAndRowsAreRebuiltFromTheirSources()
        {
            var source = new UdfDataScheme(DataBindingConstants.BuildInDataDataAdapterTypeId)
            {
                DataAdapter = new XmlDataAdapter { DatabaseFile = "<fields><field name=\"Batch\"><value>B42</value></field></fields>" },
                RefreshDataWhenOpened = true,
            };
            source.TableToUse = source.GetTablesInformation().Single();
            // Row 0 links AI 10 to cell 0,0 of the built-in table, while row 1 has no sources and
            // is served as given.
            var adapter = new Gs1GeneratedDataAdapter(
                new[] { "(01)09501101530003(10)OLD", "(01)09501101530010" },
                new[] { new List<Gs1SourceReference> { new Gs1SourceReference("10", source, 0, 0) }, null },
                new[] { new Dictionary<string, string> { { "01", "09501101530003" }, { "10", "OLD" } } });
            // RecombineRow rebuilds the row text from its elements. Here each element is written
            // as "(AI)value".
            adapter.RecombineRow = elements => string.Concat(elements.Select(e => "(" + e.ApplicationIdentifier + ")" + e.Value));

            // Without isOpening the stored value stays. When opening, with RefreshDataWhenOpened
            // set on the source, AI 10 is reread from the source and becomes B42.
            adapter.RefreshRows(null, isOpening: false);
            Assert.Equal("(01)09501101530003(10)OLD", adapter.Values[0]);

            adapter.RefreshRows(null, isOpening: true);
            var table = adapter.GetTablesInformation(null).Single();
            Assert.Equal("GS1", table.Name);
            Assert.Equal(new[] { "GS1Value" }, table.ColumnNames);
            var data = adapter.GetDataTable(table, null);
            Assert.Equal("(01)09501101530003(10)B42", data.GetRecord(0, 0).Text);
            Assert.Equal("(01)09501101530010", data.GetRecord(0, 1).Text);
        }
    }

    /// <summary>
    /// The properties of the data object become one row, with camelCase names split into title-case
    /// column names. An integer value gives a column typed long.
    /// </summary>
    public class EPlanJsonTests : IDisposable
    {
        private const string Json = "{\"data\":{\"partNumber\":\"X-1\",\"quantity\":3,\"inStock\":true}}";
        private readonly string _file = Path.Combine(Path.GetTempPath(), "eplan_" + Guid.NewGuid().ToString("N") + ".json");

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void JsonDataObjectBecomesOneRowTableFromFileOrInlineText()
        {
            File.WriteAllText(_file, Json);
            var fromFile = new EPlanJsonDataAdapter { DatabaseFile = _file };
            var fileTable = fromFile.GetTablesInformation(null).Single();
            // A table read from a file is named after the file, while inline text gives an empty
            // name.
            Assert.Equal(Path.GetFileName(_file), fileTable.Name);
            Assert.Equal(new[] { "Part Number", "Quantity", "In Stock" }, fileTable.ColumnNames);
            Assert.Equal(typeof(long).FullName, fileTable.Columns[1].DataType);

            var inline = new EPlanJsonDataAdapter { EplanJsonData = Json };
            var table = inline.GetTablesInformation(null).Single();
            Assert.Equal(string.Empty, table.Name);
            var data = inline.GetDataTable(table, null);
            Assert.Equal(1, data.RowCount);
            // A boolean value reads back as bool.TrueString.
            Assert.Equal(new[] { "X-1", "3", bool.TrueString }, Enumerable.Range(0, 3).Select(c => data.GetRecord(c, 0).Text));
        }

        [Fact]
        public void JsonWithoutDataObjectIsRejected()
        {
            var adapter = new EPlanJsonDataAdapter { EplanJsonData = "{\"items\":[]}" };
            // ToList runs any deferred enumeration inside the assertion. JSON without a data
            // object raises InvalidOperationException, wrapped in DataAdapterException.
            var ex = Assert.Throws<DataAdapterException>(() => adapter.GetTablesInformation(null).ToList());
            Assert.IsType<InvalidOperationException>(ex.InnerException);
        }
    }
}
