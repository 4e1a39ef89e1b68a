using System.Collections.Generic;
using System.IO;
using LabelPreview;
using PrintEngine.UDF;
using Xunit;

namespace Preview.Tests
{
    public class DeserializationHelperTests
    {
        /// <summary>
        /// Layout: the marker as a length-prefixed string, an Int32 pair count, the key and value
        /// strings in turn, then three body bytes.
        /// </summary>
        private static MemoryStream LabelStream(string marker, params string[] keyValues)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(marker);
            // The count is of pairs, so four strings give 2; the strings must come in key, value
            // order.
            writer.Write(keyValues.Length / 2);
            foreach (var item in keyValues)
                writer.Write(item);
            writer.Write(new byte[] { 1, 2, 3 });
            writer.Flush();
            // Returned at its end, not rewound, so the checks below must find the marker wherever
            // the stream stands.
            return stream;
        }

        [Fact]
        public void MarkersAreToldApartAndThePositionIsKept()
        {
            var version1 = LabelStream("brcudfbin");
            var version2 = LabelStream("brcudf2bin");
            var neither = LabelStream("brcudf3bin");
            // An arbitrary mid-stream position; the check must put it back afterwards.
            version1.Position = 5;

            Assert.True(DeserializationHelper.IsUdfVersion1File(version1));
            Assert.False(DeserializationHelper.IsUdfVersion2File(version1));
            Assert.Equal(5, version1.Position);

            Assert.False(DeserializationHelper.IsUdfVersion1File(version2));
            Assert.True(DeserializationHelper.IsUdfVersion2File(version2));

            Assert.False(DeserializationHelper.IsUdfVersion1File(neither));
            Assert.False(DeserializationHelper.IsUdfVersion2File(neither));
        }

        [Fact]
        public void VersionOneStreamGetsTheVersionOneReader_WhichReadsItsHeaderOnly()
        {
            var serializer = DeserializationHelper.CreateSerializer(LabelStream("brcudfbin", "key", "value"));

            Assert.IsType<PrintEngine.UDF.Version1.UdfSerializer>(serializer);
            // GetHeaderData reads a new stream, not the one the serializer was created from.
            Assert.Equal(new Dictionary<string, string> { { "key", "value" } },
                serializer.GetHeaderData(LabelStream("brcudfbin", "key", "value")));
            // A stream with no version-1 marker is refused by that reader.
            Assert.Throws<InvalidFileFormatException>(() => serializer.GetHeaderData(LabelStream("brcudf3bin")));
        }
    }
}
