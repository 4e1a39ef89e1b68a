using System.Collections.Generic;
using System.Linq;
using PrintEngine.BarcodeLibrary;
using PrintEngine.UDF;
using Syranex.GS1.Models;
using Syranex.GS1.Services;
using Xunit;
using ZXing;
using ZXing.OneD;

namespace Renderers.Tests
{
    public class Gs1AndMsiEncodingTests
    {
        /// <summary>Reads the symbol's one row back with ZXing's reader (quiet zone of ten modules).</summary>
        private static Result ReadBack(OneDReader reader, BarcodeModel model, Dictionary<DecodeHintType, object> hints)
        {
            var row = new ZXing.Common.BitArray(model.Columns + 20);
            for (int x = 0; x < model.Columns; x++)
                if (model.Modules[0, x])
                    row[x + 10] = true;
            return reader.decodeRow(0, row, hints);
        }

        [Fact]
        public void Gs1128_SeparatesAVariableLengthAiWithFnc1()
        {
            var ais = new Gs1DataLoader().LoadApplicationIdentifiers();
            var elements = new List<Gs1ElementStringData>
            {
                new Gs1ElementStringData(ais.Single(a => a.applicationIdentifier == "10"), "LOT7"),
                new Gs1ElementStringData(ais.Single(a => a.applicationIdentifier == "01"), "09520123456788"),
            };
            // The lot number (AI 10) has variable length and comes first, so a separator has to
            // end it before AI 01.
            string data = new Gs1BuilderService().BuildString(elements, Gs1BarcodeType.Gs1_128, Gs1StringBuildMode.BarcodeData).Data;

            var model = BarcodeEncoder.GetEncoder(BarcodeType.GS1128).Encode(data);

            // With ASSUME_GS1, the reader reports the ]C1 prefix and shows FNC1 inside the data as
            // the GS character.
            var result = ReadBack(new Code128Reader(), model, new Dictionary<DecodeHintType, object> { { DecodeHintType.ASSUME_GS1, true } });
            Assert.Equal("]C110LOT7\u001D0109520123456788", result.Text);
            // FNC1 (code 102) leads the data and stands where the GS character was: no literal GS (code 93 in set A).
            Assert.Equal(2, result.RawBytes.Count(b => b == 102));
            Assert.Equal(data, model.HumanReadableText);
        }

        [Fact]
        public void Msi_CheckDigitsOfEachKindAndAKindMsiDoesNotTake()
        {
            var msi = BarcodeEncoder.GetEncoder(BarcodeType.MSI);

            var luhn = msi.Encode("1234567", CheckDigitAlgorithm.MOD10);
            // Every second digit from the right is doubled: 7, 5, 3, 1 give 14, 10, 6, 2, with
            // digit sums 5+1+6+2. Adding 6+4+2 makes 26, so the check digit is 4.
            Assert.Equal("12345674", luhn.Data);
            // ZXing's reader checks the last digit as MSI's modulo 10.
            Assert.Equal("12345674", ReadBack(new MSIReader(true), luhn, null)?.Text);

            Assert.Equal("4", msi.Encode("80523", CheckDigitAlgorithm.MOD10).CheckDigit);
            // The IBM kinds append two check digits.
            Assert.Equal("42", msi.Encode("80523", CheckDigitAlgorithm.BIMOD10IBM).CheckDigit);
            Assert.Equal("8", msi.Encode("80523", CheckDigitAlgorithm.MOD11).CheckDigit);
            Assert.Equal("83", msi.Encode("80523", CheckDigitAlgorithm.MOD1110IBM).CheckDigit);
            // With no algorithm named, no check digit is added.
            Assert.Equal("80523", msi.Encode("80523").Data);

            // MSI does not take MOD43.
            Assert.Throws<EncodingException>(() => msi.Encode("80523", CheckDigitAlgorithm.MOD43));
        }
    }
}
