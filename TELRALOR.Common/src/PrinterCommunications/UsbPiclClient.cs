using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WinUSBNet;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace TELRALOR.Common.PrinterCommunications
{
    /// <summary>
    /// Connects to the local relay over TCP and identifies the USB printer by its device path, then
    /// checks the relay's echo, version and status bytes before marking the printer connected.
    /// </summary>
    public class UsbPiclClient : PiclClient
    {
        //Version = 1-byte
        private const byte VERSION = 1;
        /// <summary>
        /// Device interface GUID passed to USBDevice.GetDevices; only devices registered under it
        /// are searched for the serial number.
        /// </summary>
        private static readonly Guid USB_GUID = new Guid("9a7e7a98-95fd-4141-8ed7-9913d003e532");
        //length(memberpath)=4 (total)
        //memberpath=variable (total)
        //sanity=2 (total)
        private static readonly byte[] SANITY = new byte[2] { 0x21, 0x43 };  // { 33,67 } a 2-byte variable that will return what we send.  Check this to confirm we're talking to the right server

        private const string DEFAULT_IP = "127.0.0.1";
        /// <summary>
        /// Held while a connect is in progress so overlapping calls wait in turn instead of
        /// replacing Client and Stream under each other.
        /// </summary>
        private readonly SemaphoreSlim _connectGate = new SemaphoreSlim(1, 1);

        public UsbPiclClient()
        {
            DefaultPort = 9103;
        }

        protected override async Task ConnectAsync(bool isUploadClient = false)
        {
            await Task.Run(async () =>
            {
                await _connectGate.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Returning here still runs the finally, which releases _connectGate.
                    if (!ShouldConnect(isUploadClient)) return;

                    // Any earlier connection is closed before a new TcpClient replaces it, so a
                    // reconnect never leaves two sockets open.
                    Client?.Close();
                    Client = null;
                    Client = new TcpClient();

                    //get printer serial number from properties and find matching device in USB GUID
                    PrinterInfo.Printer.PrinterInfo.PMInformation.GetUsbPrinterInfo(out string _, out string serialNumber, out var _, out uint _, out uint _, out var _, out var _, out var _);

                    // With no matching serial number, di is null, nothing is sent and the method
                    // returns without error or connection.
                    USBDeviceInfo di = USBDevice.GetDevices(USB_GUID).FirstOrDefault(x => x.SerialNumber == serialNumber);
                    if (di != null) 
                    {
                        //Add terminating null character ('\0') to the end of the string.  boost::interprocess expects strings to be '\0' terminated and it seems this is necessary for PrintEngine to function.
                        byte[] member_path = Encoding.Default.GetBytes($"{di.DevicePath}\0");
                        // The length is the 4-byte Int32 in machine byte order. For a 60-character
                        // path plus the terminator this is 61, sent as 3D 00 00 00 on
                        // little-endian.
                        byte[] member_path_len = BitConverter.GetBytes(member_path.Length);

                        // Message layout: 2 sanity bytes, 1 version byte, 4 length bytes, then the
                        // path. A 61-byte path gives 68 bytes in all.
                        byte[] initMsg = SANITY
                            .Append(VERSION)
                            .Concat(member_path_len)
                            .Concat(member_path)
                            .ToArray();

                        try
                        {
                            await Client.ConnectAsync(DEFAULT_IP, DefaultPort).ConfigureAwait(false);

                            Stream = Client.GetStream();
                            // Uploads get a longer read timeout because their replies can take
                            // longer than the 2 seconds given to normal clients.
                            Stream.ReadTimeout = (isUploadClient ? UPLOAD_CLIENT_READ_TIMEOUT /* 6 sec read for upload client */ : DEFAULT_READ_TIMEOUT /* 2 sec read for normal client */);
                            Stream.Write(initMsg, 0, initMsg.Length);

                            //Sanity Check
                            byte[] sanity = new byte[SANITY.Length];
                            // The reply is read in this order: sanity, version, status. Changing
                            // the order misreads every field.
                            Stream.Read(sanity, 0, sanity.Length);

                            //Read the version number
                            var vers = new byte[1];
                            Stream.Read(vers, 0, vers.Length);

                            //success = 0, failure = 1, notfound = 2, versionunkown = 3          
                            var success = new byte[1];
                            // The return value of Read is not checked, so an unfilled buffer keeps
                            // its zero bytes, and a zero status byte reads as success.
                            Stream.Read(success, 0, vers.Length);

                            //Check Sanity and version
                            if (!SANITY.SequenceEqual(sanity))
                                throw new IOException($"Sanity Check failed. Returned check [{string.Join(",", sanity)}] does not equal [{string.Join(",", SANITY)}].");
                            // A mismatch means the relay speaks another protocol version, so no
                            // later message can be trusted.
                            if (vers[0] != VERSION)
                                throw new IOException($"Version check failed. Returned version {vers[0]} does not equal current version {VERSION}.");

                            (bool result, string errorString) = success[0] switch
                            {
                                0 => (true, string.Empty),
                                1 => (false, "Generic Failure"),
                                2 => (false, "Printer Not Found"),
                                3 => (false, $"Version {VERSION} not supported"),
                                _ => (false, "Unknown Error"),
                            };

                            // Status 0 is the only success value. Any other value, including
                            // unknown ones, fails the connect.
                            if (!result)
                                throw new IOException($"Failed to connect to printer {serialNumber} with Error Code {success[0]}: {errorString}.");

                            // Both flags are set only after every check passes, so a failed
                            // handshake never marks the printer connected.
                            PrinterInfo.IsConnected = true;
                            IsUploadConnected = true;
                        }
                        catch (Exception ex)
                        {
                            // Every failure, including timeouts and the checks above, is wrapped
                            // with the serial number. The cause is kept as the inner exception.
                            throw new IOException($"Error connecting to USB Printer {serialNumber}.", ex);
                        }
                    }
                }
                finally
                {
                    _connectGate.Release();
                }
            }).ConfigureAwait(false);
        }
    }
}
