/*
 * Generates the VGL RLE print stream. It frames the job and each page with escape commands and
 * forwards empty-line, run-length and graphics-line data to VglRleCommands. It reports RLE as its
 * image type and does without line repeats and single-label jobs. Clone is not supported.
 */
using Syranex.Printing.Core;
using PrintEngine.Common;
using System.IO;
using System;

namespace PrintEngine.Printing.Direct
{
    #region BeginClass: VglRlePrintDataGenerator1
    public class VglRlePrintDataGenerator1 : IPrintDataPrinterLanguageGenerator
    {
        public void PrintJobStart(DirectRenderData renderData, bool sendSTX=true)
        {
            VglRleCommands.SendEscX(renderData.PrintJobOutputStream);

            VglRleCommands.SendEscC(renderData.PrintJobOutputStream);
        }

        public void PrintPageStart(DirectRenderData renderData)
        {

            //nop
        }

        public void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            // When nPrintPageType is 3, the page is closed without ESC E.
            if (renderData.nPrintPageType != 3)
            {
                VglRleCommands.SendEscE(renderData.PrintJobOutputStream);
            }
        }

        public void PrintJobEnd(DirectRenderData renderData)
        {
            VglRleCommands.SendEscD(renderData.PrintJobOutputStream);
        }

        public void SendEmptyLines(System.IO.Stream destStream, int nEmptyLineCount)
        {
            VglRleCommands.SendEscZ(destStream, nEmptyLineCount);
        }

        public void StartRunLengthLine(System.IO.Stream destStream, int nByteCount)
        {
            VglRleCommands.SendEscH68(destStream, nByteCount);
        }

        /// <summary>
        /// Writes the ESC g header and then exactly nByteCount bytes from the start of pData, so
        /// the array must hold at least that many bytes.
        /// </summary>
        public void SendGraphicsLine(System.IO.Stream destStream, byte[] pData, System.Int16 nByteCount)
        {
            VglRleCommands.SendEscG67(destStream, nByteCount);

            destStream.Write(pData, 0, nByteCount);
        }

        /// <summary>
        /// Reports that line repeats are not available, and SendLineRepeat matches this by writing
        /// nothing.
        /// </summary>
        public bool SupportsLineRepeat()
        {
            return false;
        }

        public void SendLineRepeat(System.IO.Stream destStream, int nRepeatCount)
        {

            return;
        }

        public PrinterLanguageImageType PrinterLanguageImageTypeSupported()
        {
            return (PrinterLanguageImageType.RLE);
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

        /// <summary>
        /// Throws NotSupportedException whatever the argument is.
        /// </summary>
        public IPrintDataPrinterLanguageGenerator Clone(bool createNewPrintPageAndLayers = false)
        {
            throw new System.NotSupportedException();
        }
    }
    #endregion
}
// EndOfFile : VglRlePrintDataGenerator1.cs
