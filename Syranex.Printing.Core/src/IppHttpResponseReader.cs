using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Syranex.Printing.Core;

/// <summary>
/// The printer's answer to an IPP request.
/// </summary>
public class IppResponse
{
    public IppResponseStatus Status { get; set; }
    /// <summary>First line of the HTTP response, e.g. "HTTP/1.1 200 OK".</summary>
    public string HttpStatusLine { get; set; } = "";
    public int IppStatusCode { get; set; }
    /// <summary>IPP keyword of <see cref="IppStatusCode"/>, e.g. "successful-ok".</summary>
    public string IppStatusDescription { get; set; } = "";
}

/// <summary>
/// Reads an HTTP response carrying an IPP message (Content-Length or chunked body) and decodes the
/// IPP status code that follows the version bytes.
/// </summary>
public static class IppHttpResponseReader
{
    /// <summary>
    /// Codes missing from this table still get a class name from Describe.
    /// </summary>
    private static readonly Dictionary<int, string> StatusNames = new()
    {
        [0x0000] = "successful-ok",
        [0x0001] = "successful-ok-ignored-or-substituted-attributes",
        [0x0002] = "successful-ok-conflicting-attributes",
        [0x0400] = "client-error-bad-request",
        [0x0401] = "client-error-forbidden",
        [0x0406] = "client-error-not-found",
        [0x040A] = "client-error-document-format-not-supported",
        [0x040B] = "client-error-attributes-or-values-not-supported",
        [0x0500] = "server-error-internal-error",
        [0x0501] = "server-error-operation-not-supported",
        [0x0503] = "server-error-version-not-supported",
        [0x0505] = "server-error-temporary-error",
        [0x0507] = "server-error-busy",
    };

    /// <summary>
    /// Status is NoResponse when the stream ends before any line, and ParseError for any malformed
    /// or truncated part. It is Success once an 8-byte IPP header is decoded, whatever the HTTP
    /// status code says. Cancellation throws OperationCanceledException.
    /// </summary>
    public static async Task<IppResponse> ReadAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        var reader = new ByteReader(stream, cancellationToken);
        var response = new IppResponse();

        var statusLine = await reader.ReadLineAsync().ConfigureAwait(false);
        if (statusLine == null)
        {
            response.Status = IppResponseStatus.NoResponse;
            return response;
        }
        response.HttpStatusLine = statusLine;
        // Set before parsing so that every early return below reports ParseError.
        response.Status = IppResponseStatus.ParseError;
        if (!statusLine.StartsWith("HTTP/", StringComparison.Ordinal)) return response;

        int contentLength = -1;
        bool chunked = false;
        string? line;
        // A blank line ends the headers. Null, at the end of the stream, also stops the loop and
        // is checked just after it.
        while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync().ConfigureAwait(false)))
        {
            int colon = line!.IndexOf(':');
            // Lines without a colon, or with one in the first position, are skipped.
            if (colon <= 0) continue;
            var name = line.Substring(0, colon).Trim();
            var value = line.Substring(colon + 1).Trim();
            // A failed parse leaves contentLength at 0, so the body is empty and the result is
            // ParseError. If the header repeats, the last one wins.
            if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out contentLength);
            else if (name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                chunked = value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        if (line == null) return response;

        byte[]? body;
        if (chunked)
        {
            var ms = new MemoryStream();
            while (true)
            {
                var sizeLine = await reader.ReadLineAsync().ConfigureAwait(false);
                if (sizeLine == null) return response;
                // Chunk extensions after ';' are dropped, and the size is hex: "1a;x=y" gives 26
                // bytes.
                var sizeText = sizeLine.Split(';')[0].Trim();
                if (!int.TryParse(sizeText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int size)) return response;
                // A zero-size chunk ends the body; trailer lines after it are not read.
                if (size == 0) break;
                var chunk = await reader.ReadBytesAsync(size).ConfigureAwait(false);
                if (chunk == null) return response;
                ms.Write(chunk, 0, chunk.Length);
                // Consumes the CRLF after each chunk's data.
                await reader.ReadLineAsync().ConfigureAwait(false);
            }
            body = ms.ToArray();
        }
        else if (contentLength >= 0)
        {
            // Null when the stream ends before contentLength bytes arrive.
            body = await reader.ReadBytesAsync(contentLength).ConfigureAwait(false);
        }
        else
        {
            // Only the IPP header is needed: version (2), status (2), request id (4).
            body = await reader.ReadBytesAsync(8).ConfigureAwait(false);
        }

        // Fewer than 8 bytes cannot hold version, status and request id.
        if (body == null || body.Length < 8) return response;

        // Big-endian: bytes 04 06 give 0x0406, "client-error-not-found".
        response.IppStatusCode = (body[2] << 8) | body[3];
        response.IppStatusDescription = Describe(response.IppStatusCode);
        response.Status = IppResponseStatus.Success;
        return response;
    }

    /// <summary>
    /// Unlisted codes fall back to their class: 0x0003 gives "successful", 0x04FF "client-error",
    /// and 0x0100 to 0x03FF "unknown".
    /// </summary>
    private static string Describe(int code)
    {
        if (StatusNames.TryGetValue(code, out var name)) return name;
        if (code < 0x0100) return "successful";
        if (code >= 0x0400 && code < 0x0500) return "client-error";
        if (code >= 0x0500 && code < 0x0600) return "server-error";
        return "unknown";
    }

    /// <summary>
    /// Reads lines and byte blocks from the stream through a small buffer. Each read waits for the
    /// cancellation token too, because network streams ignore it once a read has started.
    /// </summary>
    private sealed class ByteReader
    {
        private readonly Stream _stream;
        private readonly CancellationToken _token;
        /// <summary>
        /// Bytes read past a line stay here for the next ReadLineAsync or ReadBytesAsync.
        /// </summary>
        private readonly byte[] _buffer = new byte[4096];
        private int _pos;
        private int _len;

        public ByteReader(Stream stream, CancellationToken token)
        {
            _stream = stream;
            _token = token;
        }

        private async Task<bool> FillAsync()
        {
            // On cancellation the pending read is left running and its bytes never reach the
            // buffer.
            var read = _stream.ReadAsync(_buffer, 0, _buffer.Length, _token);
            var cancelled = Task.Delay(Timeout.Infinite, _token);
            if (await Task.WhenAny(read, cancelled).ConfigureAwait(false) == cancelled)
                throw new OperationCanceledException(_token);
            _len = await read.ConfigureAwait(false);
            _pos = 0;
            // A read of 0 bytes means the stream has ended.
            return _len > 0;
        }

        /// <summary>A line without its CR LF, or null at the end of the stream.</summary>
        public async Task<string?> ReadLineAsync()
        {
            var sb = new StringBuilder();
            while (true)
            {
                if (_pos >= _len && !await FillAsync().ConfigureAwait(false))
                    return sb.Length > 0 ? sb.ToString() : null;
                // Each byte becomes one char, so header bytes above 0x7F are not decoded as UTF-8.
                char c = (char)_buffer[_pos++];
                // A bare LF also ends a line; trailing CRs are removed.
                if (c == '\n') return sb.ToString().TrimEnd('\r');
                sb.Append(c);
            }
        }

        /// <summary>Exactly count bytes, or null when the stream ends first.</summary>
        public async Task<byte[]?> ReadBytesAsync(int count)
        {
            // A count of 0 returns an empty array without reading.
            var result = new byte[count];
            int done = 0;
            while (done < count)
            {
                if (_pos >= _len && !await FillAsync().ConfigureAwait(false))
                    return null;
                int n = Math.Min(count - done, _len - _pos);
                Buffer.BlockCopy(_buffer, _pos, result, done, n);
                _pos += n;
                done += n;
            }
            return result;
        }
    }
}
