/*
 * Turns print-job events into VGL RLE escape commands by handing each one to VglRleCommands.
 * Output goes to renderData.PrintJobOutputStream or to the stream the caller passes. The class has
 * no fields, so every call writes its command on its own and clones are interchangeable. A job
 * opens with escape X, C and M, where M carries the end-of-job cut option, plus a side-select
 * command for double-sided labels when a printer-model check passes. Each page except type 3 ends
 * with escape E, and the job ends with escape D. Line repeat, mono bitmaps and page start write
 * nothing.
 */
using PrintEngine.PrinterServices;
using System.IO;

namespace PrintEngine.Printing.Direct
{
    public class VglRlePrintDataGenerator2 : IPrintDataPrinterLanguageGenerator
    {
        public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            VglRleCommands.SendEscX(renderData.PrintJobOutputStream);

            VglRleCommands.SendEscC(renderData.PrintJobOutputStream);

            // EndOfJobCutOption is passed through unchanged; its byte encoding is left to
            // VglRleCommands.
            VglRleCommands.SendEscM(renderData.PrintJobOutputStream, renderData.Options.EndOfJobCutOption);

            IPrinter currentPrinter = renderData?.Options?.SelectedPrinter;
            var labelPartInfo = renderData.Options.LabelPartInfo;

            // Side selection is sent only when a printer and a label part are both present, the
            // printer-model check in Common passes, and IsDoubleSided is true; a null
            // IsDoubleSided counts as single-sided.
            if (currentPrinter != null &&
                labelPartInfo != null &&
                Common.IsBradyi3300Printer(currentPrinter) &&
                labelPartInfo.IsDoubleSided == true)
            {
                // Front becomes side 1; every other SideToPrint value becomes side 2.
                int sideToPrint = renderData.Options.SideToPrint == SideToPrint.Front ? 1 : 2;
                VglRleCommands.SendEscP(renderData.PrintJobOutputStream, sideToPrint);
            }
        }

        public void PrintPageStart(DirectRenderData renderData)
        {
        }

        public void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            // Page type 3 gets no end-of-page command; every other type does.
            if (renderData.nPrintPageType != 3)
            {
                VglRleCommands.SendEscE(renderData.PrintJobOutputStream);
            }
        }

        public void PrintJobEnd(DirectRenderData renderData)
        {
            VglRleCommands.SendEscD(renderData.PrintJobOutputStream);
        }

        public void SendEmptyLines(Stream destStream, int nEmptyLineCount)
        {
            VglRleCommands.SendEscZ(destStream, nEmptyLineCount);
        }

        public void StartRunLengthLine(Stream destStream, int nByteCount)
        {
            VglRleCommands.SendEscH68(destStream, nByteCount);
        }

        /// <summary>
        /// The command carries nByteCount, then exactly that many bytes of pData follow unchanged,
        /// starting at index 0, so pData must hold at least nByteCount bytes.
        /// </summary>
        public void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount)
        {
            VglRleCommands.SendEscG67(destStream, nByteCount);
            destStream.Write(pData, 0, nByteCount);
        }

        /// <summary>
        /// SendLineRepeat is a no-op in this class, matching this false.
        /// </summary>
        public bool SupportsLineRepeat()
        {
            return false;
        }

        public void SendLineRepeat(Stream destStream, int nRepeatCount)
        {
        }

        public PrinterLanguageImageType PrinterLanguageImageTypeSupported()
        {
            return PrinterLanguageImageType.RLE;
        }

        public void SetRibbonColor(Stream destStream, bool bOverPrint, int nPromptType, bool bPrintInOrderSent, int nPanelColor)
        {
            VglRleCommands.SendRibbonColorChange(destStream, bOverPrint, nPromptType, bPrintInOrderSent, nPanelColor);
        }

        public void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData)
        {
        }

        public bool RequiresSingleLabelPrintJobs()
        {
            return false;
        }

        public IPrintDataPrinterLanguageGenerator Clone(bool createNewPrintPageAndLayers = false)
        {
            // MemberwiseClone is enough because there are no fields; createNewPrintPageAndLayers
            // is ignored.
            return (IPrintDataPrinterLanguageGenerator)MemberwiseClone();
        }

        public void SendDuplexPrintingCommand(DirectRenderData renderData, int sidePrinting)
        {
            // Sends sidePrinting unchanged, without the printer and label checks that
            // PrintJobStart applies.
            VglRleCommands.SendEscP(renderData.PrintJobOutputStream, sidePrinting);
        }
    }
}
