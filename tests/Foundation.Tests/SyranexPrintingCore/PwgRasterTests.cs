using System;
using Syranex.Printing.Core;
using Xunit;

namespace Foundation.Tests.SyranexPrintingCore
{
    public class PwgRasterTests
    {
        /// <summary>
        /// Reads four bytes most significant first, the big-endian order the header fields are
        /// written in.
        /// </summary>
        private static uint ReadUInt32(byte[] b, int offset) =>
            (uint)(b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3]);

        [Fact]
        public void HeaderCarriesThePageConfigBigEndian()
        {
            // NumCopies is negative on purpose; the header must not carry it as a wrapped unsigned
            // value.
            var header = PwgHeaderBuilder.Build(new PwgPageConfig
            {
                Width = 100, Height = 50, DpiX = 300, DpiY = 300, NumCopies = -2, CutMode = CutMode.AfterPage, Quality = "Draft"
            });

            Assert.Equal(PwgConstants.HeaderSize, header.Length);
            Assert.Equal("PwgRaster", System.Text.Encoding.ASCII.GetString(header, 0, 9));
            Assert.Equal(0, header[13]);
            Assert.Equal(100u, ReadUInt32(header, PwgConstants.OffsetWidth));
            Assert.Equal(300u, ReadUInt32(header, PwgConstants.OffsetHWResolutionX));
            // CutMode.AfterPage is written as the value 4.
            Assert.Equal(4u, ReadUInt32(header, PwgConstants.OffsetCutMedia));
            // A negative copy count is written as 0.
            Assert.Equal(0u, ReadUInt32(header, PwgConstants.OffsetNumCopies));
            Assert.Equal((uint)PwgConstants.PrintQuality.Draft, ReadUInt32(header, PwgConstants.OffsetPrintQuality));
            // 100 pixels at 3 bytes each gives 300 bytes per line.
            Assert.Equal(300u, ReadUInt32(header, PwgConstants.OffsetBytesPerLine));
        }

        [Fact]
        public void QualityOtherThanDefaultOrDraftIsHighWithVendorOptimize()
        {
            Assert.Equal(((uint)PwgConstants.PrintQuality.High, "syranex-Photo"), PwgHeaderBuilder.MapQualityStringToPwgValues("Photo"));
            Assert.Equal(((uint)PwgConstants.PrintQuality.Normal, ""), PwgHeaderBuilder.MapQualityStringToPwgValues(null));
        }

        [Fact]
        public void CompressEncodesRowRepeatsRunsAndLiterals()
        {
            // Two identical rows of 4 pixels: three red pixels then one blue.
            byte[] row = { 255, 0, 0, 255, 0, 0, 255, 0, 0, 0, 0, 255 };
            var raw = new byte[row.Length * 2];
            Buffer.BlockCopy(row, 0, raw, 0, row.Length);
            Buffer.BlockCopy(row, 0, raw, row.Length, row.Length);

            var packed = RlePackBits.Compress(raw, 4, 2);

            // Layout: 1 means the row is sent twice, 2 means the next pixel is repeated three
            // times (red), 0 means the next pixel appears once (blue).
            Assert.Equal(new byte[] { 1, 2, 255, 0, 0, 0, 0, 0, 255 }, packed);
        }

        [Fact]
        public void CompressWithExplicitHeightIgnoresRowsAfterIt()
        {
            // Three rows of 4 pixels, of which only the first two are compressed.
            byte[] row = { 255, 0, 0, 255, 0, 0, 255, 0, 0, 0, 0, 255 };
            var raw = new byte[row.Length * 3];
            for (int i = 0; i < 3; i++)
                Buffer.BlockCopy(row, 0, raw, i * row.Length, row.Length);

            // The height argument of 2 limits compression to the first two rows, so the output
            // matches the two-row case exactly.
            var packed = RlePackBits.Compress(raw, 4, 2);

            Assert.Equal(new byte[] { 1, 2, 255, 0, 0, 0, 0, 0, 255 }, packed);
        }
    }
}
