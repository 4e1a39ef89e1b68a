using System.IO;
using PrintEngine.UDF;
using PrintEngine.UDF.Version1;
namespace LabelPreview
{
    /// <summary>
    /// Class to allow restoring an EntityBase object from a byte stream.
    /// </summary>
    public static class DeserializationHelper
    {
        /// <summary>
        /// These marker strings are compared ordinally against the first length-prefixed string in
        /// the stream.
        /// </summary>
        private const string MARKER_STRING_V2 = "brcudf2bin";
        private const string MARKER_STRING_V1 = "brcudfbin";

        /// <summary>
        /// Return a boolean indicating whehter the serialization stream represents a version 1 UDF.
        /// </summary>
        /// <param name="serializationStream"></param>
        /// <returns></returns>
        public static bool IsUdfVersion1File(Stream serializationStream)
        {
            // The marker is always read from offset zero, and the caller's position is restored
            // afterwards. The stream must therefore be seekable.
            long oldPosition = serializationStream.Position;
            if (serializationStream.Position > 0)
            {
                serializationStream.Seek(0, SeekOrigin.Begin);
            }

            // The reader is not disposed, because disposing it would close the caller's stream.
            string markerString = new BinaryReader(serializationStream).ReadString();
            serializationStream.Seek(oldPosition, System.IO.SeekOrigin.Begin);

            return string.CompareOrdinal(markerString, MARKER_STRING_V1) == 0;
        }

        /// <summary>
        /// Return a boolean indicating whehter the serialization stream represents a version 2 UDF.
        /// </summary>
        /// <param name="serializationStream"></param>
        /// <returns></returns>
        public static bool IsUdfVersion2File(Stream serializationStream)
        {
            long oldPosition = serializationStream.Position;
            if (serializationStream.Position > 0)
            {
                serializationStream.Seek(0, SeekOrigin.Begin);
            }
            string markerString = new BinaryReader(serializationStream).ReadString();
            serializationStream.Seek(oldPosition, System.IO.SeekOrigin.Begin);

            return string.CompareOrdinal(markerString, MARKER_STRING_V2) == 0;
        }

        /// <summary>
        /// Create a serializer instance based on the byte stream version.
        /// </summary>
        /// <param name="serializationStream"></param>
        /// <returns></returns>
        public static IUdfSerializer CreateSerializer(Stream serializationStream)
        {
            // Any stream without the version 2 marker gets the version 1 reader, including one
            // with an unknown marker. A stream too short to hold a string throws during detection
            // instead.
            if (IsUdfVersion2File(serializationStream)) return new PrintEngine.UDF.UdfSerializer();

            return new PrintEngine.UDF.Version1.UdfSerializer();
        }
    }
}
