/*
 * Encodes individual printer commands and writes them straight to a stream supplied by the caller,
 * with no buffering or state. Most commands start with byte 2 (STX) and a command byte; cursor
 * moves, dot rows, RLE rows, line repeats and the STXI terminator use their own leading bytes
 * instead. Numeric arguments go through ConvertNum, either as fixed-width ASCII decimal with or
 * without a sign, or as decimal text of minimal width. Cursor values are sent as two raw bytes,
 * low byte first.
 */
namespace PrintEngine.Printing.Direct
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using PrintEngine.Common;

    internal static class VglStxCommands
    {
        public static void SendPrintJobName(Stream destStream, string printJobName)
        {
            // An empty name writes nothing at all. Each character is cast to a byte, keeping only
            // its low 8 bits, and a CR ends the name.
            if (printJobName.Length > 0)
            {
                byte[] buff = { 2, 75, 0, 10 };// PJOBNAME
                destStream.Write(buff, 0, buff.Length);
                byte lastByte;

                for (int i = 0; i < printJobName.Length; ++i)
                {
                    byte temp = (byte)printJobName[i];
                    destStream.WriteByte(temp);
                }
                lastByte = 13;
                destStream.WriteByte(lastByte);
            }
        }

        public static void SendLabelPartName(Stream destStream, string labelPartName, bool isAlwaysSendFullName = false)
        {
            if (labelPartName.Length > 0)
            {
                byte[] buff = { 2, 75, 0, 9 };// PJOBPN
                destStream.Write(buff, 0, buff.Length);
                // At most 10 characters are sent unless isAlwaysSendFullName is set, so
                // "ABCDEFGHIJKL" goes out as "ABCDEFGHIJ". An empty name writes nothing.
                int maxBytes = Math.Min(labelPartName.Length, 10);

                if (isAlwaysSendFullName)
                {
                    maxBytes = labelPartName.Length;
                }
                byte lastByte;
                for (int i = 0; i < maxBytes; ++i)
                {
                    byte temp = (byte)labelPartName[i];
                    destStream.WriteByte(temp);
                }
                lastByte = 13;
                destStream.WriteByte(lastByte);
            }
        }

        public static void SendLabelPageSize(Stream destStream, int width, int height)
        {
            byte[] buff = { 2, 75, 0, 12 }; // LPAGESIZE
            destStream.Write(buff, 0, buff.Length);
            byte[] pBuff = new byte[4];

            // Each size is four unsigned ASCII digits, most significant first: 600 becomes "0600",
            // and 12345 keeps only its low digits, "2345".
            ConvertNum(ref pBuff, 4, width, false, false, true, 10);
            destStream.Write(pBuff, 0, 4);

            ConvertNum(ref pBuff, 4, height, false, false, true, 10);
            destStream.Write(pBuff, 0, 4);
        }

        /// <summary>
        /// Width, then height, in the same four-digit ASCII form as SendLabelPageSize.
        /// </summary>
        public static void SendLabelPrintableAreaSize(Stream destStream, int width, int height)
        {
            byte[] buff = { 2, 75, 0, 13 }; // LPRINTABLESIZE
            destStream.Write(buff, 0, buff.Length);
            byte[] pBuff = new byte[4];

            ConvertNum(ref pBuff, 4, width, false, false, true, 10);
            destStream.Write(pBuff, 0, 4);

            ConvertNum(ref pBuff, 4, height, false, false, true, 10);
            destStream.Write(pBuff, 0, 4);
        }

        /// <summary>
        /// X offset, then Y offset, in the same four-digit ASCII form as SendLabelPageSize.
        /// </summary>
        public static void SendLabelPrintableRegionOffset(Stream destStream, int xoffset, int yoffset)
        {
            byte[] buff = { 2, 75, 0, 14 }; // LPRINTABLEOFFSET
            destStream.Write(buff, 0, buff.Length);
            byte[] pBuff = new byte[4];

            ConvertNum(ref pBuff, 4, xoffset, false, false, true, 10);
            destStream.Write(pBuff, 0, 4);

            ConvertNum(ref pBuff, 4, yoffset, false, false, true, 10);
            destStream.Write(pBuff, 0, 4);
        }

        /// <summary>
        /// Sets the feed mode of the printer (STX p).
        /// </summary>
        /// <param name="destStream"></param>
        /// <param name="value">Feed mode value.</param>
        public static void SendSTXp(Stream destStream, int value)
        {
            byte[] buff = { 2, 112 }; // STX p
            destStream.Write(buff, 0, buff.Length);
            byte[] temp = new byte[3];
            // A sign plus two digits, three bytes in all: 0 becomes "+00" and -5 becomes "-05".
            ConvertNum(ref temp, 2, value, true, false, true, 10);
            destStream.Write(temp, 0, 3);
        }

        /// <summary>
        /// STX o, STX O and STX b use the same three-byte "+NN" argument as SendSTXp.
        /// </summary>
        public static void SendSTXo(Stream destStream, int value)
        {
            byte[] buff = { 2, 111 }; // STX o
            destStream.Write(buff, 0, buff.Length);
            byte[] temp = new byte[3];
            ConvertNum(ref temp, 2, value, true, false, true, 10);
            destStream.Write(temp, 0, 3);
        }

        public static void SendSTXO(Stream destStream, int value)
        {
            byte[] buff = { 2, 79 }; // STX O
            destStream.Write(buff, 0, buff.Length);
            byte[] temp = new byte[3];
            ConvertNum(ref temp, 2, value, true, false, true, 10);
            destStream.Write(temp, 0, 3);
        }

        public static void SendSTXb(Stream destStream, int value)
        {
            byte[] buff = { 2, 98 }; // STX b
            destStream.Write(buff, 0, buff.Length);
            byte[] temp = new byte[3];
            ConvertNum(ref temp, 2, value, true, false, true, 10);
            destStream.Write(temp, 0, 3);
        }

        /// <summary>
        /// Sends STX A.
        /// </summary>
        /// <param name="destStream"></param>
        public static void SendSTXA(Stream destStream)
        {
            byte[] buff = { 2, 65 };
            destStream.Write(buff, 0, buff.Length);
        }

        public static void SendSTXQ(Stream destStream)
        {
            byte[] buff = { 2, 81 };
            destStream.Write(buff, 0, buff.Length);
        }

        /// <summary>
        /// STX = Hex(2): Start Of Text
        /// a   = Hex(61)
        /// </summary>
        /// <param name="destStream"></param>
        public static void SendSTXa(Stream destStream)
        {
            byte[] buff = { 2, 97 };
            destStream.Write(buff, 0, buff.Length);
        }

        public static void SendSTXG(Stream destStream)
        {
            byte[] buff = { 2, 71 };
            destStream.Write(buff, 0, buff.Length);
        }

        public static void SendSTXI(Stream destStream, int pageCount)
        {
            // A fixed text follows STX I, then the page count as plain decimal with only as many
            // digits as it needs (0 gives "0", 12 gives "12"), then a CR. The 10-byte buffer fits
            // any non-negative int.
            string convertedStr = "BUlbl";
            byte[] buf = Encoding.ASCII.GetBytes(convertedStr.ToArray());
            byte[] buff = new byte[2 + buf.Length];
            int length = 0;
            buff[length++] = 2;
            buff[length++] = 73;
            Buffer.BlockCopy(buf, 0, buff, length, buf.Length);
            destStream.Write(buff, 0, buff.Length);
            byte[] temp = new byte[10];
            int bytesWritten = ConvertNum(ref temp, 0, pageCount, false, false, true, 10); // label number
            destStream.Write(temp, 0, bytesWritten);
            byte lastByte = 13;
            destStream.WriteByte(lastByte);
        }

        public static void SendStxM(Stream destStream, EndOfJobCutOption cutOption)
        {
            byte[] buff = { 2, 77 };
            destStream.Write(buff, 0, 2);
            byte temp = 0;
            // None maps to 1, CutAfterEveryLayout to 0 and CutAfterEveryUlticket to 2; any other
            // value also ends up as 0.
            if (cutOption == EndOfJobCutOption.None)
            {
                temp = 1;
            }
            else if (cutOption == EndOfJobCutOption.CutAfterEveryLayout)
            {
                temp = 0;
            }
            else if (cutOption == EndOfJobCutOption.CutAfterEveryUlticket)
            {
                temp = 2;
            }

            destStream.WriteByte(temp);
        }

        /// <summary>
        /// Sets whether the trailing white space is printed.
        /// </summary>
        /// <param name="destStream"></param>
        /// <param name="includeTrailingWhiteSpace"></param>
        public static void SendStxW(Stream destStream, bool includeTrailingWhiteSpace)
        {
            byte[] buff = { 2, 87 };
            destStream.Write(buff, 0, 2);
            byte temp = 0;
            if (includeTrailingWhiteSpace)
            {
                temp = 1;
            }
            else
            {
                temp = 0;
            }
            destStream.WriteByte(temp);
        }

        public static void SendStxD(Stream destStream, int documents)
        {
            byte[] buff = { 2, 68 };
            destStream.Write(buff, 0, buff.Length);
            byte[] pBuff = new byte[5];

            // A sign plus four digits, five bytes in all: 3 documents become "+0003".
            int bytesWritten = ConvertNum(ref pBuff, 4, documents, true, false, true, 10);
            destStream.Write(pBuff, 0, bytesWritten);
        }

        public static void SendStxC(Stream destStream, int copies)
        {
            byte[] buff = { 2, 67 };
            destStream.Write(buff, 0, buff.Length);
            byte[] pBuff = new byte[5];

            // Same "+NNNN" form as SendStxD.
            int bytesWritten = ConvertNum(ref pBuff, 4, copies, true, false, true, 10);
            destStream.Write(pBuff, 0, bytesWritten);
        }

        public static void SendStxc(Stream destStream, bool collate)
        {
            byte[] buff = { 2, 99 };
            destStream.Write(buff, 0, buff.Length);
            // Convert.ToByte maps true to 1 and false to 0.
            byte val = Convert.ToByte(collate);
            destStream.WriteByte(val);
        }

        public static void SendXCURS(Stream destStream, int value)
        {
            byte[] buff = { 88 };
            destStream.Write(buff, 0, buff.Length);
            // No STX prefix. The value follows as 16 bits, low byte first, so 40 is sent as 40, 0,
            // and anything above 65535 loses its high bits.
            destStream.WriteByte((byte)value);
            destStream.WriteByte((byte)(value >> 8));
        }

        /// <summary>
        /// Same three-byte layout as SendXCURS, with its own lead byte.
        /// </summary>
        public static void SendYCURS(Stream destStream, int value)
        {
            byte[] buff = { 89 };
            destStream.Write(buff, 0, buff.Length);
            destStream.WriteByte((byte)value);
            destStream.WriteByte((byte)(value >> 8));
        }

        /// <summary>
        /// 0xFFFF-1101 (13 - CR)
        /// </summary>
        /// <param name="destStream"></param>
        public static void SendSTXITerminator(Stream destStream)
        {
            // PrintPageEnd writes this to close the label that SendSTXI opened in PrintPageStart.
            byte[] buff = { byte.MaxValue, byte.MaxValue, 13 };
            destStream.Write(buff, 0, buff.Length);
        }

        public static void SendPrintJobNameEnd(Stream destStream, string printJobName)
        {
            // Writes the end marker only for a non-empty name, matching the condition in
            // SendPrintJobName; the name itself is not repeated.
            if (printJobName.Length > 0)
            {
                byte[] buff = { 2, 75, 0, 11 }; // 75,11 are stx:PJobName/0
                destStream.Write(buff, 0, buff.Length);
            }
        }

        public static void SendDotRow(Stream destStream, byte[] pData, int offset, int byteCount)
        {
            byte[] buff = { 128 };
            destStream.Write(buff, 0, buff.Length);
            // One count byte follows the marker, then byteCount bytes of pData from offset; the
            // offset lets SendGraphicsLine leave out leading zero bytes.
            destStream.WriteByte((byte)byteCount);
            destStream.Write(pData, offset, byteCount);
        }

        public static void SendRleRow(Stream destStream, int byteCount)
        {
            // Writes just the marker and one count byte; no row data is written here.
            byte[] buff = { 129 };
            destStream.Write(buff, 0, buff.Length);
            destStream.WriteByte((byte)byteCount);
        }

        public static void SendLineRepeat(Stream destStream, int lineRepeatCount)
        {
            // Line Repeat Command
            byte[] buff = { 0x0, 0x0, 0xFF };
            destStream.Write(buff, 0, buff.Length);
            // The count is a single byte, so SendLineRepeat in VglRlePrintDataGenerator5 splits
            // runs into chunks of at most 255.
            destStream.WriteByte((byte)lineRepeatCount);
        }

        /// <summary>
        /// Writes nValToWrite as base-nBase digits into pBuff and returns the number of bytes
        /// written, sign included. Worked case: -7 with width 2, a sign, most significant digit
        /// first, ASCII and base 10 writes "-", then fills positions 2 and 1 from the right with 7
        /// and 0. That gives "-07" and returns 3.
        /// </summary>
        private static int ConvertNum(ref byte[] pBuff, int nBytesToWrite, int nValToWrite, bool bWriteSign, bool bLowByteFirst, bool bStoreInAscii, int nBase)
        {
            int index = 0;
            int bytesWritten = 0;
            byte digitOffset = 0;
            if (bStoreInAscii)
            {
                digitOffset = (byte)'0';
            }

            int value = nValToWrite;
            // The sign byte always takes the first position, and a negative value continues as its
            // magnitude.
            if (bWriteSign)
            {
                if (nValToWrite < 0)
                {
                    pBuff[index++] = (byte)'-';
                    value = -nValToWrite;
                }
                else
                {
                    pBuff[index++] = (byte)'+';
                }
                bytesWritten++;
            }

            // Width 0 means as many digits as the value needs: 345 takes three divisions and so
            // three digits, and 0 still gets one digit.
            if (nBytesToWrite == 0)
            {
                if (value == 0)
                {
                    nBytesToWrite = 1;
                }
                else
                {
                    for (int remaining = value; remaining != 0; remaining /= nBase)
                    {
                        nBytesToWrite++;
                    }
                }
            }

            int step;
            // Low-first fills left to right. Otherwise the index jumps to the last digit slot and
            // walks back, so the most significant digit ends up first.
            if (bLowByteFirst)
            {
                step = 1;
            }
            else
            {
                index += nBytesToWrite - 1;
                step = -1;
            }

            // Exactly nBytesToWrite digits are written: short values get leading zeros, and digits
            // beyond the width are dropped.
            for (int digit = 0; digit < nBytesToWrite; digit++)
            {
                pBuff[index] = (byte)(value % nBase + digitOffset);
                index += step;
                value /= nBase;
            }

            bytesWritten += nBytesToWrite;
            return bytesWritten;
        }
    }
}
