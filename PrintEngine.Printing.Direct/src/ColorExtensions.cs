/*
 * Packs a GDI+ or WPF color's red, green and blue bytes into one int as 0xRRGGBB, dropping alpha.
 */
namespace PrintEngine.Printing.Direct
{
    using System.Drawing;

    public static class ColorExtensions
    {
        public static int ToInt(this Color color)
        {
            return color.R << 16 | color.G << 8 | color.B;
        }

        public static int ToInt(this System.Windows.Media.Color color)
        {
            return color.R << 16 | color.G << 8 | color.B;
        }
    }
}
