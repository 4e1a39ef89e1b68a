using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Syranex.Printing.Core;
using Xunit;

namespace Printing.Tests
{
    /// <summary>
    /// The raster header and band compression of Syranex.Printing.Core as the full-colour generator
    /// writes them when printing to a file: one chunked IPP request in the file.
    /// </summary>
    public class RasterToFileTests
    {
        [Fact]
        public async Task PageHeaderAndCompressedBandAreChunksOfTheRequest()
        {
            var path = Path.GetTempFileName();
            try
            {
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Without a host and port, the client writes to any stream, here a file.
                    var client = new IppHttpClient(stream);
                    await client.WriteChunkedHttpRequestHeaderAsync();
                    await client.WriteJobHeaderChunkAsync(new IppJobConfig { PrinterUri = "ipp://Printer1/ipp/print", Impressions = 1, Finishings = Finishings.MinorLabelSeparation });
                    await client.WritePageHeaderChunkAsync(new PwgPageConfig { Width = 3, Height = 2, DpiX = 300, DpiY = 300, CutMode = CutMode.AfterPage });
                    // Two identical rows: a literal pair, then a single pixel.
                    byte[] row = { 1, 1, 1, 2, 2, 2, 3, 3, 3 };
                    await client.WritePageBandChunkAsync(row.Concat(row).ToArray(), 3);
                    await client.WriteChunkedHttpRequestFooterAsync();
                }

                byte[] file = File.ReadAllBytes(path);
                string text = Encoding.ASCII.GetString(file);
                // The request path comes from the printer URI.
                Assert.StartsWith("POST /ipp/print HTTP/1.1\r\n", text);
                Assert.EndsWith("\r\n0\r\n\r\n", text);

                // The chunk size is hex, and 0x704 is 1796, the page header. Adding 7 skips the
                // CRLF ending the previous chunk, the size and its CRLF.
                int header = text.IndexOf("\r\n704\r\n", System.StringComparison.Ordinal) + 7; // 1796 bytes
                Assert.Equal("PwgRaster", Encoding.ASCII.GetString(file, header, 9));
                Assert.Equal(new byte[] { 0, 0, 0, 4 }, file.Skip(header + 268).Take(4).ToArray());

                // The band chunk follows the header and its closing CRLF. B is 11 bytes.
                int band = header + 1796 + 2;
                Assert.Equal("B\r\n", Encoding.ASCII.GetString(file, band, 3));
                // The first byte, 1, stores the two identical rows once, as the repeat count minus
                // one.
                Assert.Equal(new byte[] { 1, 254, 1, 1, 1, 2, 2, 2, 3, 3, 3 }, file.Skip(band + 3).Take(11).ToArray());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
