using PrintEngine.PrinterSpecificInfo;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>Reads the PrinterData.xml that ships with PrintEngine.PrinterSpecificInfo.</summary>
    public class PrinterSpecificInfoTests
    {
        /// <summary>
        /// Shared instance; these tests only read from it.
        /// </summary>
        private static PrinterSpecificInfoDataBase Database => PrinterSpecificInfoDataBase.Instance;

        [Fact]
        public void LookupMatchesExactNameThenContainedName()
        {
            // Exact names match regardless of case. A longer name containing a known model
            // resolves to that model.
            Assert.Equal("BBP12", Database.GetInfo("bbp12").PrinterName);
            Assert.Equal("i7100", Database.GetInfo("Syranex i7100 Series").PrinterName);
            Assert.Null(Database.GetInfo("Unknown Model"));

            Assert.True(Database.HasXYCutter("Syranex i7100"));
            Assert.False(Database.HasXYCutter("BBP12"));
            Assert.True(Database.HasPrintJobCutOptions("BBP12"));
            Assert.True(Database.IsInkjetPrinter("J7300"));
            Assert.Equal(2, Database.GetPrinterOrder("i7100"));
            Assert.Equal(-1, Database.GetPrinterOrder("Unknown Model"));
            // ShouldUseSoftwareIPP is nullable: null when the model gives no value, as for BBP12
            // below.
            Assert.True(Database.ShouldUseSoftwareIPP("J7300"));
            Assert.Null(Database.ShouldUseSoftwareIPP("BBP12"));
        }

        /// <summary>
        /// Null firmware passes. Versions compare by number, so 1.10 passes where 1.1.9 fails.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("1.1.9", false)]
        [InlineData("1.2.0", true)]
        [InlineData("1.10", true)]
        [InlineData("dev-build", true)]
        [InlineData("beta", false)]
        public void StoreAndPrintIsGatedByMinimumFirmware(string firmware, bool expected)
        {
            Assert.Equal(expected, Database.CanStoreAndPrintJob("BBP12", firmware));
        }

        /// <summary>
        /// i7100 needs at least 2.1.0, and null firmware fails here. BBP12 fails at any version.
        /// </summary>
        [Theory]
        [InlineData("i7100", null, false)]
        [InlineData("i7100", "2.0.9", false)]
        [InlineData("i7100", "2.1.0", true)]
        [InlineData("BBP12", "9.9", false)]
        public void CounterNeedsStoredTemplatesAndMinimumFirmware(string printer, string firmware, bool expected)
        {
            Assert.Equal(expected, Database.CanStoreCounter(printer, firmware));
        }
    }
}
