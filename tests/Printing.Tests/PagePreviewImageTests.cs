using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PrintEngine.Printing.Direct;
using Xunit;

namespace Printing.Tests
{
    public class PagePreviewImageTests
    {
        /// <summary>
        /// A solid red page at 300 dpi.
        /// </summary>
        private static Bitmap Page(int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.Red);
            bitmap.SetResolution(300, 300);
            return bitmap;
        }

        [Fact]
        public void ThumbnailIsBase64AndLz4IsAnLz4BlockOfTheSameImage()
        {
            using (var page = Page(1536, 300))
            {
                // An empty compression name leaves the Base64 PNG unpacked.
                var plain = new PagePreviewImage(page, ImageFormat.Png, "", false);
                var packed = new PagePreviewImage(page, ImageFormat.Png, "LZ4", false);

                byte[] png = Convert.FromBase64String(plain.Data);
                using (var thumbnail = new Bitmap(new MemoryStream(png)))
                {
                    // Here the thumbnail is half of the 1536 by 300 page.
                    Assert.Equal(768, thumbnail.Width);
                    Assert.Equal(150, thumbnail.Height);
                }

                // The LZ4 block does not carry its decoded length, so the buffer is sized from the
                // plain PNG. Decode returns the number of bytes written.
                var decoded = new byte[png.Length];
                byte[] block = Convert.FromBase64String(packed.Data);
                Assert.Equal(png.Length, K4os.Compression.LZ4.LZ4Codec.Decode(block, 0, block.Length, decoded, 0, decoded.Length));
                Assert.Equal(png, decoded);
            }
        }

        [Fact]
        public void UnknownCompressionIsRefused()
        {
            // The constructor does not take ZIP as a compression.
            using (var page = Page(10, 10))
                Assert.Throws<NotSupportedException>(() => new PagePreviewImage(page, ImageFormat.Png, "ZIP", false));
        }
    }
}
