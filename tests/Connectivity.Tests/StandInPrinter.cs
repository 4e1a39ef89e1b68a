// Test stand-in for a network printer: a TCP listener on the given address and port that keeps every
// byte it receives and, when the bytes received so far on a connection end with a command it knows,
// sends that command's reply.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Connectivity.Tests
{
    internal sealed class StandInPrinter : IDisposable
    {
        private readonly TcpListener _listener;
        /// <summary>
        /// byte[] keys compare by reference. Passing the same array again replaces its reply; an
        /// equal but new array adds a second entry.
        /// </summary>
        private readonly Dictionary<byte[], byte[]> _replies = new Dictionary<byte[], byte[]>();
        /// <summary>
        /// Shared by every connection task, so reads and writes go through a lock.
        /// </summary>
        private readonly MemoryStream _received = new MemoryStream();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public StandInPrinter(int port)
        {
            // The address comes from App.config, the same one the tests register for their
            // printers.
            _listener = new TcpListener(IPAddress.Parse(Address), port);
            _listener.Start();
            // Start has already run, so a client can connect as soon as the constructor returns.
            Task.Run(() => AcceptLoop());
        }

        public static string Address => ConfigurationManager.AppSettings["StandInPrinterAddress"];

        public static int Setting(string key) => int.Parse(ConfigurationManager.AppSettings[key]);

        /// <summary>
        /// Counts accepted connections, including ones that send nothing.
        /// </summary>
        public int Connections { get; private set; }

        public StandInPrinter Reply(byte[] command, byte[] reply)
        {
            _replies[command] = reply;
            return this;
        }

        /// <summary>Every byte received on every connection, in order; waits briefly for late bytes.</summary>
        public byte[] Received(int expectedLength = 0)
        {
            // Up to 50 waits of 20 ms, about one second. With expectedLength 0 it returns at once.
            for (int i = 0; i < 50 && ReceivedNow().Length < expectedLength; i++)
            {
                Thread.Sleep(20);
            }

            return ReceivedNow();
        }

        private byte[] ReceivedNow()
        {
            lock (_received)
            {
                return _received.ToArray();
            }
        }

        private void AcceptLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    // Blocks until a client connects. Stop in Dispose makes it throw, which ends
                    // the loop.
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                Connections++;
                Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                List<byte> pending = new List<byte>();
                byte[] buffer = new byte[4096];
                int read;
                try
                {
                    // Read returns 0 when the client closes, which ends this connection.
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        lock (_received)
                        {
                            _received.Write(buffer, 0, read);
                        }

                        // Bytes build up across reads, so a command split over two packets still
                        // matches.
                        pending.AddRange(buffer.Take(read));
                        foreach (KeyValuePair<byte[], byte[]> reply in _replies)
                        {
                            // Only a command at the very end of the pending bytes matches.
                            if (pending.Count >= reply.Key.Length && pending.Skip(pending.Count - reply.Key.Length).SequenceEqual(reply.Key))
                            {
                                stream.Write(reply.Value, 0, reply.Value.Length);
                                // Cleared so the same bytes can't trigger a second reply.
                                pending.Clear();
                                // At most one reply per read.
                                break;
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public void Dispose()
        {
            // Stop unblocks the waiting accept. Connections already open are not closed here.
            _stop.Cancel();
            _listener.Stop();
        }
    }
}
