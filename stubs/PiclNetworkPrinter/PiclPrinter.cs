// Stand-in for a network PICL printer. Each request frame is a 16-byte GUID, an Int32 length and
// DataContract JSON (PICLSharp framing); property get requests are answered from the table, and
// GetAllProperties / SubscribeAllCurrentAndNewProperties get the whole table once. Property sets
// change the table (a subscribed client is sent the new values), and directory browse requests
// (file-transfer frames) list a folder under the files folder, printer paths mapped onto it.
// Where a data port and a lock port are set, it also takes print jobs as a raw-socket printer does:
// each connection's bytes to the data port are one job, kept as a file in the files folder; the lock
// port answers the lock command with the command and a status (0: granted, 1: busy taking a job).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PICLSharp;
using PICLSharp.PropertyStructs.Picl;

namespace PiclNetworkPrinter
{
    public class PiclPrinter : IDisposable
    {
        private readonly Dictionary<string, string> _properties;
        private readonly string _filesFolder;
        private static readonly byte[] LockCommand = { 0x1B, 0x42, 0x02, 0x00, 0x00, 0x00, 0x17, 0x10 };
        private readonly List<Socket> _clients = new List<Socket>();
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private int _jobsReceiving;
        private int _jobCount;

        public PiclPrinter(string host, int port, IEnumerable<KeyValuePair<string, string>> properties, string filesFolder = null, int dataPort = 0, int lockPort = 0)
        {
            Host = host;
            Port = port;
            _properties = properties.ToDictionary(p => p.Key, p => p.Value);
            _filesFolder = filesFolder;
            DataPort = dataPort;
            LockPort = lockPort;
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        /// <summary>Where print jobs are taken, and where the lock is asked for; 0: not listened on.</summary>
        public int DataPort { get; private set; }

        public int LockPort { get; private set; }

        /// <summary>Told of each lock answer and each job kept.</summary>
        public Action<string> Log = delegate { };

        /// <summary>
        /// Property table keyed by "component|guid".
        /// </summary>
        public IDictionary<string, string> Properties { get { return _properties; } }

        /// <summary>
        /// Reads Host, the ports, the property table file and the files folder from this assembly's App.config.
        /// </summary>
        public static PiclPrinter FromSettings()
        {
            var exePath = new Uri(typeof(PiclPrinter).Assembly.CodeBase).LocalPath;
            var settings = ConfigurationManager.OpenExeConfiguration(exePath).AppSettings.Settings;
            var folder = Path.GetDirectoryName(exePath);
            return new PiclPrinter(settings["Host"].Value, int.Parse(settings["Port"].Value), ReadTable(Path.Combine(folder, settings["PropertiesFile"].Value)),
                Path.Combine(folder, settings["FilesFolder"].Value), int.Parse(settings["DataPort"].Value), int.Parse(settings["LockPort"].Value));
        }

        public static IEnumerable<KeyValuePair<string, string>> ReadTable(string path)
        {
            foreach (var line in File.ReadAllLines(path))
            {
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var fields = line.Split('\t');
                yield return new KeyValuePair<string, string>(fields[0] + "|" + fields[1], fields[2]);
            }
        }

        public void Start()
        {
            Listen(Port, Serve);
            if (DataPort > 0) Listen(DataPort, TakeJob);
            if (LockPort > 0) Listen(LockPort, AnswerLock);
        }

        public void Dispose()
        {
            foreach (var listener in _listeners) listener.Stop();
            lock (_clients)
            {
                foreach (var client in _clients) client.Close();
                _clients.Clear();
            }
        }

        private void Listen(int port, Action<Socket> serve)
        {
            var listener = new TcpListener(IPAddress.Parse(Host), port);
            listener.Start();
            _listeners.Add(listener);
            new Thread(() => AcceptClients(listener, serve)) { IsBackground = true }.Start();
        }

        private void AcceptClients(TcpListener listener, Action<Socket> serve)
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptSocket();
                    lock (_clients) _clients.Add(client);
                    new Thread(() =>
                    {
                        try { serve(client); }
                        catch (SocketException) { }
                        catch (ObjectDisposedException) { }
                        catch (EndOfStreamException) { }
                        finally
                        {
                            lock (_clients) _clients.Remove(client);
                            client.Close();
                        }
                    }) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// The bytes of one connection, up to its close, are one job: kept as job-(time)-(n).prn in the files folder.
        /// </summary>
        private void TakeJob(Socket client)
        {
            var job = new MemoryStream();
            Interlocked.Increment(ref _jobsReceiving);
            try
            {
                var buffer = new byte[65536];
                int received;
                while ((received = client.Receive(buffer)) > 0) job.Write(buffer, 0, received);
            }
            finally
            {
                Interlocked.Decrement(ref _jobsReceiving);
            }
            if (job.Length == 0) return;
            Directory.CreateDirectory(_filesFolder);
            var path = Path.Combine(_filesFolder, string.Format("job-{0:yyyyMMdd-HHmmss}-{1}.prn", DateTime.Now, Interlocked.Increment(ref _jobCount)));
            File.WriteAllBytes(path, job.ToArray());
            Log(string.Format("Job of {0} bytes kept as {1}", job.Length, path));
        }

        /// <summary>
        /// Answers each lock command with the command and two status bytes: 0 grants the lock, 1 says that
        /// the printer is busy taking a job. Anything else ends the connection.
        /// </summary>
        private void AnswerLock(Socket client)
        {
            while (Receive(client, new byte[LockCommand.Length], 0, LockCommand.Length).SequenceEqual(LockCommand))
            {
                var answer = LockCommand.Concat(new byte[] { (byte)(_jobsReceiving > 0 ? 1 : 0), 0 }).ToArray();
                client.Send(answer);
                Log(string.Format("Lock {0} to {1}", answer[8] == 0 ? "granted" : "refused (busy)", client.RemoteEndPoint));
            }
        }

        private void Serve(Socket client)
        {
            var subscribed = false;
            try
            {
                while (true)
                {
                    var header = Receive(client, new byte[20], 0, 20);
                    var size = BitConverter.ToInt32(header, 16);
                    var frame = new byte[20 + size];
                    Buffer.BlockCopy(header, 0, frame, 0, 20);
                    Receive(client, frame, 20, size);
                    var fileTransfer = PiclObjectHelper.CompareByteArrays(frame, 0, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID);
                    if (!fileTransfer && !PiclObjectHelper.CompareByteArrays(frame, 0, PiclGuidIdentifier.JSON_Picl_GUID)) continue;

                    var request = PiclObjectHelper.ToPiclObject<PiclObject>(frame);
                    if (request.Disconnect) break;
                    subscribed |= request.SubscribeAllCurrentAndNewProperties;
                    if (fileTransfer && request.DirectoryBrowseRequest.Location != null)
                    {
                        client.Send(new PiclObject { DirectoryBrowseResponse = Browse(request.DirectoryBrowseRequest.Location) }.ToByteArray<PiclObject>(PiclGuidIdentifier.JSON_PiclFileTransfer_GUID));
                    }

                    var response = Answer(request, subscribed);
                    if (response.PropertyGetResponses.Count > 0)
                    {
                        client.Send(response.ToByteArray<PiclObject>(PiclGuidIdentifier.JSON_Picl_GUID));
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (EndOfStreamException) { }
        }

        private PiclObject Answer(PiclObject request, bool subscribed)
        {
            var responses = new List<PropertyGetResponse>();
            foreach (var set in request.PropertySetRequests ?? new List<PropertySetRequest>())
            {
                lock (_properties) _properties[set.Component + "|" + set.GUID] = set.Value;
                if (subscribed) responses.Add(Response(set.Component, set.GUID, set.Value, PropertyGetResponse.Successful));
            }
            if (request.GetAllProperties || request.SubscribeAllCurrentAndNewProperties)
            {
                lock (_properties)
                {
                    foreach (var property in _properties)
                    {
                        var key = property.Key.Split('|');
                        responses.Add(Response(key[0], key[1], property.Value, PropertyGetResponse.Successful));
                    }
                }
            }
            foreach (var get in request.PropertyGetRequests ?? new List<PropertyGetRequest>())
            {
                string value;
                bool found;
                lock (_properties) found = _properties.TryGetValue(get.Component + "|" + get.GUID, out value);
                responses.Add(found
                    ? Response(get.Component, get.GUID, value, PropertyGetResponse.Successful)
                    : Response(get.Component, get.GUID, null, PropertyGetResponse.PropertyNotFound));
            }
            return new PiclObject { PropertyGetResponses = responses };
        }

        /// <summary>
        /// The files and folders right inside the printer directory, as printer paths ("/Store/Logs" lists
        /// "/Store/Logs/a.txt" from files folder\Store\Logs).
        /// </summary>
        private DirectoryBrowseResponseStructure Browse(string location)
        {
            var folder = _filesFolder == null ? null : Path.Combine(_filesFolder, location.Trim('/', '\\').Replace('/', Path.DirectorySeparatorChar));
            if (folder == null || !Directory.Exists(folder))
            {
                return new DirectoryBrowseResponseStructure(location, new List<string>(), "DirectoryNotFound");
            }

            var entries = Directory.GetFileSystemEntries(folder).Select(e => location.TrimEnd('/') + "/" + Path.GetFileName(e)).OrderBy(e => e, StringComparer.Ordinal).ToList();
            return new DirectoryBrowseResponseStructure(location, entries, entries.Count == 0 ? "DirectoryEmpty" : PropertyGetResponse.Successful);
        }

        private static PropertyGetResponse Response(string component, string guid, string value, string status)
        {
            return new PropertyGetResponse { Component = component, GUID = guid, Value = value, Status = status };
        }

        private static byte[] Receive(Socket client, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                var received = client.Receive(buffer, offset, count, SocketFlags.None);
                if (received == 0) throw new EndOfStreamException();
                offset += received;
                count -= received;
            }
            return buffer;
        }
    }
}
