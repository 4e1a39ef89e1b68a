/*
 * Wraps the base STX job in binary length fields by overriding the hooks that
 * VglRlePrintDataGenerator5 calls at job start, job-name time and job end. Job start writes a
 * 4-byte page count, once per instance, then an 8-byte header made of two zero Int32 slots, and
 * saves the header's position. The job-name hook fills the second slot, and the end hook fills the
 * first with the size of everything after the header. The output stream must be seekable, because
 * both fills jump back and then return to the end.
 */
using PrintEngine.PrinterServices;
using System;
using System.IO;

namespace PrintEngine.Printing.Direct
{
    /// <summary>
    /// Apollo Specific VGL V5 Print Data Generator.
    /// </summary>
    public class VglRlePrintDataGenerator6 : VglRlePrintDataGenerator5
    {
        /// <summary>
        /// Stream position where the 8-byte header starts; both slots are patched relative to it.
        /// </summary>
        long _printJobStreamOffset;
        const long _headerSize = 8;
        /// <summary>
        /// Set once the page count is written, so a later job on this instance, or on a
        /// MemberwiseClone of it, gets no second count.
        /// </summary>
        bool _wroteNumberOfLabels;
        Stream _printJobBinaryStream;

        protected override VglVariant VglVariantFlag { get { return VglVariant.Apollo; } }

        byte[] _int32bytes = new byte[4];//msg starting offset header is 4 bytes long header

        protected override void OnPrintJobStart(DirectRenderData renderData)
        {
            _printJobBinaryStream = renderData.PrintJobOutputStream;

            if (!_wroteNumberOfLabels)
            {
                // BitConverter writes in the machine's byte order, which is little-endian on
                // common platforms.
                _int32bytes = BitConverter.GetBytes(renderData.printJobPageCount);
                _printJobBinaryStream.Write(_int32bytes, 0, _int32bytes.Length);
                _wroteNumberOfLabels = true;
            }
            // The two zero Int32 values written next are placeholders, overwritten later through
            // this saved offset.
            _printJobStreamOffset = _printJobBinaryStream.Position;
            _int32bytes = BitConverter.GetBytes(0);
            _printJobBinaryStream.Write(_int32bytes, 0, _int32bytes.Length);
            _printJobBinaryStream.Write(_int32bytes, 0, _int32bytes.Length);
        }

        protected override void OnWritePrintJobName(DirectRenderData renderData)
        {
            // Bytes written between the header and this point. With the base class order nothing
            // is written here, so nSize is 0 and the slot receives 4.
            long nSize = _printJobBinaryStream.Position - _printJobStreamOffset - _headerSize;
            // The Apollo job name is the client id with ":VELMENIX" appended, not the document name.
            string jobName = renderData.Options.ClientId.ToString() + ":VELMENIX";
            VglStxCommands.SendPrintJobName(_printJobBinaryStream, jobName);

            long position = _printJobBinaryStream.Position;
            // The second header slot, 4 bytes past the header start, gets nSize + 4; the position
            // is then restored so writing continues at the end.
            _printJobBinaryStream.Position = _printJobStreamOffset + 4;
            _int32bytes = BitConverter.GetBytes((int)(nSize + 4));
            _printJobBinaryStream.Write(_int32bytes, 0, _int32bytes.Length);
            _printJobBinaryStream.Position = position;
        }

        protected override void OnPrintJobEnd(DirectRenderData renderData)
        {
            // The first slot holds every byte written after the 8-byte header: with the header at
            // offset 4 and the stream ending at 1004, it holds 992.
            long nSize = _printJobBinaryStream.Position - _printJobStreamOffset - _headerSize;
            long returnPosition = _printJobBinaryStream.Position;
            _printJobBinaryStream.Position = _printJobStreamOffset;
            _int32bytes = BitConverter.GetBytes((int)nSize);
            _printJobBinaryStream.Write(_int32bytes, 0, _int32bytes.Length);
            _printJobBinaryStream.Position = returnPosition;                       
        }
    }
}
