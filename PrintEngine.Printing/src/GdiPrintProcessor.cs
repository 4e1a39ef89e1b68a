// Written for the build: the print processor for Windows drivers that are driven through GDI
// (created by PrintProcessorFactory from Constants.GdiPrintProcessorID). The labels are laid out and
// drawn as by WpfPrintProcessor; each page is rendered to a 300-dpi bitmap and printed by a
// System.Drawing PrintDocument on the printer named by PrintOptions.SelectedPrinter.
using System;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrintEngine.Common.Framework;
using PrintEngine.UDF;

namespace PrintEngine.Printing
{
    public class GdiPrintProcessor : WpfPrintProcessor
    {
        private const double BitmapDpi = 300.0;
        private volatile bool _cancelRequested;

        public override Guid ProcessorTypeId { get { return Constants.GdiPrintProcessorID; } }

        public override PrintProcessorType PrintProcessorType { get { return PrintProcessorType.Gdi; } }

        /// <summary>GDI prints synchronously: PrintCompleted is raised before this returns.</summary>
        public override void PrintAsync(PrintOptions options, Region region)
        {
            _cancelRequested = false;
            BeginJob();
            try
            {
                Send(options, region);
            }
            finally
            {
                EndJob(_cancelRequested);
            }
        }

        public override void CancelAsync()
        {
            _cancelRequested = true;
        }

        protected override void Send(PrintOptions options, Region region)
        {
            var paginator = new LabelDocumentPaginator(options, region);
            int pageNumber = 0;
            using (var document = new PrintDocument())
            {
                document.PrinterSettings.PrinterName = options.SelectedPrinter.Name;
                document.DocumentName = options.DocumentName ?? string.Empty;
                document.PrintPage += (sender, e) =>
                {
                    var page = paginator.GetPage(pageNumber++);
                    using (var bitmap = ToGdiBitmap(page.Visual, page.Size))
                    {
                        // GDI's printer page unit is a hundredth of an inch; WPF's is a 96th.
                        e.Graphics.DrawImage(bitmap, 0f, 0f, (float)(page.Size.Width / 96.0 * 100.0), (float)(page.Size.Height / 96.0 * 100.0));
                    }
                    e.Cancel = _cancelRequested;
                    e.HasMorePages = pageNumber < paginator.PageCount && !_cancelRequested;
                };
                document.Print();
            }
        }

        private static System.Drawing.Bitmap ToGdiBitmap(System.Windows.Media.Visual visual, System.Windows.Size size)
        {
            var bitmap = new RenderTargetBitmap(
                Math.Max(1, (int)Math.Ceiling(size.Width / 96.0 * BitmapDpi)),
                Math.Max(1, (int)Math.Ceiling(size.Height / 96.0 * BitmapDpi)),
                BitmapDpi, BitmapDpi, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return new System.Drawing.Bitmap(stream);
        }
    }
}
