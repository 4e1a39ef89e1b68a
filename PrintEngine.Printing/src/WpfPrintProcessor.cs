// Written for the build: the print processor for printers that have a Windows driver (created by
// PrintProcessorFactory from Constants.WpfPrintProcessorID; SolriVia prints through it).
// Each label of the job is drawn by the renderers (PrintEngine.Renderers) onto one page of a WPF
// document, and the document goes to the driver's print queue, named by PrintOptions.SelectedPrinter,
// through an XPS document writer. The direct printers' job layout and VELMENIX files belong to the
// direct print processor (PrintEngine.Printing.Direct), not to this one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.PrinterServices;
using PrintEngine.Renderers;
using PrintEngine.UDF;

namespace PrintEngine.Printing
{
    /// <summary>
    /// Print processor for printers with a Windows driver. All job-layout and VELMENIX members
    /// throw NotSupportedException, so callers must route those to the direct print processor.
    /// </summary>
    public class WpfPrintProcessor : IPrintProcessor
    {
        /// <summary>
        /// Holds only the writer of the latest PrintAsync, so CancelAsync cannot reach a job sent
        /// by Print.
        /// </summary>
        private XpsDocumentWriter _writer;

        public event PrintStatusEventHandler PrintStatusChanged;

        public event PrintCompletedEventHandler PrintCompleted;

        public virtual Guid ProcessorTypeId { get { return Constants.WpfPrintProcessorID; } }

        public virtual PrintProcessorType PrintProcessorType { get { return PrintProcessorType.Wpf; } }

        public bool IsPrinting { get; protected set; }

        public bool IsPrintJobComplete { get; set; }

        public bool PrinterLowMemoryThresholdExceeded { get; set; }

        /// <summary>Starts the job and returns; PrintCompleted is raised when the driver has it.</summary>
        public virtual void PrintAsync(PrintOptions options, Region region)
        {
            BeginJob();
            _writer = PrintQueue.CreateXpsDocumentWriter(GetPrintQueue(options));
            // Subscribed before WriteAsync so the completion cannot be missed. EndJob passes on
            // whether the write was cancelled.
            _writer.WritingCompleted += (sender, e) => EndJob(e.Cancelled);
            _writer.WriteAsync(new LabelDocumentPaginator(options, region));
        }

        public PrintJobErrors Print(List<PrintOptions> printOptionsList, List<Region> regionList, IBidirectionalInformation bidiInfo, PrintOptions combinedJobPrintOptions)
        {
            BeginJob();
            try
            {
                // Options and regions are paired by index, and the shorter list sets the count.
                // With an empty list nothing is sent, but the status and completion events are
                // still raised.
                for (int i = 0; i < printOptionsList.Count && i < regionList.Count; i++)
                    Send(printOptionsList[i], regionList[i]);
            }
            finally
            {
                // In finally so IsPrinting is reset and PrintCompleted raised even when a Send
                // throws. The exception still reaches the caller.
                EndJob(false);
            }
            // Failures reach the caller as exceptions, not as PrintJobErrors values.
            return PrintJobErrors.NoError;
        }

        /// <summary>Sends one job and returns once the driver has it.</summary>
        protected virtual void Send(PrintOptions options, Region region)
        {
            // A new writer for each job. Write blocks until the driver has the document.
            PrintQueue.CreateXpsDocumentWriter(GetPrintQueue(options)).Write(new LabelDocumentPaginator(options, region));
        }

        public virtual void CancelAsync()
        {
            // Does nothing when no asynchronous job has been started.
            _writer?.CancelAsync();
        }

        public void PrintToPrinterAsVELMENIXFile(PrintOptions options, Stream velmenixFileStream)
        {
            throw new NotSupportedException("VELMENIX files are sent by the direct print processor.");
        }

        public PrintJobErrors CreateThePrintJob(PrintOptions options, Region region, IBidirectionalInformation bidiInfo)
        {
            throw new NotSupportedException("Print job layout belongs to the direct print processor.");
        }

        public PrintJobErrors CreateThePrintJob(List<PrintOptions> printOptionsList, List<Region> regionList, IBidirectionalInformation bidiInfo, PrintOptions combinedJobPrintOptions)
        {
            throw new NotSupportedException("Print job layout belongs to the direct print processor.");
        }

        public List<PrintPageLayout> GetPrintPageLayoutList()
        {
            throw new NotSupportedException("Print job layout belongs to the direct print processor.");
        }

        public bool GetLabelLocationFromThePrintJob(int nLabelIndex, bool bUseAccumulativeLength, ref float xLoc, ref float yLoc)
        {
            throw new NotSupportedException("Print job layout belongs to the direct print processor.");
        }

        public void GetPrintJobSize(ref double fPrintJobWidth, ref double fPrintJobLength)
        {
            throw new NotSupportedException("Print job layout belongs to the direct print processor.");
        }

        protected void BeginJob()
        {
            IsPrinting = true;
            IsPrintJobComplete = false;
            // Raised after the flags are set so handlers see the new state.
            PrintStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void EndJob(bool cancelled)
        {
            IsPrinting = false;
            IsPrintJobComplete = true;
            PrintStatusChanged?.Invoke(this, EventArgs.Empty);
            // Raised after the status change. The flag tells handlers whether the job was
            // cancelled.
            PrintCompleted?.Invoke(this, cancelled);
        }

        private static PrintQueue GetPrintQueue(PrintOptions options)
        {
            return new LocalPrintServer().GetPrintQueue(options.SelectedPrinter.Name);
        }

        /// <summary>
        /// The labels of the region, one page each, every label LabelCopies times; page size is the
        /// label's size (inches, a label length override in ten-thousandths) in 96-per-inch units.
        /// </summary>
        protected class LabelDocumentPaginator : DocumentPaginator
        {
            private readonly PrintOptions _options;
            private readonly Region _region;
            private readonly List<LabelContent> _pages = new List<LabelContent>();

            public LabelDocumentPaginator(PrintOptions options, Region region)
            {
                _options = options;
                _region = region;
                // Each label is repeated Math.Max(1, LabelCopies) times, so zero or negative
                // copies still prints one. Labels A and B with 2 copies give pages A, A, B, B.
                foreach (LabelContent label in region.LabelContents)
                    for (int copy = 0; copy < Math.Max(1, options.LabelCopies); copy++)
                        _pages.Add(label);
                // The document size follows the first page. With no labels, the region's sub-label
                // height is used.
                PageSize = GetPageSize(region, _pages.Count > 0 ? _pages[0] : null);
            }

            public override bool IsPageCountValid { get { return true; } }

            public override int PageCount { get { return _pages.Count; } }

            public override Size PageSize { get; set; }

            public override IDocumentPaginatorSource Source { get { return null; } }

            public override DocumentPage GetPage(int pageNumber)
            {
                LabelContent label = _pages[pageNumber];
                // Each page is sized from its own label, because the length override can differ
                // from label to label.
                Size size = GetPageSize(_region, label);
                var visual = new DrawingVisual();
                // The page is built only after the using block ends, so the visual is complete
                // before DocumentPage takes it.
                using (var drawingContext = SyranexDrawingContext.Create(visual.RenderOpen(), SyranexDrawingContext.AutoClose.ClosesVisual))
                {
                    foreach (EntityBase entity in label.LabelEntities)
                        RendererFactory.GetRenderer(entity.TypeId)?.Render(drawingContext, entity, _options.DrawMode);
                }
                return new DocumentPage(visual, size, new Rect(size), new Rect(size));
            }

            private static Size GetPageSize(Region region, LabelContent label)
            {
                // An override of 15000 gives 1.5 inches. With a 2-inch sub-label width at 96 per
                // inch, the page is 192 x 144.
                double height = label?.OverrideLabelLength != null ? label.OverrideLabelLength.Value / 10000.0 : region.PageProperties.SubLabelHeight;
                return new Size(region.PageProperties.SubLabelWidth * RendererBase.DotsPerInch, height * RendererBase.DotsPerInch);
            }
        }
    }
}
