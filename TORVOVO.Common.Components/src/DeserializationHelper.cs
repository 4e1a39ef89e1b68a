using System.IO;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    public static class DeserializationHelper
    {
        /// <summary>
        /// Markers are compared exactly, with ordinal, case-sensitive matching.
        /// </summary>
        private const string MARKER_STRING_V2 = "brcudf2bin";
        private const string MARKER_STRING_V1 = "brcudfbin";

        /// <summary>
        /// Returns true if the given stream is a Version 1 UDF file.
        /// </summary>
        public static bool IsUdfVersion1File(Stream serializationStream)
        {
            long originalPosition = serializationStream.Position;
            // The marker is read from the start of the stream. The caller's position is restored
            // afterwards, so these checks can run before deserialization without disturbing the
            // stream.
            if (serializationStream.Position > 0)
            {
                serializationStream.Seek(0, SeekOrigin.Begin);
            }
            // BinaryReader.ReadString expects a length-prefixed string. The reader is not
            // disposed, which keeps the underlying stream open.
            string marker = new BinaryReader(serializationStream).ReadString();
            serializationStream.Seek(originalPosition, SeekOrigin.Begin);

            return string.CompareOrdinal(marker, MARKER_STRING_V1) == 0;
        }

        /// <summary>
        /// Returns true if the given stream is a Version 2 UDF file.
        /// </summary>
        public static bool IsUdfVersion2File(Stream serializationStream)
        {
            long originalPosition = serializationStream.Position;
            if (serializationStream.Position > 0)
            {
                serializationStream.Seek(0, SeekOrigin.Begin);
            }
            string marker = new BinaryReader(serializationStream).ReadString();
            serializationStream.Seek(originalPosition, SeekOrigin.Begin);

            return string.CompareOrdinal(marker, MARKER_STRING_V2) == 0;
        }

        /// <summary>
        /// Creates one of the deserializers based on the marker that was read from the stream.
        /// </summary>
        public static IUdfSerializer CreateSerializer(Stream serializationStream)
        {
            if (IsUdfVersion2File(serializationStream))
            {
                // Only a positive version 2 match selects the current serializer. Any other stream
                // falls through to the version 1 serializer.
                return new UdfSerializer();
            }

            // NOTE: The stream might have been a Version1 stream. In this scenario we create V1 serializer.
            return new PrintEngine.UDF.Version1.UdfSerializer();
        }
    }
}
