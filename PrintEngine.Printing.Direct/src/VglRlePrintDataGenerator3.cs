/*
 * Writes a VGL RLE stream by mapping each print-job call onto one VglRleCommands escape command,
 * with no fields and so no state between calls. The job opens with only the double-escape command,
 * without a cut option or side selection, and it closes with escape D. Each page except type 3
 * ends with escape E. Raster lines go out as escape Z skips, escape H run-length headers or escape
 * G graphics lines. Line repeat, mono bitmaps and page start write nothing.
 */
using PrintEngine.PrinterServices;
using System.IO;

namespace PrintEngine.Printing.Direct
{
    public class VglRlePrintDataGenerator3 : IPrintDataPrinterLanguageGenerator
    {
        public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            VglRleCommands.SendEscEsc(renderData.PrintJobOutputStream);
        }

        public void PrintPageStart(DirectRenderData renderData)
        {
        }

        public void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            // Type 3 pages are left without an end-of-page command.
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

        public void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount)
        {
            VglRleCommands.SendEscG67(destStream, nByteCount);
            // pData is written from index 0 for exactly nByteCount bytes, right after the command
            // that carries the count.
            destStream.Write(pData, 0, nByteCount);
        }

        public bool SupportsLineRepeat()
        {
            // No line-repeat support here; SendLineRepeat below writes nothing.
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
            // Shallow copy of an object with no fields; the argument is ignored.
            return (IPrintDataPrinterLanguageGenerator)MemberwiseClone();
        }
    }
}
