/*
 * Connects to one USB printer, either straight through WinUSB pipes or through a local TCP service
 * that relays traffic to the device. It then moves PICL packets in both directions. Connect finds
 * the device path, opens the transport and starts a writer task that drains the PacketWriter
 * queue. StartProcessingPackets starts a reader task that assembles each response and passes it to
 * the caller's callback. StopPacketProcessingTasks cancels both tasks through the shared token
 * source and waits for them, and Disconnect closes the transport. Firmware upgrades run on the
 * thread that calls SendPiclRequest, but they finish only when the reader task sees the printer's
 * reply, so the reader must be running during an upgrade.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Logging;
using PrintEngine.Logging;
using PICLSharp;
using PICLSharp.PropertyStructs.PiclLite;
using WinUSBNet;

#pragma warning disable CA1416

namespace ME.MonitoringEngine
{
    public class UsbConnectionContext : ConnectionContext
    {
        /// <summary>
        /// Handshake constants for the relay service: two sanity bytes, then a version byte, are
        /// sent and expected back, over loopback on the fixed port below.
        /// </summary>
        private const byte BCS_VERSION = 1;
        private const string BCS_DEFAULT_IP = "127.0.0.1";
        private const string BCS_NAME = "SyranexCommunicationService";
        private const int BCS_DEFAULT_PORT = 9103;
        /// <summary>
        /// Device interface GUID passed to USBDevice.GetDevices when looking up the printer's
        /// device path.
        /// </summary>
        private static readonly Guid USB_GUID = new Guid("9a7e7a98-95fd-4141-8ed7-9913d003e532");
        private static readonly byte[] BCS_SANITY = {(byte)'!',(byte)'C'};
        /// <summary>
        /// Guards transport setup and teardown and the task fields; Disconnect also takes it, so
        /// code holding it must not wait on the tasks.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Queue between threads: SendPiclRequest and the upgrade helpers add packets, and
        /// WritePiclPacketsTask takes them out and writes them.
        /// </summary>
        private readonly PacketWriter _packetWriter = new PacketWriter();
        private System.Threading.Tasks.Task? _readPacketsTask;
        private System.Threading.Tasks.Task? _writePacketsTask;
        /// <summary>
        /// One source shared by the reader and writer tasks; StopPacketProcessingTasks cancels it
        /// and replaces it, so a cancelled source is never reused.
        /// </summary>
        private CancellationTokenSource _taskCts = new CancellationTokenSource();
        /// <summary>
        /// Holds the two get-request IDs taken out of an outgoing PICL Lite request, so they can be
        /// added back to the next response; both are cleared once that response is assembled.
        /// </summary>
        private string _queryConnectionComponent = "";
        private string _queryConnectionRequestId = "";
        /// <summary>
        /// Fixed sleep after an upgrade file has been written, before the method goes on.
        /// </summary>
        private const int _fileDownloadWaitMilliseconds = 4000;
        /// <summary>
        /// Wrapped callbacks set by StartProcessingPackets on the caller's thread and read on task
        /// threads; volatile so the tasks see the latest delegates.
        /// </summary>
        private volatile Action<ConnectionContext, byte[]> _processPiclPacket;
        private volatile Action<ConnectionContext, Exception> _processException;
        /// <summary>
        /// Set on the reader thread by SetPiclLiteUpgradeModeStatus and polled by the upgrade wait
        /// loops on the sending thread; each wait clears its flag before polling.
        /// </summary>
        private bool _piclLiteUpgradeComplete;
        private bool _piclLiteUpgradeModeResponse;
        /// <summary>
        /// 300000 ms, or five minutes, is the ceiling for both upgrade wait loops.
        /// </summary>
        private const int _timeoutPiclLiteWaitForUpgradeComplete = 300000;
        /// <summary>
        /// Used as a 5000 ms sleep after leaving upgrade mode and also as the Socket.Poll argument,
        /// which Poll reads as microseconds, about 5 ms per poll.
        /// </summary>
        private const int _timeoutPiclLiteWaitForUpgradeModeTransition = 5000;
        /// <summary>
        /// A normal PICL Lite property ID is four characters long; a request list with a
        /// notification carries three entries, the first plus two extra IDs.
        /// </summary>
        private const int _piclLitePropertyRequestIdLength = 4;
        private const int _piclLitePropertyRequestListWithNotification = 3;

        public uint VID { get; private set; }
        public uint PID { get; private set; }
        public string DevicePath { get; private set; }
        /// <summary>
        /// One-line state summary for diagnostics; it calls IsConnected, so its result depends on
        /// which transport is in use.
        /// </summary>
        public override string DebugDiagnosticsText => $"USB Connection - IsConnected = {IsConnected()}, VID = {VID}, PID = {PID}, Serial Number = {SerialNumber}, Device Path = {DevicePath}";
        /// <summary>
        /// WinUSB transport members; these are null whenever the context is disconnected or uses
        /// the relay service.
        /// </summary>
        private USBPipe? OutputPipe { get; set; }
        private USBPipe? InputPipe { get; set; }
        private USBDevice? UsbDevice { get; set; }

        /// <summary>
        /// Relay-service transport members; IsConnected for that mode checks BcsUsbStream alone.
        /// </summary>
        private TcpClient? TcpClient { get; set; }
        private Stream? BcsUsbStream { get; set; }

        public UsbConnectionContext(ConnectionIdentifier connectionId,object callbackLock,
            uint vid,uint pid,string serialNumber,string port,bool isPiclLitePrinter,bool isBcsUsbPrinter,
                bool subscribeAllProperties,bool getAllProperties)
            : base(connectionId, callbackLock)
        {
            // Stores values only; no device lookup or I/O happens until Connect.
            VID = vid;
            PID = pid; 
            SerialNumber = serialNumber;
            Port = port;
            IsPiclLitePrinter = isPiclLitePrinter;
            IsBcsUsbPrinter = isBcsUsbPrinter;
            SubscribeAllProperties = subscribeAllProperties;
            GetAllProperties = getAllProperties;
        }

        public override void Connect()
        {
            // Runs before the lock is taken and throws if no matching device exists, so no
            // transport is opened for a printer that is not attached.
            SetUsbDevicePathForSelectedPrinter();
            lock (_lockObject)
            {
                if (IsBcsUsbPrinter)
                {
                    // Throws IOException if the service is missing, stopped, or rejects the
                    // handshake; the writer task is then not started.
                    ConnectBcsUsb();
                }
                else
                {
                    // Opens the device and sends the vendor setup request; the 300 ms pause
                    // follows before the writer task can touch the output pipe.
                    ConnectWinUsb();
                    Thread.Sleep(300);
                }

                // The writer starts on every Connect, while the reader starts only in
                // StartProcessingPackets; the writer checks whichever token source is current on
                // each pass.
                _writePacketsTask = Task.Run(() => WritePiclPacketsTask());
            }
        }

        public override void Disconnect()
        {
            lock (_lockObject)
            {
                try
                {
                    // The PICL Lite disconnect packet is queued before writing is stopped; whether
                    // it reaches the printer depends on the writer task taking it first.
                    if (IsPiclLitePrinter)
                    {
                        var lite = new PiclLiteObject() { Disconnect = true };
                        _packetWriter.WritePacket(lite.ToByteArray(PiclGuidIdentifier.JSON_PiclLite_GUID));
                    }
                    // The transport is closed after the queue is stopped; for WinUSB, nulling the
                    // device is what makes IsConnected return false.
                    _packetWriter.StopWritingPackets();
                    if (IsBcsUsbPrinter)
                    {
                        BcsUsbStream?.Dispose();
                        BcsUsbStream = null;
                        TcpClient?.Close();
                        TcpClient = null;
                    }
                    else
                    {
                        UsbDevice?.Dispose();
                        OutputPipe = null;
                        InputPipe = null;
                        UsbDevice = null;
                    }

                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, because the reader, the writer and
                    // ReceiveData all call Disconnect from their own error paths.
                    ProxyLogger.Instance.Debug(ex);
                }
            }
        }
        public override void StopPacketProcessingTasks()
        {
            // Task references are copied under the lock, but the wait happens outside it, because
            // a task ending in its catch block calls Disconnect, which needs the same lock.
            Task[]? runningTasks = null;
            lock (_lockObject)
            {
                var tasks = new List<Task>();

                if (_readPacketsTask != null)
                {
                    tasks.Add(_readPacketsTask);
                }
                if (_writePacketsTask != null)
                {
                    tasks.Add(_writePacketsTask);
                }
                if (tasks.Count > 0)
                {
                    runningTasks = tasks.ToArray();
                }
            }
            
            try
            {
                // The token source is recreated once the tasks have ended, so a later start
                // runs with a fresh token.
                _taskCts.Cancel();
                if (runningTasks != null)
                {
                    // Cancellation is checked only between reads and writes, so this returns only
                    // after a blocked read or a pending queue take comes back.
                    Task.WaitAll(runningTasks);
                }
                _readPacketsTask = null;
                _writePacketsTask = null;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug(ex);
            }

            // Replaced even when the wait failed, so the next StartProcessingPackets or Connect
            // runs with an uncancelled token.
            _taskCts = new CancellationTokenSource();

            try
            {
                // Failures here are ignored so that stopping never throws to the caller.
                _packetWriter.OnPacketWritingStopped();
            }
            catch
            {
                // do nothing
            }
        }
        public override bool IsConnected()
        {
            // The relay path counts as connected while its stream exists, and the WinUSB path
            // while its device exists; Disconnect nulls both.
            if (IsBcsUsbPrinter)
            {
                return BcsUsbStream != null;
            }
            return UsbDevice != null;
        }
        /// <summary>
        /// Builds one complete response from 512-byte pipe reads. A header packet's leading GUID
        /// selects the format; PICL Lite and file-transfer packets carry their length at
        /// Offset.Size, and later packets are appended until the declared length is used up. On the
        /// first completion, a further byte count from GetPiclAnalyticsFileSize can extend the
        /// read. For the relay transport the work goes to ReadBcsPiclResponse instead.
        /// </summary>
        public override byte[] ReadPiclResponse(bool generateEvents, int? timeout = null)
        {
            var usbPacket = new byte[16];
            byte[] bytes = new byte[512];
            bool lastVersionPacket = false;
            bool isfiletransferlength = false;
            int totalResponsePacketLength = 0;
            bool firstFileTransferPacket = true;

            if (IsBcsUsbPrinter)
            {
                return ReadBcsPiclResponse(timeout);
            }

            using (var stream = new MemoryStream())
            {
                while (true)
                {
                    // Cancellation ends the read with null instead of an exception.
                    if (_taskCts.Token.IsCancellationRequested)
                    {
                        return null;
                    }

                    int winUsbPacketLength = 0;
                    
                    winUsbPacketLength = ReadNextWinUsbPacket(bytes,timeout);
                        
                    // Inside a body, a packet that starts with the PICL GUID discards what has
                    // been gathered so far, and the packet is handled again below as a new header.
                    if (lastVersionPacket)
                    {
                        bool bb = PiclObjectHelper.CompareByteArrays(bytes, 0, PiclGuidIdentifier.JSON_Picl_GUID);
                        if (bb)
                        {
                            stream.SetLength(0);
                            lastVersionPacket = false;
                        }

                        if (lastVersionPacket)
                        {
                            // Only the bytes still owed are kept. For example, with 180 bytes
                            // remaining and a 512-byte packet, 180 bytes are written and the count
                            // reaches zero.
                            var writeLength = Math.Min(totalResponsePacketLength, winUsbPacketLength);
                            totalResponsePacketLength -= writeLength;
                            stream.Write(bytes, 0, writeLength);
                        }
                    }

                    if (!lastVersionPacket)
                    {
                        // Before a header is found, packets shorter than a GUID are skipped, as
                        // are packets starting with any GUID not checked below.
                        if (winUsbPacketLength < usbPacket.Length)
                        {
                            continue;
                        }

                        Buffer.BlockCopy(bytes, 0, usbPacket, 0, usbPacket.Length);


                        var isFileTransferPacket = PiclObjectHelper.CompareByteArrays(usbPacket, 0, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID);
                        var isPiclLitePacket = PiclObjectHelper.CompareByteArrays(usbPacket, 0, PiclGuidIdentifier.JSON_PiclLite_GUID);
                        if (isFileTransferPacket || isPiclLitePacket)
                        {
                            lastVersionPacket = true;
                        }
                        else
                        {
                            if (PiclObjectHelper.CompareByteArrays(usbPacket, 0, PiclGuidIdentifier.JSON_Picl_GUID))
                            {
                                // A PICL header can come as a GUID-only 16-byte packet, followed
                                // by a packet whose first four bytes hold the length. Example: the
                                // second packet is 512 bytes and declares 1200; 508 payload bytes
                                // count, 692 remain, the next 512 bytes leave 180, and the packet
                                // after that supplies the last 180.
                                if (winUsbPacketLength < (int)PiclPacket.Offset.PiclResponsePayload)
                                {
                                    //the specified packet after the guid is not the totalResponsePacketLength, presumably the next packet
                                    if (winUsbPacketLength != usbPacket.Length)
                                    {
                                        throw new Exception("While reading PICL response, did not receive a 16 bit response (GUID)");
                                    }

                                    stream.Write(bytes, 0, winUsbPacketLength);
                                    isfiletransferlength = true;

                                    winUsbPacketLength = ReadNextWinUsbPacket(bytes,timeout);
                                    if (winUsbPacketLength < 4)
                                    {
                                        throw new Exception($"While reading PICL response, did not receive a 4 bit response (for response length)");
                                    }
                                }

                                lastVersionPacket = true;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        // Stores the whole header packet, GUID and length field included, so the
                        // returned array keeps the header layout.
                        stream.Write(bytes, 0, winUsbPacketLength);

                        int totalPayloadPacketLength = 0;
                        if (isfiletransferlength)
                        {
                            totalResponsePacketLength = BitConverter.ToInt32(bytes, 0);
                            totalPayloadPacketLength = Math.Min(totalResponsePacketLength, winUsbPacketLength - 4);
                        }
                        else
                        {
                            totalResponsePacketLength = BitConverter.ToInt32(bytes, (int)PiclPacket.Offset.Size);
                            totalPayloadPacketLength = Math.Min(totalResponsePacketLength, winUsbPacketLength - (int)PiclPacket.Offset.PiclResponsePayload); //we have another 20 bytes in the packet (GUID + 4 bytes for length)
                        }

                        // After this line the count is what later packets still owe; zero means
                        // the header packet held the whole response.
                        totalResponsePacketLength -= totalPayloadPacketLength;
                    }

                    if (lastVersionPacket && totalResponsePacketLength == 0)
                    {
                        // Only on the first completion: a non-zero file size from the JSON starts
                        // a second round of body reads for the file bytes that follow, and the
                        // PICL Lite response may be rewritten to add back stripped IDs.
                        if (firstFileTransferPacket)
                        {
                            firstFileTransferPacket = false;

                            totalResponsePacketLength = GetPiclAnalyticsFileSize(stream);
                            AddPiclLiteComponentNotificationResponses(stream);
                        }
                        if (totalResponsePacketLength == 0)
                        {
                            break;
                        }
                    }

                }
                var piclResponse = stream.ToArray();
                // Runs on every assembled response so the upgrade wait loops can see the printer's
                // replies; it throws when an upgrade result reports failure.
                SetPiclLiteUpgradeModeStatus(piclResponse);
                // Log tags use at most the first eight characters of the connection GUID.
                ProxyLogger.Instance.Debug($"client {ConnectionId?.ConnectionGuid.ToString().Substring(0, Math.Min(8, ConnectionId?.ConnectionGuid.ToString().Length ?? 0))}");
                PiclLogger.LogPiclResponse(piclResponse,$"USB:{ConnectionId?.ConnectionGuid.ToString().Substring(0, Math.Min(8, ConnectionId?.ConnectionGuid.ToString().Length ?? 0))}");
                return piclResponse;
            }
        }
        /// <summary>
        /// Relay-service read: first a fixed header of PiclResponsePayload bytes, then the number
        /// of payload bytes given at Offset.Size. A file-transfer response that names a file is
        /// then followed by FileSize more bytes, which are appended to the same array.
        /// </summary>
        public byte[] ReadBcsPiclResponse(int? timeout = null)
        {
            var usbPacket = new byte[(int)PiclPacket.Offset.PiclResponsePayload];

            ReceiveData(usbPacket,0, usbPacket.Length);
            // ReceiveData returns 0 without reading when the client is gone, so this check is what
            // catches a connection closed before or during the read.
            if (!IsConnected())
            {
                throw new Exception("While reading PICL response, network socket is not connected");
            }

            var totalPayloadPacketLength = BitConverter.ToInt32(usbPacket, (int)PiclPacket.Offset.Size);
            var all = ReceiveBcsPayload(usbPacket, totalPayloadPacketLength);
            if (!IsConnected())
            {
                throw new Exception("While reading PICL response, network socket is not connected");
            }

            if (PiclObjectHelper.CompareByteArrays(usbPacket, 0, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID))
            {
                // The file name is read from the JSON gathered so far, and the file size from a
                // second parse; the file bytes are appended after that JSON.
                var file = all.CopyToPiclObject<PiclObject>(all.Length);
                if (!string.IsNullOrWhiteSpace(file.FileUploadResponse.FileName))
                {
                    var piclObject = all.ToPiclObject<PiclObject>();
                    var fileLength = (int)piclObject.FileUploadResponse.FileSize;
                    all = ReceiveBcsPayload(all, fileLength);
                }
            }

            ProxyLogger.Instance.Debug($"client {ConnectionId?.ConnectionGuid.ToString().Substring(0, Math.Min(8, ConnectionId?.ConnectionGuid.ToString().Length ?? 0))}");
            PiclLogger.LogPiclResponse(all,$"USB:{ConnectionId?.ConnectionGuid.ToString().Substring(0, Math.Min(8, ConnectionId?.ConnectionGuid.ToString().Length ?? 0))}");

            if (!IsConnected())
            {
                throw new Exception("While reading PICL response, network socket is not connected");
            }

            return all;
        }
        
        /// <summary>
        /// Returns a new array holding the header followed by exactly payloadLength bytes, read in
        /// chunks of at most 64 KiB. Example: 150000 bytes arrive as 65536, 65536 and 18928. A
        /// length of zero returns a copy of the header, and a negative length throws.
        /// </summary>
        private byte[] ReceiveBcsPayload(byte[] header, int payloadLength)
        {
            if (payloadLength < 0)
            {
                throw new Exception($"While reading PICL response, received an invalid payload length: {payloadLength}");
            }

            using (var stream = new MemoryStream())
            {
                stream.Write(header, 0, header.Length);
                var chunk = new byte[Math.Min(payloadLength, 64 * 1024)];
                var remaining = payloadLength;
                while (remaining > 0)
                {
                    var count = Math.Min(remaining, chunk.Length);
                    ReceiveData(chunk, 0, count);
                    stream.Write(chunk, 0, count);
                    remaining -= count;
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Blocks until exactly totalBytesToRead bytes are stored at data[offset...] and returns
        /// that count. There is no overall timeout: the loop keeps polling while no data arrives. A
        /// zero-byte receive, which means the peer closed the socket, or a client cleared by
        /// another thread ends the loop. The method then calls Disconnect if the socket is no
        /// longer connected, and throws.
        /// </summary>
        public int ReceiveData(byte[] data, int offset, int totalBytesToRead)
        {
            int bytesRead = 0,totalBytesLeftToRead = totalBytesToRead;
            DateTime timestamp = DateTime.Now;
            if (TcpClient == null || TcpClient.Client == null)
            {
                return 0;
            }

            var socket = TcpClient.Client;

            while (true)
            {
                if (TcpClient == null || TcpClient.Client==null)
                {
                    break;
                }

                // Poll returning true with nothing available means the peer closed, and then the
                // Receive below returns 0.
                if (socket.Poll(_timeoutPiclLiteWaitForUpgradeModeTransition, SelectMode.SelectRead))
                {
                    var availableBytes = socket.Available;
                    // Never asks for more than is still owed, so bytes belonging to the next
                    // message stay in the socket.
                    var read = availableBytes > totalBytesLeftToRead ? totalBytesLeftToRead : availableBytes;
                    var readBytes = socket.Receive(data, offset + bytesRead, read, SocketFlags.None);

                    if (readBytes == 0)
                    {
                        break;
                    }
                    bytesRead += readBytes;
                    totalBytesLeftToRead -= readBytes;
                    if (totalBytesLeftToRead == 0)
                    {
                        return bytesRead;
                    }
                }
            }

            if (socket != null && !socket.Connected)
            {
                Disconnect();
            }

            throw new Exception("Disconnected");
        }
        /// <summary>
        /// Sorts the request by its leading GUID. File download requests and PICL Lite upgrade
        /// requests are handled right here on the calling thread and are never queued. A PICL Lite
        /// printer in upgrade mode drops everything except a set request whose first ID is "0037".
        /// All other requests, including ones with an unknown GUID, are queued for the writer task.
        /// </summary>
        public override void SendPiclRequest(byte[] piclRequest)
        {
            bool isZlpRequired;
            bool pause = false;
            if (PiclObjectHelper.CompareByteArrays(piclRequest,0,PiclGuidIdentifier.JSON_Picl_GUID) || PiclObjectHelper.CompareByteArrays(piclRequest, 0, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID))
            {
                var jsonPiclObject = piclRequest.CopyToPiclObject<PiclObject>(piclRequest.Length);
                if (jsonPiclObject != null)
                {
                    ProxyLogger.Instance.Debug(jsonPiclObject.SerializeObjectToJson());
                    if (!string.IsNullOrWhiteSpace(jsonPiclObject.FileDownloadRequest.Name))
                    {
                        // A zero-length packet after the file is asked for only when the download
                        // request also carries property set requests.
                        isZlpRequired = jsonPiclObject.PropertySetRequests != null && jsonPiclObject.PropertySetRequests.Count > 0;
                        // The delegate writes the request and the file straight to the transport,
                        // bypassing the writer queue; it returns at once to the caller.
                        DownloadPiclUpgradeFile(jsonPiclObject,(request, filePath)=>
                        {
                            return WritePiclUpgradeFileToPipe(request,filePath, isZlpRequired);
                        });
                        return;
                    }

                    // Any non-null property set list, even an empty one, adds a one-second pause
                    // before the packet is queued.
                    if (jsonPiclObject.PropertySetRequests != null)
                    {
                        pause = true;
                    }
                }
                else
                {
                    ProxyLogger.Instance.Error("In SendPiclRequest(), PICL object cannot be null");
                }
            }
            else if (PiclObjectHelper.CompareByteArrays(piclRequest, 0, PiclGuidIdentifier.JSON_PiclLite_GUID))
            {
                var piclLiteObject = piclRequest.CopyToPiclObject<PiclLiteObject>(piclRequest.Length);
                if (piclLiteObject != null)
                {
                    if (!string.IsNullOrWhiteSpace(piclLiteObject.FileTransferRequest.Location))
                    {
                        DownloadPiclLiteUpgradePackage(piclLiteObject);
                        return;
                    }

                    if (IsPiclLitePrinterInUpgradeMode)
                    {
                        // While upgrading, a request that does not match is dropped without an
                        // error or a log entry.
                        if (piclLiteObject.PropertySetRequests == null || piclLiteObject.PropertySetRequests.Count == 0 || piclLiteObject.PropertySetRequests[0].ID != "0037")
                        {
                            return;
                        }
                    }
                    else if (piclLiteObject.PropertyGetRequests != null && piclLiteObject.PropertyGetRequests.Count > 0)
                    {
                        // May replace piclRequest with a trimmed copy, which is the version that
                        // gets queued below.
                        RemovePiclLiteComponentNotificationRequests(piclLiteObject, ref piclRequest);
                    }
                }
                else
                {
                    ProxyLogger.Instance.Error("In SendPiclRequest(), PICL object cannot be null");
                }
            }
            if (pause)
            {
                Wait(1*1000);
            }
            _packetWriter.WritePacket(piclRequest);
        }

        /// <summary>
        /// Starts the reader task and installs the callbacks. A second call while a reader exists
        /// does nothing, until StopPacketProcessingTasks clears it. Each callback runs under
        /// CallbackLock, and its exceptions are logged, so a failing callback never ends the reader
        /// loop.
        /// </summary>
        public override void StartProcessingPackets(Action<ConnectionContext, byte[]> processPiclPacket, Action<ConnectionContext, bool> processIsSlowConnection, Action<ConnectionContext, Exception> processException)
        {
            lock (_lockObject)
            {
                if (_readPacketsTask != null) // has not been stopped
                {
                    return;
                }

                _processPiclPacket = (connectionContext, data) =>
                {
                    try
                    {
                        lock (CallbackLock)
                        {
                            processPiclPacket(connectionContext, data);
                        }
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Debug(ex);
                    }
                };
                _processException = (connectionContext, exception) =>
                {
                    try
                    {
                        lock (CallbackLock)
                        {
                            processException(connectionContext, exception);
                        }
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Debug(ex);
                    }
                };

                // The writer task also reads _processException, and it finds null there until this
                // method has run once.
                _readPacketsTask = Task.Run(() => ReadAndProcessPiclPacketsTask());
            }
        }

        /// <summary>
        /// Takes the first IN pipe and the first OUT pipe; a device without an IN pipe makes the
        /// policy line below throw.
        /// </summary>
        private void ConnectWinUsb()
        {
            UsbDevice = new USBDevice(DevicePath, false);
            InputPipe = UsbDevice.Pipes.FirstOrDefault(x => x.IsIn);
            OutputPipe = UsbDevice.Pipes.FirstOrDefault(x => x.IsOut);
            // With short packets not ignored, a read returns as soon as a short packet arrives,
            // which gives ReadNextWinUsbPacket its one-transfer-per-call behaviour.
            InputPipe.Policy.IgnoreShortPackets = false;
            // Vendor control-out setup sent once before any pipe traffic, using the fixed values
            // as written.
            UsbDevice.ControlOut(0x41, //VendorHostIn 
                0x03, // SetFeatureInSec
                13123,
                1);
        }

        /// <summary>
        /// Opens a loopback TCP connection to the relay service and names the device in the
        /// handshake. Failures inside the try block, including the explicit checks, are rethrown as
        /// IOException carrying the serial and path; the two service checks before it throw
        /// unwrapped.
        /// </summary>
        private void ConnectBcsUsb()
        {
            if (!IsServiceInstalled(BCS_NAME))
            {
                throw new IOException($"cannot connect printer, serial: {SerialNumber} to Syranex Communication Service, service is not installed");
            }

            if (!IsServiceRunning(BCS_NAME))
            {
                throw new IOException($"cannot connect printer, serial: {SerialNumber} to Syranex Communication Service, service is not running");
            }

             // The path is NUL-terminated and encoded with the platform default encoding. For a
             // 10-character ASCII path, deviceData is 11 bytes and the payload is 2 + 1 + 4 + 11 =
             // 18 bytes.
             var deviceData = System.Text.Encoding.Default.GetBytes(DevicePath+"\0");

            // The 4-byte length uses BitConverter, so its byte order is the machine's own.
            var deviceDataSize = BitConverter.GetBytes(deviceData.Length);
            var payload = BCS_SANITY.Append(BCS_VERSION).Concat(deviceDataSize).Concat(deviceData).ToArray();

            try
            {


                // Any earlier client is closed first, so a repeated Connect does not leave a
                // socket open.
                TcpClient?.Close();
                TcpClient = null;
                TcpClient = new TcpClient();
                TcpClient.Connect(BCS_DEFAULT_IP, BCS_DEFAULT_PORT);
                BcsUsbStream = TcpClient.GetStream();

                BcsUsbStream.Write(payload, 0, payload.Length);

                byte[] sanityData = new byte[BCS_SANITY.Length];
                byte[] versionData = new byte[1];
                byte[] receivedData = new byte[1];

                // The reply is read as two sanity bytes, one version byte and one status byte,
                // checked in that order.
                BcsUsbStream.Read(sanityData, 0, sanityData.Length);
                BcsUsbStream.Read(versionData, 0, versionData.Length);
                BcsUsbStream.Read(receivedData, 0, versionData.Length);

                if (!BCS_SANITY.SequenceEqual(sanityData))
                {
                    throw new IOException("sanity check failed. Returned value [" + string.Join(",", sanityData) + "] default [" + string.Join(",", BCS_SANITY) + "].");
                }

                if (versionData[0] != BCS_VERSION)
                {
                    throw new IOException(string.Format("Syranex Communication Service version check failed. Returned value {0} default {1}.", versionData[0], BCS_VERSION));
                }

                string errorString = "";
                // Status 0 means success; codes 1 to 3 get set texts, and any other code is
                // reported as unknown.
                switch (receivedData[0])
                {
                    case 1:
                        errorString = "Generic failure";
                        break;
                    case 2:
                        errorString = "Printer not found";
                        break;
                    case 3:
                        errorString = $"Syranex Communication Service version {BCS_VERSION} not supported";
                        break;
                    case 0:
                        break;
                    default:
                        errorString = "Unknown error";
                        break;
                }

                if (receivedData[0] != 0)
                {
                    throw new IOException($"Failed to connect to printer with error code {receivedData[0]}: {errorString}.");
                }
            }
            catch (Exception ex)
            {
                throw new IOException("Exception while connecting to BCS USB device, printer serial: " + SerialNumber + ", connection string: " + DevicePath + ", exception: ", ex);
            }
        }

        /// <summary>
        /// A PICL Lite printer is matched on VID, PID and port;
        /// other printers must match VID, PID and serial number. The first match wins, and no match
        /// throws.
        /// </summary>
        private void SetUsbDevicePathForSelectedPrinter()
        {
            // Only devices exposing USB_GUID are searched, and a null result throws at once.
            var devices = USBDevice.GetDevices(USB_GUID);
            if (devices == null)
            {
                throw new Exception("While connecting to USB device, no devices were found");
            }
            // Cleared before the search so that a failed lookup never leaves the previous device
            // path in place.
            DevicePath = null;
            foreach (var device in devices)
            {
                var isVidMatch = VID == device.VID;
                var isPidMatch = PID == device.PID;
                var isSerialMatch = SerialNumber == device.SerialNumber;
                var isPortMatch = Port == device.Port;

                if (IsPiclLitePrinter)
                {
                    if (!(isVidMatch && isPidMatch && isPortMatch))
                    {
                        continue;
                    }
                    DevicePath = device.DevicePath;
                    break;
                }

                if (isVidMatch && isPidMatch && isSerialMatch)
                {
                    DevicePath = device.DevicePath;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(DevicePath))
            {
                throw new Exception($"while setting USB connection context, the device was not found - serial: {SerialNumber}, vid: {VID}, pid: {PID}, port: {Port}");
            }
        }

        /// <summary>
        /// Sends every file in the package in order. The finally block always sets upgrade mode off
        /// and clears the local flag, even after a failure. Errors are logged and rethrown as a new
        /// Exception carrying the original text.
        /// </summary>
        private void DownloadPiclLiteUpgradePackage(PiclLiteObject piclObject)
        {
            try
            {
                // The MD5 values from the package definition are discarded here.
                ExtractBinFilesFromZipUpgradePackage(piclObject.FileTransferRequest.Location, out var upgradeFilePaths, out var filePrinterLocations, out _);

                for (var index = 0; index < upgradeFilePaths.Length; index++)
                {
                    var filePath = upgradeFilePaths[index];
                    var printerLocation = filePrinterLocations[index];
                    DownloadPiclLiteUpgradeFile(index, filePath, printerLocation);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = $"While downloading upgrade to printer, exception: {ex}";
                ProxyLogger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            finally
            {
                SetPiclLiteUpgradeModeToFalse();
                IsPiclLitePrinterInUpgradeMode = false;
            }
        }

        /// <summary>
        /// Sends one file. Every file after the first waits 2 s and asks for property "0037" first.
        /// The transfer request goes through the writer queue while the file bytes are written
        /// directly, so the 2 s pause inside WritePiclLiteFileTransferPacket is what keeps the
        /// request ahead of the data.
        /// </summary>
        private void DownloadPiclLiteUpgradeFile(int fileIteration, string filePath, string printerLocation)
        {
            if (fileIteration != 0)
            {
                Wait(2*1000); //wait 2 seconds after writing the file before waiting for the device to reply
                WriteAndWaitOnPiclLiteGetUpgradeModeEnable();
            }

            WritePiclLiteFileTransferPacket(filePath, printerLocation);
            WritePiclLiteFileToPipe(filePath);
            WaitOnPiclLiteFileTransferRequest();
        }

        /// <summary>
        /// Unzips the package into a fresh upgrade directory, allowing the files to sit in one
        /// nested folder. It reads the first file whose path contains ".json", case-insensitive, as
        /// the component list. The three output arrays share an index, one entry per listed
        /// component, and every resolved file must have a .bin extension.
        /// </summary>
        private void ExtractBinFilesFromZipUpgradePackage(string upgradePackagePath, out string[] filePaths, out string[] printerLocations, out string[] md5HashValues)
        {
            if (string.IsNullOrWhiteSpace(upgradePackagePath))
            {
                throw new FileNotFoundException("zip upgrade file path was not specified");
            }
            if (!File.Exists(upgradePackagePath))
            {
                throw new FileNotFoundException("zip upgrade file was not found on the path: " + upgradePackagePath);
            }
            // Old contents are deleted first, since ExtractToDirectory would fail on files already
            // present.
            if (Directory.Exists(_syranexPrinterUpgradeDirectoryPath))
            {
                Directory.Delete(_syranexPrinterUpgradeDirectoryPath, true);
            }

            // extract upgrade package zip file, the upgrade file .bin and upgrade definition file .json should be within directory c:\temp\SyranexPrinterUpgrade\Files
            ZipFile.ExtractToDirectory(upgradePackagePath, _syranexPrinterUpgradeDirectoryPath);

            var upgradeFiles = Directory.GetFiles(_syranexPrinterUpgradeDirectoryPath);
            // handle upgrade package that has an additional nested directory
            if (upgradeFiles.Length == 0)
            {
                var subDirectories = Directory.GetDirectories(_syranexPrinterUpgradeDirectoryPath);
                // Falls back to a single subfolder only when the top level holds no files; zero or
                // several subfolders throw.
                if (subDirectories.Length != 1)
                {
                    throw new FileNotFoundException("upgrade file(s) were not found in directory: " + _syranexPrinterUpgradeDirectoryPath + ", or its subdirectory: " + subDirectories[0] + ". Validate upgrade package contents");
                }
                upgradeFiles = Directory.GetFiles(subDirectories[0]);
                if (upgradeFiles.Length == 0)
                {
                    throw new FileNotFoundException("upgrade file(s) were not found in directory: " + _syranexPrinterUpgradeDirectoryPath + ", or its subdirectory: " + subDirectories[0] + ". Validate upgrade package contents");
                }
            }
            var jsonFilePath = upgradeFiles.FirstOrDefault(x => x.ToUpperInvariant().Contains(".JSON"));
            if (string.IsNullOrWhiteSpace(jsonFilePath))
            {
                throw new FileNotFoundException("upgrade definition file (.json) was not found within the upgrade package: " + upgradePackagePath + ". Restore upgrade definition file");
            }
            PiclLiteUpgradePackageComponents? upgrade;
            using (var reader = new StreamReader(jsonFilePath))
            {
                var jsonContent = reader.ReadToEnd();
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                upgrade = serializer.Deserialize<PiclLiteUpgradePackageComponents>(jsonContent);

            }
            if (upgrade == null)
            {
                throw new Exception("upgrade definition file (.json) could not be deserialized for JSON content: " + upgradePackagePath + ". Restore upgrade definition file");
            }

            // An empty component list throws, so callers always get arrays with at least one
            // entry.
            var nrOfUpgradeFiles = upgrade.Components.Count;
            if (nrOfUpgradeFiles == 0)
            {
                throw new Exception("upgrade definition file (.json) did not list any upgrade files to download to the printer: " + upgradePackagePath + ". Restore upgrade definition file");
            }

            filePaths = new string[nrOfUpgradeFiles];
            printerLocations = new string[nrOfUpgradeFiles];
            md5HashValues = new string[nrOfUpgradeFiles];
            for (var i = 0; i < nrOfUpgradeFiles; i++)
            {
                // The first path containing the component name is taken and must then match it
                // exactly as a file name. For example, "a.bin" first matching ".../aa.bin" throws,
                // even if "a.bin" also exists.
                filePaths[i] = upgradeFiles.FirstOrDefault(x => x.Contains(upgrade.Components[i].Name));
                if (filePaths[i] == null)
                {
                    throw new FileNotFoundException("the file name in the upgrade definition file (.json) does not exist in the upgrade package directory: " + upgradePackagePath + ". Restore upgrade package file: " + upgrade.Components[i].Name);
                }
                if (Path.GetFileName(filePaths[i]) != upgrade.Components[i].Name)
                {
                    throw new FileNotFoundException("the file name in the upgrade definition file (.json) does not exist in the upgrade package directory: " + upgradePackagePath + ". Restore upgrade package file: " + upgrade.Components[i].Name);
                }
                printerLocations[i] = upgrade.Components[i].Location;
                md5HashValues[i] = upgrade.Components[i].MD5;
            }
            foreach (var filePath in filePaths)
            {
                var fileExtension = Path.GetExtension(filePath).Trim().ToUpperInvariant();
                if (!fileExtension.Equals(".BIN"))
                {
                    throw new FileNotFoundException("upgrade file extension is not equal to .BIN, extension "+fileExtension+", path: " + filePath);
                }
            }
        }

        /// <summary>
        /// Returns how many file bytes follow the JSON just assembled. For PICL Lite it parses the
        /// value of the "0099" or "009A" get response. For file transfer it uses
        /// FileUploadResponse.FileSize when ServiceResult is set. Other responses, unparsable
        /// values and failed file-transfer parses give 0, which ends the read.
        /// </summary>
        private int GetPiclAnalyticsFileSize(MemoryStream ms)
        {
            var fileSize = 0;
            var piclObjectByteArray = ms.ToArray();
            if (piclObjectByteArray.CompareByteArrays(0, PiclGuidIdentifier.JSON_PiclLite_GUID))
            {
                var piclLiteObject = piclObjectByteArray.CopyToPiclObject<PiclLiteObject>(piclObjectByteArray.Length);
                if (piclLiteObject != null)
                {
                    if (piclLiteObject.PropertyGetResponses != null && piclLiteObject.PropertyGetResponses.Count > 0)
                    {
                        var getResponse = GetPiclLiteAnalyticsPropertyGetResponse(piclLiteObject);
                        if (!string.IsNullOrWhiteSpace(getResponse.ID))
                        {
                            int.TryParse(getResponse.Value, out fileSize);
                        }
                    }

                }

            }
            else if (piclObjectByteArray.CompareByteArrays(0, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID))
            {
                try
                {
                    var piclObject = piclObjectByteArray.CopyToPiclObject<PiclObject>(piclObjectByteArray.Length);
                    if (piclObject != null)
                    {
                        if (piclObject.FileUploadResponse.ServiceResult != null)
                        {
                            fileSize = (int)piclObject.FileUploadResponse.FileSize;
                        }
                    }
                }
                catch { }
            }

            return fileSize;
        }

        private PropertyGetResponse GetPiclLiteAnalyticsPropertyGetResponse(PiclLiteObject piclLiteObject)
        {
            // The "009A" lookup is used only when the "0099" lookup yields no ID.
            var getResponse = piclLiteObject.PropertyGetResponses.FirstOrDefault(x => x.ID.Contains("0099"));
            if (string.IsNullOrWhiteSpace(getResponse.ID))
            {
                getResponse = piclLiteObject.PropertyGetResponses.FirstOrDefault(x => x.ID.Contains("009A"));
            }
            return getResponse;
        }

        /// <summary>
        /// Exact, case-sensitive match against the names of installed Windows services.
        /// </summary>
        private bool IsServiceInstalled(string name)
        {
            // get list of Windows services
            var services = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == name);
             if (services==null)
            {
                return false;
            }

            return true;
        }
        private bool IsServiceRunning(string name)
        {
            // get list of Windows services
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == name);
            // Anything other than Running, including StartPending, counts as not running.
            if (service==null || service.Status!=ServiceControllerStatus.Running)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// When any get request has an ID whose length is not 4, the IDs at positions 1 and 2 are
        /// saved and removed, and the request bytes are rebuilt. Example: [A, X, Y] becomes [A],
        /// with X and Y saved. The list must have at least three entries, or the indexing throws.
        /// </summary>
        private void RemovePiclLiteComponentNotificationRequests(PiclLiteObject piclLiteObject,ref byte[] piclRequest)
        {
            var icsRequest = piclLiteObject.PropertyGetRequests.FirstOrDefault(x => x.ID.Length != _piclLitePropertyRequestIdLength);
            if (!string.IsNullOrEmpty(icsRequest.ID))
            {
                _queryConnectionComponent = piclLiteObject.PropertyGetRequests[1].ID;
                _queryConnectionRequestId = piclLiteObject.PropertyGetRequests[2].ID;
                piclLiteObject.PropertyGetRequests.RemoveRange(1,
                    _piclLitePropertyRequestListWithNotification - 1);
                piclRequest = piclLiteObject.ToByteArray(PiclGuidIdentifier.JSON_PiclLite_GUID);
            }
        }

        /// <summary>
        /// When the first assembled response is PICL Lite with exactly one get response and IDs
        /// were saved, it appends responses carrying those IDs (only ID set) and rewrites the
        /// stream in place. The saved IDs are cleared afterwards in every case, so they apply to
        /// one response only. They are set on the sending thread and read here on the reading
        /// thread.
        /// </summary>
        private void AddPiclLiteComponentNotificationResponses(MemoryStream ms)
        {
            var piclObjectByteArray = ms.ToArray();
            var piclLiteObject = piclObjectByteArray.CopyToPiclObject<PiclLiteObject>(piclObjectByteArray.Length);
            if (piclLiteObject != null && piclLiteObject.PropertyGetResponses != null && piclLiteObject.PropertyGetResponses.Count==1 && !string.IsNullOrEmpty(_queryConnectionComponent) && !string.IsNullOrEmpty(_queryConnectionRequestId))
            {
                var dummyResponse = new PropertyGetResponse();
                dummyResponse.ID = _queryConnectionComponent;
                piclLiteObject.PropertyGetResponses.Add(dummyResponse);
                dummyResponse.ID = _queryConnectionRequestId;
                piclLiteObject.PropertyGetResponses.Add(dummyResponse);
                piclObjectByteArray = piclLiteObject.ToByteArray(PiclGuidIdentifier.JSON_PiclLite_GUID);
                ms.SetLength(0);
                ms.Write(piclObjectByteArray, 0, piclObjectByteArray.Length);

            }
            _queryConnectionComponent = null;
            _queryConnectionRequestId = null;
        }

        /// <summary>
        /// Reads one transfer of up to the buffer's length and returns the byte count. A given
        /// timeout applies to this read only: the previous pipe timeout is put back in finally,
        /// even when the read throws.
        /// </summary>
        private int ReadNextWinUsbPacket(byte[] usbPacket,int? timeout)
        {
            var prevTimeout = InputPipe.Policy.PipeTransferTimeout;
            try
            {
                if (timeout != null)
                {
                    InputPipe.Policy.PipeTransferTimeout = (int)timeout;
                }
                return InputPipe.Read(usbPacket);
            }
            finally
            {
                if (InputPipe != null)
                {
                    if (InputPipe.Policy.PipeTransferTimeout != prevTimeout)
                    {
                        InputPipe.Policy.PipeTransferTimeout = prevTimeout;
                    }
                }
            }
        }

        /// <summary>
        /// Reads PICL Lite replies only. A non-blank file-transfer result sets the completion flag
        /// first and then throws unless it contains "SUCCESS", so the waiting upload stops either
        /// way. The throw also ends the reader task through its catch block. Otherwise, a first get
        /// response with ID "0037" signals the upgrade-mode reply.
        /// </summary>
        private void SetPiclLiteUpgradeModeStatus(byte[] data)
        {
            if (PiclObjectHelper.CompareByteArrays(data, 0, PiclGuidIdentifier.JSON_PiclLite_GUID))
            {
                var response = PiclObjectHelper.CopyToPiclObject<PiclLiteObject>(data, data.Length);
                if (!string.IsNullOrWhiteSpace(response.FileTransferResponse.Result))
                {
                    _piclLiteUpgradeComplete = true;
                    if (!response.FileTransferResponse.Result.ToUpperInvariant().Contains("SUCCESS"))
                    {
                        throw new Exception("While writing PICL Lite upgrade file, upgrade operation failed for printer location: " + response.FileTransferResponse.Location);
                    }
                }
                else
                {
                    if (response.PropertyGetResponses != null && response.PropertyGetResponses.Count > 0 && response.PropertyGetResponses[0].ID == "0037")
                    {
                        _piclLiteUpgradeModeResponse = true;
                    }
                }
            }
        }

        /// <summary>
        /// Queues a get request for "0037", then polls every second until the reader sets the reply
        /// flag, giving up after five minutes.
        /// </summary>
        private void WriteAndWaitOnPiclLiteGetUpgradeModeEnable()
        {
            var piclObjectGet = new PiclLiteObject();
            var idList = new List<PropertyGetRequest>();
            var upgradeModeEnableRequest = new PropertyGetRequest();
            upgradeModeEnableRequest.ID = "0037";
            idList.Add(upgradeModeEnableRequest);
            piclObjectGet.PropertyGetRequests = idList;
            var request = piclObjectGet.ToByteArray(PiclGuidIdentifier.JSON_PiclLite_GUID);
            _packetWriter.WritePacket(request);

            var timestampStart = DateTime.Now;
            // The flag is cleared only after the request has been queued.
            _piclLiteUpgradeModeResponse = false;
            while (!_piclLiteUpgradeModeResponse)
            {
                Wait(1*1000);
                var msElapsed = DateTime.Now.Subtract(timestampStart).TotalMilliseconds;
                if (msElapsed > _timeoutPiclLiteWaitForUpgradeComplete)
                {
                    throw new Exception($"While writing PICL Lite upgrade file, write operation did not return a get property request response packet before timeout (ms): {_timeoutPiclLiteWaitForUpgradeComplete}. Reset printer manually");
                }
            }
        }

        /// <summary>
        /// The request carries the file length, cast to int, and the target location on the
        /// printer.
        /// </summary>
        private void WritePiclLiteFileTransferPacket(string filePath,string printerLocation)
        {
            var fileNameLocationSize = new FileInfo(filePath).Length;
            var fileTransferRequest = new FileTransferRequest((int)fileNameLocationSize, printerLocation);
            var transferRequest = new PiclLiteObject();
            transferRequest.FileTransferRequest = fileTransferRequest;
            var requestByte = transferRequest.ToByteArray(PiclGuidIdentifier.JSON_PiclLite_GUID);
            _packetWriter.WritePacket(requestByte);
            Wait(2 * 1000); //wait 2 seconds after writing the request before we start writing the file contents. It will take time to respond and to erase the flash.
        }

        /// <summary>
        /// Streams the file directly in chunks of up to 1024 bytes, bypassing the writer queue.
        /// </summary>
        private void WritePiclLiteFileToPipe(string filePath)
        {
            using (var fileStream = File.OpenRead(filePath))
            {
                var fileContents = new byte[1024 + 2];
                int bytesRead = 0;
                while ((bytesRead = fileStream.Read(fileContents, 0, 1024)) > 0)
                {
                    if (IsBcsUsbPrinter)
                    {
                        BcsUsbStream.Write(fileContents, 0, bytesRead);
                    }
                    else
                    {
                        OutputPipe.Write(fileContents, 0, bytesRead);
                    }
                }
            }
        }

        /// <summary>
        /// Waits for SetPiclLiteUpgradeModeStatus to report a file-transfer result, polling once a
        /// second for up to five minutes.
        /// </summary>
        private void WaitOnPiclLiteFileTransferRequest()
        {
            var timestampStart = DateTime.Now;
            _piclLiteUpgradeComplete = false;
            while (!_piclLiteUpgradeComplete)
            {
                Wait(1*1000);
                var msElapsed = DateTime.Now.Subtract(timestampStart).TotalMilliseconds;
                if (msElapsed > _timeoutPiclLiteWaitForUpgradeComplete)
                {
                    throw new Exception($"While writing PICL Lite upgrade file, write operation did not return a file transfer request response packet before timeout (ms): {_timeoutPiclLiteWaitForUpgradeComplete}. Reset printer manually");
                }
            }
        }

        /// <summary>
        /// Writes the download request, then the file in 512-byte chunks, directly to the
        /// transport, so the request always goes ahead of the file. Files whose name contains
        /// "I4311" skip the pauses, and for .SWU files of that kind one response is read here on
        /// this thread. Always returns true; failures surface as exceptions.
        /// </summary>
        private bool WritePiclUpgradeFileToPipe(byte[] jsonPiclObjectSerialized,string filePath,bool requiresZeroLengthPacket)
        {
            ProxyLogger.Instance.Debug("Writing upgrade file over USB...");
            if (IsBcsUsbPrinter)
            {
                BcsUsbStream.Write(jsonPiclObjectSerialized, 0, jsonPiclObjectSerialized.Length);
            }
            else
            {
                OutputPipe.Write(jsonPiclObjectSerialized);
            }
            var hasV8Bootloader = Path.GetFileName(filePath).ToUpperInvariant().Contains("I4311");
            if (!hasV8Bootloader)
            {
                Wait(1000);
            }
            using (var fileStream = File.OpenRead(filePath))
            {
                long totalBytesSent = 0;
                var fileContents = new byte[512];
                int bytesRead = 0;
                while ((bytesRead = fileStream.Read(fileContents, 0, 512)) > 0)
                {
                    if (IsBcsUsbPrinter)
                    {
                        BcsUsbStream.Write(fileContents, 0, bytesRead);
                    }
                    else
                    {
                        OutputPipe.Write(fileContents, 0, bytesRead);
                    }

                    totalBytesSent += bytesRead;
                }

                // A zero-length write marks the end when the data filled its last 512-byte block
                // exactly. For example, 1024 bytes sends one, while 1000 bytes or an empty file
                // sends none.
                if (requiresZeroLengthPacket && totalBytesSent > 0 && totalBytesSent%512 == 0)
                {
                    ProxyLogger.Instance.Info($"Total bytes sent ({totalBytesSent}) is a multiple of {512}. Sending ZLP.");
                    var zlp = new byte[0];
                    if (IsBcsUsbPrinter)
                    {
                        BcsUsbStream.Write(zlp, 0, 0);
                    }
                    else
                    {
                        OutputPipe.Write(zlp, 0, 0);
                    }
                }
            }

            var threadId = Thread.CurrentThread.ManagedThreadId;
            ProxyLogger.Instance.Info($"[USB Upgrade Thread {threadId}] Waiting for FileDownloadResponse... | DurationMs={_fileDownloadWaitMilliseconds}");
            // A fixed sleep; nothing here checks whether the reply actually arrived.
            Thread.Sleep(_fileDownloadWaitMilliseconds);
            ProxyLogger.Instance.Info($"[USB Upgrade Thread {threadId}] Done waiting for FileDownloadResponse | DurationMs={_fileDownloadWaitMilliseconds}");
            if (!hasV8Bootloader)
            {
                Wait(1*1000);
            }


            if (hasV8Bootloader && Path.GetExtension(filePath).ToUpperInvariant().Equals(".SWU"))
            {
                ReadPiclResponse(true);
            }

            return true;
        }

        /// <summary>
        /// Spins on DateTime.Now until the interval has passed, keeping the thread busy instead of
        /// sleeping; zero or a negative value returns almost at once.
        /// </summary>
        private void Wait(double timeoutMs)
        {
            var timestampStart = DateTime.Now;
            var timestampEnd = DateTime.Now.AddMilliseconds(timeoutMs);
            while (timestampStart < timestampEnd)
            {
                timestampStart = DateTime.Now;
            }
        }

        /// <summary>
        /// Queues a set of "0037" to "False", then sleeps 5 s so the printer can leave upgrade mode
        /// before more traffic arrives.
        /// </summary>
        private void SetPiclLiteUpgradeModeToFalse()
        {
            var piclObject = new PiclLiteObject();
            var idItem = new PropertySetRequest();
                idItem.ID = "0037";
                idItem.Value = "False";
            var idList = new List<PropertySetRequest>();
                    idList.Add(idItem);
            piclObject.PropertySetRequests = idList;
            var data = piclObject.ToByteArray(PiclGuidIdentifier.JSON_PiclLite_GUID);
            _packetWriter.WritePacket(data);
            Thread.Sleep(_timeoutPiclLiteWaitForUpgradeModeTransition);
        }

        /// <summary>
        /// Reads and dispatches responses until cancelled. Callback errors are logged and the loop
        /// goes on. A read error ends the loop, calls Disconnect and reports the error through the
        /// exception callback.
        /// </summary>
        public void ReadAndProcessPiclPacketsTask()
        {
            try
            {
                while (true)
                {
                    if (_taskCts.Token.IsCancellationRequested)
                    {
                        return;
                    }
                    byte[] response = ReadPiclResponse(true);
                    try
                    {
                        _processPiclPacket(this, response);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Disconnect();
                try
                {
                    _processException(this, ex);
                }
                catch (Exception ex2)
                {
                    ProxyLogger.Instance.Debug(ex);
                    ProxyLogger.Instance.Debug(ex2);
                }
            }
        }

        /// <summary>
        /// Writes queued packets until cancelled. Any exception, from the queue or the transport,
        /// ends the task, calls Disconnect and is reported only if StartProcessingPackets has
        /// installed the exception callback.
        /// </summary>
        public void WritePiclPacketsTask()
        {
            byte[]? packet = null;
            try
            {
                while (true)
                {
                    if (_taskCts.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    packet = _packetWriter.GetNextPacketToWrite();

                    if (IsBcsUsbPrinter)
                    {
                        BcsUsbStream.Write(packet, 0, packet.Length);
                    }
                    else
                    {
                        OutputPipe.Write(packet);
                    }
                }
            }
            catch (Exception ex)
            {
                Disconnect();
                ProxyLogger.Instance.Debug("Cancellation or write exception has cause disconnection");

                try
                {
                    if (_processException != null)
                    {
                        _processException(this, ex);
                    }
                }
                catch (Exception ex2)
                {
                    ProxyLogger.Instance.Error(ex2);
                }
            }
        }
    }
}
