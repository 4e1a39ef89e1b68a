using System.IO;
using System.Linq;
using PrintEngine.Printing.Direct;
using Xunit;

namespace Printing.Tests
{
    /// <summary>The GEM RLE helpers of the direct print path, written onto a MemoryStream.</summary>
    public class GemEncoderTests
    {
        private static byte[] Bytes(System.Action<Stream> write)
        {
            using (var stream = new MemoryStream())
            {
                write(stream);
                return stream.ToArray();
            }
        }

        [Fact]
        public void GemRasterLineIsSplitIntoLiteralAndRunBlocks()
        {
            byte[] line = { 0, 0, 0, 0, 5, 6, 255, 255, 255, 7, 7, 7 };
            byte[] encoded;
            using (var s = new MemoryStream())
            {
                for (int offset = 0; offset < line.Length;)
                {
                    int length = GEMPrintDataGenerator1.FindNextPixelPatternLength(line, offset, line.Length, out bool isRleRun);
                    GEMPrintDataGenerator1.RunLengthEncodeToStream(s, line, offset, length, isRleRun);
                    offset += length;
                }
                encoded = s.ToArray();
            }

            // As the expected bytes read: four zeros become 4; 5, 6 become 128, 2, 5, 6; three
            // 255s become 128|3; three 7s become 0, 3, 7.
            Assert.Equal(new byte[] { 4, 128, 2, 5, 6, 128 | 3, 0, 3, 7 }, encoded);
        }

        [Fact]
        public void GemRepeatedRowsGoOutAsRepeatRecordsOfAtMost255()
        {
            byte[] row = { 128, 1, 9 };
            byte[] written = Bytes(s => GEMPrintDataGenerator1.WriteOutRasterLines(s, row, row.Length, 600));
            byte[] once = Bytes(s => GEMPrintDataGenerator1.WriteOutRasterLines(s, row, row.Length, 1));

            // 600 rows are split as 255 + 255 + 90, each a 0, 0, 255, count record followed by the
            // row. A single row goes out bare, with no record.
            Assert.Equal(new byte[] { 0, 0, 255, 255 }.Concat(row).Concat(new byte[] { 0, 0, 255, 255 }).Concat(row)
                .Concat(new byte[] { 0, 0, 255, 90 }).Concat(row), written);
            Assert.Equal(row, once);
        }
    }
}
