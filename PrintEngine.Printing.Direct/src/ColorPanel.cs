/*
 * Accumulates one printer color's raster image line by line and buffers the encoded output in its
 * own memory stream until the panel is spooled into the job. Callers set pixels with SetPixel or
 * the BeginFill/EndFill pair, then call NextLine to encode the current line. For RLE the line is
 * run-length compressed, counted as a repeat of the previous line, or counted as an empty line;
 * JSON and GEM send the full line. Pending repeat and empty-line counts are flushed in stream
 * order before any later data. SpoolPanel then writes, discards or skips the panel, copies the
 * buffer into the job stream and clears the buffer for the next page.
 */
using System.Collections.Generic;
using System.IO;
using System;

using PrintEngine.PrinterSpecificInfo;


namespace PrintEngine.Printing.Direct
{
    public class ColorPanel
    {
        /// <summary>
        /// Start of a pending fill span set by BeginFill, as a byte index and a single-bit mask,
        /// where 0x80 is the leftmost pixel of a byte.
        /// </summary>
        private int m_idxBeginFill;
        private Byte m_mskBeginFill;
        /// <summary>
        /// Copy of the last line sent, which each new RLE line is compared against; the two fields
        /// below hold its byte count and the number of identical lines still pending.
        /// </summary>
        private Byte[] m_pRepeatLine;
        private int m_nRepeatLineByteCnt;
        private int m_nRepeatLineCount;

        public bool m_bOverPrint;
        private int m_nRasterLineByteCount;
        private int m_nRasterLinePixelCount;
        private Byte[] m_RasterLineData;
        /// <summary>
        /// Blank lines seen since the last output, sent as one empty-lines command before the next
        /// drawn line or at spool time.
        /// </summary>
        private int m_nEmptyLineCount;
        private int m_nEmptyLineCount_When_SpoolPanel;

        /// <summary>
        /// One past the byte index of the most recent SetPixel; 0 means nothing has been drawn on
        /// the current line, which NextLine and CalcLastSolidCtrPt rely on.
        /// </summary>
        private int m_cWritten;
        private int m_cFirstWritten;
        private Byte m_bWrittenMask;
        /// <summary>
        /// Assigning a stream also marks the panel as drawn in, which WasPanelWrittenIn reports for
        /// JSON panels.
        /// </summary>
        internal Stream ColorPanelStream
        {
            get { return m_PrintJobOutputStream; }
            set
            {
                this.m_PrintJobOutputStream = value;
                m_panelHasWrittenPixel = true;
            }
        }
        private Stream m_PrintJobOutputStream;
        /// <summary>
        /// Total lines advanced, with each NextLine adding its repeat count; cleared by SpoolPanel.
        /// </summary>
        private int m_nRasterLineCount;

        public int m_nPrinterColor;
        public List<int> m_nDrawingColors;

        /// <summary>
        /// Output format chosen by the generator at construction; it selects the branch taken in
        /// NextLine, WasPanelWrittenIn and SpoolPanel.
        /// </summary>
        private PrinterLanguageImageType m_plImageType;
        private bool m_panelHasWrittenPixel;
        

        public ColorPanel(DirectRenderData renderData, int nPrinterColor, int nRasterLinePixelCount, bool bIsOverPrint, bool shouldReduceToOneBit = true)
        {
            m_nPrinterColor = nPrinterColor;
            m_nRasterLinePixelCount = nRasterLinePixelCount;
            m_bOverPrint = bIsOverPrint;
            m_nDrawingColors = new List<int>();

            m_idxBeginFill = 0;
            m_mskBeginFill = 0;
            m_nEmptyLineCount = 0;
            m_cWritten = 0;
            m_cFirstWritten = 0;
            m_bWrittenMask = 0;
            m_nRasterLineCount = 0;
            m_panelHasWrittenPixel = false;
            // One bit per pixel, rounded up to whole bytes, e.g. 203 pixels give (203 + 7) / 8 =
            // 26 bytes; without reduction each pixel takes one byte.
            m_nRasterLineByteCount = ((shouldReduceToOneBit) ? (m_nRasterLinePixelCount + 7) / 8 : m_nRasterLinePixelCount);
            m_RasterLineData = new byte[m_nRasterLineByteCount];
            for (int i = 0; i < m_nRasterLineByteCount; i++)
            {
                m_RasterLineData[i] = 0;
            }
            m_pRepeatLine = null;
            m_nRepeatLineByteCnt = 0;
            m_nRepeatLineCount = 0;

            // The reference line is allocated only when the generator supports line repeat;
            // otherwise it stays null and CheckForLineRepeat never reports a repeat.
            if (renderData.PdplGenerator.SupportsLineRepeat())
            {
                m_pRepeatLine = new byte[m_nRasterLineByteCount];
                for (int i = 0; i < m_nRasterLineByteCount; i++)
                {
                    m_pRepeatLine[i] = 0;
                }
            }

            m_plImageType = renderData.PdplGenerator.PrinterLanguageImageTypeSupported();

            // Output for this panel collects here rather than in the job stream, so an empty or
            // discarded panel can be dropped by truncating this buffer.
            m_PrintJobOutputStream = new MemoryStream();
        }

        public void AddDrawingColor(int nDrawingColor)
        {
            m_nDrawingColors.Add(nDrawingColor);
        }

        public bool IsOverPrint()
        {
            return m_bOverPrint;
        }

        /// <summary>
        /// Only records the start; no pixel is set until EndFill is called.
        /// </summary>
        public void BeginFill(int Index, Byte mask)
        {
            m_idxBeginFill = Index;
            m_mskBeginFill = mask;
        }

        /// <summary>
        /// Sets every pixel from the recorded start through (Index, mask) inclusive, stepping the
        /// mask right and moving to the next byte at 0x80 when the mask runs out. With
        /// FillTrimTrail and a span of more than 4 bytes, the start moves to 4 bytes before the
        /// end, e.g. start 10 and end 20 become start 16 with the end mask. With FillTrimTrailLead
        /// the end is pulled back to start + 4 with the start mask, keeping the leading part
        /// instead.
        /// </summary>
        public void EndFill(int Index, Byte mask, int nFillTrim)
        {
            if (nFillTrim == (int) Utils.PanelFillType.FillTrimTrail)
            {
                if ((Index - m_idxBeginFill) > 4)
                {
                    m_idxBeginFill = Index - 4;
                    m_mskBeginFill = mask;
                }
            }
            else if ((nFillTrim == (int) Utils.PanelFillType.FillTrimTrailLead) &&
                ((Index - m_idxBeginFill) > 4))
            {
                Index = m_idxBeginFill + 4;
                mask = m_mskBeginFill;
            }

            while (m_idxBeginFill <= Index)
            {
                SetPixel(m_idxBeginFill, m_mskBeginFill);
                if ((m_idxBeginFill != Index) || (m_mskBeginFill != mask))
                {
                    if ((m_mskBeginFill >>= 1) == 0)
                    {
                        m_idxBeginFill++;
                        m_mskBeginFill = 0x80;
                    }
                }
                else
                    break; // break loop
            }
            m_idxBeginFill = 0;
            m_mskBeginFill = 0;
        }

        /// <summary>
        /// Finds the run of set pixels that ends at the lowest set bit of the last written byte and
        /// returns the pixel at its center. The run is scanned leftwards (mask shifting up, index
        /// going down), then the position one past its left end is moved back by half the run
        /// length. Example: last byte 0x3C at index 5; the scan starts at 0x04, counts 0x04 to 0x20
        /// (cnt 4) and stops at 0x40; two right shifts give index 5, mask 0x10. Returns false when
        /// nothing is written or the run reaches the start of the line.
        /// </summary>
        public bool CalcLastSolidCtrPt(out int pIndex, out Byte pMask)
        {
            int cnt;
            int Index;
            Byte Mask;
            int i;

            pIndex = 0;
            pMask = 0;

            if (m_cWritten == 0)
                return false;

            cnt = 0;
            Index = m_cWritten - 1;
            Mask = 0x01;

            // Looks for the lowest set bit of the last written byte; if that byte is zero, Mask
            // ends at 0 and the check below returns false.
            while (Mask != 0)
            {
                if ((Mask & m_RasterLineData[Index]) != 0) // Set ?
                    break;
                Mask = (byte) (Mask << 1);
            }

            while (Index >= 0)
            {
                if ((m_RasterLineData[Index] & Mask) != 0)
                {
                    cnt++;
                    Mask = (Byte) (Mask << 1);
                    if (Mask == 0)
                    {
                        Index--;
                        Mask = 0x01;
                    }
                }
                else
                    break;
            }

            if ((Mask == 0) || (Index < 0))
                return false;

            cnt /= 2;
            while (cnt-- > 0)
            {
                if ((Mask = (byte) (Mask >> 1)) == 0)
                {
                    Mask = 0x80;
                    Index++;
                }
            }
                
            pMask = Mask;
            pIndex = Index;
            return true;
        }

        /// <summary>
        /// Pixels are only ever added, so drawing over a set pixel leaves it set; m_cWritten
        /// follows the latest call, not the highest index.
        /// </summary>
        public void SetPixel(int nIndex, Byte mask)
        {
            // first justify in write area
            if (m_cWritten == 0)
            {
                m_cFirstWritten = nIndex;
            }
            // and now write
            m_RasterLineData[nIndex] |= mask;
            m_cWritten = nIndex + 1;
            m_bWrittenMask = mask;
        }

        /// <summary>
        /// Ends the current line and encodes it into the panel buffer according to the image type,
        /// then clears the line and fill state for the next line. nLineRepeatCount is how many
        /// printed lines this line stands for.
        /// </summary>
        public void NextLine(DirectRenderData renderData, int nPixelCount, int nLineRepeatCount)
        {
            if (m_cWritten != 0)
            {
                m_panelHasWrittenPixel = true;
            }
            // send out data (pJob always needs a continuous data stream!)
            if (m_plImageType == PrinterLanguageImageType.RLE)
            {
                if (m_cWritten != 0)
                {
                    // Pending blank lines must go out before this line so the stream keeps line
                    // order.
                    if (m_nEmptyLineCount != 0)
                        SendEmptyLines(renderData);
                    // A line identical to the previous one only increments the pending repeat
                    // count; otherwise it is compressed and written once per requested repeat.
                    if (!CheckForLineRepeat(renderData, m_RasterLineData, m_cWritten))
                    {
                        for (int i = 0; i < nLineRepeatCount; i++)
                        {
                            CompressAddLine(renderData, m_RasterLineData, (Int16) m_cWritten);
                        }
                    }
                    for (int i = 0; i < m_nRasterLineByteCount; i++)
                    {
                        m_RasterLineData[i] = 0;
                    }
                    m_cWritten = 0;
                    m_cFirstWritten = 0;
                }
                else
                {
                    // A blank line ends any repeat run, so the repeat command is written before
                    // the blank lines that follow it; the line then adds to the empty count
                    // instead of writing data.
                    SendLineRepeat(renderData, true);

                    m_nEmptyLineCount = m_nEmptyLineCount + nLineRepeatCount;
                }
            }
            else if (m_plImageType == PrinterLanguageImageType.JSON) //New JSON Printer language
            {
                /* Send bitmap data */
                renderData.PdplGenerator.SendGraphicsLine(m_PrintJobOutputStream, m_RasterLineData,
                    (Int16)m_nRasterLineByteCount);

                // The line was sent in full whatever was drawn on it, so the buffer is cleared for
                // the next line.
                for (int i = 0; i < m_nRasterLineByteCount; i++)
                {
                    m_RasterLineData[i] = 0;
                }

                m_cWritten = 0;
                m_cFirstWritten = 0;
            }
            else if (m_plImageType == PrinterLanguageImageType.GEM) //New GEM Printer language
            {
                /* Send bitmap data */
                renderData.PdplGenerator.SendGraphicsLine(m_PrintJobOutputStream, m_RasterLineData,
                   (Int16)m_nRasterLineByteCount);

                for (int i = 0; i < m_nRasterLineByteCount; i++)
                {
                    m_RasterLineData[i] = 0;
                }

                m_cWritten = 0;
                m_cFirstWritten = 0;
            }
            else
            {
                // Other image types write nothing per line; the buffer is just cleared.
                for (int i = 0; i < m_nRasterLineByteCount; i++)
                {
                    m_RasterLineData[i] = 0;
                }
                m_cWritten = 0;
                m_cFirstWritten = 0;
            }
            m_idxBeginFill = 0;
            m_mskBeginFill = 0;

            // increment raster lines
            m_nRasterLineCount = m_nRasterLineCount + nLineRepeatCount;
        }

        /// <summary>
        /// Sends an already packed 1-bit line straight to the generator, bypassing the line buffer,
        /// compression, repeat and empty-line tracking; e.g. 100 pixels give (100 + 7) / 8 = 13
        /// bytes.
        /// </summary>
        public void FillProcessColorLine(DirectRenderData renderData, byte[] pByte, Int16 nPixelCount)
        {
            m_panelHasWrittenPixel = true;

            Int16 nByteCount = (Int16) ((nPixelCount + 7) / 8);

            SendGraphicsLine(renderData, pByte, nByteCount);
        }

        void SendEmptyLines(DirectRenderData renderData)
        {
            // Pending repeats are flushed first so the repeat command comes before the blank lines
            // in the stream.
            SendLineRepeat(renderData, true);

            renderData.PdplGenerator.SendEmptyLines(m_PrintJobOutputStream, m_nEmptyLineCount);

            m_nEmptyLineCount = 0;
        }
        /// <summary>
        /// Writes the pending repeat count, if any, and forgets the stored line length; clearing
        /// zeroes the reference bytes using the length captured before that reset.
        /// </summary>
        void SendLineRepeat(DirectRenderData renderData, bool clearRepeatLine)
        {
            int ByteCnt = m_nRepeatLineByteCnt;

            if (m_nRepeatLineCount > 0)
            {
                renderData.PdplGenerator.SendLineRepeat(m_PrintJobOutputStream, m_nRepeatLineCount);
                m_nRepeatLineCount = 0;
                m_nRepeatLineByteCnt = 0;
            }

            if (clearRepeatLine)
            {
                for (int i = 0; i < ByteCnt; i++)
                {
                    m_pRepeatLine[i] = 0;
                }
            }
        }
        /// <summary>
        /// Returns true when the line has the same byte count and bytes as the stored reference,
        /// and counts it as a repeat. Otherwise it flushes the pending repeats without clearing,
        /// then stores this line as the new reference. Without a reference buffer it always returns
        /// false.
        /// </summary>
        bool CheckForLineRepeat(DirectRenderData renderData, Byte[] pBuff, int nBuffByteCount)
        {
            bool Differ = true;
            if (m_pRepeatLine != null)
            {
                if (nBuffByteCount == m_nRepeatLineByteCnt)
                {
                    Differ = false;
                    int i = nBuffByteCount;

                    while (((i = i - 1) >= 0) && (!Differ))
                    {
                        if (m_pRepeatLine[i] != pBuff[i])
                            Differ = true;
                    }
                }
                if (Differ)
                {
                    SendLineRepeat(renderData, false);
                    m_nRepeatLineByteCnt = nBuffByteCount;

                    for (int i = 0; i < m_nRepeatLineByteCnt; i++)
                    {
                        m_pRepeatLine[i] = pBuff[i];
                    }
                }
                else
                {
                    m_nRepeatLineCount = m_nRepeatLineCount + 1;
                }
            }

            return !Differ;
        }

        /// <summary>
        /// An RLE panel counts as written when its buffer holds any output, a JSON panel when
        /// something was drawn; every other type reports false.
        /// </summary>
        public bool WasPanelWrittenIn()
        {
            bool b = false;
            if (m_plImageType == PrinterLanguageImageType.RLE)
            {
                /* Only send out this color panel if length is not 0 Bytes */
                if (m_PrintJobOutputStream.Length != 0)
                {
                    b = true;
                }
            }
            else if (m_plImageType == PrinterLanguageImageType.JSON)
            {
                /* Only send out this color panel if the user has drawn in it. */
                b = m_panelHasWrittenPixel;
            }
            return b;

        }

        /// <summary>
        /// Writes this panel into the job stream and resets its counters and its stream; returns
        /// true when the panel was discarded or skipped as empty.
        /// </summary>
        public bool SpoolPanel(DirectRenderData renderData, bool bMono, int nPromptType,
                                                         bool bPrintInOrderSent, bool bPageEnd, bool bDiscardPanel,
                                                         bool bSendEmptyColorPanel, ref bool bEmptyColorPanelWasSent)
        {
            bool bRetVal = false;
            m_nEmptyLineCount_When_SpoolPanel = m_nEmptyLineCount;

            if (bDiscardPanel) //Ignore this empty color panel (because no translucent object is on it)?
            {
                m_nEmptyLineCount = 0;
                m_nRasterLineCount = 0;
                m_nRepeatLineCount = 0;
                m_panelHasWrittenPixel = false;
                m_PrintJobOutputStream.SetLength(0);
                return true;
            }

            bool bWasPanelWrittenIn = WasPanelWrittenIn();

            /* Check for empty color panels if the panel language is not JSON. */
            if ((m_plImageType != PrinterLanguageImageType.JSON) && !bWasPanelWrittenIn)
            {
                // A panel with nothing drawn is skipped unless an empty panel was requested, it
                // has blank lines to send, and no empty panel was sent yet. In that case the ref
                // flag is set, so later panels sharing the flag are skipped.
                if (!bSendEmptyColorPanel || m_nEmptyLineCount == 0 || bEmptyColorPanelWasSent)
                {
                    m_nEmptyLineCount = 0;
                    m_nRasterLineCount = 0;
                    return true;
                }
                else bEmptyColorPanelWasSent = true;
            }

            // Pending repeats and blank lines are flushed into the buffer before its length is
            // checked, so a panel holding only blank lines still has content.
            SendLineRepeat(renderData, true);

            if (m_nEmptyLineCount != 0)
                SendEmptyLines(renderData);

            if (m_PrintJobOutputStream.Length != 0) //CHeck if there is any job content
            {
                // Mono output, and a requested empty panel, are copied without a ribbon color
                // command.
                if (bMono || !bWasPanelWrittenIn)
                {
                    if (m_plImageType == PrinterLanguageImageType.JSON)
                    {
                        renderData.PdplGenerator.SendMonoBitmap(renderData, m_nPrinterColor, m_PrintJobOutputStream);
                        bRetVal = true;
                    }
                    else
                    {
                        bRetVal = SendRasterData(renderData);
                    }
                }
                else
                {
                    if (m_plImageType == PrinterLanguageImageType.JSON)
                    {
                        renderData.PdplGenerator.SendMonoBitmap(renderData, m_nPrinterColor, m_PrintJobOutputStream);
                        bRetVal = true;
                    }
                    else
                    {

                        /* Send Ribbon control command to printer */
                        renderData.PdplGenerator.SetRibbonColor(renderData.PrintJobOutputStream, m_bOverPrint,
                            nPromptType,
                            bPrintInOrderSent, m_nPrinterColor);

                        // The ribbon command was written straight into the job stream, so it lands
                        // ahead of this panel's data.
                        bRetVal = SendRasterData(renderData);
                    }
                }
            }

            // Resets for the next page; the blank-line count was already cleared by
            // SendEmptyLines.
            m_nRasterLineCount = 0;
            m_panelHasWrittenPixel = false;
            m_PrintJobOutputStream.SetLength(0);

            // True here only when data was sent; an empty buffer leaves it false.
            return bRetVal;
        }

        /// <summary>
        /// Announces the number of encoded bytes that follow, counted in advance by CompressLine.
        /// </summary>
        void StartRunLengthLine(DirectRenderData renderData, int nByteCount)
        {
            renderData.PdplGenerator.StartRunLengthLine(m_PrintJobOutputStream, nByteCount);
        }

        /// <summary>
        /// Falls back to the raw bytes when run-length coding is refused.
        /// </summary>
        void CompressAddLine(DirectRenderData renderData, Byte[] ptr, Int16 cnt)
        {
            /* SendGraphicsLine() can't mix horizontal and vertical bytes */
            if (!CompressLine(renderData, ptr, cnt))
                SendGraphicsLine(renderData, ptr, cnt);
        }
        void SendGraphicsLine(DirectRenderData renderData, Byte[] pData, Int16 nByteCount)
        {
            renderData.PdplGenerator.SendGraphicsLine(m_PrintJobOutputStream, pData, nByteCount);
        }

        /// <summary>
        /// Encodes the line as alternating white and black pixel runs, starting with white, written
        /// as one byte per up to 128 pixels: the low 7 bits hold the length minus one and 0x80
        /// marks black. Returns false without writing when the runs reach the input byte count.
        /// Example: bytes 00 FF FF 00 give runs of 8 white and 16 black, the trailing white is
        /// dropped, and the output is 07 8F.
        /// </summary>
        bool CompressLine(DirectRenderData renderData, Byte[] dataPtr, Int16 cnt)
        {
            const UInt32 MAXCNT = 1536;
            UInt32[] results = new UInt32[MAXCNT];
            UInt32 j, k, i, h;
            UInt32 bits;
            UInt32 runs;
            UInt32 mask;
            UInt32 diff;
            int dp = 0;

            // mask is 0 during a white run and all ones during a black run, so mask & 0x8000 is
            // the color flag stored with each run.
            mask = 0;
            runs = 0;
            h = 0;
            j = (UInt32) cnt;
              
            while (cnt > 0)
            {
                // These are the bits that differ from the current color, scanned from 0x80 down,
                // leftmost pixel first. At each one the run is closed, the color flipped, and diff
                // inverted so the remaining bits are compared against the new color.
                diff = dataPtr[dp] ^ mask;
                if (diff != 0)
                {
                    if ((diff & 0x80) != 0)
                    {
                        // A line starting with black stores a zero-length white run here, which
                        // yields no output byte.
                        results[h++] = runs | (mask & 0x8000);
                        runs = 0;
                        mask = ~mask;
                        diff = ~diff;
                    }
                    runs++;

                    if ((diff & 0x40) != 0)
                    {
                        results[h++] = runs | (mask & 0x8000);
                        runs = 0;
                        mask = ~mask;
                        diff = ~diff;
                    }
                    runs++;

                    if ((diff & 0x20) != 0)
                    {
                        results[h++] = runs | (mask & 0x8000);
                        runs = 0;
                        mask = ~mask;
                        diff = ~diff;
                    }
                    runs++;

                    if ((diff & 0x10) != 0)
                    {
                        results[h++] = runs | (mask & 0x8000);
                        runs = 0;
                        mask = ~mask;
                        diff = ~diff;
                    }
                    runs++;

                    if ((diff & 0x08) != 0)
                    {
                        results[h++] = runs | (mask & 0x8000);
                        runs = 0;
                        mask = ~mask;
                        diff = ~diff;
                    }
                    runs++;

                    if ((diff & 0x04) != 0)
                    {
                        results[h++] = runs | (mask & 0x8000);
                        runs = 0;
                        mask = ~mask;
                        diff = ~diff;
                    }
                    runs++;

                    if ((diff & 0x02) != 0)
                    {
                        results[h++] = runs | (mask & 0x8000);
                        runs = 0;
                        mask = ~mask;
                        diff = ~diff;
                    }
                    runs++;

                    if ((diff & 0x01) != 0)
                    {
                        results[h++] = runs | (mask & 0x8000);
                        runs = 0;
                        mask = ~mask;
                        diff = ~diff;
                    }
                    runs++;
                    // Stops once the runs reach the input byte count; the caller then sends the
                    // line uncompressed.
                    if (h >= j)
                        return false;
                }
                else
                    runs += 8;

                cnt--;
                dp++;
            }

            // Only a trailing black run is stored; trailing white pixels are implied by the end of
            // the line.
            if ((mask & 0x8000) != 0)
                results[h++] = runs | (mask & 0x8000);

            if (h >= j)
                return false;

            j = h;
            // search number of bytes (128 runs/byte)
            h = 0;
            runs = 0;

            while (h < j)
            {
                // Each output byte holds up to 128 pixels, e.g. a 300 pixel run needs 3 bytes; an
                // empty first white run needs none.
                runs += ((results[h] & 0x7fff) + 127) / 128;
                h++;
            }
            StartRunLengthLine(renderData, (int) runs);

            h = 0;

            while (h < j)
            {
                // Splits each run into chunks of at most 128 pixels, e.g. 300 becomes 128, 128 and
                // 44, written as 0x7F, 0x7F and 0x2B plus the color bit.
                bits = results[h] & 0x7fff;
                mask = (results[h] & 0x8000) >> 8;
                while (bits != 0)
                {
                    k = bits - 1;
                    if (k > 127)
                        k = 127;
                    diff = k | mask;
                    m_PrintJobOutputStream.WriteByte((byte)diff);
                    bits = bits - k - 1;
                }
                h++;
            }
            return true;
        }

        /// <summary>
        /// Rewinds the panel buffer, because CopyTo reads from the current position, then appends
        /// all of it to the job stream; always reports success.
        /// </summary>
        bool SendRasterData(DirectRenderData renderData)
        {
            bool bRetVal = false;
            m_PrintJobOutputStream.Position = 0;

            m_PrintJobOutputStream.CopyTo(renderData.PrintJobOutputStream);

            bRetVal = true;
            return bRetVal;
        }

    }
}
