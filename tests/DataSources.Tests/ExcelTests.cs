using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using TORVOVO.CommonData;
using Xunit;

namespace DataSources.Tests
{
    public class ExcelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own workbook under a
        /// fresh name, and Dispose deletes it.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "book_" + Guid.NewGuid().ToString("N") + ".xlsx");

        public ExcelTests()
        {
            // The Parts sheet repeats the row "A-1, 5" so that the distinct query has a duplicate
            // to drop. Cables has three columns to check the reported column names.
            WriteWorkbook(_file,
                ("Parts", new[] { new[] { "Part", "Qty" }, new[] { "A-1", "5" }, new[] { "B-2", "7" }, new[] { "A-1", "5" } }),
                ("Cables", new[] { new[] { "Code", "Color", "Length" }, new[] { "C1", "red", "2" }, new[] { "C2", "blue", "4" } }));
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        private static string[] Column(UdfDataTable table, int col)
        {
            // GetRecord takes the column first, then the row.
            return Enumerable.Range(0, table.RowCount).Select(row => table.GetRecord(col, row).Text).ToArray();
        }

        [Fact]
        public void AdvancedReaderListsEverySheetAndReadsTheChosenOne()
        {
            var adapter = new AdvancedExcelDataReaderAdapter { DatabaseFile = _file, IsFirstRowHeader = true };
            var tables = adapter.GetTablesInformation(null).ToList();
            Assert.Equal(new[] { "Parts", "Cables" }, tables.Select(t => t.Name));
            Assert.Equal(new[] { "Code", "Color", "Length" }, tables[1].ColumnNames);

            // Parts has three data rows. Distinct merges the two A-1 rows, and the descending sort
            // on Part puts B-2 before A-1, which leaves two rows.
            adapter.Query.IsDistinct = true;
            adapter.Query.SortCriteria.Add(new SortCriteria { Field = "Part", SortOrder = FieldSortOrder.Descending });
            var parts = adapter.GetDataTable(tables[0], null);
            Assert.Equal(new[] { "B-2", "A-1" }, Column(parts, 0));
            Assert.Equal(new[] { "7", "5" }, Column(parts, 1));
            Assert.True(adapter.TableHasData(tables[1], null));

            // Without a header, columns are named F1, F2, F3 and the header row is read as data,
            // so column 1 starts with "Color".
            var noHeader = new AdvancedExcelDataReaderAdapter { DatabaseFile = _file };
            var cables = noHeader.GetTablesInformation(null).Single(t => t.Name == "Cables");
            Assert.Equal(new[] { "F1", "F2", "F3" }, cables.ColumnNames);
            Assert.Equal(new[] { "Color", "red", "blue" }, Column(noHeader.GetDataTable(cables, null), 1));
        }

        [Fact]
        public void SimpleReaderReadsInReverseOrderAndKeepsItsSettings()
        {
            var adapter = new ExcelDataReaderAdapter { FileLocation = _file, FirstRowIsColumnHeader = true, Order = FieldSortOrder.Descending };
            var stream = new MemoryStream();
            // The reads below use only the deserialized copy, so they show that the file, header
            // flag and order came through Serialize.
            adapter.Serialize(new UdfBinaryWriter(stream), new UdfSerializationContext());
            // The stream must be rewound before reading, or Deserialize starts at the end.
            stream.Position = 0;
            var loaded = new ExcelDataReaderAdapter();
            loaded.Deserialize(new UdfBinaryReader(stream), new UdfSerializationContext());

            var cables = loaded.GetTablesInformation(null).Single(t => t.Name == "Cables");
            Assert.Equal(new[] { "Code", "Color", "Length" }, cables.ColumnNames);
            var data = loaded.GetDataTable(cables, null);
            // With Descending order, the two data rows come back as C2 then C1.
            Assert.Equal(new[] { "C2", "C1" }, Column(data, 0));
            Assert.Equal(new[] { "4", "2" }, Column(data, 2));
            Assert.True(loaded.TableHasData(cables, null));
        }

        /// <summary>
        /// Writes the smallest workbook a reader accepts: one sheet per entry, cells as inline
        /// strings, except whole numbers, which are stored as numbers.
        /// </summary>
        private static void WriteWorkbook(string path, params (string Name, string[][] Rows)[] sheets)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Add(string name, string content)
                {
                    // UTF8Encoding(false) writes each part without a byte order mark.
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                        writer.Write(content);
                }

                const string ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                // The content types must list the workbook and every sheet part. The loop appends
                // one Override per sheet.
                var types = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>");
                var book = new StringBuilder($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><workbook xmlns=\"{ns}\" xmlns:r=\"{rel}\"><sheets>");
                var bookRels = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
                for (int s = 0; s < sheets.Length; s++)
                {
                    // Parts are numbered from 1. The sheet file name, sheetId and relationship id
                    // share this number so the three entries stay matched.
                    int n = s + 1;
                    types.Append($"<Override PartName=\"/xl/worksheets/sheet{n}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
                    // Sheet names go into an XML attribute, so they are escaped.
                    book.Append($"<sheet name=\"{SecurityElement.Escape(sheets[s].Name)}\" sheetId=\"{n}\" r:id=\"rId{n}\"/>");
                    bookRels.Append($"<Relationship Id=\"rId{n}\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet{n}.xml\"/>");
                    var sheet = new StringBuilder($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><worksheet xmlns=\"{ns}\"><sheetData>");
                    for (int r = 0; r < sheets[s].Rows.Length; r++)
                    {
                        sheet.Append($"<row r=\"{r + 1}\">");
                        for (int c = 0; c < sheets[s].Rows[r].Length; c++)
                        {
                            // The column letter is a single character from 'A', so a row may hold
                            // at most 26 cells.
                            string cell = (char)('A' + c) + (r + 1).ToString();
                            string value = sheets[s].Rows[r][c];
                            // Whole numbers become numeric cells: "5" is written as <v>5</v>. All
                            // other text is an escaped inline string.
                            sheet.Append(int.TryParse(value, out _)
                                ? $"<c r=\"{cell}\"><v>{value}</v></c>"
                                : $"<c r=\"{cell}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(value)}</t></is></c>");
                        }
                        sheet.Append("</row>");
                    }
                    Add($"xl/worksheets/sheet{n}.xml", sheet.Append("</sheetData></worksheet>").ToString());
                }
                // The content types and workbook parts are written after the loop, once every
                // sheet entry has been appended.
                Add("[Content_Types].xml", types.Append("</Types>").ToString());
                Add("_rels/.rels", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Add("xl/workbook.xml", book.Append("</sheets></workbook>").ToString());
                Add("xl/_rels/workbook.xml.rels", bookRels.Append("</Relationships>").ToString());
            }
        }
    }
}
