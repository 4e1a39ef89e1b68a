/*
 * Manages one TCP connection to a printer that exchanges PICL packets. Connect opens the socket
 * with a bounded wait, and StartProcessingPackets then starts two long-running tasks: a reader
 * that repeatedly assembles header-prefixed packets through ReadPiclResponse and ReceiveData and
 * hands them to the packet callback, and a writer that drains the PacketWriter queue onto the
 * socket. Direct sends, upgrade file transfers and the writer all hold _sendLock, so their bytes
 * never interleave on the wire, while _lockObject guards socket creation, teardown and task
 * start/stop. Either task ends by disconnecting and reporting its exception, and a Disconnect that
 * arrives during an upgrade transfer is deferred until the transfer ends.
 */
using PICLSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Logging;
using PrintEngine.Logging;
using static PICLSharp.PiclObjectHelper;
using PropertyStructs = PICLSharp.PropertyStructs;

namespace ME.MonitoringEngine
{
    public class NetworkConnectionContext : ConnectionContext
    {
        /// <summary>
        /// Upper bound on the wait in Connect; after 1500 ms without a connection the socket is
        /// closed and a TimedOut SocketException is thrown.
        /// </summary>
        internal const int ConnectTimeoutInMilliseconds = 1500;
        /// <summary>
        /// Largest slice ReceiveAfterPrefix asks ReceiveData for at once, and the cap on its first
        /// allocation, so a large declared payload size is not allocated up front.
        /// </summary>
        private const int ReceiveChunkSize = 64 * 1024;
        /// <summary>
        /// Guards creation and nulling of _printerSocket and the start and stop of the packet
        /// tasks.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Serializes every write to _printerSocket so a queued packet cannot be sent in the middle
        /// of a direct request or an upgrade transfer.
        /// </summary>
        private readonly object _sendLock = new object();
        /// <summary>
        /// Outgoing queue drained by WritePacketsTask; ReceiveData also queues heartbeat requests
        /// here.
        /// </summary>
        private readonly PacketWriter _packetWriter = new PacketWriter();
        /// <summary>
        /// These three callbacks are set by StartProcessingPackets before the tasks start, and are
        /// invoked from the reader, the writer and ReceiveData.
        /// </summary>
        private Action<byte[]> _processPiclPacket;
        private Action<Exception> _processException;
        private Action<bool> _processIsSlowConnection;
        private Socket _printerSocket;
        private Task _readPacketsTask;
        private Task _writePacketsTask;
        /// <summary>
        /// The two flags hold 0 or 1 and are only touched through Interlocked and Volatile, because
        /// the upgrade thread and disconnecting threads read and write them without a shared lock.
        /// </summary>
        private int _upgradeInProgress;
        private int _disconnectDeferred;

        /// <summary>
        /// Component and GUID of the property-get request ReceiveData queues as a keep-alive probe
        /// after 29 silent seconds.
        /// </summary>
        public static string HeartBeatComponent { get { return "MonitoringEngine.Network"; } }
        public static string HeartBeatGUID { get { return "HeartBeat:HeartBeat"; } }

        public NetworkConnectionContext(ConnectionIdentifier connectionId,
            object callbackLock,
            string hostNameOrIpAddress,
            IPAddress ipv4,
            int portNumber,
            bool isPiclLite,
            bool subscribeAllProperties,
            bool getAllProperties)
            : base(connectionId, callbackLock)
        {
            HostNameOrIpAddress = hostNameOrIpAddress;
            IPV4 = ipv4;
            PortNumber = portNumber;
            IsPiclLitePrinter = isPiclLite;
            SubscribeAllProperties = subscribeAllProperties;
            GetAllProperties = getAllProperties;
        }

        public IPAddress IPV4 { get; private set; }
        public int PortNumber { get; private set; }
        public string HostNameOrIpAddress { get; private set; }

        /// <summary>
        /// True only while WriteUpgradeFileToSocket is sending; Disconnect checks it to decide
        /// whether to defer.
        /// </summary>
        public bool IsUpgradeInProgress
        {
            get
            {
                return Volatile.Read(ref _upgradeInProgress) == 1;
            }
        }

        /// <summary>
        /// True when a Disconnect arrived during an upgrade transfer and is waiting for that
        /// transfer's finally block to carry it out.
        /// </summary>
        public bool IsDisconnectDeferred
        {
            get
            {
                return Volatile.Read(ref _disconnectDeferred) == 1;
            }
        }

        /// <summary>
        /// Returns at once if a socket already exists, so repeated calls never open a second
        /// connection.
        /// </summary>
        public override void Connect()
        {
            IPEndPoint remoteEP;

            lock (_lockObject)
            {
                if (_printerSocket != null)
                {
                    return;
                }

                remoteEP = new IPEndPoint(IPV4, PortNumber);
                _printerSocket = new Socket(remoteEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            }

            // The connect is started asynchronously so the wait can be bounded, and it runs
            // outside _lockObject, so threads needing that lock are not held up for up to 1.5 s.
            var ar = _printerSocket.BeginConnect(remoteEP, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeoutInMilliseconds, true))
            {
                _printerSocket.Close();
                throw new SocketException((int)SocketError.TimedOut);
            }

            // EndConnect rethrows any connection error, such as a refused connection, that
            // completed within the wait.
            _printerSocket.EndConnect(ar);
        }

        /// <summary>
        /// Requests that start with the JSON PICL or file-transfer GUID are inspected: one naming a
        /// file to download is handed to DownloadPiclUpgradeFile with WriteUpgradeFileToSocket as
        /// its writer and nothing else is sent, and one carrying property-set requests is held back
        /// about a second. All other bytes go straight to the socket, bypassing the PacketWriter
        /// queue.
        /// </summary>
        public override void SendPiclRequest(byte[] piclRequest)
        {
            var includesPropertySetRequest = false;
            if (CompareByteArrays(piclRequest, 0, PiclGuidIdentifier.JSON_Picl_GUID) ||
                CompareByteArrays(piclRequest, 0, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID))
            {
                var piclObject = CopyToPiclObject<PiclObject>(piclRequest, piclRequest.Length);
                ProxyLogger.Instance.Debug(SerializeObjectToJson(piclObject));

                if (!String.IsNullOrWhiteSpace(piclObject.FileDownloadRequest.Name))
                {
                    DownloadPiclUpgradeFile(CopyToPiclObject<PiclObject>(piclRequest, piclRequest.Length),
                        WriteUpgradeFileToSocket);
                    return;
                }

                if (piclObject.PropertySetRequests != null)
                {
                    includesPropertySetRequest = true;
                }
            }

            if (includesPropertySetRequest)
            {
                // Wait busy-spins the calling thread for 1000 ms before a property-set request
                // goes out.
                Wait(1000);
            }

            lock (_sendLock)
            {
                _printerSocket.Send(piclRequest);
            }
        }

        /// <summary>
        /// Sends the serialized PICL object and then the file contents back to back under
        /// _sendLock, so the writer task cannot slip a packet between them. While the flag is set,
        /// Disconnect only records a request; the finally block clears the flag and, if a
        /// disconnect was recorded, performs it now. Exchange reads and clears _disconnectDeferred
        /// in one step, so a deferred disconnect runs at most once. A send failure still passes
        /// through the finally block before it propagates.
        /// </summary>
        private bool WriteUpgradeFileToSocket(byte[] jsonPiclObjectSerialized, string filePath)
        {
            ProxyLogger.Instance.Info("Writing upgrade file over network...");
            Interlocked.Exchange(ref _upgradeInProgress, 1);
            try
            {
                lock (_sendLock)
                {
                    _printerSocket.Send(jsonPiclObjectSerialized);
                    _printerSocket.SendFile(filePath);
                }
                return true;
            }
            finally
            {
                Interlocked.Exchange(ref _upgradeInProgress, 0);
                if (Interlocked.Exchange(ref _disconnectDeferred, 0) == 1)
                {
                    ProxyLogger.Instance.Warn("Executing deferred disconnect after network upgrade file transfer.");
                    DisconnectInternal();
                }
            }
        }

        public override void Disconnect()
        {
            // Taking one snapshot lets the logging below use a single reference even if another
            // thread nulls _printerSocket meanwhile.
            var socketSnapshot = _printerSocket;
            // Frame 1 is the immediate caller; when GetMethod yields null the log shows "Unknown".
            var callerFrame = new System.Diagnostics.StackFrame(1);
            var callerMethod = callerFrame.GetMethod();
            var callerInfo = callerMethod != null
                ? callerMethod.DeclaringType?.Name + "." + callerMethod.Name
                : "Unknown";

            string remoteEp = "null";
            string localEp = "null";
            string connectedState = "null";
            if (socketSnapshot != null)
            {
                // The socket may be closed concurrently, so reading its properties can throw; the
                // log then shows "disposed/error" instead of failing the disconnect.
                try
                {
                    connectedState = socketSnapshot.Connected.ToString();
                    remoteEp = socketSnapshot.RemoteEndPoint?.ToString() ?? "null";
                    localEp = socketSnapshot.LocalEndPoint?.ToString() ?? "null";
                }
                catch (Exception)
                {
                    connectedState = "disposed/error";
                }
            }

            string warnDetails = "Disconnect called by " + callerInfo + ". " +
                $"ConnectionId={ConnectionId}, " +
                $"ThreadId={Thread.CurrentThread.ManagedThreadId}, " +
                $"SocketIsNull={(socketSnapshot == null)}, " +
                $"Connected={connectedState}, " +
                $"Host={HostNameOrIpAddress ?? "unknown"}, " +
                $"IP={IPV4?.ToString() ?? "unknown"}, " +
                $"Port={Port ?? "unknown"}, " +
                $"PiclLite={IsPiclLitePrinter}, " +
                $"PiclLiteUpgradeMode={IsPiclLitePrinterInUpgradeMode}, " +
                $"ActiveRequests={ConnectionRequestContexts?.Count ?? 0}, " +
                $"RemoteEndPoint={remoteEp}, " +
                $"LocalEndPoint={localEp}";

            ProxyLogger.Instance.Warn(warnDetails);
            // During an upgrade transfer only the deferred flag is set; the socket is torn down
            // later by WriteUpgradeFileToSocket's finally block.
            if (IsUpgradeInProgress)
            {
                ProxyLogger.Instance.Warn("Disconnect requested during upgrade - deferring");
                Interlocked.Exchange(ref _disconnectDeferred, 1);
                return;
            }
            DisconnectInternal();
        }

        /// <summary>
        /// Cancels the PacketWriter first, so the writer task's blocking wait ends, then shuts down
        /// and closes the socket, and finally nulls _printerSocket so a later Connect creates a
        /// fresh socket. The inner lock on the same object is re-entrant under Monitor, so it does
        /// not block. Once the socket is null, later calls return early, so repeated disconnects
        /// are harmless.
        /// </summary>
        private void DisconnectInternal()
        {
            lock (_lockObject)
            {
                try
                {
                    try { _packetWriter.StopWritingPackets(); } catch { }
                    if (_printerSocket == null)
                    {
                        return;
                    }

                    try
                    {
                        // Shutdown is attempted only on a connected socket; any error from it is
                        // logged at debug level and Close still runs.
                        if (_printerSocket != null && _printerSocket.Connected)
                        {
                            _printerSocket.Shutdown(SocketShutdown.Both);
                        }
                    }
                    catch (Exception e)
                    {
                        ProxyLogger.Instance.Debug(e);
                    }

                    _printerSocket.Close();
                }
                finally
                {
                    lock (_lockObject)
                    {
                        _printerSocket = null;
                    }
                }
            }
        }

        public override void StartProcessingPackets(Action<ConnectionContext, byte[]> processPiclPacket,
            Action<ConnectionContext, bool> processIsSlowConnection,
            Action<ConnectionContext, Exception> processException)
        {
            StartPacketProcessingTasks(processPiclPacket, processIsSlowConnection, processException);
        }

        /// <summary>
        /// Binds this context into single-argument callbacks. Packet and slow-connection callbacks
        /// run under the shared CallbackLock with their exceptions logged and swallowed, so a
        /// failing handler does not end the reader task. The exception callback logs normal-close
        /// types as warnings and others as errors, then disconnects and reports under CallbackLock.
        /// This Disconnect may follow one the task already made; DisconnectInternal then returns
        /// early because the socket is null.
        /// </summary>
        public void StartPacketProcessingTasks(Action<ConnectionContext, byte[]> processPiclPacket,
            Action<ConnectionContext, bool> processIsSlowConnection,
            Action<ConnectionContext, Exception> processException)
        {
            StartProcessingPackets(delegate (byte[] packetData)
            {
                try
                {
                    lock (CallbackLock)
                    {
                        processPiclPacket(this, packetData);
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Debug(ex);
                }
            },
            delegate (bool isSlowConnection)
            {
                try
                {
                    lock (CallbackLock)
                    {
                        processIsSlowConnection(this, isSlowConnection);
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Debug(ex);
                }
            },
            delegate (Exception exception)
            {
                if (exception is ConnectionClosedException ||
                    exception is OperationCanceledException ||
                    exception is ObjectDisposedException)
                {
                    ProxyLogger.Instance.Warn("Closing session for " + exception.GetType().Name + ".");
                }
                else
                {
                    ProxyLogger.Instance.Error(exception);
                }
                lock (CallbackLock)
                {
                    Disconnect();
                    processException(this, exception);
                }
            });
        }

        /// <summary>
        /// Callbacks are stored before the tasks start, so neither task can see a null delegate.
        /// Both tasks are LongRunning because each blocks in an endless loop.
        /// </summary>
        public void StartProcessingPackets(Action<byte[]> processPiclPacketDelegate,
            Action<bool> processIsSlowConnectionDelegate,
            Action<Exception> processExceptionDelegate)
        {
            lock (_lockObject)
            {
                _processPiclPacket = processPiclPacketDelegate;
                _processIsSlowConnection = processIsSlowConnectionDelegate;
                _processException = processExceptionDelegate;
                _readPacketsTask = new Task(ReadPacketsTask, TaskCreationOptions.LongRunning);
                _writePacketsTask = new Task(WritePacketsTask, TaskCreationOptions.LongRunning);
                _readPacketsTask.Start();
                _writePacketsTask.Start();
            }
        }

        /// <summary>
        /// Disconnects first, so the blocked tasks fail out: the reader's ReceiveData ends in
        /// ConnectionClosedException and the writer's wait is cancelled. It then waits for both
        /// tasks outside _lockObject; since each task calls Disconnect, which takes that lock,
        /// waiting while holding it would deadlock.
        /// </summary>
        public override void StopPacketProcessingTasks()
        {
            var tasks = new List<Task>();
            try
            {
                lock (_lockObject)
                {
                    Disconnect();
                    if (_readPacketsTask != null)
                    {
                        tasks.Add(_readPacketsTask);
                    }

                    if (_writePacketsTask != null)
                    {
                        tasks.Add(_writePacketsTask);
                    }

                    // Clearing the fields means a second call finds no tasks to wait for.
                    _readPacketsTask = _writePacketsTask = null;
                }

                if (tasks.Count > 0)
                {
                    Task.WaitAll(tasks.ToArray());
                }
            }
            catch (Exception e)
            {
                // WaitAll wraps task failures in an AggregateException, so it is flattened;
                // closed, cancelled or disposed outcomes are expected at shutdown and logged only
                // as warnings.
                IEnumerable<Exception> innerExceptions = e is AggregateException
                    ? ((AggregateException)e).Flatten().InnerExceptions
                    : new Exception[] { e };

                foreach (var ex in innerExceptions)
                {
                    if (ex is OperationCanceledException ||
                        ex is ConnectionClosedException ||
                        ex is ObjectDisposedException)
                    {
                        ProxyLogger.Instance.Warn("Background task shutdown finalized for " + ex.GetType().Name + ".");
                    }
                    else
                    {
                        ProxyLogger.Instance.Error(ex);
                    }
                }
            }
            try
            {
                // The token source is disposed only after the tasks have stopped waiting on its
                // token; any error is logged at debug level.
                _packetWriter.OnPacketWritingStopped();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug("PacketWriter cleanup note: " + ex.Message);
            }
        }

        /// <summary>
        /// Socket.Connected reflects the outcome of the last socket operation, not a live probe of
        /// the peer.
        /// </summary>
        public override bool IsConnected()
        {
            if (_printerSocket == null)
            {
                return false;
            }

            return _printerSocket.Connected;
        }

        public override string DebugDiagnosticsText
        {
            get
            {
                string connected = IsConnected().ToString();
                string hostname = HostNameOrIpAddress;
                string ipAddress = IPV4 == null ? "?" : IPV4.ToString();
                string port = PortNumber.ToString();
                return "Network Connection - " +
                       "Connected = " + connected + ", " +
                       "HostName = " + hostname + ", " +
                       "IpAddress = " + ipAddress + ", " +
                       "Port = " + port;
            }
        }

        /// <summary>
        /// Fills data[offset, offset + totalBytesToRead) and returns totalBytesToRead only once all
        /// of it has arrived; every other exit throws ConnectionClosedException. It polls 5 ms
        /// (5000 µs) at a time and reads at most min(Available, bytes still needed), so it never
        /// consumes bytes of the next packet: needing 10 bytes with 25 available, it takes 10 and
        /// leaves 15 for the next call.
        /// </summary>
        public int ReceiveData(byte[] data, int offset, int totalBytesToRead, bool generateEvents = true)
        {
            var heartBeatRead = false;
            var slowNoticeMsgSent = false;
            int totalReceived = 0;
            int bytesLeftToRead = totalBytesToRead;
            DateTime lastPingTime = DateTime.Now;
            while (true)
            {
                try
                {
                    if (_printerSocket.Poll(5000, SelectMode.SelectRead))
                    {
                        var currentSocket = _printerSocket;
                        if (currentSocket == null)
                        {
                            break;
                        }

                        var socketBytesAvailable = currentSocket.Available;
                        var bytesToReceive = (socketBytesAvailable > bytesLeftToRead) ? bytesLeftToRead : socketBytesAvailable;

                        int bytesReceived = currentSocket.Receive(data, offset + totalReceived,
                            bytesToReceive, SocketFlags.None);

                        // A poll that reports readable but yields zero bytes means the peer closed
                        // the connection.
                        if (bytesReceived == 0)
                        {
                            break;
                        }

                        // Only calls with generateEvents (the reader's header reads) reset the
                        // idle timer and clear a reported slow state; payload reads pass false and
                        // never send heartbeats. lastPingTime is local, so idle time counts from
                        // the start of this call or its last data.
                        if (generateEvents)
                        {
                            lastPingTime = DateTime.Now;
                            if (heartBeatRead)
                            {
                                heartBeatRead = false;
                                _processIsSlowConnection(false);
                            }
                            slowNoticeMsgSent = false;
                        }

                        totalReceived += bytesReceived;
                        bytesLeftToRead -= bytesReceived;

                        if (bytesLeftToRead == 0)
                        {
                            return totalReceived;
                        }
                    }
                    else if (generateEvents)
                    {
                        // Trace: after more than 29 s without data, one heartbeat get request is
                        // queued; from then on this branch is skipped, so after more than 59 s the
                        // slow-connection callback fires once with true, and the next data reports
                        // false.
                        if (DateTime.Now.Subtract(lastPingTime).TotalSeconds > 29 && !slowNoticeMsgSent)
                        {
                            var piclHeartBeatRequest = new PiclObject();
                            piclHeartBeatRequest.PropertyGetRequests = new List<PropertyStructs.Picl.PropertyGetRequest>()
                        {
                            new PropertyStructs.Picl.PropertyGetRequest
                            {
                                Component = HeartBeatComponent,
                                GUID = HeartBeatGUID
                            }
                        };
                            slowNoticeMsgSent = true;
                            _packetWriter.WritePacket(piclHeartBeatRequest.ToByteArray(PiclGuidIdentifier.JSON_Picl_GUID));
                        }
                        else if (DateTime.Now.Subtract(lastPingTime).TotalSeconds > 59 && !heartBeatRead)
                        {
                            heartBeatRead = true;
                            _processIsSlowConnection(true);
                        }
                    }
                }
                catch (ObjectDisposedException ode)
                {
                    // A socket disposed by a concurrent Disconnect ends the loop with a warning
                    // and falls through to the ConnectionClosedException below.
                    string reason = ode.Message.Replace("\r", "").Replace("\n", " ");
                    string msg =
                        "A ReceiveData object was disposed. " +
                        ode.GetType().FullName + ": " + reason;
                    ProxyLogger.Instance.Warn(msg);
                    break;
                }
            }

            // A socket that still exists but is no longer connected is logged and disconnected
            // before the throw.
            if (_printerSocket != null && !_printerSocket.Connected)
            {
                string remoteEp = "unknown/disposed";
                string localEp = "unknown/disposed";
                try
                {
                    remoteEp = _printerSocket.RemoteEndPoint?.ToString() ?? "null";
                    localEp = _printerSocket.LocalEndPoint?.ToString() ?? "null";
                }
                catch (ObjectDisposedException) { }
                catch (Exception e) { remoteEp = "error: " + e.Message; }

                ProxyLogger.Instance.Warn("Detected socket disconnect. " +
                                          $"SocketNull={(_printerSocket == null)}, " +
                                          $"Connected=False, " +
                                          $"RemoteEndPoint={remoteEp}, " +
                                          $"LocalEndPoint={localEp}");
                Disconnect();
            }
            throw new ConnectionClosedException("Disconnected");
        }

        /// <summary>
        /// Reads the fixed-size header, takes the Int32 payload size at Offset.Size in the
        /// platform's byte order, and returns header plus payload as one array. For a file-transfer
        /// packet whose upload response names a file, FileSize more bytes follow and are appended
        /// as well. Between steps a lost connection raises a plain Exception.
        /// </summary>
        public override byte[] ReadPiclResponse(bool generateEvents, int? timeout = null)
        {
            var header = new byte[(int)PiclPacket.Offset.PiclResponsePayload];
            // generateEvents is passed only for the header, so heartbeats and slow notices occur
            // only while waiting for a new packet to start.
            ReceiveData(header, 0, header.Length, generateEvents);

            if (!IsConnected())
            {
                throw new Exception("While reading PICL response, network socket is not connected");
            }
            var payloadSize = BitConverter.ToInt32(header, (int)PiclPacket.Offset.Size);
            byte[] readBuffer = ReceiveAfterPrefix(header, payloadSize);

            if (!IsConnected())
            {
                throw new Exception("While reading PICL response, network socket is not connected");
            }

            if (CompareByteArrays(header, 0, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID))
            {
                if (!String.IsNullOrWhiteSpace(CopyToPiclObject<PiclObject>(readBuffer,
                    readBuffer.Length).FileUploadResponse.FileName))
                {
                    int fileSize = (int)ToPiclObject<PiclObject>(readBuffer).FileUploadResponse.FileSize;
                    readBuffer = ReceiveAfterPrefix(readBuffer, fileSize);
                }
            }
            if (!IsConnected())
            {
                throw new Exception("While reading PICL response, network socket is not connected");
            }

            // The log tag uses the first 8 characters of the connection GUID; with no ConnectionId
            // the prefix is null and the tag is just "NET:".
            var idStr = ConnectionId?.ConnectionGuid.ToString();
            var prefix = idStr?.Substring(0, Math.Min(8, idStr.Length));
            PiclLogger.LogPiclResponse(readBuffer, $"NET:{prefix}");
            return readBuffer;
        }

        /// <summary>
        /// Returns a new array holding prefix followed by count bytes from the socket, and rejects
        /// a negative count or one whose total would pass int.MaxValue. The buffer grows by
        /// doubling, capped at the exact final size. Trace with a prefix of 20 and a count of
        /// 200,000: it starts at 65,556, grows to 131,112, then to min(200,020, 262,224) = 200,020,
        /// which is the exact total. A count of 0 returns a copy of prefix.
        /// </summary>
        private byte[] ReceiveAfterPrefix(byte[] prefix, int count)
        {
            if (count < 0 || count > int.MaxValue - prefix.Length)
            {
                throw new InvalidDataException("Invalid PICL packet size: " + count);
            }

            var buffer = new byte[prefix.Length + Math.Min(count, ReceiveChunkSize)];
            Buffer.BlockCopy(prefix, 0, buffer, 0, prefix.Length);
            int filled = prefix.Length;
            int remaining = count;
            while (remaining > 0)
            {
                int next = Math.Min(remaining, ReceiveChunkSize);
                if (buffer.Length < filled + next)
                {
                    long grown = Math.Max((long)buffer.Length * 2, (long)filled + next);
                    Array.Resize(ref buffer, (int)Math.Min((long)filled + remaining, grown));
                }

                ReceiveData(buffer, filled, next, false);
                filled += next;
                remaining -= next;
            }

            return buffer;
        }

        /// <summary>
        /// Loops until any exception ends it, then logs by type, disconnects, and reports through
        /// _processException; a failure inside that report is logged rather than rethrown.
        /// </summary>
        private void ReadPacketsTask()
        {
            try
            {
                while (true)
                {
                    var readBuffer = ReadPiclResponse(true);
                    _processPiclPacket(readBuffer);
                }
            }
            catch (Exception e)
            {
                if (e is ConnectionClosedException)
                {
                    string connClosedMsg =
                        "A ReadPacketsTask connection was closed. " +
                        e.GetType().FullName + ": " + e.Message;
                    ProxyLogger.Instance.Warn(connClosedMsg);
                }
                else if (e is OperationCanceledException || e is ObjectDisposedException)
                {
                    string nonErrorMsg =
                        "ReadPacketsTask is ending due to " +
                        e.GetType().FullName + ": " + e.Message;
                    ProxyLogger.Instance.Warn(nonErrorMsg);
                }
                else
                {
                    ProxyLogger.Instance.Error(e);
                }
                Disconnect();

                try
                {
                    _processException(e);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// The send buffer setting applies to the shared socket, so it also affects SendPiclRequest
        /// and upgrade sends. Each packet waits in GetNextPacketToWrite; a cancel from
        /// DisconnectInternal surfaces there as OperationCanceledException and takes the warning
        /// path.
        /// </summary>
        private void WritePacketsTask()
        {
            _printerSocket.SendBufferSize = 0;
            try
            {
                while (true)
                {
                    var nextPacket = _packetWriter.GetNextPacketToWrite();
                    lock (_sendLock)
                    {
                        _printerSocket.Send(nextPacket);
                    }
                }
            }
            catch (Exception e)
            {
                if (e is OperationCanceledException || e is ObjectDisposedException)
                {
                    string nonErrorMsg =
                        "WritePacketsTask is ending due to " +
                        e.GetType().FullName + ": " + e.Message;
                    ProxyLogger.Instance.Warn(nonErrorMsg);
                }
                else
                {
                    ProxyLogger.Instance.Error(e);
                }
                Disconnect();

                try
                {
                    _processException(e);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// Busy-waits, reading DateTime.Now repeatedly until timeoutMs milliseconds have passed,
        /// and occupies the calling thread the whole time.
        /// </summary>
        private void Wait(double timeoutMs)
        {
            var start = DateTime.Now;
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (start < until)
            {
                start = DateTime.Now;
            }
        }
    }
}
