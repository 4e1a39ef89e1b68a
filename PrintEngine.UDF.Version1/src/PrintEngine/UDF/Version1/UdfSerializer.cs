using System.Collections.Generic;
using System.IO;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Reads a version-1 label file: the marker "brcudfbin", the header, then the file index and the stores.
    /// Their layout is the one the current reader (PrintEngine.UDF.UdfSerializer) reads with its legacy
    /// sections (group, wiremark, 110-block and data stores), so the stores are read through it.
    /// </summary>
    public class UdfSerializer : IUdfSerializer
    {
        /// <summary>
        /// Written first as a length-prefixed string; GetHeaderData rejects streams without it.
        /// </summary>
        private const string MARKER_STRING = "brcudfbin";

        public Design Deserialize(Stream serializationStream, out Dictionary<string, string> headerData)
        {
            headerData = GetHeaderData(serializationStream);

            return new PrintEngine.UDF.UdfSerializer().DeserializeStores(serializationStream);
        }

        public Dictionary<string, string> GetHeaderData(Stream serializationStream)
        {
            serializationStream.Seek(0, SeekOrigin.Begin);

            var reader = new BinaryReader(serializationStream);
            if (string.CompareOrdinal(reader.ReadString(), MARKER_STRING) != 0)
            {
                throw new InvalidFileFormatException();
            }

            var headerData = new Dictionary<string, string>();
            var count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var key = reader.ReadString();
                headerData.Add(key, reader.ReadString());
            }

            return headerData;
        }
    }
}
