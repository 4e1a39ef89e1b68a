/*
 * Writes single VGL RLE printer commands to a stream. Each method emits ESC (0x1B) followed by a
 * command letter and any fixed-size operands. Multi-byte numbers are written low byte first and
 * cut to 16 bits, except the 32-bit panel color. The print and cut data generators call these
 * methods to build the job byte by byte.
 */
using System;
using System.Drawing;
using System.IO;
using PrintEngine.Common;

namespace PrintEngine.Printing.Direct
{
    public static class VglRleCommands
    {
        public static void SendEscX(System.IO.Stream destStream)
        {
            // A three-byte command whose trailing operand byte is zero.
            byte[] data = { 0x1B, (byte)'X', 0x00 };

            destStream.Write(data, 0, 3);
        }

        public static void SendEscC(System.IO.Stream destStream)
        {
            byte[] data = { 0x1B, (byte)'C', 0x00 };

            destStream.Write(data, 0, 3);
        }

        /// <summary>
        /// Writes ESC M, then one cut-option byte and one zero byte. CutAfter gives 1,
        /// CutBeforeAndAfter gives 2, and CutBefore or any other option gives 0.
        /// </summary>
        public static void SendEscM(System.IO.Stream destStream, EndOfJobCutOption cutOption)
        {
            byte[] data = { 0x1B, (byte)'M' };

            destStream.Write(data, 0, 2);

            byte byData = 0x00;

            if (cutOption == EndOfJobCutOption.CutAfter)
            {
                byData = 0x01;
            }
            else if (cutOption == EndOfJobCutOption.CutBefore)
            {
                byData = 0x00;
            }
            else if (cutOption == EndOfJobCutOption.CutBeforeAndAfter)
            {
                byData = 0x02;
            }

            destStream.WriteByte(byData);

            byData = 0x00;

            destStream.WriteByte(byData);
        }

        public static void SendEscE(System.IO.Stream destStream)
        {
            byte[] data = { 0x1B, 0x45 };

            destStream.Write(data, 0, 2);
        }

        public static void SendEscD(System.IO.Stream destStream)
        {
            byte[] data = { 0x1B, (byte)'D' };

            destStream.Write(data, 0, 2);
        }

        /// <summary>
        /// Example: 300 empty lines are sent as 0x2C then 0x01. Only the low 16 bits of the count
        /// are written.
        /// </summary>
        public static void SendEscZ(System.IO.Stream destStream, int nEmptyLineCount)
        {
            byte[] data = { 0x1B, (byte)'Z' };

            destStream.Write(data, 0, 2);
            destStream.WriteByte((byte)nEmptyLineCount);
            destStream.WriteByte((byte)(nEmptyLineCount >> 8));
        }

        /// <summary>
        /// The byte count of the run-length line that follows goes out little-endian in two bytes.
        /// </summary>
        public static void SendEscH68(System.IO.Stream destStream, int nByteCount)
        {
            byte[] data = { 0x1B, (byte)'h' };

            destStream.Write(data, 0, 2);
            destStream.WriteByte((byte)nByteCount);
            destStream.WriteByte((byte)(nByteCount >> 8));
        }

        /// <summary>
        /// Same layout as ESC h. The caller writes the graphics bytes that this count announces
        /// right after it.
        /// </summary>
        public static void SendEscG67(System.IO.Stream destStream, Int16 nByteCount)
        {
            byte[] data = { 0x1B, (byte)'g' };

            destStream.Write(data, 0, 2);
            destStream.WriteByte((byte)nByteCount);
            destStream.WriteByte((byte)(nByteCount >> 8));
        }

        public static void SendEscEsc(System.IO.Stream destStream)
        {
            byte[] data = { 0x1B, 0x1B, 0x00 };

            destStream.Write(data, 0, 3);
        }

        /// <summary>
        /// Writes ESC R, then ESC F with a flag byte, then the panel color in four bytes. The flags
        /// are 0x01 for overprint, 0x02 when nPromptType is 1, and 0x04 for print in order sent;
        /// overprint plus in-order gives 0x05.
        /// </summary>
        public static void SendRibbonColorChange(System.IO.Stream destStream, bool bOverPrint,
            int nPromptType, bool bPrintInOrderSent, int nPanelColor)
        {
            byte[] data = { 0x1B, (byte)'R' };
            byte[] data2 = { 0x1B,(byte)'F', 0x00 };

            data2[2] = 0x00;

            if (bOverPrint)
            {
                data2[2] |= 0x01;
            }
            if (nPromptType == 1)
            {
                data2[2] |= 0x02;
            }
            if (bPrintInOrderSent)
            {
                data2[2] |= 0x04;
            }
            destStream.Write(data, 0, 2);
            destStream.Write(data2, 0, 3);

            // The color bytes are written as bits 16–23, 8–15 and 0–7, then 24–31. Example:
            // 0xFF112233 is sent as 0x11, 0x22, 0x33, 0xFF.
            destStream.WriteByte((byte)(nPanelColor >> 16));
            destStream.WriteByte((byte)(nPanelColor >> 8));
            destStream.WriteByte((byte)(nPanelColor));
            destStream.WriteByte((byte)(nPanelColor >> 24));
        }

        public static void SendEscQC(System.IO.Stream destStream)
        {
            byte[] data = { 0x1B, (byte)'Q', (byte)'C' };

            destStream.Write(data, 0, 3);
        }

        public static void SendEscQL(System.IO.Stream destStream)
        {

            byte[] data = { 0x1B, (byte)'Q', (byte)'L' };
            destStream.Write(data, 0, 3);
        }

        public static void SendEscQF(System.IO.Stream destStream)
        {
            byte[] data = { 0x1B, (byte)'Q', (byte)'F' };
            destStream.Write(data, 0, 3);
        }

        /// <summary>
        /// Writes the X and then the Y coordinate, each as two little-endian bytes, so values
        /// outside 16 bits lose their high bits.
        /// </summary>
        public static void SendEscQN(System.IO.Stream destStream, System.Drawing.Point point)
        {
            byte[] data = { 0x1B, (byte)'Q', (byte)'N' };

            destStream.Write(data, 0, 3);

            destStream.WriteByte((byte)point.X);
            destStream.WriteByte((byte)(point.X >> 8));
            destStream.WriteByte((byte)point.Y);
            destStream.WriteByte((byte)(point.Y >> 8));
        }

        public static void SendEscQK(System.IO.Stream destStream, System.Drawing.Point point)
        {
            byte[] data = { 0x1B, (byte)'Q', (byte)'K' };

            destStream.Write(data, 0, 3);

            destStream.WriteByte((byte)point.X);
            destStream.WriteByte((byte)(point.X >> 8));
            destStream.WriteByte((byte)point.Y);
            destStream.WriteByte((byte)(point.Y >> 8));
        }

        /// <summary>
        /// Only the low byte of sideToPrint is sent.
        /// </summary>
        public static void SendEscP(System.IO.Stream destStream, int sideToPrint)
        {
            byte[] data = { 0x1B, 0x50 };

            destStream.Write(data, 0, 2);

            destStream.WriteByte((byte)sideToPrint);
        }
    }
}
