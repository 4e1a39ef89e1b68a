/*
 * Builds in-memory bitmap images for direct printing in two ways. CreateMonoBitmap wraps raw 1-bit
 * pixel data in a complete BMP file: a 14-byte file header, a 40-byte info header and an 8-byte
 * two-colour palette, then the pixel bytes. The other path renders the current band from the
 * render context in DirectRenderData into WPF bitmap sources, encodes each one as BMP and reloads
 * it as a System.Drawing Bitmap with its resolution set. CalculateDimensions sizes the band for
 * both WPF calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace PrintEngine.Printing.Direct
{
    static class BitmapUtility
    {
        /// <summary>
        /// The stream is copied verbatim, so its bytes must already be laid out as BMP 1-bit rows;
        /// the headers are derived from the same stream length.
        /// </summary>
        internal static byte[] CreateMonoBitmap(Stream bmpImageData, int bmpWidth, int bmpHeight, int dpi)
        {
            var bmih = CreateMonoBitmapInfoHeader(bmpImageData, bmpWidth, bmpHeight, dpi);
            var colorPalette = CreateMonoColorPalette();
            var bmfh = CreateBitmapFileHeader(bmih, colorPalette, bmpImageData);

            // Total size is 14 + 40 + 8 + data length, so 1000 bytes of pixels give a 1062-byte
            // file.
            var bmp = new byte[bmfh.Length + bmih.Length + colorPalette.Length + bmpImageData.Length];
            var pos = 0;
            bmfh.CopyTo(bmp, pos); pos += bmfh.Length;
            bmih.CopyTo(bmp, pos); pos += bmih.Length;
            colorPalette.CopyTo(bmp, pos); pos += colorPalette.Length;

            // Reads the whole stream from position 0, whatever its current position;
            // StreamUtility.Read restores that position afterwards.
            StreamUtility.Read(bmpImageData, 0, bmp, pos, (int)bmpImageData.Length);
            return bmp;
        }

        internal static Bitmap ConvertRenderDataToBitmap(DirectRenderData renderData)
        {
            var bitmapFrame = CreateBitmapFrame(renderData);
            return CreateBitmap(renderData, bitmapFrame);
        }
        internal static List<Bitmap> ConvertRenderDataToRGBBitmaps(DirectRenderData renderData)
        {
            var bitmapFrames = CreateRGBBitmapFrames(renderData);
            return bitmapFrames.Select(frame => CreateBitmap(renderData, frame)).ToList();
        }


        #region Bitmap Manipulation Methods

        /// <summary>
        /// Fields follow the BITMAPINFOHEADER layout in order, each written little-endian at the
        /// running offset.
        /// </summary>
        static byte[] CreateMonoBitmapInfoHeader(Stream bmpImageData, int bmpWidth, int bmpHeight, int dpi)
        {
            var bmih = new byte[40];

            var pos = 0;
            WriteInt(bmih, pos, 40); // header size
            pos += 4;
            WriteInt(bmih, pos, bmpWidth);
            pos += 4;
            WriteInt(bmih, pos, -bmpHeight); // negative so we don't have to flip lines order
            pos += 4;
            // Number of colour planes, which the BMP format fixes at 1.
            WriteShort(bmih, pos, 1);
            pos += 2;
            WriteShort(bmih, pos, 1); // monochrome
            pos += 2;
            WriteInt(bmih, pos, 0); // BI_RGB
            pos += 4;
            // Image size field, taken from the full stream length.
            WriteInt(bmih, pos, (int)bmpImageData.Length);
            pos += 4;
            // Converts dots per inch to pixels per metre with rounding, since 1 inch is 0.0254 m;
            // 300 dpi gives 300 * 10000 / 254 = 11811.02, stored as 11811.
            dpi = (int)(dpi * 10000d / 254d + 0.5);
            WriteInt(bmih, pos, dpi);
            pos += 4;
            WriteInt(bmih, pos, dpi);
            pos += 4;
            // Colours-used and important-colours are 0, which for 1 bit per pixel means both
            // palette entries apply.
            WriteInt(bmih, pos, 0);
            pos += 4;
            WriteInt(bmih, pos, 0);

            return bmih;
        }

        /// <summary>
        /// Entries are 4-byte blue, green, red, reserved values; pixel bit 0 maps to black and bit
        /// 1 to white.
        /// </summary>
        static byte[] CreateMonoColorPalette()
        {
            var colorPalette = new byte[8];

            WriteInt(colorPalette, 0, 0x00000000); // black color in palette
            WriteInt(colorPalette, 4, 0x00FFFFFF); // white color in palette

            return colorPalette;
        }

        static byte[] CreateBitmapFileHeader(byte[] bmih, byte[] colorPalette, Stream bmpImageData)
        {
            var bmfh = new byte[14];
            var pos = 0;
            // Written little-endian, 0x4d42 lands as the bytes 'B' then 'M'.
            WriteShort(bmfh, 0, 0x4d42); // 'BM'
            pos += 2;
            WriteInt(bmfh, pos, bmfh.Length + bmih.Length + colorPalette.Length + (int)bmpImageData.Length);
            pos += 4;
            WriteShort(bmfh, pos, 0);
            pos += 2;
            WriteShort(bmfh, pos, 0);
            pos += 2;
            // Offset of the pixel data, 14 + 40 + 8 = 62 bytes from the start.
            WriteInt(bmfh, pos, bmfh.Length + bmih.Length + colorPalette.Length);

            return bmfh;
        }

        static void WriteShort(byte[] buffer, int offset, short val)
        {
            buffer[offset] = (byte)val;
            buffer[offset + 1] = (byte)(val >> 8);
        }

        static void WriteInt(byte[] buffer, int offset, int val)
        {
            buffer[offset] = (byte)val;
            buffer[offset + 1] = (byte)(val >> 8);
            buffer[offset + 2] = (byte)(val >> 16);
            buffer[offset + 3] = (byte)(val >> 24);
        }

        /// <summary>
        /// The decoded image is copied into a new Bitmap, so the result does not depend on the
        /// MemoryStream that is disposed when the using block ends.
        /// </summary>
        static Bitmap CreateBitmap(DirectRenderData renderData, BitmapFrame frame)
        {
            using (var ms = new MemoryStream())
            {
                var encoder = new BmpBitmapEncoder()
                {
                    Frames = { frame }
                };
                encoder.Save(ms);
                var bitmap = new Bitmap(Image.FromStream(ms) as Bitmap);
                // SetResolution takes horizontal then vertical. A landscape band has the raster
                // line (xUPI) as its height, as CalculateDimensions lays it out, so the two swap.
                bitmap.SetResolution(renderData.bLandscape ? renderData.yUPI : renderData.xUPI, renderData.bLandscape ? renderData.xUPI : renderData.yUPI);
                return bitmap;
            }
        }

        static BitmapFrame CreateBitmapFrame(DirectRenderData renderData)
        {
            (var bmpWidth, var bmpHeight) = CalculateDimensions(renderData);

            var imageSource = renderData.direct2dRenderContext.ConvertToRgbBitmapSource(bmpWidth, bmpHeight);

            return BitmapFrame.Create(imageSource);
        }
        /// <summary>
        /// Select is lazy; ConvertToRGBBitmaps forces it with ToList, producing one Bitmap per
        /// source.
        /// </summary>
        static IEnumerable<BitmapFrame> CreateRGBBitmapFrames(DirectRenderData renderData)
        {
            (var bmpWidth, var bmpHeight) = CalculateDimensions(renderData);

            return renderData.direct2dRenderContext.ConvertToRgbBitmapSources(bmpWidth, bmpHeight).Select(s => BitmapFrame.Create(s));
        }

        /// <summary>
        /// The last band (nCurrentBand equal to nNumberOfBands) uses fLastBandSize; others use
        /// fBandSize, multiplied by yUPI and truncated. With fBandSize 0.5 and yUPI 300 the band is
        /// 150 pixels; portrait gives width nRasterLinePixelCount and height 150, landscape swaps
        /// them.
        /// </summary>
        static (int width, int height) CalculateDimensions(DirectRenderData renderData)
        {
            var bandSize = renderData.nCurrentBand == renderData.nNumberOfBands ?
               (int)(renderData.fLastBandSize * renderData.yUPI) :
               (int)(renderData.fBandSize * renderData.yUPI);
            var width = renderData.bLandscape ? bandSize : renderData.nRasterLinePixelCount;
            var height = renderData.bLandscape ? renderData.nRasterLinePixelCount : bandSize;

            return (width, height);

        }

        #endregion
    }
}
