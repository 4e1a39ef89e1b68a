using System.Windows.Media;
using PdfSharp.Drawing;

namespace ExportUDF
{
    public static class ConvertExtensions
    {
        public static XColor ToXColor(this Color color)
        {
            // Copies all four channels including alpha, so transparency is kept.
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
