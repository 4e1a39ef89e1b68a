using System.Collections.Generic;
using System.IO;
using PrintEngine.UDF;
using Xunit;

namespace UDF.Tests
{
    public class HeaderTests
    {
        private static MemoryStream WriteHeader(string marker, params string[] keyValues)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // BinaryWriter writes strings length-prefixed, the format the header reader takes.
            writer.Write(marker);
            // The header stores the count of pairs, not of strings.
            writer.Write(keyValues.Length / 2);
            foreach (var item in keyValues)
                writer.Write(item);
            // Body bytes after the header, checked after an update.
            writer.Write(new byte[] { 1, 2, 3 });
            writer.Flush();
            return stream;
        }

        [Fact]
        public void GetHeaderData_ReadsKeyValuePairs_AndUpdateHeaderData_KeepsBody()
        {
            var serializer = new UdfSerializer();
            var source = WriteHeader("brcudf2bin", "key", "value");

            var header = serializer.GetHeaderData(source);
            Assert.Equal(new Dictionary<string, string> { { "key", "value" } }, header);

            // Existing keys are replaced and new ones added.
            var updated = serializer.UpdateHeaderData(source, new Dictionary<string, string> { { "key", "new" }, { "other", "x" } });
            updated.Seek(0, SeekOrigin.Begin);
            // After the header is read the stream sits at the body, so the next read gets those
            // three bytes.
            var reread = serializer.GetHeaderData(updated);
            Assert.Equal("new", reread["key"]);
            Assert.Equal("x", reread["other"]);

            // The body after the header is copied unchanged.
            var rest = new byte[3];
            Assert.Equal(3, updated.Read(rest, 0, 3));
            Assert.Equal(new byte[] { 1, 2, 3 }, rest);
        }

        [Fact]
        public void GetHeaderData_WithoutMarker_Throws()
        {
            var serializer = new UdfSerializer();
            // Any other leading marker is rejected.
            Assert.Throws<InvalidFileFormatException>(() => serializer.GetHeaderData(WriteHeader("notudf")));
        }
    }
}
