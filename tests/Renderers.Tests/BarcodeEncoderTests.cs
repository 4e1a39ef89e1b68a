using System.Linq;
using PrintEngine.BarcodeLibrary;
using PrintEngine.BarcodeLibrary.Renderer;
using PrintEngine.UDF;
using Xunit;

namespace Renderers.Tests
{
    public class BarcodeEncoderTests
    {
        [Fact]
        public void Code128_EncodesStartDataCheckAndStopModules()
        {
            var model = BarcodeEncoder.GetEncoder(BarcodeType.Code128).Encode("ABC", CheckDigitAlgorithm.None);

            // Start B, A, B, C, check (104+33+2*34+3*35=310 mod 103=1 -> "!"), stop.
            string expected = "11010010000" + "10100011000" + "10001011000" + "10001000110" + "11001101100" + "1100011101011";
            Assert.Equal(1, model.Rows);
            Assert.Equal(expected, model.GetRowPattern(0));
            // The human-readable text leaves out the check character.
            Assert.Equal("ABC", model.HumanReadableText);
        }

        [Fact]
        public void QR_EncodesVersion1SymbolWithFinderAndTimingPatterns()
        {
            // HELLO fits a version 1 symbol of 21 by 21 modules.
            var model = BarcodeEncoder.GetEncoder(BarcodeType.QR).Encode("HELLO", CheckDigitAlgorithm.None);

            Assert.Equal(21, model.Rows);
            Assert.Equal(21, model.Columns);
            string finderTop = "1111111";
            // Finder patterns are seven modules wide, at top-left, top-right from column 14, and
            // bottom-left.
            Assert.Equal(finderTop, model.GetRowPattern(0).Substring(0, 7));
            Assert.Equal(finderTop, model.GetRowPattern(0).Substring(14, 7));
            Assert.Equal(finderTop, model.GetRowPattern(20).Substring(0, 7));
            // Row 2 crosses the finder's dark ring and its three-module core.
            Assert.Equal("1011101", model.GetRowPattern(2).Substring(0, 7));
            // Row 6 from column 8 is the timing pattern, alternating dark and light.
            Assert.Equal("10101", model.GetRowPattern(6).Substring(8, 5));
        }

        [Fact]
        public void DataMatrix_EncodesSymbolWithLShapedFinderAndClockTracks()
        {
            var model = BarcodeEncoder.GetEncoder(BarcodeType.DataMatrix).Encode("123456", CheckDigitAlgorithm.None);

            Assert.Equal(10, model.Rows);
            Assert.Equal(10, model.Columns);
            // The left column and bottom row form the solid L. The top row and right column
            // alternate as clock tracks.
            Assert.True(Enumerable.Range(0, 10).All(r => model.Modules[r, 0]));
            Assert.Equal("1111111111", model.GetRowPattern(9));
            Assert.Equal("1010101010", model.GetRowPattern(0));
            Assert.True(Enumerable.Range(0, 10).All(r => model.Modules[r, 9] == (r % 2 == 1)));
        }

        [Fact]
        public void Ean13_AddsCheckDigitAndRejectsAWrongOne()
        {
            // For 590123412345 the digits are weighted 1,3,1,3 and so on. Their sum, 83, gives 10
            // - 3 = 7. The symbol is 95 modules wide.
            var model = BarcodeEncoder.GetEncoder(BarcodeType.EAN13).Encode("590123412345", CheckDigitAlgorithm.None);

            Assert.Equal("5901234123457", model.HumanReadableText);
            Assert.Equal("7", model.CheckDigit);
            Assert.Equal(95, model.Columns);
            // A 13th digit that is not the check digit throws. Five digits is a length error.
            Assert.Throws<EncodingException>(() => BarcodeEncoder.GetEncoder(BarcodeType.EAN13).Encode("5901234123458", CheckDigitAlgorithm.None));
            Assert.Throws<InvalidLengthException>(() => BarcodeEncoder.GetEncoder(BarcodeType.EAN13).Encode("59012", CheckDigitAlgorithm.None));
        }

        [Fact]
        public void IsValid_ReportsDataASymbologyCannotTakeAndUnsupportedTypes()
        {
            string error = null;
            Assert.False(BarcodeEncoder.IsValid(BarcodeType.EAN8, "ABC", ref error));
            Assert.False(string.IsNullOrEmpty(error));
            error = null;
            // A type the encoder cannot draw reports "not supported" through the same ref message.
            Assert.False(BarcodeEncoder.IsValid(BarcodeType.Postnet, "12345", ref error));
            Assert.Contains("not supported", error);
            // error still holds the earlier message, so only the result is checked.
            Assert.True(BarcodeEncoder.IsValid(BarcodeType.Code39, "CODE39", ref error));
        }

        [Fact]
        public void Code39_Mod43AppendsCheckCharacter()
        {
            // Lower-case input is encoded in upper case.
            var model = BarcodeEncoder.GetEncoder(BarcodeType.Code39).Encode("code39", CheckDigitAlgorithm.MOD43);

            // C=12 O=24 D=13 E=14 3=3 9=9: 75 mod 43 = 32 -> 'W'.
            Assert.Equal("CODE39W", model.Data);
            Assert.Equal("W", model.CheckDigit);
        }

        [Fact]
        public void Densities_AreWholePrinterDotsAndSnapInTheAskedDirection()
        {
            // Widths are whole dots at 300 dpi, 30 of them, starting from one dot. Passing true
            // starts from two dots.
            var options = DensityCalculatorHelper.GetValidDensityOptions(300, 1, false);
            Assert.Equal(1.0 / 300, options[0], 6);
            Assert.Equal(30, options.Length);
            Assert.Equal(2.0 / 300, DensityCalculatorHelper.GetValidDensityOptions(300, 1, true)[0], 6);

            int index;
            // 0.013 in is 3.9 dots. Direction -1 snaps down to 3 dots at index 2, and 1 snaps up
            // to 4 dots.
            Assert.Equal(3.0 / 300, DensityCalculatorHelper.GetNearestValidValue(options, 0.013, -1, out index), 6);
            Assert.Equal(2, index);
            Assert.Equal(4.0 / 300, DensityCalculatorHelper.GetNearestValidValue(options, 0.013, 1, out index), 6);
            // Below the smallest width there is nothing to snap down to, so the index is -1.
            DensityCalculatorHelper.GetNearestValidValue(options, 0.0001, -1, out index);
            Assert.Equal(-1, index);
        }
    }
}
