// Written for the build: makes the drag-and-drop cursors of the grid and GS1 controls from an
// element, or from a text drawn on a brush, with the hot spot at the top left. A drop that is not
// allowed (DragDropEffects.None) is shown half transparent.
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TORVOVO.Common.Components
{
    public static class CursorHelper
    {
        public static Cursor CreateCursor(UIElement element, DragDropEffects effects)
        {
            if (element == null)
            {
                return null;
            }

            // Measuring with unlimited space gives the element's natural size, even when it has
            // not been laid out in a window.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var size = element.DesiredSize;
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.PushOpacity(effects == DragDropEffects.None ? 0.5 : 1.0);
                context.DrawRectangle(new VisualBrush(element), null, new Rect(size));
            }

            return FromVisual(visual, size);
        }

        public static Cursor CreateCursor(string text, Brush background, DragDropEffects effects)
        {
            var formatted = new FormattedText(
                text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 12, Brushes.White, 1.0);
            // Padding of 4 at left and right and 2 at top and bottom matches the text origin (4,2)
            // below.
            var size = new Size(formatted.Width + 8, formatted.Height + 4);
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.PushOpacity(effects == DragDropEffects.None ? 0.5 : 1.0);
                context.DrawRectangle(background, null, new Rect(size));
                context.DrawText(formatted, new Point(4, 2));
            }

            return FromVisual(visual, size);
        }

        private static Cursor FromVisual(Visual visual, Size size)
        {
            // Each side is clamped to 1..256 pixels, the range a cursor image can have. A width of
            // 300.2 gives 256, and a width of 0 gives 1.
            var width = Math.Max(1, Math.Min(256, (int)Math.Ceiling(size.Width)));
            var height = Math.Max(1, Math.Min(256, (int)Math.Ceiling(size.Height)));
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            byte[] png;
            using (var pngStream = new MemoryStream())
            {
                encoder.Save(pngStream);
                png = pngStream.ToArray();
            }

            // A .cur file with one PNG image: the header, one directory entry (hot spot 0,0), the image.
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Header: reserved 0, type 2 (cursor), one image.
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            // The directory entry holds the size in one byte, so 256 is written as 0.
            writer.Write((byte)(width == 256 ? 0 : width));
            writer.Write((byte)(height == 256 ? 0 : height));
            // Colour count and reserved byte, both 0 for a PNG image.
            writer.Write((byte)0);
            writer.Write((byte)0);
            // Hot spot x and y: the top left corner.
            writer.Write((short)0);
            writer.Write((short)0);
            // Image byte count, then its offset 22, which is the 6-byte header plus the 16-byte
            // entry.
            writer.Write(png.Length);
            writer.Write(22);
            writer.Write(png);
            writer.Flush();
            // The stream is rewound so that Cursor reads it from the start.
            stream.Position = 0;
            return new Cursor(stream);
        }
    }
}
