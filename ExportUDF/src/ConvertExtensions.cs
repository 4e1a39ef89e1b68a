using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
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

        // The renderers pass WPF points and bitmaps to XGraphics; the PDFsharp package served
        // (6.2.4, core build) takes only its own XPoint and XImage, so these overloads convert.

        public static XPoint ToXPoint(this Point point)
        {
            return new XPoint(point.X, point.Y);
        }

        /// <summary>
        /// Encodes the bitmap as PNG, which keeps its alpha channel, and loads that into an XImage.
        /// </summary>
        public static XImage ToXImage(this BitmapSource bitmap)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return XImage.FromStream(stream);
        }

        public static void RotateAtTransform(this XGraphics graphics, double angle, Point center)
        {
            graphics.RotateAtTransform(angle, center.ToXPoint());
        }

        public static void DrawLine(this XGraphics graphics, XPen pen, Point point1, Point point2)
        {
            graphics.DrawLine(pen, point1.ToXPoint(), point2.ToXPoint());
        }

        public static void DrawLines(this XGraphics graphics, XPen pen, Point[] points)
        {
            graphics.DrawLines(pen, points.Select(p => p.ToXPoint()).ToArray());
        }

        public static void DrawPolygon(this XGraphics graphics, XPen pen, Point[] points)
        {
            graphics.DrawPolygon(pen, points.Select(p => p.ToXPoint()).ToArray());
        }

        public static void DrawPolygon(this XGraphics graphics, XPen pen, XBrush brush, Point[] points, XFillMode fillMode)
        {
            graphics.DrawPolygon(pen, brush, points.Select(p => p.ToXPoint()).ToArray(), fillMode);
        }
    }
}
