// SvgRuntime (missing product assembly), written from its callers (TORVOVO.Common.Components'
// graphic import): rasterises an SVG onto a background colour and returns the PNG bytes.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Svg;

namespace SvgRuntime
{
    public static class SvgExtensions
    {
        public static byte[] AddBackgroundToSvgAndDrawBitmap(this string svgFilePath, Color background)
        {
            return SvgDocument.Open(svgFilePath).AddBackgroundToSvgAndDrawBitmap(background);
        }

        public static byte[] AddBackgroundToSvgAndDrawBitmap(this SvgDocument document, Color background)
        {
            var size = document.GetDimensions();
            using (var bitmap = new Bitmap(Math.Max(1, (int)Math.Ceiling(size.Width)), Math.Max(1, (int)Math.Ceiling(size.Height))))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(background);
                    document.Draw(graphics);
                }

                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }
    }
}
