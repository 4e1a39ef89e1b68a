// Written for the build: the image and colour conversions that EditorsIndicatorsFactory uses to
// turn bundled icons into the PNG bytes an EditorIndicatorInfo carries and back into GDI+ bitmaps.
using System.IO;
using System.Windows.Media.Imaging;

namespace TORVOVO.Common.Components
{
    public static class ImageExtensions
    {
        public static byte[] ToPngBytes(this BitmapSource image)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        public static MemoryStream ToMemoryStream(this byte[] bytes)
        {
            return new MemoryStream(bytes);
        }

        public static System.Drawing.Color ToGdiColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
