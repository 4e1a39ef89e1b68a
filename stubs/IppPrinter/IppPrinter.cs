// Stand-in for a full-colour IPP label printer. Each connection carries one HTTP POST (chunked or
// with Content-Length) holding an IPP request; the printer parses the request and its attribute
// groups, checks the operation and document format, and answers HTTP 200 with an IPP status.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IppPrinter
{
    /// <summary>One request as the printer received it.</summary>
    public class IppJob
    {
        public string RequestLine { get; set; }
        public int Operation { get; set; }
        public int RequestId { get; set; }
        /// <summary>Attribute values by name; integers and enums as decimal text.</summary>
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
        public byte[] Document { get; set; }
        public int StatusCode { get; set; }
    }

    public class IppPrinter : IDisposable
    {
        public const int SuccessfulOk = 0x0000;
        public const int BadRequest = 0x0400;
        public const int DocumentFormatNotSupported = 0x040A;
        public const int OperationNotSupported = 0x0501;

        private const int PrintJob = 0x0002;
        private const string RasterFormat = "image/pwg-raster";

        private readonly List<IppJob> _jobs = new List<IppJob>();
        private TcpListener _listener;

        public IppPrinter(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        /// <summary>Told of each request answered.</summary>
        public Action<string> Log = delegate { };

        /// <summary>Requests answered so far.</summary>
        public IList<IppJob> Jobs
        {
            get { lock (_jobs) return _jobs.ToArray(); }
        }

        /// <summary>Reads Host and Port from this assembly's App.config.</summary>
        public static IppPrinter FromSettings()
        {
            var exePath = new Uri(typeof(IppPrinter).Assembly.CodeBase).LocalPath;
            var settings = ConfigurationManager.OpenExeConfiguration(exePath).AppSettings.Settings;
            return new IppPrinter(settings["Host"].Value, int.Parse(settings["Port"].Value, CultureInfo.InvariantCulture));
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Parse(Host), Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener?.Stop();
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var job = new IppJob();
                    byte[] body = ReadHttpRequest(stream, job);
                    job.StatusCode = Parse(body, job);
                    lock (_jobs) _jobs.Add(job);
                    Answer(stream, job);
                    string name;
                    job.Attributes.TryGetValue("job-name", out name);
                    Log(string.Format("IPP operation 0x{0:X4}, job \"{1}\", {2} document bytes: answered 0x{3:X4}", job.Operation, name, job.Document?.Length ?? 0, job.StatusCode));
                }
                catch (IOException) { }
            }
        }

        private static byte[] ReadHttpRequest(Stream stream, IppJob job)
        {
            job.RequestLine = ReadLine(stream);
            int contentLength = 0;
            bool chunked = false;
            string line;
            while ((line = ReadLine(stream)).Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) contentLength = int.Parse(value, CultureInfo.InvariantCulture);
                if (name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) chunked = value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            if (!chunked) return ReadExactly(stream, contentLength);

            var body = new MemoryStream();
            while (true)
            {
                int size = int.Parse(ReadLine(stream).Split(';')[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (size == 0)
                {
                    while (ReadLine(stream).Length > 0) { } // trailer lines up to the blank line
                    return body.ToArray();
                }
                var chunk = ReadExactly(stream, size);
                body.Write(chunk, 0, chunk.Length);
                ReadLine(stream);
            }
        }

        /// <summary>Decodes the IPP request and returns the status the printer answers.</summary>
        private static int Parse(byte[] body, IppJob job)
        {
            if (body.Length < 9) return BadRequest;
            job.Operation = body[2] << 8 | body[3];
            job.RequestId = body[4] << 24 | body[5] << 16 | body[6] << 8 | body[7];
            int pos = 8;
            while (true)
            {
                if (pos >= body.Length) return BadRequest;
                byte tag = body[pos++];
                if (tag == 0x03) break;
                if (tag < 0x10) continue; // the start of an attribute group
                if (pos + 2 > body.Length) return BadRequest;
                int nameLength = body[pos] << 8 | body[pos + 1];
                pos += 2;
                if (pos + nameLength + 2 > body.Length) return BadRequest;
                string name = Encoding.ASCII.GetString(body, pos, nameLength);
                pos += nameLength;
                int valueLength = body[pos] << 8 | body[pos + 1];
                pos += 2;
                if (pos + valueLength > body.Length) return BadRequest;
                string value = (tag == 0x21 || tag == 0x23) && valueLength == 4
                    ? (body[pos] << 24 | body[pos + 1] << 16 | body[pos + 2] << 8 | body[pos + 3]).ToString(CultureInfo.InvariantCulture)
                    : Encoding.UTF8.GetString(body, pos, valueLength);
                pos += valueLength;
                // IPP sends each further value of a multi-valued attribute under an empty name and
                // adds it to that attribute; here it lands under an empty-name key and overwrites
                // the value before it.
                job.Attributes[name] = value;
            }
            job.Document = new byte[body.Length - pos];
            Buffer.BlockCopy(body, pos, job.Document, 0, job.Document.Length);

            // Only Print-Job is accepted here; an IPP printer must also answer operations such as
            // Get-Printer-Attributes, Validate-Job and Cancel-Job, which this stub turns away with
            // operation-not-supported.
            if (job.Operation != PrintJob) return OperationNotSupported;
            if (!job.Attributes.ContainsKey("attributes-charset") || !job.Attributes.ContainsKey("printer-uri")) return BadRequest;
            string format;
            if (job.Attributes.TryGetValue("document-format", out format) && format != RasterFormat) return DocumentFormatNotSupported;
            return SuccessfulOk;
        }

        private static void Answer(Stream stream, IppJob job)
        {
            var ipp = new MemoryStream();
            ipp.WriteByte(2);
            ipp.WriteByte(0);
            ipp.WriteByte((byte)(job.StatusCode >> 8));
            ipp.WriteByte((byte)job.StatusCode);
            foreach (var shift in new[] { 24, 16, 8, 0 }) ipp.WriteByte((byte)(job.RequestId >> shift));
            ipp.WriteByte(0x01);
            WriteAttribute(ipp, 0x47, "attributes-charset", "utf-8");
            WriteAttribute(ipp, 0x48, "attributes-natural-language", "en-us");
            // This answer holds only the operation attributes; a Print-Job answer from an IPP
            // printer also carries job-id, job-uri and job-state in a job attributes group.
            ipp.WriteByte(0x03);

            var header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/ipp\r\nContent-Length: " +
                                                 ipp.Length.ToString(CultureInfo.InvariantCulture) + "\r\nConnection: close\r\n\r\n");
            stream.Write(header, 0, header.Length);
            ipp.WriteTo(stream);
            stream.Flush();
        }

        private static void WriteAttribute(Stream stream, byte tag, string name, string value)
        {
            var nameBytes = Encoding.ASCII.GetBytes(name);
            var valueBytes = Encoding.UTF8.GetBytes(value);
            stream.WriteByte(tag);
            stream.WriteByte((byte)(nameBytes.Length >> 8));
            stream.WriteByte((byte)nameBytes.Length);
            stream.Write(nameBytes, 0, nameBytes.Length);
            stream.WriteByte((byte)(valueBytes.Length >> 8));
            stream.WriteByte((byte)valueBytes.Length);
            stream.Write(valueBytes, 0, valueBytes.Length);
        }

        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                if (b == '\n') return sb.ToString().TrimEnd('\r');
                sb.Append((char)b);
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read == 0) throw new EndOfStreamException();
                done += read;
            }
            return buffer;
        }
    }
}
