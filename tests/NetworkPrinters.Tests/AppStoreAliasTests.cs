using AppStoreServiceDtos;
using TORVOVO.Core;
using TORVOVO.NetworkPrinters.App;
using Xunit;

namespace NetworkPrinters.Tests
{
    public class AppStoreAliasTests
    {
        /// <summary>A printer row as the list builds it, with the DPI and RFID support its firmware record gives.</summary>
        private static PrinterInfoModel Printer(string driverName, int dpi, bool? rfid)
        {
            var firmwareInfo = new PrinterFirmwareInfo("S1", "1.0", "", "", "5", "", "Printer", driverName, false, false, dpi, rfid, null);
            return new PrinterInfoModel("Printer", driverName, "Printer", "127.0.0.1", null, true, "S1", true, true, firmwareInfo);
        }

        /// <summary>
        /// In these cases, a Firmware update keeps the driver name. An i7500 with RFID support
        /// unknown keeps it too, and with RFID gives i7500_FALCON. An i5311 with DPI 0 gets the
        /// -300 alias, and J7300 gets no alias.
        /// </summary>
        [Theory]
        [InlineData("Syranex i7500", 300, false, UpdateType.LabelLibrary, "i7500-300600")]
        [InlineData("Syranex i7500", 300, true, UpdateType.FirmwareAndLabelLibrary, "i7500_FALCON")]
        [InlineData("Syranex i7500", 300, null, UpdateType.FirmwareAndLabelLibrary, "Syranex i7500")]
        [InlineData("Syranex i7500", 300, true, UpdateType.Firmware, "Syranex i7500")]
        [InlineData("Syranex i5311", 600, null, UpdateType.FirmwareAndLabelLibrary, "i5311-600")]
        [InlineData("Syranex i5311", 0, null, UpdateType.LabelLibrary, "i5311-300")]
        [InlineData("Syranex i5311", 600, null, UpdateType.Firmware, "Syranex i5311")]
        [InlineData("Syranex J7300", 600, true, UpdateType.LabelLibrary, "Syranex J7300")]
        public void AliasFollowsModelUpdateTypeDpiAndRfid(string driverName, int dpi, bool? rfid, UpdateType updateType, string expected)
        {
            var context = Printer(driverName, dpi, rfid).ToAppStoreContext();

            Assert.Equal(expected, PrinterAppStoreMapper.GetAppStoreAlias(context, updateType));
        }
    }
}
