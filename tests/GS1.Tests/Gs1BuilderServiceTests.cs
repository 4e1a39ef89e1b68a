using System.Collections.Generic;
using System.Linq;
using Syranex.GS1.Models;
using Syranex.GS1.Services;
using Xunit;

namespace GS1.Tests
{
    public class Gs1BuilderServiceTests
    {
        private const string Gtin = "09520123456788";
        /// <summary>
        /// The group separator ends a variable-length field in raw barcode data.
        /// </summary>
        private const char Gs = '\x1D';

        /// <summary>
        /// Loaded once and shared by every test in the class.
        /// </summary>
        private static readonly IList<ElementString> Ais = new Gs1DataLoader().LoadApplicationIdentifiers();

        /// <summary>
        /// Single throws if the code is absent or listed twice, so a changed table fails loudly.
        /// </summary>
        private static ElementString Ai(string code) => Ais.Single(a => a.applicationIdentifier == code);

        private static string[] Pairs(Gs1StringParseResult result) =>
            result.Elements.Select(e => e.Index + "=" + e.Value).ToArray();

        [Fact]
        public void ParseString_HumanReadable_ReadsEachAiAndValue()
        {
            var result = new Gs1BuilderService().ParseString("(01) 09520123456788 (21) SN001");

            Assert.Equal(Gs1StringParseStatus.FullRead, result.Status);
            Assert.Equal(new[] { "01=" + Gtin, "21=SN001" }, Pairs(result));
        }

        [Fact]
        public void ParseString_RawDataWithPrefixAndSeparators_SplitsFixedAndVariableFields()
        {
            // The "]d2" prefix sets the detected type to DataMatrix. 01 is fixed length and needs
            // no separator, while 10 and 21 are closed by GS. The last field, 17, needs none.
            var result = new Gs1BuilderService().ParseString("]d2" + "01" + Gtin + "10LOT-A" + Gs + "21SN001" + Gs + "17261231");

            Assert.Equal(Gs1StringParseStatus.FullRead, result.Status);
            Assert.Equal(Gs1BarcodeType.Gs1DataMatrix, result.DetectedBarcodeType);
            Assert.Equal(new[] { "01=" + Gtin, "10=LOT-A", "21=SN001", "17=261231" }, Pairs(result));
        }

        [Fact]
        public void ParseString_RawDataWithUnknownAi_ReturnsPartialWithRemainder()
        {
            // AI 05 is not recognised, so parsing stops there. The fields read so far are kept,
            // and the rest is returned untouched.
            var result = new Gs1BuilderService().ParseString("01" + Gtin + "05XYZ");

            Assert.Equal(Gs1StringParseStatus.PartialRead, result.Status);
            Assert.Equal(new[] { "01=" + Gtin }, Pairs(result));
            Assert.Equal("05XYZ", result.UnparsedRemainder);
        }

        [Fact]
        public void ParseString_DigitalLinkUri_ReadsPathAndQuery()
        {
            // Path AIs come first, then query pairs, in the order written. %2F is decoded to "/".
            var result = new Gs1BuilderService().ParseString("https://id.example.com/01/09520123456788/21/SN001?10=LOT%2FA&17=261231");

            Assert.Equal(Gs1StringParseStatus.FullRead, result.Status);
            Assert.Equal(Gs1BarcodeType.Gs1QRCode, result.DetectedBarcodeType);
            Assert.Equal(new[] { "01=" + Gtin, "21=SN001", "10=LOT/A", "17=261231" }, Pairs(result));
        }

        [Fact]
        public void BuildString_HumanReadable_PutsAisInParentheses()
        {
            var elements = new List<Gs1ElementStringData>
            {
                new Gs1ElementStringData(Ai("01"), Gtin),
                new Gs1ElementStringData(Ai("21"), "SN001"),
            };

            var result = new Gs1BuilderService().BuildString(elements, Gs1BarcodeType.Gs1_128, Gs1StringBuildMode.HumanReadable);

            Assert.True(result.IsValid);
            Assert.Equal("(01)" + Gtin + "(21)SN001", result.Data);
        }

        [Fact]
        public void BuildString_BarcodeData_SeparatesVariableFieldsAndRoundTrips()
        {
            var service = new Gs1BuilderService();
            var elements = new List<Gs1ElementStringData>
            {
                new Gs1ElementStringData(Ai("10"), "LOT-A"),
                new Gs1ElementStringData(Ai("01"), Gtin),
                new Gs1ElementStringData(Ai("21"), "SN001"),
            };

            // Caller order is kept. Only the variable field 10 gets a GS, because 01 is fixed
            // length and 21 is last.
            var result = service.BuildString(elements, Gs1BarcodeType.Gs1DataMatrix, Gs1StringBuildMode.BarcodeData, includeSymbologyPrefix: true);

            Assert.True(result.IsValid);
            Assert.Equal("]d2" + "10LOT-A" + Gs + "01" + Gtin + "21SN001", result.Data);
            Assert.Equal(new[] { "10=LOT-A", "01=" + Gtin, "21=SN001" }, Pairs(service.ParseString(result.Data)));
        }

        [Fact]
        public void BuildString_WithDigitalLinkBase_BuildsUriThatParsesBack()
        {
            var service = new Gs1BuilderService();
            var elements = new List<Gs1ElementStringData>
            {
                new Gs1ElementStringData(Ai("17"), "261231"),
                new Gs1ElementStringData(Ai("21"), "SN001"),
                new Gs1ElementStringData(Ai("01"), Gtin),
            };

            // The elements are given out of order on purpose. 01 is placed first in the path, then
            // 21, and 17 goes into the query. The base's trailing slash is not doubled.
            var result = service.BuildString(elements, Gs1BarcodeType.Gs1QRCode, Gs1StringBuildMode.BarcodeData, digitalLinkBaseUrl: "https://id.example.com/");

            Assert.Equal("https://id.example.com/01/" + Gtin + "/21/SN001?17=261231", result.Data);
            Assert.Equal(new[] { "01=" + Gtin, "21=SN001", "17=261231" }, Pairs(service.ParseString(result.Data)));
        }

        [Fact]
        public void BuildString_BarcodeDataWithShortFixedValue_PadsAndReportsErrors()
        {
            var elements = new List<Gs1ElementStringData> { new Gs1ElementStringData(Ai("11"), "1231") };

            // The short value is left-padded with zeros to 6 digits, and the data is still
            // produced while the result is marked invalid.
            var result = new Gs1BuilderService().BuildString(elements, Gs1BarcodeType.Gs1_128, Gs1StringBuildMode.BarcodeData);

            Assert.False(result.IsValid);
            Assert.Equal("11001231", result.Data);
            Assert.Contains(result.Errors, e => e.ErrorCode == Gs1ElementValidationErrorCode.LengthTooShort);
        }

        [Fact]
        public void BuildString_DataBarExpanded_SeparatesVariableFieldsAndRoundTrips()
        {
            var service = new Gs1BuilderService();
            var elements = new List<Gs1ElementStringData>
            {
                new Gs1ElementStringData(Ai("10"), "LOT-A"),
                new Gs1ElementStringData(Ai("21"), "SN001"),
            };

            // DataBar Expanded uses the same GS separator, with no symbology prefix unless asked
            // for.
            var result = service.BuildString(elements, Gs1BarcodeType.Gs1DataBarExpanded, Gs1StringBuildMode.BarcodeData);

            Assert.Equal("10LOT-A" + Gs + "21SN001", result.Data);
            Assert.Equal(new[] { "10=LOT-A", "21=SN001" }, Pairs(service.ParseString(result.Data)));
        }
    }
}
