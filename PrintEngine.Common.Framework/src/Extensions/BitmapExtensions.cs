#region references

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;

#endregion references

namespace PrintEngine.Common.Framework.Extensions
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Converts the bitmap source to bitmap image.
        /// </summary>
        /// <param name="bitmapSource">The bitmap source.</param>
        /// <returns></returns>
        public static BitmapImage ConvertBitmapSourceToBitmapImage(this BitmapSource bitmapSource)
        {
            // A source that is already a BitmapImage is returned as is, so callers may get back
            // the same instance.
            var bitmapImage = bitmapSource as BitmapImage;

            if (bitmapImage == null)
            {
                bitmapImage = new BitmapImage();
                var encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                // The stream is disposed at the end of this block, so OnLoad is needed to read
                // every pixel during EndInit rather than later.
                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    stream.Position = 0;

                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = stream;
                    bitmapImage.EndInit();
                }
            }

            return bitmapImage;
        }

        /// <summary>
        /// Converts the bitmap source to bitmap.
        /// </summary>
        /// <param name="bitmapSource">The bitmap source.</param>
        /// <returns></returns>
        public static Bitmap ConvertBitmapSourceToBitmap(this BitmapSource bitmapSource)
        {
            // The returned Bitmap is a copy of one built from the stream, because the stream is
            // disposed on return and GDI+ bitmaps expect their source stream to stay open.
            using (var memoryStrem = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(memoryStrem);
                using (var streamImage = new Bitmap(memoryStrem))
                {
                    return new Bitmap(streamImage);
                }
            }
        }

        /// <summary>
        /// Converts bitmap to a bitmapsource that will show up in Wpf controls
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            using (var memoryStream = new MemoryStream())
            {
                //img the converted System.Drawing.Bitmap to a memory stream
                bitmap.Save(memoryStream, ImageFormat.Bmp);
                // Saving leaves the position at the end; without the rewind the decoder would find
                // no data.
                memoryStream.Position = 0;

                //load the memory stream to a BitmapDecoder
                var bitmapDecoder = BitmapFrame.Create(memoryStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                //freezing the BitmapSource is mandatory since we are going to dispose the MemoryStream
                bitmapDecoder.Freeze();

                return bitmapDecoder;
            }
        }

        /// <summary>
        /// Gets the colors.
        /// https://stackoverflow.com/a/42916830/143684
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public static IEnumerable<Color> GetColors(this BitmapImage source)
        {
            // A null image yields an empty sequence rather than an exception.
            if (source == null)
                return new Color[] { };

            // Indexed formats report their palette entries, which may include colours no pixel
            // uses.
            if (source.Format == PixelFormats.Indexed1 || source.Format == PixelFormats.Indexed2 || source.Format == PixelFormats.Indexed4 ||
                source.Format == PixelFormats.Indexed8)
                return source.Palette.Colors.Distinct();

            var alphaColor = new Color { A = 0x00, R = 0x00, G = 0x00, B = 0x00 };
            var supportedBpp = new[] { 3, 4 };
            // Only 24- and 32-bit formats are scanned; anything else, such as 16-bit or sub-byte
            // formats, returns empty.
            var bytesPerPixel = source.Format.BitsPerPixel / 8;

            if (!supportedBpp.Contains(bytesPerPixel))
                return new Color[] { };

            var writeableBitmapSource = new WriteableBitmap(source);
            var stride = writeableBitmapSource.BackBufferStride;
            // Stride can include row padding, so padding bytes are read as pixels too and may add
            // spurious colours.
            var buffer = new byte[source.PixelHeight * stride];
            source.CopyPixels(buffer, stride, 0);

            if (buffer == null || buffer.Length == 0)
                return new Color[] { };

            // Caps the scan at 125,000 pixels; at 4 bytes per pixel that is 500,000 bytes.
            var lastPixel = 125000 * bytesPerPixel;

            // In cases where the resolution is higher than can reasonably be scanned, just scan the first 125k pixels

            if (lastPixel > buffer.Length)
            {
                // Trims to a whole number of pixels so buffer[i + 3] never runs past the end, e.g.
                // a 10-byte buffer at 3 bytes per pixel stops at 9.
                int remainder = buffer.Length % bytesPerPixel;
                if (remainder != 0)
                    lastPixel = buffer.Length - remainder;
                else
                    lastPixel = buffer.Length;
            }

            var colors = new HashSet<Color>();
            for (int i = 0; i < lastPixel; i += bytesPerPixel)
            {
                var color = Colors.White;
                switch (bytesPerPixel)
                {
                    case 3:
                        // Bytes are read as B, G, R (and A), the order of the Bgr24 and Bgra32
                        // layouts; 24-bit pixels are treated as fully opaque.
                        color = Color.FromArgb(255, buffer[i + 2], buffer[i + 1], buffer[i]);
                        break;
                    case 4:
                        color = Color.FromArgb(buffer[i + 3], buffer[i + 2], buffer[i + 1], buffer[i]);
                        break;
                    default:
                        throw new InvalidDataException("Invalid bytes per pixel");
                }
                // Fully transparent black is skipped; other fully transparent values are still
                // counted as distinct colours.
                if (!color.Equals(alphaColor) && !colors.Contains(color))
                    colors.Add(color);
            }
            return colors.ToList();
        }
    }
}
