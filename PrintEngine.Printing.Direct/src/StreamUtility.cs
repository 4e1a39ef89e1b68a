/*
 * Writes strings and integers to a stream byte by byte in little-endian order, and reads a block
 * from a given position; the positioned helpers put the stream back where it was.
 */
using System.IO;

namespace PrintEngine.Printing.Direct
{
    internal static class StreamUtility
    {
        /// <summary>
        /// Each character becomes one byte; Convert.ToByte throws OverflowException for any
        /// character above 255.
        /// </summary>
        internal static void WriteString(Stream destStream, string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                byte curByte = System.Convert.ToByte(str[i]);
                destStream.WriteByte(curByte);
            }
        }

        internal static void WriteShort(Stream destStream, short val)
        {
            byte curByte = (byte)val;
            destStream.WriteByte(curByte);

            curByte = (byte)(val >> 8);
            curByte &= 0xff;
            destStream.WriteByte(curByte);
        }

        /// <summary>
        /// Only the low four bytes are written, so values beyond the 32-bit range lose their high
        /// part.
        /// </summary>
        internal static void WriteLong(Stream destStream, long val)
        {
            byte curByte = (byte)val;
            destStream.WriteByte(curByte);

            curByte = (byte)(val >> 8);
            curByte &= 0xff;
            destStream.WriteByte(curByte);

            curByte = (byte)(val >> 16);
            curByte &= 0xff;
            destStream.WriteByte(curByte);

            curByte = (byte)(val >> 24);
            curByte &= 0xff;
            destStream.WriteByte(curByte);
        }

        /// <summary>
        /// Used to patch a value into earlier output; the stream must be seekable, and writing
        /// continues from the saved position.
        /// </summary>
        internal static void WriteLongAtPos(Stream destStream, long val, long pos)
        {
            long saveSeekPos = destStream.Position;

            destStream.Seek(pos, SeekOrigin.Begin);
            WriteLong(destStream, val);

            destStream.Seek(saveSeekPos, SeekOrigin.Begin);
        }

        /// <summary>
        /// Performs one Stream.Read call into destBuffer at offset, then restores the previous
        /// position.
        /// </summary>
        internal static void Read(Stream srcStream, long srcStreamPos, byte[] destBuffer, int offset, int bytesToRead)
        {
            var saveSeekPos = srcStream.Position;
            srcStream.Position = srcStreamPos;
            srcStream.Read(destBuffer, offset, bytesToRead);
            srcStream.Position = saveSeekPos;
        }
    }
}
