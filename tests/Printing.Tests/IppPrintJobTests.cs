using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Syranex.Printing.Core;
using Xunit;

namespace Printing.Tests
{
    /// <summary>
    /// Runs a job over TCP against an IppPrinter built from settings, and decodes replies assembled
    /// by hand.
    /// </summary>
    public class IppPrintJobTests
    {
        [Fact]
        public async Task PrintJobIsAcceptedAndTheStatusIsRead()
        {
            using (var printer = IppPrinter.IppPrinter.FromSettings())
            {
                printer.Start();
                // Connects to the host and port the printer reports once started.
                using (var tcp = new TcpClient(printer.Host, printer.Port))
                {
                    var stream = tcp.GetStream();
                    var client = new IppHttpClient(stream, printer.Host, printer.Port);
                    await client.WriteChunkedHttpRequestHeaderAsync();
                    await client.WriteJobHeaderChunkAsync(new IppJobConfig
                    {
                        PrinterUri = "ipp://" + printer.Host + ":" + printer.Port + "/ipp/print",
                        JobName = "Label1", SyranexJobId = "abc", Impressions = 1,
                        MediaCatalogNumber = "M4C-500", MediaWidthIn = 2, MediaHeightIn = 1.5,
                        Finishings = Finishings.Cut
                    });
                    await client.WritePageHeaderChunkAsync(new PwgPageConfig { Width = 2, Height = 1 });
                    await client.WritePageBandChunkAsync(new byte[] { 1, 2, 3, 1, 2, 3 }, 2);
                    await client.WriteChunkedHttpRequestFooterAsync();

                    // The reply is read from the same stream the request went out on.
                    var response = await IppHttpResponseReader.ReadAsync(stream);

                    Assert.Equal(IppResponseStatus.Success, response.Status);
                    Assert.Equal("HTTP/1.1 200 OK", response.HttpStatusLine);
                    Assert.Equal(0, response.IppStatusCode);
                    Assert.Equal("successful-ok", response.IppStatusDescription);
                }

                // This is read after the connection has closed. Single fails unless exactly one
                // job was recorded.
                var job = printer.Jobs.Single();
                // The media name joins the catalog number and the size in inches: 2 by 1.5 gives
                // 2x1.5in.
                Assert.Equal("custom_M4C-500_2x1.5in", job.Attributes["media"]);
                Assert.Equal("63", job.Attributes["finishings"]);
                // Sync word, one 1796-byte page header, then the band: one row, a run of two pixels.
                Assert.Equal("RaS2", Encoding.ASCII.GetString(job.Document, 0, 4));
                // Both counts are stored as the count minus one.
                Assert.Equal(new byte[] { 0, 1, 1, 2, 3 }, job.Document.Skip(4 + 1796).ToArray());
            }
        }

        [Fact]
        public async Task ErrorStatusInAChunkedReplyIsDecoded()
        {
            var reply = "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n8\r\n";
            // An eight-byte chunk holding IPP version 2.0, status 0x0507 and request id 1, with
            // nothing after them.
            var bytes = Encoding.ASCII.GetBytes(reply).Concat(new byte[] { 2, 0, 0x05, 0x07, 0, 0, 0, 1 })
                .Concat(Encoding.ASCII.GetBytes("\r\n0\r\n\r\n")).ToArray();

            var response = await IppHttpResponseReader.ReadAsync(new MemoryStream(bytes));

            // Status tells whether a reply was read and parsed. The IPP error shows only in the
            // code and description.
            Assert.Equal(IppResponseStatus.Success, response.Status);
            Assert.Equal(0x0507, response.IppStatusCode);
            Assert.Equal("server-error-busy", response.IppStatusDescription);
        }

        [Fact]
        public async Task ClosedOrGarbledRepliesAreReportedAsSuch()
        {
            // An empty stream gives NoResponse. A body that is not an IPP message gives ParseError
            // despite the 200 status line.
            Assert.Equal(IppResponseStatus.NoResponse, (await IppHttpResponseReader.ReadAsync(new MemoryStream())).Status);
            Assert.Equal(IppResponseStatus.ParseError,
                (await IppHttpResponseReader.ReadAsync(new MemoryStream(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 3\r\n\r\nabc")))).Status);
        }
    }
}
