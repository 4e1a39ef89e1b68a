// Stand-in for a network PICL printer. Each request frame is a 16-byte GUID, an Int32 length and
// DataContract JSON (PICLSharp framing); property get requests are answered from the table, and
// GetAllProperties / SubscribeAllCurrentAndNewProperties get the whole table once.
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
        private readonly List<Socket> _clients = new List<Socket>();
        private TcpListener _listener;

        public PiclPrinter(string host, int port, IEnumerable<KeyValuePair<string, string>> properties)
        {
            Host = host;
            Port = port;
            _properties = properties.ToDictionary(p => p.Key, p => p.Value);
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// Property table keyed by "component|guid".
        /// </summary>
        public IDictionary<string, string> Properties { get { return _properties; } }

        /// <summary>
        /// Reads Host, Port and the property table file from this assembly's App.config.
        /// </summary>
        public static PiclPrinter FromSettings()
        {
            var exePath = new Uri(typeof(PiclPrinter).Assembly.CodeBase).LocalPath;
            var settings = ConfigurationManager.OpenExeConfiguration(exePath).AppSettings.Settings;
            var tablePath = Path.Combine(Path.GetDirectoryName(exePath), settings["PropertiesFile"].Value);
            return new PiclPrinter(settings["Host"].Value, int.Parse(settings["Port"].Value), ReadTable(tablePath));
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
            try
            {
                while (true)
                {
                    var header = Receive(client, new byte[20], 0, 20);
                    var size = BitConverter.ToInt32(header, 16);
                    var frame = new byte[20 + size];
                    Buffer.BlockCopy(header, 0, frame, 0, 20);
                    Receive(client, frame, 20, size);
                    if (!PiclObjectHelper.CompareByteArrays(frame, 0, PiclGuidIdentifier.JSON_Picl_GUID)) continue;

                    var request = PiclObjectHelper.ToPiclObject<PiclObject>(frame);
                    if (request.Disconnect) break;
                    var response = Answer(request);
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

        private PiclObject Answer(PiclObject request)
        {
            var responses = new List<PropertyGetResponse>();
            if (request.GetAllProperties || request.SubscribeAllCurrentAndNewProperties)
            {
                foreach (var property in _properties)
                {
                    var key = property.Key.Split('|');
                    responses.Add(Response(key[0], key[1], property.Value, PropertyGetResponse.Successful));
                }
            }
            foreach (var get in request.PropertyGetRequests ?? new List<PropertyGetRequest>())
            {
                string value;
                responses.Add(_properties.TryGetValue(get.Component + "|" + get.GUID, out value)
                    ? Response(get.Component, get.GUID, value, PropertyGetResponse.Successful)
                    : Response(get.Component, get.GUID, null, PropertyGetResponse.PropertyNotFound));
            }
            return new PiclObject { PropertyGetResponses = responses };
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
