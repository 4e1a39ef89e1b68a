/*
 * Base for the blocks of a file: each store keeps its bytes in StoreStream, and WriteToStream
 * fills it from a Design. ReadFromStream copies one length-prefixed block from the file into
 * memory, and BuildFromStore turns it into a Design.
 */
using System.IO;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Base class, which provides a mechanism to save/restore the design structure
    /// </summary>
    public abstract class StoreBase
    {
        protected internal Stream StoreStream { get; set; }

        public abstract void BuildFromStore(UdfSerializationContext fileContext, Design design);

        public abstract void WriteToStream(Design design, UdfSerializationContext fileContext);

        /// <summary>
        /// Saves the data to the internal memory stream
        /// </summary>
        internal void ReadFromStream(Stream s)
        {
            var reader = new UdfBinaryReader(s);
            // Peeks at the length and rewinds, so the copied buffer keeps its own prefix;
            // subclasses seek past those 4 bytes.
            var pos = reader.BaseStream.Position;
            var length = reader.ReadUInt32();
            reader.BaseStream.Seek(pos, SeekOrigin.Begin);

            // A length of 4 or less copies only the prefix; a stored 0 still reads 4 bytes.
            if (length <= 4)
            {
                length = 4;
            }

            // Seekable streams are checked before allocating; others rely on the byte count
            // returned by Read.
            if (s.CanSeek && length > s.Length - pos)
                throw new EndOfStreamException("Unable to read the requested buffer from the stream");

            var b = new byte[length];

            var readBytes = reader.BaseStream.Read(b, 0, b.Length);

            if (readBytes < length)
                throw new EndOfStreamException("Unable to read the requested buffer from the stream");

            // The buffer is writable and publicly visible.
            StoreStream = new MemoryStream(b, 0, b.Length, true, true);
        }
    }
}
