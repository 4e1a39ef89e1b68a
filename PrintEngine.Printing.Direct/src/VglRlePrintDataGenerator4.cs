/*
 * Emits the VGL RLE escape-command stream for a job through VglRleCommands and holds no state
 * between calls. Unlike the other RLE generators, the job opens with escape X followed by escape M
 * carrying the end-of-job cut option, with no escape C and no side selection. Pages other than
 * type 3 end with escape E, and the job ends with escape D. Raster lines use escape Z, H and G.
 * VglRlePrintDataGenerator7 builds on this class.
 */
using PrintEngine.PrinterServices;
using System.IO;

namespace PrintEngine.Printing.Direct
{
    public class VglRlePrintDataGenerator4 : IPrintDataPrinterLanguageGenerator
    {
        public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            VglRleCommands.SendEscX(renderData.PrintJobOutputStream);

            // The cut option for the whole job goes out once here, right after escape X.
            VglRleCommands.SendEscM(renderData.PrintJobOutputStream, renderData.Options.EndOfJobCutOption);
        }

        public void PrintPageStart(DirectRenderData renderData)
        {
        }

        public void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            // Type 3 pages get no escape E.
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
            // The command carries the count; pData bytes 0 through nByteCount-1 follow it.
            destStream.Write(pData, 0, nByteCount);
        }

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
            // MemberwiseClone suffices because the class has no fields; the argument is ignored.
            return (IPrintDataPrinterLanguageGenerator)MemberwiseClone();
        }
    }
}
