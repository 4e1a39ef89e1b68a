// Stand-in, written for the build: the reader of version-1 label files (PrintEngine.UDF.Version1.UdfSerializer)
// is not in this code base (012 holds the version-1 types but no reader). DeserializationHelper hands
// every stream without the version-2 marker to it; here such a file is refused with a clear error
// instead of being read.
using System;
using System.Collections.Generic;
using System.IO;

namespace PrintEngine.UDF.Version1
{
    public class UdfSerializer : global::PrintEngine.UDF.IUdfSerializer
    {
        private const string Message = "This label file is in the version-1 format, which this build cannot read.";

        public Dictionary<string, string> GetHeaderData(Stream serializationStream)
        {
            throw new NotSupportedException(Message);
        }

        public global::PrintEngine.UDF.Design Deserialize(Stream serializationStream, out Dictionary<string, string> headerData)
        {
            throw new NotSupportedException(Message);
        }
    }
}
