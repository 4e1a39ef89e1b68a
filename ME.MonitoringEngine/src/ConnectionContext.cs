/*
 * Holds the transport-independent state of one printer connection, which concrete subclasses
 * extend with connect, read, write and packet-processing operations. It tracks connection requests
 * from client AppDomains, two per-client sets of pending-notification flags, and a map from device
 * records to increasing sequence numbers. That map lets the records be replayed in order to
 * requests that arrive later. AddConnectionRequest and RemoveConnectionRequest keep the flag sets
 * in step with which clients still hold requests. No member here takes a lock, although
 * CallbackLock is exposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PrintEngine.Logging;
using PICLSharp;

namespace ME.MonitoringEngine {
    /// <summary>
    /// Plain property bag with no validation; the hash and the version are kept as text.
    /// </summary>
    public class PiclLiteUpgradePackageComponent {
        public String Name { get; set; }
        public String MD5 { get; set; }
        public String Version { get; set; }
        public String Location { get; set; }
    }
    public class PiclLiteUpgradePackageComponents {
        public List<PiclLiteUpgradePackageComponent> Components { get; set; }
    }
    /// <summary>
    /// Represents a connection to a PICL-capable printer
    /// </summary>
    public abstract class ConnectionContext {
        public const string _syranexPrinterUpgradeDirectoryPath = @"c:\temp\SyranexPrinterUpgrade\Files";
        /// <summary>
        /// Backing counter for GetNextDeviceRecordNumber. It starts at 0, so the first number
        /// handed out is 1.
        /// </summary>
        private long _nextDeviceRecordId;
        private string _serialNumber;
        private string _port;
        private string _firmwareDriver;

        private readonly List<ConnectionRequestContext> _connectionRequestContexts = new List<ConnectionRequestContext>();
        /// <summary>
        /// A read-only wrapper built once in the constructor. It reflects later adds and removes on
        /// the list rather than taking a snapshot.
        /// </summary>
        private readonly ReadOnlyCollection<ConnectionRequestContext> _readonlyConnectionRequestContexts;
        /// <summary>
        /// Keyed with AppDomainClientIdentifierComparer, so membership follows that comparer rather
        /// than reference identity.
        /// </summary>
        private readonly HashSet<AppDomainClientIdentifier> _hasOutstandingConnectionStatusNotification = new HashSet<AppDomainClientIdentifier>(AppDomainClientIdentifierComparer.Instance);
        private readonly HashSet<AppDomainClientIdentifier> _hasOutstandingDeviceRecordsAvailableNotification = new HashSet<AppDomainClientIdentifier>(AppDomainClientIdentifierComparer.Instance);
        /// <summary>
        /// Maps each device record to its sequence number. Keys compare with
        /// DeviceRecordIdComparer, so two records it treats as equal share one entry.
        /// </summary>
        private readonly Dictionary<DeviceRecord, long> _deviceRecords = new Dictionary<DeviceRecord, long>(DeviceRecordIdComparer.Instance);

        public abstract bool IsConnected();

        public ConnectionContext(ConnectionIdentifier connectionId, object callbackLock) {
            ConnectionId = connectionId;
            CallbackLock = callbackLock;
            _readonlyConnectionRequestContexts = _connectionRequestContexts.AsReadOnly();
        }

        public Dictionary<DeviceRecord, long> DeviceRecords => _deviceRecords;

        public string SerialNumber {
            get => _serialNumber;
            set => _serialNumber = value;
        }

        public string Port {
            get => _port;
            set => _port = value;
        }

        public string FirmwareDriver {
            get => _firmwareDriver;
            set => _firmwareDriver = value;
        }

        public ConnectionIdentifier ConnectionId { get; private set; }

        public bool IsSlowConnection { get; set; }

        public bool IsPiclLitePrinter { get; set; }

        public bool IsBcsUsbPrinter { get; set; }

        public bool IsPiclLitePrinterInUpgradeMode { get; set; }

        /// <summary>
        /// A file-transfer or polled result of this connection's printer, which
        /// MonitoringEngineService splices into its next single-response packet under the
        /// connection's lock.
        /// </summary>
        public string LastRequestResponseValue { get; set; }

        public string LastRequestResponseStatus { get; set; }

        public PiclObject LastRequestResponsePiclObject { get; set; }

        /// <summary>
        /// Collection of connection requests from all AppDomains
        /// </summary>
        public ReadOnlyCollection<ConnectionRequestContext> ConnectionRequestContexts => _readonlyConnectionRequestContexts;

        // If a connection is already opened we can still issue command to check
        // if all properties are subscribed or queried for
        public bool SubscribeAllProperties { get; set; }
        public bool GetAllProperties { get; set; }

        public object CallbackLock { get; private set; }

        /// <summary>
        /// Interlocked gives concurrent callers distinct, increasing numbers: 1, 2, 3 and so on.
        /// </summary>
        public long GetNextDeviceRecordNumber() => Interlocked.Increment(ref _nextDeviceRecordId);

		public abstract void Disconnect();
        
        public abstract void StopPacketProcessingTasks();

        public abstract string DebugDiagnosticsText { get; }

        /// <summary>
        /// On connection all the device records generated for other app-domain clients (for the same printer) are sent/requeued.
        /// </summary>
        public void AddConnectionRequest(ConnectionRequestContext connectionRequest) {
            // Replay happens only when the exact type is not DefaultConnectionContext and at least
            // one request already exists; the first request gets nothing appended. Records are
            // appended by ascending sequence number: stored values 3, 1, 2 append the records
            // numbered 1, then 2, then 3.
            if ((GetType() != typeof(DefaultConnectionContext)) && (_connectionRequestContexts.Count > 0)) {
                var orderedDeviceRecords = DeviceRecords.OrderBy(item => item.Value);
                var deviceRecords = orderedDeviceRecords.Select(item => item.Key);
                connectionRequest.DeviceRecords.AddRange(deviceRecords);
            }

            // Both flags for this client are cleared before the add. A client registering again
            // therefore starts with no pending notifications, even if it still has other requests.
            ClearOutstandingConnectionStatusNotification(connectionRequest.AppDomainClientId);
            ClearOutstandingDeviceRecordsAvailableNotification(connectionRequest.AppDomainClientId);
            _connectionRequestContexts.Add(connectionRequest);
        }

        public void RemoveConnectionRequest(ConnectionRequestContext connectionRequestContext) {
            // If the request is not in the list, Remove does nothing, but the flag cleanup below
            // still runs for its client.
            _connectionRequestContexts.Remove(connectionRequestContext);
            var appDomainClientId = connectionRequestContext.AppDomainClientId;
            // Flags survive while any other request from the same client remains; they are dropped
            // only along with its last request.
            if (_connectionRequestContexts.Any(x => x.AppDomainClientId == appDomainClientId)) { return; }
            if (_hasOutstandingConnectionStatusNotification.Contains(appDomainClientId)) {
                _hasOutstandingConnectionStatusNotification.Remove(appDomainClientId);
            }
            if (_hasOutstandingDeviceRecordsAvailableNotification.Contains(appDomainClientId)) {
                _hasOutstandingDeviceRecordsAvailableNotification.Remove(appDomainClientId);
            }
        }

        public bool HasOutstandingConnectionStatusNotification(AppDomainClientIdentifier appDomainClientId) {
            return _hasOutstandingConnectionStatusNotification.Contains(appDomainClientId);
        }

        public bool HasOutstandingDeviceRecordsAvailableNotification(AppDomainClientIdentifier appDomainClientId) {
            return _hasOutstandingDeviceRecordsAvailableNotification.Contains(appDomainClientId);
        }

        /// <summary>
        /// Idempotent: setting the flag twice for the same client still leaves one entry.
        /// </summary>
        public void SetHasOutstandingConnectionStatusNotification(AppDomainClientIdentifier appDomainClientId) {
            if (_hasOutstandingConnectionStatusNotification.Contains(appDomainClientId) == false) {
                _hasOutstandingConnectionStatusNotification.Add(appDomainClientId);
            }
        }

        public void SetHasOutstandingDeviceRecordsAvailableNotification(AppDomainClientIdentifier appDomainClientId) {
            if (_hasOutstandingDeviceRecordsAvailableNotification.Contains(appDomainClientId) == false) {
                _hasOutstandingDeviceRecordsAvailableNotification.Add(appDomainClientId);
            }
        }

        public void ClearOutstandingConnectionStatusNotification(AppDomainClientIdentifier appDomainClientId) {
            if (_hasOutstandingConnectionStatusNotification.Contains(appDomainClientId)) {
                _hasOutstandingConnectionStatusNotification.Remove(appDomainClientId);
            }
        }

        public void ClearOutstandingDeviceRecordsAvailableNotification(AppDomainClientIdentifier appDomainClientId) {
            if (_hasOutstandingDeviceRecordsAvailableNotification.Contains(appDomainClientId)) {
                _hasOutstandingDeviceRecordsAvailableNotification.Remove(appDomainClientId);
            }
        }

        /// <summary>
        /// timeout is optional, and null is passed through to the implementation unchanged.
        /// </summary>
        public abstract byte[] ReadPiclResponse(bool generateEvents, int? timeout = null);

        public abstract void SendPiclRequest(byte[] piclRequest);

		public abstract void Connect();

		/// <summary>
		/// Implementations receive three callbacks: one taking each PICL packet, one taking the
		/// slow-connection flag, and one taking exceptions.
		/// </summary>
		public abstract void StartProcessingPackets(Action<ConnectionContext, byte[]> processPiclPacket, Action<ConnectionContext, bool> processIsSlowConnection, Action<ConnectionContext, Exception> processException);

        /// <summary>
        /// Returns a new array, empty when the client has no requests, so callers can iterate it
        /// while the list changes.
        /// </summary>
        public ConnectionRequestContext[] GetConnectionRequestContexts(AppDomainClientIdentifier appDomainClientId) {
            return _connectionRequestContexts.Where(x => x.AppDomainClientId == appDomainClientId).ToArray();
        }

        public ConnectionRequestContext[] GetAllConnectionRequestContexts() {
            return _connectionRequestContexts.ToArray();
        }

        /// <summary>
        /// Does nothing when the requested name is null, empty or whitespace. Any exception,
        /// including one from a null object or a null FileDownloadRequest, is logged at debug level
        /// and swallowed, so callers never see a failure.
        /// </summary>
        public void DownloadPiclUpgradeFile(PiclObject jsonPiclObject, Func<byte[], string, bool> upgradePrinterUsingConnectionContext) {
            try {
                if (string.IsNullOrWhiteSpace(jsonPiclObject.FileDownloadRequest.Name) == false) {
                    var fileName = jsonPiclObject.FileDownloadRequest.Name;

                    var fileInfo = new FileInfo(fileName);

				    // Only the file-name part goes into the rebuilt request, e.g. a name of
				    // C:\dir\fw.bin becomes fw.bin. The callback still receives the full original
				    // name.
				    var fileDownloadRequest =
                        new PICLSharp.PropertyStructs.Picl.FileDownloadRequestStructure(fileInfo.Name,
                            jsonPiclObject.FileDownloadRequest.Location,
                            jsonPiclObject.FileDownloadRequest.FileSize,
                            jsonPiclObject.FileDownloadRequest.HashType,
                            jsonPiclObject.FileDownloadRequest.Hash);

                    // The caller's PiclObject is modified in place and keeps the rebuilt request
                    // afterward.
                    jsonPiclObject.FileDownloadRequest = fileDownloadRequest;
                    // Serialized under the file-transfer GUID rather than the plain JSON PICL one.
                    var data =
                        jsonPiclObject.ToByteArray(PiclGuidIdentifier.JSON_PiclFileTransfer_GUID);
                    upgradePrinterUsingConnectionContext(data, fileName);                 
                }
            } catch (Exception ex) {
                ProxyLogger.Instance.Debug($"While downloading upgrade file, exception: {ex}");
            }
        }
    }
}
