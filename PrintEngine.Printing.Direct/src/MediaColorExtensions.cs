// Written for the build: converts a WPF colour to the GDI+ colour that the band bitmaps and
// panels of the print processor are filled with.
namespace PrintEngine.Printing.Direct
{
    public static class MediaColorExtensions
    {
        public static System.Drawing.Color ToGdiColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
