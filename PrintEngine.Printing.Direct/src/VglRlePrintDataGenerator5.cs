/*
 * Writes a VGL job in STX command form. PrintJobStart sends the job name, part number, copy and
 * collate settings, the page geometry where the variant allows, and the feed settings. Each page
 * opens with cut mode, size, trailer and label-number commands and closes with a terminator.
 * Raster lines go out as dot rows, RLE row headers, cursor moves and line repeats. Three counters
 * tie the calls together: _pageCount numbers labels across the job, while _rasterLineCount and
 * _rasterLineByteOffset track the printer's Y and X cursor within a page and are reset in
 * PrintPageStart. Virtual hooks and VglVariantFlag let a subclass wrap the stream and switch
 * variant-specific commands.
 */
using PrintEngine.Common;
using PrintEngine.PrinterServices;
using System;
using System.IO;

namespace PrintEngine.Printing.Direct
{
    /// <summary>
    /// VglRlePrintDataGenerator5 represents the VGL RLE V5 print data generator.
    /// </summary>
    public class VglRlePrintDataGenerator5 : IPrintDataPrinterLanguageGenerator
    {
        /// <summary>
        /// Checked with HasFlag: Default enables the job-level page geometry block in
        /// PrintJobStart, and Apollo makes RequiresSingleLabelPrintJobs return true. A combined
        /// value would enable both.
        /// </summary>
        [Flags]
        protected enum VglVariant
        {
            Default = 1,
            Apollo = 2,
        };

        /// <summary>
        /// Y position, in raster lines from the page top, that SendEmptyLines sends as an absolute
        /// cursor; every line that is sent, skipped or repeated adds to it.
        /// </summary>
        int _rasterLineCount;
        /// <summary>
        /// Byte column the printer's X cursor was last moved to; it lets SendGraphicsLine skip
        /// XCURS when the offset has not changed.
        /// </summary>
        int _rasterLineByteOffset;
        /// <summary>
        /// Zero-based label number used by STXI; reset per job and incremented in PrintPageEnd,
        /// even for page type 3.
        /// </summary>
        int _pageCount;

        /// <summary>
        /// Not used.
        /// </summary>
        public bool LandscapeIsRotated;

        /// <summary>
        /// If set, Overrides Options.LabelPartInfo.DontPrintTrailer when sending SXTW command.
        /// </summary>
        public bool? DontPrintTrailer { get; set; }

        public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            // The hook runs before anything is written, so a subclass can place its own header at
            // the very start of the job output.
            OnPrintJobStart(renderData);

            _pageCount = 0;
            string labelPartName = renderData.Options.LabelPartInfo.Name;
            // Only the text before the first separator is kept. " : Y" is tried first, otherwise "
            // | "; for example "AB-12 | Red" gives "AB-12", and a name with neither separator is
            // kept whole.
            labelPartName = labelPartName.Contains(" : Y") ? labelPartName.Replace(" : Y", "*") : labelPartName.Replace(" | ", "*");
            string[] parts = labelPartName.Split('*');
            string labelpn = parts[0];

            // The job name is written even when sendSTX is false; in that case nothing else
            // follows.
            OnWritePrintJobName(renderData);
            if (!sendSTX)
            {
                return;
            }

            // For printers that pass this check in Common, the part number is sent in full instead
            // of being cut to ten characters.
            bool isWraptorTlpPrint = Common.IsWraptorA6500Printer(renderData.Options.SelectedPrinter);
            VglStxCommands.SendLabelPartName(renderData.PrintJobOutputStream, labelpn, isWraptorTlpPrint);
            // The job-wide document count goes out only in whole-job mode; with
            // SendOnePageAtATime, which defaults to true, it is left out.
            if (!SendOnePageAtATime && !Common.IsWraptorA6500Printer(renderData.Options.SelectedPrinter))
            {
                // Unchanged STX D for wraptor print job.
                VglStxCommands.SendStxD(renderData.PrintJobOutputStream, renderData.printJobPageCount);
            }
            
            // Nullable comparison: an unknown (null) capability counts as unsupported, so no
            // copies or collate commands are sent.
            if (renderData.Options.SelectedPrinter.PrinterInfo.SupportsCopiesAndCollating == true)
            {
                VglStxCommands.SendStxC(renderData.PrintJobOutputStream, renderData.Options.LabelCopies);
                VglStxCommands.SendStxc(renderData.PrintJobOutputStream, renderData.Options.Collate);
            }
            // Job-level page geometry is sent only for the Default variant;
            // VglRlePrintDataGenerator6, which reports Apollo, skips it.
            if (VglVariantFlag.HasFlag(VglVariant.Default))
            {
                // Label dimensions are scaled by xUPI or yUPI and truncated toward zero; for
                // example 2.5 × 300 gives 750.
                int pageWidth = (int)(renderData.Options.LabelPartInfo.LabelPageWidth * renderData.xUPI);
                int pageLength = (int)(renderData.Options.LabelPartInfo.LabelPageLength * renderData.yUPI);
                int pageWidthPrintable = (int)(renderData.Options.LabelPartInfo.LabelPagePrintableWidth * renderData.xUPI);
                int pageLengthPrintable = (int)(renderData.Options.LabelPartInfo.LabelPagePrintableLength * renderData.yUPI);
                // The printable region always starts at 0,0.
                int pageWidthPrintableOffset = 0;
                int pageLengthPrintableOffset = 0;
                VglStxCommands.SendLabelPageSize(renderData.PrintJobOutputStream, pageWidth, pageLength);
                VglStxCommands.SendLabelPrintableAreaSize(renderData.PrintJobOutputStream, pageWidthPrintable, pageLengthPrintable);
                VglStxCommands.SendLabelPrintableRegionOffset(renderData.PrintJobOutputStream, pageWidthPrintableOffset, pageLengthPrintableOffset);
            }

            // Feed mode and the three settings that follow are all sent as zero, each encoded as
            // "+00".
            int value = 0;
            VglStxCommands.SendSTXp(renderData.PrintJobOutputStream, value);
            VglStxCommands.SendSTXo(renderData.PrintJobOutputStream, value);
            VglStxCommands.SendSTXO(renderData.PrintJobOutputStream, value);
            VglStxCommands.SendSTXb(renderData.PrintJobOutputStream, value);

            // The cut mode for the whole job is sent here only in whole-job mode; otherwise
            // PrintPageStart sends it for every page.
            if (!SendOnePageAtATime && !Common.IsWraptorA6500Printer(renderData.Options.SelectedPrinter))
            {
                // Unchanged STX M for wraptor print job.
                VglStxCommands.SendStxM(renderData.PrintJobOutputStream, renderData.Options.EndOfJobCutOption);
            }
        }

        public void PrintPageStart(DirectRenderData renderData)
        {
            // In one-page mode every page restates the cut mode. "Cut after every layout" becomes
            // the per-ticket option on every page except the one where currentPagePrinting equals
            // printJobPageCount; of 3 pages, only that last page keeps the layout cut.
            if (SendOnePageAtATime)
            {
                EndOfJobCutOption printOption = renderData.Options.EndOfJobCutOption;
                if( (printOption == EndOfJobCutOption.CutAfterEveryLayout) &&
                    ( renderData.printJobPageCount != renderData.currentPagePrinting) )
                {
                    printOption = EndOfJobCutOption.CutAfterEveryUlticket;
                }
                VglStxCommands.SendStxM(renderData.PrintJobOutputStream, printOption);
            }

            // Page size here comes from the rendered page (fPageWidth and fPageHeight) rather than
            // from the label part, and it is skipped for printers that pass the check in Common.
            if (!Common.IsWraptorA6500Printer(renderData.Options.SelectedPrinter))
            {
                // Unchanged STX L for wraptor print job.
                int pageWidth = (int)(renderData.fPageWidth * renderData.xUPI);
                int pageLength = (int)(renderData.fPageHeight * renderData.yUPI);
                VglStxCommands.SendLabelPageSize(renderData.PrintJobOutputStream, pageWidth, pageLength);
            }

            // The Printer SHOULD always print trailer white space unless otherwise commanded
            // by the user or if in Wraptor Mode and this ProjectLabel says not to 
            // ('Tie it directly onto the Cable', eg. - 'Pill')...
            if (DontPrintTrailer ?? (renderData.Options.LabelPartInfo.DontPrintTrailer == true))//DontPrintTrailer if it has a Value, else the label part setting
            {
                // Only the "no trailer" command is ever sent; when neither setting asks for it, no
                // STX W is written. A non-null DontPrintTrailer decides on its own, even when it
                // is false.
                VglStxCommands.SendStxW(renderData.PrintJobOutputStream, false);
            }

            VglStxCommands.SendSTXA(renderData.PrintJobOutputStream);// always send this command or there is no cutter response when printing
            VglStxCommands.SendSTXQ(renderData.PrintJobOutputStream);
            VglStxCommands.SendSTXa(renderData.PrintJobOutputStream);
            // Label number for this page; PrintPageEnd closes it with the STXI terminator.
            VglStxCommands.SendSTXI(renderData.PrintJobOutputStream, _pageCount);

            int value = 0;
            // Both cursors start at 0,0, and the counters below are reset to match, so later
            // absolute moves count from the page top.
            VglStxCommands.SendXCURS(renderData.PrintJobOutputStream, value);
            VglStxCommands.SendYCURS(renderData.PrintJobOutputStream, value);

            _rasterLineCount = 0;
            _rasterLineByteOffset = 0;
        }

        public void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            // Page type 3 gets no terminator or closing commands, but it still counts as a label
            // for _pageCount.
            if (renderData.nPrintPageType != 3)
            {
                VglStxCommands.SendSTXITerminator(renderData.PrintJobOutputStream);
                VglStxCommands.SendSTXa(renderData.PrintJobOutputStream);
                VglStxCommands.SendSTXG(renderData.PrintJobOutputStream);
                VglStxCommands.SendSTXA(renderData.PrintJobOutputStream);
            }
            _pageCount++;
        }

        public void PrintJobEnd(DirectRenderData renderData)
        {
            // The end marker is written before the hook, so a subclass that measures the job size
            // includes it.
            VglStxCommands.SendPrintJobNameEnd(renderData.PrintJobOutputStream, renderData.Options.DocumentName);
            OnPrintJobEnd(renderData);
        }

        public void SendEmptyLines(Stream destStream, int nEmptyLineCount)
        {
            // SendYCURS moves the cursor down past the blank raster lines.
            _rasterLineCount += nEmptyLineCount;
            // YCURS takes an absolute line, so the running count is sent: 10 lines drawn and then
            // 5 empty ones give YCURS 15.
            VglStxCommands.SendYCURS(destStream, _rasterLineCount);
        }

        /// <summary>
        /// Starts a run length encoded line by sending the number of bytes in the next line.
        /// </summary>
        /// <param name="destStream"></param>
        /// <param name="nByteCount"></param>
        public void StartRunLengthLine(Stream destStream, int nByteCount)
        {
            // An RLE row begins at column 0, so an X cursor left shifted by an earlier dot row is
            // moved back first.
            if (_rasterLineByteOffset != 0)
            {
                _rasterLineByteOffset = 0;
                VglStxCommands.SendXCURS(destStream, _rasterLineByteOffset);
            }

            // The row byte count is sent as a single byte, so nByteCount above 255 is truncated.
            VglStxCommands.SendRleRow(destStream, nByteCount);
            // Each RLE row advances the Y count by one line.
            _rasterLineCount++;
        }

        public void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount)
        {
            int byteOffset = 0;

            // Leading empty bytes are skipped by moving the cursor instead of sending them.
            for (; pData[byteOffset] == 0; byteOffset++)
            {
                // just counting the lead 0 bytes.
            }

            // An XCURS command is itself three bytes long, so fewer than three leading zero bytes
            // are not skipped and the row is sent from byte 0.
            if (byteOffset < 3)
            {
                byteOffset = 0;
            }

            // XCURS counts dots, eight per byte: 5 leading zero bytes give XCURS 40. A following
            // line with the same offset sends no cursor move, while a line with offset 0 after it
            // sends XCURS 0.
            if (_rasterLineByteOffset != byteOffset)
            {
                _rasterLineByteOffset = byteOffset;
                VglStxCommands.SendXCURS(destStream, (_rasterLineByteOffset * 8));
            }

            // Only the bytes after the offset are sent: nByteCount minus the skipped leading
            // bytes.
            VglStxCommands.SendDotRow(destStream, pData, _rasterLineByteOffset, nByteCount - _rasterLineByteOffset);
            _rasterLineCount++;
        }

        public bool SupportsLineRepeat()
        {
            return true;
        }

        public void SendLineRepeat(Stream destStream, int lineRepeatCount)
        {
            // The count is added before chunking, so a later YCURS lands below the repeated lines.
            _rasterLineCount += lineRepeatCount;
            while (lineRepeatCount > 0)
            {
                // Each repeat command carries a single count byte, so long runs are split into
                // chunks: 600 becomes 255, 255 and 90.
                int repeat = lineRepeatCount;
                if (repeat > 255)
                {
                    repeat = 255;
                }
                VglStxCommands.SendLineRepeat(destStream, repeat);
                lineRepeatCount -= repeat;
            }
        }

        public PrinterLanguageImageType PrinterLanguageImageTypeSupported()
        {
            return PrinterLanguageImageType.RLE;
        }

        public void SetRibbonColor(Stream destStream, bool bOverPrint, int nPromptType, bool bPrintInOrderSent, int nPanelColor)
        {
        }

        public void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData)
        {
        }

        public bool RequiresSingleLabelPrintJobs()
        {
            // True only when the variant includes Apollo, which VglRlePrintDataGenerator6
            // supplies.
            return VglVariantFlag.HasFlag(VglRlePrintDataGenerator5.VglVariant.Apollo);
        }

        public IPrintDataPrinterLanguageGenerator Clone(bool createNewPrintPageAndLayers = false)
        {
            // Shallow copy: the counters, DontPrintTrailer, LandscapeIsRotated and
            // SendOnePageAtATime all carry over to the clone.
            return (IPrintDataPrinterLanguageGenerator)MemberwiseClone();
        }

        /// <summary>
        /// When true, cut mode is sent per page and the job-wide STX D and STX M are left out of
        /// PrintJobStart.
        /// </summary>
        public bool SendOnePageAtATime { get; set; } = true;

        /// <summary>
        /// The base job name is the document name; SendPrintJobName writes nothing for an empty
        /// name.
        /// </summary>
        protected virtual void OnWritePrintJobName(DirectRenderData renderData)
        {
            VglStxCommands.SendPrintJobName(renderData.PrintJobOutputStream, renderData.Options.DocumentName);
        }

        /// <summary>
        /// Default enables the page geometry block; subclasses override this to switch
        /// variant-specific commands.
        /// </summary>
        protected virtual VglVariant VglVariantFlag { get { return VglVariant.Default; } }

        protected virtual void OnPrintJobStart(DirectRenderData renderData)
        {
        }

        protected virtual void OnPrintJobEnd(DirectRenderData renderData)
        {
        }
    }
}
