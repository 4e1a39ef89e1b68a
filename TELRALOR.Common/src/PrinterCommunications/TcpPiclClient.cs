using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using TELRALOR.Common.Extensions;

namespace TELRALOR.Common.PrinterCommunications
{
    public class TcpPiclClient : PiclClient
    {
        public TcpPiclClient()
        {
            // The default port; every connection attempt uses it.
            DefaultPort = 9102;
        }

        protected override async Task ConnectAsync(bool isUploadClient = false)
        {
            //Only connect if our client hasn't been created or it is Closed, or if it's an upload client that hasn't yet connected
            if (ShouldConnect(isUploadClient))
            {
                // Any previous client is closed before it is replaced, so a stale socket is not
                // left open.
                Client?.Close();
                Client = null;
                Client = new TcpClient();

                PrinterInfo.Printer.PrinterInfo.PMInformation.GetNetworkPrinterInfo(out var ipString, out _);

                //3 attempts to connect, with exponential delay between attempts:
                int tries = 0;
                bool retry;
                do
                {
                    try
                    {
                        await Client.ConnectAsync(ipString, DefaultPort).ConfigureAwait(false);
                        Stream = Client.GetStream();
                        // Reads wait at most 2000 ms before failing.
                        Stream.ReadTimeout = DEFAULT_READ_TIMEOUT;
                        PrinterInfo.IsConnected = true;
                        //This ensures we won't try to create an additional Upload connection subsequent times we connect as needed:
                        IsUploadConnected = true;
                        retry = false;
                    }
                    catch (Exception e)
                    {
                        if (tries < 2)
                        {
                            // Waits 1 s after the first failure and 2 s after the second; the
                            // third failure throws, giving three attempts in about 3 s of waiting.
                            // Each retry uses a fresh TcpClient.
                            Client?.Close();
                            Client = new TcpClient();
                            TimeSpan delay = TimeSpan.FromSeconds(Math.Pow(2, tries));
                            await Task.Delay(delay);
                            ++tries;
                            retry = true;
                        }
                        else
                        {
                            throw new IOException($"Error connecting to IP {ipString}.", e);
                        }
                    }
                } while (retry);
            }
        }
    }
}
