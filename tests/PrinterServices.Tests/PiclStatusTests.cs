using System;
using System.IO;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.PICL;
using Xunit;

namespace PrinterServices.Tests
{
    /// <summary>
    /// The records piclBidirectionalInfo.Refresh(DeviceRecord[]) hands to PiclData, and the part lookup its
    /// GetLabelPartInfo makes. (The bidi classes themselves carry WPF colours in their signatures and do not
    /// load under Mono.)
    /// </summary>
    public class PiclStatusTests
    {
        /// <summary>
        /// The key's MatchingKey pair fills the record's first two fields; the status defaults to
        /// Successful, so only a failed record has to name its status.
        /// </summary>
        private static DeviceRecord Record(PropertyKey key, string value, string status = DeviceRecordExtensions.Successful)
        {
            return new DeviceRecord(key.MatchingKey.Item1, key.MatchingKey.Item2, null, value, status);
        }

        /// <summary>
        /// The shipped parts, with their Y numbers stored as the lookup compares them: without the leading Y,
        /// which SearchForLabelPart strips from what the printer reports.
        /// </summary>
        private static PartsDatabase ShippedParts()
        {
            // Both the attribute and the element form are rewritten: YNumber="Y1234567" becomes
            // YNumber="1234567".
            string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "SyranexMWParts.xml"))
                .Replace("YNumber=\"Y", "YNumber=\"").Replace("<DefaultYNumber>Y", "<DefaultYNumber>");
            // The file name is made unique so runs never share it. The file is deleted before the
            // database is used, so the tests rely on Load having read it all.
            string path = Path.Combine(Path.GetTempPath(), "PrinterServices.Tests." + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, xml);
            try
            {
                var partsDb = new PartsDatabase();
                partsDb.Load(path);
                return partsDb;
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PiclRecordsGiveSuppliesFirmwareSerialAndTheLoadedPart()
        {
            var data = new PiclData();

            // The last record repeats the firmware key with PropertyNotFound; the assertion on
            // FirmwareVersion expects it to leave "2.1.0" in place.
            data.ProcessPiclDeviceRecords(new[]
            {
                Record(PropertyKeys.FirmwareDriverSubstrateYNumberPropertyKey, "Y1234567"),
                Record(PropertyKeys.FirmwareVersionPropertyKey, "2.1.0"),
                Record(PropertyKeys.SerialNumberPropertyKey, "SN-42"),
                Record(PropertyKeys.InkRemainingPercentMonoPropertyKey, "73"),
                Record(PropertyKeys.FirmwareVersionPropertyKey, "not read", DeviceRecordExtensions.PropertyNotFound),
            });

            Assert.Equal("Y1234567", data.SubstrateYNumber);
            Assert.Equal("2.1.0", data.FirmwareVersion);
            Assert.Equal("SN-42", data.SerialNumber);
            Assert.Equal("73", data.InkRemainingPercentMonoPropertyKey);

            // These records set no part number, so the part is found by Y number: "Y1234567"
            // matches the stored "1234567".
            var part = new BidirectionalInformationCommonCode().SearchForLabelPart(ShippedParts(), data.SubstrateYNumber, data.SubstratePartNumber, "BBP72");
            Assert.Equal("B33-25-423", part.Name);
            Assert.Equal("1234567", part.DefaultYNumber);
        }

        [Fact]
        public void PartForAnotherPrinterOrUnknownYNumberIsNotFoundButANamedPartIs()
        {
            var partsDb = ShippedParts();
            var common = new BidirectionalInformationCommonCode();
            // A Y number asked for with model i7100 gives null, as does an unknown Y number. A
            // known part number still finds the part when the Y number is unknown.
            Assert.Null(common.SearchForLabelPart(partsDb, "Y2000000", null, "i7100"));
            Assert.Null(common.SearchForLabelPart(partsDb, "Y9999999", null, "BBP72"));
            Assert.Equal("B30C-1000-595", common.SearchForLabelPart(partsDb, "Y9999999", "B30C-1000-595", "BBP72").Name);
        }

        [Fact]
        public void PiclLiteRecordsSetTheErrorFlags()
        {
            var data = new PiclData();

            // PICL Lite records are keyed by their third field alone, with the first two null.
            data.ProcessPiclLiteDeviceRecords(new[] { new DeviceRecord(null, null, "0066", "true", DeviceRecordExtensions.Successful) });

            Assert.True(data.HeadOpenError);
        }
    }
}
