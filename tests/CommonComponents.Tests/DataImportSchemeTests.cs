using System.IO;
using System.Linq;
using PrintEngine.UDF.DataAdapters;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme;
using Xunit;

namespace CommonComponents.Tests
{
    // The data scheme as the Data Pipeline's mapping editor sets it up for a sample CSV.
    public class DataImportSchemeTests
    {
        [Fact]
        public void HeaderRowAndDelimiterChangesReadTheColumnsAgain()
        {
            using (var folder = new TempFolder())
            {
                string sample = folder.File("sample.csv");
                File.WriteAllText(sample, "Name;Code\r\nAnn;A1\r\nBob;B2\r\n");

                // The editor's comma, the file and its table, then the header row and the channel's saved delimiter.
                var scheme = new DataImportScheme("Data Automation") { Delimiter = ",", DataSourceType = DatabaseType.Text, Database = sample };
                scheme.SelectedTable = scheme.AvailableTablesInformation.First();
                scheme.IsFirstRowHeader = true;
                scheme.Delimiter = ";";

                Assert.Equal(new[] { "Name", "Code" }, scheme.UdfDataScheme.Columns.Select(c => c.Name));
                Assert.Equal(new[] { "A1", "B2" }, scheme.GetColumnValues("Code"));
            }
        }
    }
}
