using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Syranex.Printing.Core;

/// <summary>
/// Writes one IPP Print-Job request as a chunked HTTP POST on a stream (socket, USB or file): the
/// HTTP header, a chunk with the IPP operation and job attributes, then per page a chunk with the
/// PWG page header and chunks with the compressed raster bands, and finally the empty chunk.
/// The stream belongs to the caller.
/// </summary>
public class IppHttpClient
{
    private const string ResourcePath = "/ipp/print";

    private readonly Stream _stream;
    private readonly string _host;
    private readonly int _port;

    /// <summary>For streams without a network host (USB, file); the Host header says localhost.</summary>
    public IppHttpClient(Stream stream) : this(stream, "localhost", 631)
    {
    }

    public IppHttpClient(Stream stream, string host, int port)
    {
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        _host = host;
        _port = port;
    }

    public Task WriteChunkedHttpRequestHeaderAsync(CancellationToken cancellationToken = default)
    {
        var header = "POST " + ResourcePath + " HTTP/1.1\r\n" +
                     "Host: " + _host + ":" + _port.ToString(CultureInfo.InvariantCulture) + "\r\n" +
                     "Content-Type: application/ipp\r\n" +
                     "Transfer-Encoding: chunked\r\n" +
                     "\r\n";
        var bytes = Encoding.ASCII.GetBytes(header);
        return WriteAndFlushAsync(bytes, cancellationToken);
    }

    /// <summary>
    /// Writes the IPP request (version, Print-Job operation, request id, attribute groups) and the
    /// sync word that opens the raster document, as one chunk.
    /// </summary>
    public Task WriteJobHeaderChunkAsync(IppJobConfig config, CancellationToken cancellationToken = default)
    {
        if (config == null) throw new ArgumentNullException(nameof(config));

        using var ms = new MemoryStream();
        ms.WriteByte(IppConstants.VersionMajor);
        ms.WriteByte(IppConstants.VersionMinor);
        WriteInt16(ms, IppConstants.OperationPrintJob);
        WriteInt32(ms, IppConstants.DefaultRequestId);

        ms.WriteByte(IppConstants.Tags.OperationAttributes);
        WriteAttribute(ms, IppConstants.Tags.Charset, IppConstants.Attributes.Charset, IppConstants.Values.Utf8);
        WriteAttribute(ms, IppConstants.Tags.NaturalLanguage, IppConstants.Attributes.NaturalLanguage, IppConstants.Values.EnUs);
        WriteAttribute(ms, IppConstants.Tags.Uri, IppConstants.Attributes.PrinterUri, config.PrinterUri ?? "");
        WriteAttribute(ms, IppConstants.Tags.NameWithoutLanguage, IppConstants.Attributes.RequestingUserName, Environment.UserName);
        if (!string.IsNullOrEmpty(config.JobName))
            WriteAttribute(ms, IppConstants.Tags.NameWithoutLanguage, IppConstants.Attributes.JobName, config.JobName!);
        WriteAttribute(ms, IppConstants.Tags.MimeMediaType, IppConstants.Attributes.DocumentFormat, IppConstants.Values.PwgRasterMimeType);

        ms.WriteByte(IppConstants.Tags.JobAttributes);
        WriteAttribute(ms, IppConstants.Tags.Keyword, IppConstants.Attributes.Media, MediaName(config));
        if (!string.IsNullOrEmpty(config.SyranexJobId))
            WriteAttribute(ms, IppConstants.Tags.NameWithoutLanguage, IppConstants.Attributes.SyranexJobId, config.SyranexJobId!);
        WriteAttribute(ms, IppConstants.Tags.Integer, IppConstants.Attributes.JobImpressions, config.Impressions);
        WriteAttribute(ms, IppConstants.Tags.Integer, IppConstants.Attributes.Copies, config.Copies);
        WriteAttribute(ms, IppConstants.Tags.Enum, IppConstants.Attributes.Finishings, (int)config.Finishings);
        ms.WriteByte(IppConstants.Tags.EndOfAttributes);

        ms.Write(PwgConstants.SyncWordBytes, 0, PwgConstants.SyncWordBytes.Length);
        return WriteChunkAsync(ms.ToArray(), cancellationToken);
    }

    /// <summary>Writes the page header built from the page configuration as one chunk.</summary>
    public Task WritePageHeaderChunkAsync(PwgPageConfig page, CancellationToken cancellationToken = default)
    {
        return WriteChunkAsync(PwgHeaderBuilder.Build(page), cancellationToken);
    }

    /// <summary>
    /// Compresses all rows of a packed 24bpp RGB band and writes them as one chunk.
    /// </summary>
    /// <param name="stride">Bytes per row; 0 means <c>width * 3</c>.</param>
    public Task WritePageBandChunkAsync(byte[] rgbBand, int width, int stride = 0, CancellationToken cancellationToken = default)
    {
        return WriteChunkAsync(RlePackBits.CompressBand(rgbBand, width, stride), cancellationToken);
    }

    /// <summary>Ends the chunked body: the empty last chunk and the blank line after it.</summary>
    public Task WriteChunkedHttpRequestFooterAsync(CancellationToken cancellationToken = default)
    {
        return WriteAndFlushAsync(Encoding.ASCII.GetBytes("0\r\n\r\n"), cancellationToken);
    }

    /// <summary>
    /// Self-describing media name: custom_{catalog number}_{width}x{height}in.
    /// </summary>
    private static string MediaName(IppJobConfig config)
    {
        var name = string.IsNullOrEmpty(config.MediaCatalogNumber) ? "label" : config.MediaCatalogNumber!.Replace(' ', '-');
        return string.Format(CultureInfo.InvariantCulture, "custom_{0}_{1:0.####}x{2:0.####}in", name, config.MediaWidthIn, config.MediaHeightIn);
    }

    private async Task WriteChunkAsync(byte[] data, CancellationToken cancellationToken)
    {
        if (data.Length == 0) return; // an empty chunk would end the body
        var size = Encoding.ASCII.GetBytes(data.Length.ToString("X", CultureInfo.InvariantCulture) + "\r\n");
        await _stream.WriteAsync(size, 0, size.Length, cancellationToken).ConfigureAwait(false);
        await _stream.WriteAsync(data, 0, data.Length, cancellationToken).ConfigureAwait(false);
        await WriteAndFlushAsync(new byte[] { (byte)'\r', (byte)'\n' }, cancellationToken).ConfigureAwait(false);
    }

    private async Task WriteAndFlushAsync(byte[] data, CancellationToken cancellationToken)
    {
        await _stream.WriteAsync(data, 0, data.Length, cancellationToken).ConfigureAwait(false);
        await _stream.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    private static void WriteAttribute(Stream s, byte tag, string name, string value)
    {
        WriteAttributeBytes(s, tag, name, Encoding.UTF8.GetBytes(value));
    }

    private static void WriteAttribute(Stream s, byte tag, string name, int value)
    {
        var bytes = new byte[4];
        bytes[0] = (byte)(value >> 24);
        bytes[1] = (byte)(value >> 16);
        bytes[2] = (byte)(value >> 8);
        bytes[3] = (byte)value;
        WriteAttributeBytes(s, tag, name, bytes);
    }

    private static void WriteAttributeBytes(Stream s, byte tag, string name, byte[] value)
    {
        var nameBytes = Encoding.ASCII.GetBytes(name);
        s.WriteByte(tag);
        WriteInt16(s, (short)nameBytes.Length);
        s.Write(nameBytes, 0, nameBytes.Length);
        WriteInt16(s, (short)value.Length);
        s.Write(value, 0, value.Length);
    }

    private static void WriteInt16(Stream s, short value)
    {
        s.WriteByte((byte)(value >> 8));
        s.WriteByte((byte)value);
    }

    private static void WriteInt32(Stream s, int value)
    {
        s.WriteByte((byte)(value >> 24));
        s.WriteByte((byte)(value >> 16));
        s.WriteByte((byte)(value >> 8));
        s.WriteByte((byte)value);
    }
}
