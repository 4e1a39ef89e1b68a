using System.Collections.Generic;
using System.IO;
using PrintEngine.Serialization;
using Xunit;

namespace Renderers.Tests
{
    public class BinarySerializerTests
    {
        [Fact]
        public void RoundTripsDataAndMetadata()
        {
            using (var stream = new MemoryStream())
            {
                // The metadata is written with the data, and Deserialize returns it separately.
                BinarySerializer.Serialize(stream, new List<string> { "a", "b" }, new Dictionary<string, string> { { "Version", "2" } });
                // Rewound so Deserialize reads from the start.
                stream.Position = 0;

                Dictionary<string, string> metadata;
                var data = (List<string>)BinarySerializer.Deserialize(stream, out metadata);

                Assert.Equal(new[] { "a", "b" }, data);
                Assert.Equal("2", metadata["Version"]);
            }
        }
    }
}
