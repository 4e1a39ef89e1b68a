// Stand-in for a network PICL printer. Each request frame is a 16-byte GUID, an Int32 length and
// DataContract JSON (PICLSharp framing); property get requests are answered from the table, and
// GetAllProperties / SubscribeAllCurrentAndNewProperties get the whole table once. Property sets
// change the table (a subscribed client is sent the new values), and directory browse requests
// (file-transfer frames) list a folder under the files folder, printer paths mapped onto it.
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
        private readonly List<Socket> _clients = new List<Socket>();
        private TcpListener _listener;

        public PiclPrinter(string host, int port, IEnumerable<KeyValuePair<string, string>> properties, string filesFolder = null)
        {
            Host = host;
            Port = port;
            _properties = properties.ToDictionary(p => p.Key, p => p.Value);
            _filesFolder = filesFolder;
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// Property table keyed by "component|guid".
        /// </summary>
        public IDictionary<string, string> Properties { get { return _properties; } }

        /// <summary>
        /// Reads Host, Port, the property table file and the files folder from this assembly's App.config.
        /// </summary>
        public static PiclPrinter FromSettings()
        {
            var exePath = new Uri(typeof(PiclPrinter).Assembly.CodeBase).LocalPath;
            var settings = ConfigurationManager.OpenExeConfiguration(exePath).AppSettings.Settings;
            var folder = Path.GetDirectoryName(exePath);
            return new PiclPrinter(settings["Host"].Value, int.Parse(settings["Port"].Value), ReadTable(Path.Combine(folder, settings["PropertiesFile"].Value)),
                Path.Combine(folder, settings["FilesFolder"].Value));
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
            _listener = new TcpListener(IPAddress.Parse(Host), Port);
            _listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener?.Stop();
            lock (_clients)
            {
                foreach (var client in _clients) client.Close();
                _clients.Clear();
            }
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptSocket();
                    lock (_clients) _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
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
            finally
            {
                lock (_clients) _clients.Remove(client);
                client.Close();
            }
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
