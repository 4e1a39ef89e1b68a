using PrintEngine.Common.PartsDb;
using Xunit;

namespace CommonFramework.Tests
{
    public class PartsDbHelpersTests
    {
        /// <summary>
        /// Several printer names share one parts database key. An unknown name comes back
        /// unchanged, and a whitespace-only name gives null.
        /// </summary>
        [Theory]
        [InlineData("Syranex BP-PR Plus +CS", "Syranex PR Plus")]
        [InlineData("Syranex BP-PR +CS", "Syranex PR CS+")]
        [InlineData("BBP72 Plus", "BBP72")]
        [InlineData("XD Q4 300", "BBP72")]
        [InlineData("J1000 Printer", "J1000")]
        [InlineData("Syranex TLS 2200", "TLS2200 / TLS PC Link")]
        [InlineData("Other Printer", "Other Printer")]
        [InlineData("  ", null)]
        public void MapsPrinterNamesToTheirPartsDatabaseKey(string printerName, string expected)
        {
            Assert.Equal(expected, PartsDbHelpers.GetThePartsDatabaseKeyForThisName(printerName));
        }
    }
}
