/*
 * Hosts a single monitoring engine that clients drive through string-named commands: Execute looks
 * a command up in a table and runs its handler under one client lock, and
 * StartMonitoringEngineService starts the background loops once. Start-monitoring commands park a
 * connection request on a placeholder default connection and queue it. The USB and network loops
 * then either attach that request to a matching live connection or boot a new one. Incoming
 * printer packets become device records or query replies, and client callbacks are queued for a
 * separate notification loop. Shared maps and lists are locked in a fixed order: request map,
 * active list, default connection, then one connection.
 */
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PrintEngine.Logging;
using static ME.MonitoringEngineShared.PropertyKeys;
using PICLSharp;
using PICLSharp.PropertyStructs.Picl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using PiclLiteStructs = PICLSharp.PropertyStructs.PiclLite;
namespace ME.MonitoringEngine
{
    /// <summary>
    /// Marked serializable, but every field of the class is static or const, so the single Instance
    /// only routes calls into shared static state and methods.
    /// </summary>
    [Serializable]
    public class MonitoringEngineService : IMonitoringEngineService_1
    {
        /// <summary>
        /// The one instance exposed to hosts; the private constructor keeps other code from
        /// creating more.
        /// </summary>
        public static MonitoringEngineService Instance { get { return _instance; } }

        /// <summary>
        /// Created during static initialization, before the static fields declared after it; the
        /// constructor is empty and touches none of them, so that order does no harm.
        /// </summary>
        private static readonly MonitoringEngineService _instance = new MonitoringEngineService();

        /// <summary>
        /// Reported back in the StartMonitoringServiceCommandResult and written to the log once
        /// logging is configured.
        /// </summary>
        private const int _monitoringEngineServiceVersion = 7;
        /// <summary>
        /// Guards start-up and every Execute call, so command handlers run one at a time; the
        /// background loops never take it and rely on the finer locks instead.
        /// </summary>
        private static readonly object _clientLockObject = new object();
        /// <summary>
        /// Fixed output file names for PICL Lite analytics data;
        /// SetPiclLiteFileTransferResponseValues picks one by which response ID it found, and
        /// WritePrinterAnalyticsFile writes the payload bytes under that name.
        /// </summary>
        private const string _lifetimeAnalyticsFileNameLz4 = "AnalyticsLifetime.lz4";
        private const string _snapshotAnalyticsFileNameLz4 = "AnalyticsSnapshot.lz4";
        private MonitoringEngineService()
        {
        }

        /// <summary>
        /// Milliseconds a boot handshake may run before it fails; the longer value applies only to
        /// USB connections flagged as BCS printers, and PICL Lite boots always use the default.
        /// </summary>
        private const int _bootTimeoutDefault = 5000;
        private const int _bootTimeoutBcs = 8000;
        /// <summary>
        /// Shared base list of boot property requests; BootNewPiclConnection copies it before
        /// adding its per-boot marker request, so a boot never changes the shared list.
        /// </summary>
        private static readonly List<PropertyGetRequest> _bootPiclRequests = new List<PropertyGetRequest>();

        /// <summary>
        /// Starts the engine at most once per process: the first call configures logging and
        /// launches the background loops, and later calls only report the version. It returns true
        /// in every case, with the version result in the out parameters.
        /// </summary>
        public bool StartMonitoringEngineService(string argumentsTypeId, byte[] argumentsAsJsonBytes, out string commandResultTypeId, out byte[] commandResultsAsJsonBytes)
        {
            // Arguments arrive as a type id plus JSON bytes and are decoded before the lock;
            // LogsPath is the only value read from them.
            var commandArguments = StartMonitoringServiceCommand.Create(argumentsTypeId, argumentsAsJsonBytes);

            lock (_clientLockObject)
            {
                // The flag is read and set inside the client lock, so two concurrent first calls
                // cannot both start the loops.
                if (!_monitoringEngineWasStarted)
                {
                    // A logging setup failure, such as a missing settings file, is caught here and
                    // does not stop the engine from starting.
                    try
                    {
                        var logsFolder = commandArguments.LogsPath;
                        ConfigureLogging(logsFolder, _monitoringEngineServiceVersion);
                    }
                    catch(Exception exception)
                    {
                        var logger = Path.Combine(commandArguments.LogsPath, "MonitoringEngineException.log");
                    }


                    // The task wraps RunMonitoringEngineTasks, which starts the USB, network and
                    // notification loops and then idles forever.
                    _monitoringEngineTask = new System.Threading.Tasks.Task(RunMonitoringEngineTasks);
                    _monitoringEngineTask.Start();
                    // Set only after the task has started, still under the lock.
                    _monitoringEngineWasStarted = true;
                }
            }

            // The result carries the version constant so the caller can tell which engine version
            // it reached.
            commandResultTypeId = StartMonitoringServiceCommandResult.CommandResultTypeId;
            commandResultsAsJsonBytes = new StartMonitoringServiceCommandResult(_monitoringEngineServiceVersion).Serialize();
            return true;
        }

        /// <summary>
        /// Entry point for every client command. It checks that commandId names an entry in
        /// _commandMappings and reads the client id when one is sent. When the id is absent but the
        /// stub needs one, it rejects the call with "invalid arguments". Under the client lock the
        /// id must match a connected client; the stub then decodes the arguments and runs the
        /// handler, whose result type and bytes come back through the out parameters.
        /// </summary>
        public bool Execute(byte[] appDomainClientIdAsJson, string commandId, string commandArgsId, byte[] commandArgsAsJson, MarshalByRefObject commandCallback, out string commandResultsTypeId, out byte[] commandResultsAsJson)
        {
            var pass = true;
            if (string.IsNullOrWhiteSpace(commandId))
            {
                pass = false;
            }
            else if (!_commandMappings.ContainsKey(commandId))
            {
                pass = false;
            }

            // A missing id passes only when the stub's NeedsAppDomainClientId is false; a client
            // has no id until ConnectToMonitoringService creates one.
            AppDomainClientIdentifier appDomainClientId = null;
            var commandStub = pass ? _commandMappings[commandId] : null;
            if (pass)
            {
                if (appDomainClientIdAsJson == null)
                {
                    pass = !commandStub.NeedsAppDomainClientId;
                }
                else
                {
                    // The id arrives as JSON bytes and is rebuilt here; whether it names a known
                    // client is checked later, under the lock.
                    appDomainClientId = AppDomainClientIdentifier.Create(appDomainClientIdAsJson);
                }
            }

            // Both validation failures share one generic "invalid arguments" result and return
            // false without running any handler.
            if (!pass)
            {
                commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                commandResultsAsJson = new GenericCommandResult(new[] { "invalid arguments" }).Serialize();
                return false;
            }

            // Holding the client lock across lookup and handler keeps _appDomainClients stable
            // while a handler reads or changes it, for example when ConnectToMonitoringService
            // adds a client or DisconnectFromMonitoringService removes one.
            lock (_clientLockObject)
            {

                AppDomainClientContext appDomainClientContext;
                if (appDomainClientId == null)
                {
                    appDomainClientContext = null;
                }
                else if (_appDomainClients.ContainsKey(appDomainClientId))
                {
                    appDomainClientContext = _appDomainClients[appDomainClientId];
                }
                else
                {
                    commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                    commandResultsAsJson = new GenericCommandResult(new[] { "invalid app domain client id" }).Serialize();
                    return false;
                }

                // The stub turns commandArgsId and commandArgsAsJson into the typed command and
                // calls the mapped handler; its bool is stored in pass, and Execute returns true
                // once the handler has run.
                pass = commandStub.Execute(appDomainClientId, appDomainClientContext, commandArgsId, commandArgsAsJson, commandCallback, out commandResultsTypeId, out commandResultsAsJson);
            }

            return true;
        }

        public void Disconnect()
        {
            // there is no reason to do anything
        }

        /// <summary>
        /// Returns the client-side object as a MarshalByRefObject so it can be handed across an
        /// application domain boundary.
        /// </summary>
        public static MarshalByRefObject CreateMonitoringEngineServiceClient()
        {
            return new MonitoringEngineServiceClient();
        }

        /// <summary>
        /// Points log4net at the given folder and installs a log4net-backed logger into
        /// ProxyLogger, which every Logger call in this class goes through.
        /// </summary>
        private void ConfigureLogging(string logsFolder, int version)
        {
            // Set before the configuration is loaded so the settings file can refer to the
            // logsFolder property when it builds file paths.
            log4net.GlobalContext.Properties["logsFolder"] = logsFolder; // format: "c:\\logs"

            // The settings XML is read from the application base directory; if it is missing,
            // File.ReadAllBytes throws and the caller's catch absorbs the failure.
            using (var memoryStream = new MemoryStream(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net-settings.xml"))))
            {
                log4net.Config.XmlConfigurator.Configure(memoryStream);
            }
            // The logger is named after this class and then becomes the process-wide target of
            // ProxyLogger.
            var log4Netlogger = new Log4NetLogger(log4net.LogManager.GetLogger(typeof(MonitoringEngineService)));
            ProxyLogger.Configure(log4Netlogger);

            // First message written through the new configuration, recording the engine version
            // passed in.
            log4Netlogger.InfoFormat("The Monitoring Engine at version {0} has added logging", version);
        }

        /// <summary>
        /// A new client id is always created, whatever id came in, and the stored callback is null
        /// when the object is not an IMonitoringEngineServiceCallback_1.
        /// </summary>
        private static bool ConnectToMonitoringService(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, ConnectToMonitoringServiceCommand commandArguments, MarshalByRefObject applicationCallback, out string commandResultsTypeId, out byte[] commandResultsAsJsonBytes)
        {
            // Interlocked.Increment returns the new value, so with the counter starting at 1 the
            // first client gets session number 2, the next 3, and so on.
            var appDomainSessionId = Interlocked.Increment(ref _nextAppDomainSessionId);
            // A fresh GUID together with the session number makes each connect call a distinct
            // client, even when the same caller connects twice.
            appDomainClientId = new AppDomainClientIdentifier(Guid.NewGuid(), appDomainSessionId);
            // Notifications for this client take their callback from this context; when it is
            // null, ProcessNotificationRequestsTask catches the failed delivery and logs it at
            // debug level.
            _appDomainClients[appDomainClientId] = new AppDomainClientContext(appDomainClientId, commandArguments.AppName, commandArguments.ConnectionName, applicationCallback as IMonitoringEngineServiceCallback_1);

            commandResultsTypeId = ConnectToMonitoringEngineServiceCommandResult.CommandResultTypeId;
            // The new id is returned so the client can send it with every later command.
            commandResultsAsJsonBytes = new ConnectToMonitoringEngineServiceCommandResult(appDomainClientId).Serialize();
            return true;
        }

        private static bool DisconnectFromMonitoringService(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, DisconnectFromMonitoringServiceCommand commandArguments, MarshalByRefObject applicationCallback, out string commandResultsTypeId, out byte[] commandResultsAsJsonBytes)
        {
            // Disconnects a client by stopping every connection request it owns and then
            // forgetting the client. pass turns false if any stop fails or throws, and the text of
            // each thrown exception is returned.
            var pass = true;
            var commandsAndResults = new List<ConnectionRequestContext>();
            var errors = new List<string>();
          
            // Requests are gathered first under the list and connection locks and stopped
            // afterwards, so StopMonitoringDevice can take the request map lock before the active
            // list lock in its usual order.
            lock (_activeConnections)
            {
                foreach (var connectionContext in _activeConnections)
                {
                    lock (connectionContext)
                    {
                        var connectionRequestContexts = connectionContext.GetConnectionRequestContexts(appDomainClientId);
                        // GetConnectionRequestContexts returns this client's requests only; null
                        // and empty results both mean this connection holds none of them.
                        if (connectionRequestContexts == null) continue;
                        if (connectionRequestContexts.Length < 1) continue;
                        commandsAndResults.AddRange(connectionRequestContexts);
                    }
                }
            }

            foreach (var commandAndResults in commandsAndResults)
            {
                try
                {
                    var commandArgs = new StopMonitoringDeviceCommand(commandAndResults.ConnectionRequestId);
                    // Each stop goes through the normal stop path, so a connection left with no
                    // requests is disconnected there and its packet tasks are stopped.
                    var success = StopMonitoringDevice(appDomainClientId, appDomainClientState, commandArgs, null, out var _, out var _);
                    pass &= success;
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                    errors.Add(exception.ToString());
                    pass = false;
                }
            }

            // The client is removed even when some stops failed, so Execute rejects its id from
            // now on.
            _appDomainClients.Remove(appDomainClientId);

            // Both branches return a GenericCommandResult; only the failure branch carries the
            // collected exception texts.
            if (pass)
            {
                commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                commandResultsAsJsonBytes = new GenericCommandResult().Serialize();
            }
            else
            {
                commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                commandResultsAsJsonBytes = new GenericCommandResult(errors.ToArray()).Serialize();
            }
            return pass;
        }

        /// <summary>
        /// Builds a plain-text report of connected clients and of every connection request on every
        /// active connection, optionally logs it, and returns it in a GenericCommandResult. It
        /// reads _appDomainClients without a lock of its own and relies on Execute's client lock.
        /// </summary>
        private static bool PrintDebugDiagnostics(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, PrintDebugDiagnosticsCommand commandArguments, MarshalByRefObject applicationCallback, out string commandResultsTypeId, out byte[] commandResultsAsJsonBytes)
        {
            var commandAndResultsList = new List<ConnectionRequestContext>();
            // Maps each request id to the text shown under Connection Details; it is filled while
            // the connection locks are held, so the formatting below can run after they are
            // released.
            var commandConnectionDebugTextDictionary = new Dictionary<ConnectionIdentifier, string>();
            var diagnosticText = new StringBuilder(2048);



            // MONITORING ENGINE CLIENTS
            if (_appDomainClients.Keys.Count < 1)
            {
                diagnosticText.AppendLine("Monitoring Engine Clients - None");
            }
            else
            {
                diagnosticText.AppendLine("Monitoring Engine Clients");
            }

            // Clients are numbered from 1 in dictionary enumeration order, which has no meaning
            // beyond this report.
            var appDomainClientNumber = 0;
            foreach (var appDomainClientIteratorKvp in _appDomainClients)
            {
                appDomainClientNumber++;

                var appDomainClientIteratorContext = appDomainClientIteratorKvp.Value;
                var currentAppDomainClientId = appDomainClientIteratorContext.AppDomainClientId;
                var currentAppName = appDomainClientIteratorContext.AppName;
                var currentConnectionName = appDomainClientIteratorContext.ConnectionName;

                diagnosticText.AppendLine($"Monitoring Engine Client #{appDomainClientNumber}:");
                diagnosticText.AppendLine($"    Client Id      = {currentAppDomainClientId}");
                diagnosticText.AppendLine($"    AppName        = {currentAppName}");
                diagnosticText.AppendLine($"    ConnectionName = {currentConnectionName}");
            }

            // ACTIVE MONITORING ENGINE SERVICE CONNECTIONS
            lock (_activeConnections)
            {

                // The default connection is in this list too, so requests still waiting to connect
                // appear in the report.
                foreach (var connectionContextIterator in _activeConnections)
                {
                    lock (connectionContextIterator)
                    {
                        var connectionRequestContexts = connectionContextIterator.GetAllConnectionRequestContexts();
                        if (connectionRequestContexts == null) continue;
                        if (connectionRequestContexts.Length < 1) continue;

                        // Read once per connection; every request on a non-default connection is
                        // given this same shared text.
                        var connectionDebugText = connectionContextIterator.DebugDiagnosticsText;

                        foreach (var connectionRequestContextIterator in connectionRequestContexts)
                        {
                            // Requests parked on the default connection have no real connection
                            // yet, so each one's own connection parameters are shown instead.
                            if (connectionContextIterator is DefaultConnectionContext)
                            {
                                commandConnectionDebugTextDictionary[connectionRequestContextIterator.ConnectionRequestId] = connectionRequestContextIterator.ConnectionParametersString;
                            }
                            else
                            {
                                commandConnectionDebugTextDictionary[connectionRequestContextIterator.ConnectionRequestId] = connectionDebugText; // yes this is the same for all connection requests
                            }
                        }
                        // Only the request objects are copied out; their state is read later under
                        // each request's own lock.
                        commandAndResultsList.AddRange(connectionRequestContexts);
                    }
                }
            }

            


            // Uses Append rather than AppendLine: with no requests, the " None" below lands on the
            // same line, giving "Active Monitoring Engine Service Connection Requests: None".
            diagnosticText.Append("Active Monitoring Engine Service Connection Requests:");
            var number = 0;
            foreach (var commandAndResult in commandAndResultsList)
            {
                // The first request ends the header line before the first entry is written.
                if (number == 0)
                {
                    diagnosticText.AppendLine("");
                }
                number++;
                try
                {
                    // Each request is locked while its fields are read, so its state, errors and
                    // ids come from one moment.
                    lock (commandAndResult)
                    {
                        var currentAppName = commandAndResult.AppDomainClientState.AppName;
                        var currentConnectionName = commandAndResult.AppDomainClientState.ConnectionName;
                        var currentConnectionRequestId = commandAndResult.ConnectionRequestId;
                        // Every collected request has an entry here, because the loop above added
                        // each one to the dictionary as it collected it.
                        var currentConnectionParametersString = commandConnectionDebugTextDictionary[commandAndResult.ConnectionRequestId];
                        var currentAppDomainClientId = commandAndResult.AppDomainClientState.AppDomainClientId;
                        var currentConnectionStateString = string.Empty;
                        // Cancelled is checked first, so a request that was cancelled while still
                        // connecting shows as Cancelled.
                        if (commandAndResult.IsCancelled)
                        {
                            currentConnectionStateString = "Cancelled";
                        }
                        else if (commandAndResult.IsConnecting)
                        {
                            currentConnectionStateString = "Connecting";
                        }
                        else
                        {
                            currentConnectionStateString = "n/a";
                        }
                        var errors = commandAndResult.Errors;
                        // Several errors are joined with newlines inside the single Errors field.
                        var errorString = errors == null ? string.Empty : string.Join("\n", errors);


                        diagnosticText.AppendLine($"Monitoring Engine Client Connection #{number}:");
                        diagnosticText.AppendLine($"   AppName = {currentAppName}, ConnectionName = {currentConnectionName}");
                        diagnosticText.AppendLine($"   Client Id             = {currentAppDomainClientId}");
                        diagnosticText.AppendLine($"   Connection Request Id = {currentConnectionRequestId}");
                        diagnosticText.AppendLine($"   Connection Details    = {currentConnectionParametersString}");
                        diagnosticText.AppendLine($"   Extra State           = {currentConnectionStateString}");
                        diagnosticText.AppendLine($"   Errors                = {errorString}");
                    }
                    
                }
                catch (Exception exception)
                {
                    // A failure while formatting one request is written into the report, and the
                    // loop moves on to the next request.
                    diagnosticText.AppendLine(exception.ToString());
                }
            }

            if (number == 0)
            {
                diagnosticText.AppendLine(" None");
            }
            var showDebugOutput = commandArguments.PrintDiagnosticInfo;
            // Logging and returning are independent: the text is returned whether or not
            // LogDiagnosticInfo asks for a debug log entry.
            if (commandArguments.LogDiagnosticInfo)
            {
                Logger.Debug(diagnosticText.ToString());
            }

            commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
            // The report goes in the third constructor argument, with the first two left null.
            commandResultsAsJsonBytes = new GenericCommandResult(null, null, diagnosticText.ToString()).Serialize();
            return true;
        }

        /// <summary>
        /// Cancels one connection request and detaches it from its connection. If that leaves a
        /// non-default connection with no requests, the connection is removed from the active list
        /// and disconnected, and its packet tasks are stopped once all locks are released. Unknown
        /// ids are not errors: each gets a GenericCommandResult with a message, and the method
        /// still returns true.
        /// </summary>
        private static bool StopMonitoringDevice(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, StopMonitoringDeviceCommand commandArguments, MarshalByRefObject applicationCallback, out string commandResultsTypeId, out byte[] commandResultsAsJsonBytes)
        {
            var connectionRequestId = commandArguments.ConnectionRequestId;
            // Declared outside the try so the finally block can still reach the connection after
            // the locks are released.
            ConnectionContext connectionContext = null;
            var allConnectionRequestsWereCancelled = false;
            try
            {
                // Locks are taken as request map, then active list, then the connection, the same
                // order the connection workers use.
                lock (_requestIdToConnectionId)
                {
                    if (!_requestIdToConnectionId.ContainsKey(connectionRequestId))
                    {
                        commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                        Logger.Warn("Connection Request Not Found");
                        commandResultsAsJsonBytes = new GenericCommandResult(null, "Connection Request Not Found").Serialize();
                        return true;
                    }
                    // The map points a request at its current owner: the default connection while
                    // it waits, or the real connection it was attached to.
                    var connectionId = _requestIdToConnectionId[connectionRequestId];

                    lock (_activeConnections)
                    {
                        // A request can map to a connection that is no longer active; that case
                        // returns a warning result instead of throwing.
                        connectionContext = _activeConnections.FirstOrDefault(x => x.ConnectionId == connectionId);

                        if (connectionContext == null)
                        {
                            commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                            Logger.Warn("Connection Id Not Found");
                            commandResultsAsJsonBytes = new GenericCommandResult(null, "Connection Id Not Found").Serialize();
                            return true;
                        }

                        lock (connectionContext)
                        {
                            var connectionRequestContext = connectionContext.ConnectionRequestContexts.FirstOrDefault(x => x.ConnectionRequestId == connectionRequestId);
                            if (connectionRequestContext == null)
                            {
                                commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                                Logger.Error("Connection Request Id Not Found");
                                commandResultsAsJsonBytes = new GenericCommandResult(null, "connection request not found").Serialize();
                                return true;
                            }
                            var fullName = connectionRequestContext.AppDomainClientState.FullName;
                            Logger.Info($"Stopping {fullName}, connnectionRequestId = {connectionRequestId}");

                            // Marked cancelled before removal, so a USB or network worker still
                            // holding this request sees the flag and drops it instead of attaching
                            // it.
                            connectionRequestContext.IsCancelled = true;
                            connectionContext.RemoveConnectionRequest(connectionRequestContext);
                            _requestIdToConnectionId.Remove(connectionRequestId);

                            // The default connection is kept even when empty, because every new
                            // request is parked on it first.
                            if (connectionContext.ConnectionRequestContexts.Count < 1 && connectionContext.ConnectionId != _defaultConnectionContextId)
                            {
                                _activeConnections.Remove(connectionContext);
                                allConnectionRequestsWereCancelled = true;
                                try
                                {
                                    // A disconnect failure is only logged; the connection is
                                    // already out of the active list, so no later command can find
                                    // it.
                                    connectionContext.Disconnect();
                                }
                                catch (Exception exception)
                                {
                                    Logger.Error(exception);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs after every lock above has been released; the flag is set only on the path
                // that removed a non-default connection.
                if (allConnectionRequestsWereCancelled && connectionContext.ConnectionId != _defaultConnectionContextId)
                {
                    try
                    {
                        connectionContext.StopPacketProcessingTasks();
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception);
                    }
                }
            }

            // Reached only when the request was found and removed.
            commandResultsTypeId = StopMonitoringDeviceCommandResult.CommandResultTypeId;
            commandResultsAsJsonBytes = new StopMonitoringDeviceCommandResult().Serialize();
            return true;
        }

        /// <summary>
        /// Hands a client everything collected for its requests on one connection since its last
        /// query. Each request's record list is copied into the result and then cleared, so a
        /// record is returned only once; the connection's serial number and firmware driver come
        /// back with the records.
        /// </summary>
        private static bool QueryDeviceRecords(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, QueryCollectedDeviceRecordsCommand commandArguments, MarshalByRefObject applicationCallback, out string commandResultsTypeId, out byte[] commandResultsAsJsonBytes)
        {
            var connectionId = commandArguments.ConnectionId;
            CollectedDeviceRecords[] collectedDeviceRecords;
            string serialNumber;
            string firmwareDriver;

            lock (_activeConnections)
            {
                var connectionContext = _activeConnections.FirstOrDefault(x => x.ConnectionId == connectionId);

                if (connectionContext == null)
                {
                    commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                    Logger.Warn("Connection Not Found");
                    commandResultsAsJsonBytes = new GenericCommandResult(null, "Connection Not Found").Serialize();
                    return true;
                }

                lock (connectionContext)
                {
                    // Cleared first so the next batch of records raises a new
                    // DeviceRecordsAvailableEvent for this client;
                    // SendDeviceRecordsAvailableNotification skips clients whose flag is still
                    // set.
                    connectionContext.ClearOutstandingDeviceRecordsAvailableNotification(appDomainClientId);

                    var connectionRequestContexts = connectionContext.GetConnectionRequestContexts(appDomainClientId);
                    if (connectionRequestContexts == null || connectionRequestContexts.Length < 1)
                    {
                        commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                        Logger.Warn("Connection Request Not Found");
                        commandResultsAsJsonBytes = new GenericCommandResult(null, "Connection Request Not Found").Serialize();
                        return true;
                    }
                    // One CollectedDeviceRecords per request: a client with two requests on the
                    // same connection gets two entries, each tagged with its request id.
                    collectedDeviceRecords = new CollectedDeviceRecords[connectionRequestContexts.Length];
                    for (var i = 0; i < connectionRequestContexts.Length; i++)
                    {
                        var connectionRequestContext = connectionRequestContexts[i];
                        // Copy and clear both happen under the connection lock, so a packet
                        // processed at the same moment lands either in this result or in the next
                        // one, never in both.
                        collectedDeviceRecords[i] = new CollectedDeviceRecords(connectionRequestContext.ConnectionRequestId, connectionRequestContext.DeviceRecords.ToArray());
                        connectionRequestContext.DeviceRecords.Clear();
                    }
                    // Read under the same lock as the records, so both describe the same
                    // connection state.
                    serialNumber = connectionContext.SerialNumber;
                    firmwareDriver = connectionContext.FirmwareDriver;
                }
            }

            commandResultsTypeId = QueryCollectedDeviceRecordsCommandResult.CommandResultTypeId;
            commandResultsAsJsonBytes = new QueryCollectedDeviceRecordsCommandResult(serialNumber, firmwareDriver, collectedDeviceRecords).Serialize();
            return true;
        }

        /// <summary>
        /// Reports whether the connection is up, whether the link is slow, whether the request is
        /// still connecting and which errors it has, for each of the client's requests on one
        /// connection. Clearing the outstanding status flag first lets the next status change
        /// notify this client again.
        /// </summary>
        private static bool QueryConnectionStatus(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, QueryConnectionStatusCommand commandArguments, MarshalByRefObject applicationCallback, out string commandResultsTypeId, out byte[] commandResultsAsJsonBytes)
        {
            var results = new List<ConnectionStatus>();
            lock (_activeConnections)
            {
                var connectionContext = _activeConnections.FirstOrDefault(x => x.ConnectionId == commandArguments.ConnectionId);

                if (connectionContext == null)
                {
                    commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                    Logger.Warn("Connection Not Found");
                    commandResultsAsJsonBytes = new GenericCommandResult(null, "Connection Not Found").Serialize();
                    return true;
                }

                lock (connectionContext)
                {
                    connectionContext.ClearOutstandingConnectionStatusNotification(appDomainClientId);
                    // The connection-wide values are read per request, so every entry for one
                    // connection shows the same IsConnected and IsSlowConnection.
                    var connectionRequestContexts = connectionContext.GetConnectionRequestContexts(appDomainClientId);
                    foreach (var connectionRequestContext in connectionRequestContexts)
                    {
                        results.Add(new ConnectionStatus(connectionRequestContext.ConnectionRequestId, connectionContext.IsConnected(), connectionRequestContext.IsConnecting, connectionContext.IsSlowConnection, connectionRequestContext.Errors));
                    }
                }
            }

            commandResultsTypeId = QueryConnectionStatusCommandDefaultResult.CommandResultTypeId;
            commandResultsAsJsonBytes = new QueryConnectionStatusCommandDefaultResult(results.ToArray()).Serialize();

            return true;
        }

        /// <summary>
        /// Sends a raw PICL or PICL Lite query to one connection; the answer arrives later as a
        /// RunPiclQueryResponseEvent for the requesting request, not in this result. A missing
        /// connection, a query that fails to parse and a disconnected connection all return
        /// "Connection Not Found" with true.
        /// </summary>
        private static bool RunPiclQuery(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, RunPiclQueryCommand commandArguments, MarshalByRefObject applicationCallback, out string commandResultsTypeId, out byte[] commandResultsAsJsonBytes)
        {
            var connectionId = commandArguments.ConnectionId;
            var piclQueryAsBytes = commandArguments.PiclQueryAsBytes;
            // FirstOrDefault gives null when no active connection has this id; the first use of it
            // inside the try then throws and is answered by the catch below.
            var connectionContext = _activeConnections.FirstOrDefault(x => x.ConnectionId == connectionId);

            try
            {
                // The request id is sent as text; GetConnectionRequestContextFromCollection later
                // splits it on ':' into a GUID and a number.
                var connectionRequestIdStr = ($"{commandArguments.ConnectionRequestId}");
                // Only PICL Lite queries are rewritten. A full PICL query goes out as given, and
                // ProcessPiclPacket routes its reply only when a response has a
                // MonitoringEngine.PiclQuery or FileTransferQuery component with the request id in
                // its GUID.
                if (connectionContext.IsPiclLitePrinter)
                {
                    // For PICL Lite the bytes are parsed so two routing entries can be appended
                    // and the object serialized again.
                    var request = piclQueryAsBytes.ToPiclObject<PiclLiteObject>();
                    if (request.PropertyGetRequests != null)
                    {
                        // The marker entry goes first and the id entry last, because
                        // ProcessPiclLitePacket takes the ID of a response that follows the marker
                        // as the request id.
                        request.PropertyGetRequests.Add(new PiclLiteStructs.PropertyGetRequest { ID = "MonitoringEngine.PiclQuery" });
                        request.PropertyGetRequests.Add(new PiclLiteStructs.PropertyGetRequest { ID = connectionRequestIdStr });
                        // Re-serialized with the PICL Lite JSON identifier; a query whose
                        // PropertyGetRequests is null skips this block and goes out unchanged.
                        piclQueryAsBytes = request.ToByteArray(PiclGuidIdentifier.JSON_PiclLite_GUID);
                    }
                }
            }
            catch(Exception ex)
            {

                // Any failure above, including the null lookup and a parse error, ends here with
                // the same message.
                Logger.Error(ex);
                commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                commandResultsAsJsonBytes = new GenericCommandResult(null, "Connection Not Found").Serialize();
                return true;
            }
            // The locks are taken in the usual order even though the lookup above ran without
            // them; the connection is checked again for being connected before sending.
            lock (_activeConnections)
            {
                lock (connectionContext)
                {
                    if (!connectionContext.IsConnected())
                    {
                        Logger.Warn("Connection Not Found");
                        commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                        commandResultsAsJsonBytes = new GenericCommandResult(null, "Connection Not Found").Serialize();
                        return true;
                    }

                    // The possibly rewritten bytes are sent while the connection is locked, so the
                    // send does not interleave with other sends made under this lock.
                    connectionContext.SendPiclRequest(piclQueryAsBytes);
                }
            }

            commandResultsTypeId = RunPiclQueryCommandResult.CommandResultTypeId;
            commandResultsAsJsonBytes = new RunPiclQueryCommandResult().Serialize();

            return true;
        }

        /// <summary>
        /// Registers a request to monitor a device by host name or IP address. The request is
        /// parked on the default connection, mapped to it, queued for NetworkConnectionServiceTask
        /// and announced to its client, and its new id is returned; the actual connection happens
        /// later on that loop.
        /// </summary>
        private static bool StartMonitoringNetworkDevice(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientState, StartMonitoringNetworkDeviceCommand commandArguments, MarshalByRefObject applicationCallback, out string commandResultsTypeId, out byte[] commandResultsAsJsonBytes)
        {
            var hostNameOrIpAddress = commandArguments.HostnameOrIpAddress;
            var portNumber = commandArguments.PortNumber;
            var connectionBehavior = commandArguments.ConnectionBehavior;
            var privateConnection = commandArguments.PrivateConnection;
            var subscribeAllProperties = commandArguments.SubscribeAllProperties;
            var getAllProperties = commandArguments.GetAllProperties;
            

            // Only the host is checked here; a null port is allowed and later means port 9102.
            if (string.IsNullOrWhiteSpace(hostNameOrIpAddress))
            {
                commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                Logger.Error("Host Name Not Specified");
                commandResultsAsJsonBytes = new GenericCommandResult(new[] { "Host Name Not Specified" }).Serialize();
                return false;
            }

            // USB requests share this counter, so request numbers are unique across both kinds;
            // starting from 1, the first request gets 2.
            var newConnectionRequestId = Interlocked.Increment(ref _nextConnectionRequestId);
            // The client's ConnectionBehavior travels inside the request id, where
            // TryToUseAnExistingConnectionContext reads it to decide on an immediate records
            // notification.
            var newConnectionRequestIdentifier = new ConnectionIdentifier(Guid.NewGuid(), newConnectionRequestId, connectionBehavior);
            var networkConnectionRequestContext = new NetworkConnectionRequestContext(appDomainClientId, appDomainClientState, newConnectionRequestIdentifier, hostNameOrIpAddress, portNumber, privateConnection, subscribeAllProperties, getAllProperties);

            var fullName = appDomainClientState.FullName;
            var commandParametersString = networkConnectionRequestContext.ConnectionParametersString;
            Logger.Info($"Start Monitoring Network Device : {fullName}, {commandParametersString}, connectionRequestId = {newConnectionRequestIdentifier}");

            // only do network connection on the default connection
            lock (_requestIdToConnectionId)
            {
                // Nested in the usual order: request map, then default connection, with the queue
                // lock innermost.
                lock (_defaultConnectionContext)
                {
                    _defaultConnectionContext.AddConnectionRequest(networkConnectionRequestContext);
                    // Until a worker moves the request, StopMonitoringDevice finds it through the
                    // default connection.
                    _requestIdToConnectionId[networkConnectionRequestContext.ConnectionRequestId] = _defaultConnectionContext.ConnectionId;
                    lock (_pendingNetworkConnectionRequests)
                    {
                        // Enqueue and Release happen together under the queue lock, and the
                        // consumer waits before it dequeues, so the semaphore count never exceeds
                        // the number of queued requests.
                        _pendingNetworkConnectionRequests.Enqueue(networkConnectionRequestContext);
                        _networkConnectionRequestsSemaphore.Release();
                    }
                    // Only this new request is notified here, unlike the USB path, which notifies
                    // every request on the default connection.
                    SendConnectionStatusChangedNotification(_defaultConnectionContext, networkConnectionRequestContext);
                }
            }

            // The returned id is the handle for later StopMonitoringDeviceCommand calls and for
            // matching status entries.
            var results = new StartMonitoringNetworkDeviceCommandResult(networkConnectionRequestContext.ConnectionRequestId);
            commandResultsAsJsonBytes = results.Serialize();
            commandResultsTypeId = StartMonitoringNetworkDeviceCommandResult.CommandResultTypeId;
            return true;
        }

        /// <summary>
        /// Single consumer loop for network connection requests. For each request it skips
        /// cancelled ones, resolves the host, and then either attaches the request to a live
        /// connection with the same IPv4 address and port or creates and boots a new one. Requests
        /// are handled one after another, so a slow boot delays the next. Exceptions are logged and
        /// the loop continues.
        /// </summary>
        private static async void NetworkConnectionServiceTask()
        {
            while (true)
            {
                // Producers release once per queued request; the count check below guards the
                // empty case by going back to waiting.
                await _networkConnectionRequestsSemaphore.WaitAsync();
                NetworkConnectionRequestContext networkConnectionRequestContext;
                lock (_pendingNetworkConnectionRequests)
                {
                    if (_pendingNetworkConnectionRequests.Count < 1) continue;
                    networkConnectionRequestContext = _pendingNetworkConnectionRequests.Dequeue();
                }

                // Values are copied out before any lock, so logging and the closures below work
                // from a stable snapshot.
                var connectionRequestId = networkConnectionRequestContext.ConnectionRequestId;
                var hostNameOrIpAddress = networkConnectionRequestContext.HostNameOrIpAddress;
                var portNumber = networkConnectionRequestContext.PortNumber;
                var appName = networkConnectionRequestContext.AppDomainClientState.AppName;
                var fullName = networkConnectionRequestContext.AppDomainClientState.FullName;
                var connectionName = networkConnectionRequestContext.AppDomainClientState.ConnectionName;
                var connectionRequestIdStr = $"{connectionRequestId}";
                var commandParametersString = networkConnectionRequestContext.ConnectionParametersString;
                var isPiclLite = networkConnectionRequestContext.IsPiclLite;
                var subscribeAllProperties = networkConnectionRequestContext.SubscribeAllProperties;
                var getAllProperties = networkConnectionRequestContext.GetAllProperties;

                Logger.Info("Network Connection Process Started " + fullName + ", " + commandParametersString + ", connectionRequestId = " + connectionRequestIdStr);
                // IsCancelled is read under the default connection lock, the lock
                // StopMonitoringDevice holds when it cancels a request that is still parked there.
                lock (_defaultConnectionContext)
                {
                    if (networkConnectionRequestContext.IsCancelled)
                    {
                        Logger.Info("Network Connection Canceled " + fullName + ", " + commandParametersString + ", connectionRequestId = " + connectionRequestIdStr);
                        // nothing to cleanup yet since the connection request is currently owned by the default connection
                        continue;
                    }
                }

                try
                {
                    IPAddress[] ipAddresses;
                    try {
                        // host names in our environment can change their IP address, so we need to check the IP address each time
                        var lookupStopwatch = Stopwatch.StartNew();
                        // For an IP literal, Dns.GetHostAddresses returns the address without a
                        // lookup, so only host names cost a DNS query.
                        ipAddresses = Dns.GetHostAddresses(hostNameOrIpAddress);
                        var lookupTime = lookupStopwatch.ElapsedMilliseconds;
                        Logger.Info($"IpAddress Lookup Time = {lookupTime}");
                    } catch (Exception exception) {
                        // A host that does not resolve is logged at debug level with a short
                        // message; any other lookup failure logs the full exception.
                        var socketEx = exception as System.Net.Sockets.SocketException;
                        if (socketEx != null && socketEx.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound) {
                            Logger.Debug($"Host resolution failed for {hostNameOrIpAddress} (ID: {connectionRequestIdStr}). Device may be offline. {socketEx.Message}");
                        } else {
                            Logger.Debug($"GetHostAddresses Failed - {fullName}, {commandParametersString}, connectionRequestId = {connectionRequestIdStr}");
                            Logger.Debug(exception);
                        }
                        // The request stays parked on the default connection with the lookup error
                        // recorded and IsConnecting cleared, so a status query reports the
                        // failure.
                        lock (_defaultConnectionContext) {
                            networkConnectionRequestContext.Errors = new[] { exception.Message };
                            networkConnectionRequestContext.IsConnecting = false;
                            SendConnectionStatusChangedNotification(_defaultConnectionContext, networkConnectionRequestContext);
                        }
                        continue;
                    }
                    // The first IPv4 address is preferred, and both the sharing check and the new
                    // connection use this one address.
                    var ipAddress = FindIpV4(ipAddresses);

                    var wasCancelled = false;
                    Func<NetworkConnectionContext, bool> connectionSharingChecker = networkConnectionContext =>
                    {
                        var isConnected = networkConnectionContext.IsConnected();
                        var sameIp = networkConnectionContext.IPV4 == null ? false : networkConnectionContext.IPV4.Equals(ipAddress);
                        // A null port compares against 9102 because CreateNewNetworkConnection
                        // opens null-port requests on 9102.
                        var samePortNumber = portNumber.HasValue ? networkConnectionContext.PortNumber == portNumber.Value : networkConnectionContext.PortNumber == 9102;
                        var pass = isConnected && sameIp && samePortNumber;
                        if (pass)
                        {
                            var currentPortString = portNumber.HasValue ? $"{portNumber.Value}" : string.Empty;
                            ProxyLogger.Instance.Debug($"Reusing Network Connection - {fullName}, {commandParametersString}, ip address = {ipAddress}, connectionRequestId = {connectionRequestIdStr}");
                        }
                        return pass;
                    };
                    // true means the request now belongs to an existing connection and nothing
                    // more is needed; false with wasCancelled set means the request was dropped.
                    if (TryToUseAnExistingConnectionContext<NetworkConnectionContext>(networkConnectionRequestContext, connectionSharingChecker, out wasCancelled)) continue;
                    if (wasCancelled)
                    {
                        continue;
                    }

                    // The factory runs inside CreateAndAddConnectionContext while that method
                    // holds the callback lock object passed in, and the new context receives the
                    // same object.
                    Func<object, ConnectionContext> createNewConnection = (callbackLock) =>
                    {
                        var currentPortString = portNumber.HasValue ? $"{portNumber.Value}" : string.Empty;
                        Logger.Debug($"Create Network Connection - {fullName}, {commandParametersString}, ip address = {ipAddress}, connectionRequestId = {connectionRequestIdStr}");
                        return CreateNewNetworkConnection(hostNameOrIpAddress, ipAddress, portNumber, callbackLock, isPiclLite, subscribeAllProperties, getAllProperties);
                    };
                    // Creation failures are handled inside CreateAndAddConnectionContext, which
                    // records the error on the request instead of throwing.
                    CreateAndAddConnectionContext(networkConnectionRequestContext, createNewConnection);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }
        }

        /// <summary>
        /// Picks the first InterNetwork (IPv4) address and falls back to the first address of any
        /// family. An empty array throws IndexOutOfRangeException, which the caller's outer catch
        /// logs.
        /// </summary>
        private static IPAddress FindIpV4(IPAddress[] ipAddresses)
        {
            foreach (var ip in ipAddresses)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip;
                }
            }
            return ipAddresses[0];
        }

        /// <summary>
        /// Creates a network connection context with a fresh connection id, using port 9102 when
        /// none is given, and runs the boot handshake. On failure it logs a message that fits the
        /// error, disconnects, and rethrows so the caller records the error on the request.
        /// </summary>
        private static NetworkConnectionContext CreateNewNetworkConnection(string hostNameOrIpAddress, IPAddress ipV4, int? portNumber, object callbackLock, bool isPiclLite, bool subscribeAllProperties, bool getAllProperties)
        {
            // Connections have their own counter, separate from request ids, and always use
            // ConnectionBehavior.Once, whatever behavior the requests attached later carry.
            var newConnectionContext = new NetworkConnectionContext(new ConnectionIdentifier(Guid.NewGuid(), Interlocked.Increment(ref _nextConnectionId), ConnectionBehavior.Once), callbackLock, hostNameOrIpAddress, ipV4, portNumber ?? 9102, isPiclLite, subscribeAllProperties, getAllProperties);

            try
            {
                BootNewConnection(newConnectionContext);
            }
            catch (Exception exception)
            {
                var socketException = exception as System.Net.Sockets.SocketException;
                if (socketException != null)
                {
                    // Socket timeouts get a one-line message; other socket errors log the message
                    // and the native error code.
                    if (socketException.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut)
                    {
                        // The time in this message is NetworkConnectionContext's fixed connect timeout,
                        // not read from the socket settings.
                        Logger.Error($"[Connection Failed] {hostNameOrIpAddress}:{portNumber ?? 9102} - Connect timed out after {NetworkConnectionContext.ConnectTimeoutInMilliseconds}ms");
                    }
                    else
                    {
                        Logger.Error($"[Connection Failed] {hostNameOrIpAddress}:{portNumber ?? 9102} - {socketException.Message} (ErrorCode: {socketException.NativeErrorCode})");
                    }
                }
                else
                {
                    Logger.Error(exception);
                }

                try
                {
                    // Disconnect runs before the rethrow, so a failed boot does not leave a
                    // half-open socket behind.
                    newConnectionContext.Disconnect();
                }
                catch (Exception exceptionIfFail)
                {
                    Logger.Error(exceptionIfFail);
                    // If Disconnect also fails, its exception is logged and the boot exception is
                    // thrown instead.
                    throw exception;
                }
                // A bare throw keeps the boot exception's original stack trace.
                throw;
            }

            return newConnectionContext;
        }


        /// <summary>
        /// Single consumer that delivers queued notifications to client callbacks one at a time, in
        /// queue order. A failing or missing callback is logged at debug level and the notification
        /// is dropped; nothing is retried.
        /// </summary>
        private static async void ProcessNotificationRequestsTask()
        {
            while (true)
            {
                // Producers pair each Enqueue with a Release under the queue lock.
                await _notificationRequestSemaphore.WaitAsync();
                NotificationRequest notification;
                lock (_pendingNotificationRequests)
                {
                    if (_pendingNotificationRequests.Count < 1) continue;
                    notification = _pendingNotificationRequests.Dequeue();
                }

                try
                {
                    // The call runs outside the queue lock, so a slow client callback holds up
                    // later notifications but never blocks code that enqueues them.
                    notification.AppDomainCallback.HandleEvent(notification.EventId, notification.EventTypeId, notification.EventAsJsonBytes);
                }
                catch (Exception exception)
                {
                    Logger.Debug(exception);
                }
            }
        }

        /// <summary>
        /// Starts the three worker loops and then idles, logging once. Each worker is an async void
        /// method wrapped in a Task, so LongRunning covers only the part before its first await;
        /// after that the loops continue on thread-pool continuations.
        /// </summary>
        private static async void RunMonitoringEngineTasks()
        {
            var usbConnectionTask = new Task(UsbConnectionServiceTask, TaskCreationOptions.LongRunning);
            usbConnectionTask.Start();
            var networkConnectionTask = new Task(NetworkConnectionServiceTask, TaskCreationOptions.LongRunning);
            networkConnectionTask.Start();
            var notificationRequestsTask = new Task(ProcessNotificationRequestsTask, TaskCreationOptions.LongRunning);
            notificationRequestsTask.Start();

            var startTime = DateTime.Now;
            Logger.Info("Running");
            // The delay loop keeps this method from ever returning; nothing awaits it.
            while (true)
            {
                await Task.Delay(30000);

            }
        }

        /// <summary>
        /// Registers a request to monitor a USB device identified by serial number or port, plus
        /// VID and PID. Like the network path, it parks the request on the default connection, maps
        /// and queues it, and returns its id; UsbConnectionServiceTask makes the connection later.
        /// </summary>
        private static bool StartMonitoringUsbDevice(AppDomainClientIdentifier appDomainClientId, AppDomainClientContext appDomainClientContext, StartMonitoringUsbDeviceCommand commandArguments, MarshalByRefObject applicationCallback, out string commandResultsTypeId, out byte[] commandResultsAsJson)
        {
            var serialNumber = commandArguments.SerialNumber;
            var port = commandArguments.Port;
            var vid = commandArguments.VID;
            var pid = commandArguments.PID;
            var isPiclLitePrinter = commandArguments.IsPiclLitePrinter;
            var connectionBehavior = commandArguments.ConnectionBehavior;
            var isBcsUsbPrinter = commandArguments.IsBcsUsbPrinter;
            var subscribeAllProperties = commandArguments.SubscribeAllProperties;
            var getAllProperties = commandArguments.GetAllProperties;

            // At least one of serial number and port must be given; VID and PID are not checked
            // here.
            if (string.IsNullOrWhiteSpace(serialNumber) && string.IsNullOrWhiteSpace(port))
            {
                commandResultsTypeId = GenericCommandResult.CommandResultTypeId;
                commandResultsAsJson = new GenericCommandResult(null, "invalid command arguments").Serialize();
                return false;
            }

            // Draws from the same counter as network requests.
            var newConnectionRequestIdNumber = Interlocked.Increment(ref _nextConnectionRequestId);
            var newConnectionRequestId = new ConnectionIdentifier(Guid.NewGuid(), newConnectionRequestIdNumber, connectionBehavior);
            var usbConnectionRequestContext = new UsbConnectionRequestContext(appDomainClientId, appDomainClientContext, newConnectionRequestId, serialNumber, port, vid, pid, isPiclLitePrinter, isBcsUsbPrinter, subscribeAllProperties, getAllProperties);

            // Unlike the network path, this log line names the app rather than the full client
            // name.
            var appName = appDomainClientContext.AppName;
            var commandParametersString = usbConnectionRequestContext.ConnectionParametersString;
            Logger.Info($"Start Monitoring Usb Device : {appName}, {commandParametersString}, connectionRequestId = {newConnectionRequestId}");
            lock (_requestIdToConnectionId)
            {
                lock (_defaultConnectionContext)
                {
                    _defaultConnectionContext.AddConnectionRequest(usbConnectionRequestContext);
                    _requestIdToConnectionId[usbConnectionRequestContext.ConnectionRequestId] = _defaultConnectionContext.ConnectionId;
                    lock (_pendingUsbConnectionRequests)
                    {
                        _pendingUsbConnectionRequests.Enqueue(usbConnectionRequestContext);
                        _usbConnectionRequestsSemaphore.Release();
                    }
                    // Notifies every request parked on the default connection, not only the new
                    // one; clients that already hold an unread status notification are skipped.
                    SendConnectionStatusChangedNotification(_defaultConnectionContext);
                }
            }

            var results = new StartMonitoringUsbDeviceCommandResult(usbConnectionRequestContext.ConnectionRequestId);
            commandResultsAsJson = results.Serialize();
            commandResultsTypeId = StartMonitoringUsbDeviceCommandResult.CommandResultTypeId;
            return true;
        }

        /// <summary>
        /// Single consumer loop for USB connection requests; it matches the network loop but has no
        /// address lookup. A request is attached to a live USB connection with the same VID, PID
        /// and serial number when one exists; otherwise a new connection is booted. Requests are
        /// handled one at a time.
        /// </summary>
        private static async void UsbConnectionServiceTask()
        {
            while (true)
            {
                await _usbConnectionRequestsSemaphore.WaitAsync();
                UsbConnectionRequestContext connectionRequestContext;
                lock (_pendingUsbConnectionRequests)
                {
                    if (_pendingUsbConnectionRequests.Count < 1) continue;
                    connectionRequestContext = _pendingUsbConnectionRequests.Dequeue();
                }

                // Monitor Usb Device
                var serialNumber = connectionRequestContext.SerialNumber;
                var port = connectionRequestContext.Port;
                var vid = connectionRequestContext.VID;
                var pid = connectionRequestContext.PID;

                var appName = connectionRequestContext.AppDomainClientState.AppName;
                var fullName = connectionRequestContext.AppDomainClientState.FullName;
                var connectionName = connectionRequestContext.AppDomainClientState.ConnectionName;
                var connectionRequestId = ($"{connectionRequestContext.ConnectionRequestId}");
                var commandParametersString = connectionRequestContext.ConnectionParametersString;
                var isPiclLitePrinter = connectionRequestContext.IsPiclLitePrinter;
                var isBcsUsbPrinter = connectionRequestContext.IsBcsUsbPrinter;
                var subscribeAllProperties = connectionRequestContext.SubscribeAllProperties;
                var getAllProperties = connectionRequestContext.GetAllProperties;


                // Same cancellation check as the network loop, under the lock StopMonitoringDevice
                // holds while the request is parked.
                lock (_defaultConnectionContext)
                {
                    if (connectionRequestContext.IsCancelled)
                    {
                        Logger.Info("Usb Connection Canceled - " + fullName + ", " + commandParametersString + ", connectionRequestId = " + connectionRequestId);
                        // nothing to cleanup yet since the connection request is currently owned by the default connection
                        continue;
                    }
                }

                try
                {

                    var wasCancelled = false;
                    Func<UsbConnectionContext, bool> connectionSharingChecker = usbConnectionContext =>
                    {
                        var isConnected = usbConnectionContext.IsConnected();
                        var sameVid = usbConnectionContext.VID == vid;
                        var samePid = usbConnectionContext.PID == pid;
                        var sameSerialNumber = usbConnectionContext.SerialNumber == serialNumber;
                        var samePort = usbConnectionContext.Port == port;

                        // A device is shared only while its connection is up; two requests for the
                        // same VID, PID and serial number then share one device connection.
                        var pass = isConnected && sameVid && samePid && sameSerialNumber;

                        ProxyLogger.Instance.Debug($"Reusing USB Connection appname = {appName}, connectionName= {connectionName}, vid = {vid}, pid = {pid}, serial number = {serialNumber}, port = {port}, connectionRequestId = {connectionRequestId}");

                        return pass;
                    };
                    // Same outcomes as the network loop: attached, dropped as cancelled, or passed
                    // on to create a connection.
                    if (TryToUseAnExistingConnectionContext<UsbConnectionContext>(connectionRequestContext, connectionSharingChecker, out wasCancelled)) continue;
                    if (wasCancelled)
                    {
                        continue;
                    }
                    // Receives the callback lock from CreateAndAddConnectionContext and forwards
                    // it into the new USB context.
                    Func<object, ConnectionContext> createNewConnection = (callbackLock) =>
                    {
                        Logger.Debug($"Creating USB Connection appname = {appName}, connectionName= {connectionName}, vid = {vid}, pid = {pid}, serial number = {serialNumber}, port = {port}, connectionRequestId = {connectionRequestId}");
                        return CreateNewUsbConnection(vid, pid, serialNumber, port, callbackLock, isPiclLitePrinter, isBcsUsbPrinter, subscribeAllProperties, getAllProperties);
                    };
                    CreateAndAddConnectionContext(connectionRequestContext, createNewConnection);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }
        }

        /// <summary>
        /// Creates a USB connection context with a fresh connection id and boots it. If the boot
        /// fails, it disconnects the context, stops its packet tasks and rethrows the boot
        /// exception to the caller.
        /// </summary>
        private static UsbConnectionContext CreateNewUsbConnection(uint vid, uint pid, string sn, string port, object callbackLock, bool isPiclLitePrinter, bool isBcsUsbPrinter, bool subscribeAllProperties, bool getAllProperties)
        {
            var newConnectionContext = new UsbConnectionContext(new ConnectionIdentifier(Guid.NewGuid(), Interlocked.Increment(ref _nextConnectionId), ConnectionBehavior.Once), callbackLock, vid, pid, sn, port, isPiclLitePrinter, isBcsUsbPrinter, subscribeAllProperties, getAllProperties);

            try
            {
                BootNewConnection(newConnectionContext);
            }
            catch (Exception exception)
            {
                // if this occurs then needs to shut down the Task that acts a packet procesing for the new connection
                try
                {
                    // Both cleanup steps run before the rethrow; the throw inside this try is
                    // caught by the inner catch, which logs it at debug level and throws the boot
                    // exception again.
                    newConnectionContext.Disconnect();
                    newConnectionContext.StopPacketProcessingTasks();
                    throw exception;
                }
                catch (Exception exception2)
                {
                    Logger.Debug(exception2);
                    throw exception;
                }
            }

            return newConnectionContext;
        }

        /// <summary>
        /// Every log call in this class goes through ProxyLogger.Instance, which ConfigureLogging
        /// points at log4net.
        /// </summary>
        private static ILogger Logger
        {
            get
            {
                return ProxyLogger.Instance;
            }
        }

        /// <summary>
        /// Queues a ConnectionStatusEvent for the request's client unless the request is cancelled
        /// or that client already has an unread status event for this connection.
        /// QueryConnectionStatus clears the flag, so each client has at most one status event
        /// waiting per connection.
        /// </summary>
        private static void SendConnectionStatusChangedNotification(ConnectionContext connectionContext, ConnectionRequestContext connectionRequestContext)
        {
            if (connectionRequestContext.IsCancelled) return;
            var appDomainClientId = connectionRequestContext.AppDomainClientId;
            // Checked once before locking to skip the queue lock when an event is already pending,
            // and again inside it in case another thread set the flag meanwhile.
            if (connectionContext.HasOutstandingConnectionStatusNotification(appDomainClientId)) return;
            var notificationEvent = new ConnectionStatusEvent(connectionRequestContext.AppDomainClientId, connectionContext.ConnectionId);

            lock (_pendingNotificationRequests)
            {
                if (connectionContext.HasOutstandingConnectionStatusNotification(appDomainClientId)) return;

                connectionContext.SetHasOutstandingConnectionStatusNotification(appDomainClientId);
                // The callback is read from the client context with a null-conditional access; a
                // missing one reaches the notification loop as null.
                _pendingNotificationRequests.Enqueue(new NotificationRequest(appDomainClientId, connectionRequestContext.AppDomainClientState?.AppDomainCallback, nameof(ConnectionStatusEvent), ConnectionStatusEvent.EventIdentifierTypeId, notificationEvent.Serialize()));
                var appDomainClientIdentifier = connectionContext.ConnectionId;
                // The payload is serialized a second time just for the log line.
                string serializedNotificationEvent = Encoding.UTF8.GetString(notificationEvent.Serialize());
                Logger.Debug($"Notification Enqueued | EventId: {nameof(ConnectionStatusEvent)} | EventTypeId: ConnectionStatusEventTypeId | AppDomainClientId: [SessionGuid: {appDomainClientId.SessionGuid}, SessionNum: {appDomainClientId.SessionNumber}] | ConnectionId: [ConnGuid: {appDomainClientIdentifier.ConnectionGuid}, ConnNum: {appDomainClientIdentifier.ConnectionNumber}, Behavior: {appDomainClientIdentifier.ConnectionBehavior}] | Payload: {serializedNotificationEvent}");
                // Released last, after the entry and its flag are both in place.
                _notificationRequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Fans out to every request on the connection; each call still applies the per-client
        /// flag, so a client with three requests here gets at most one event.
        /// </summary>
        private static void SendConnectionStatusChangedNotification(ConnectionContext connectionContext)
        {
            foreach (var connectionRequestContext in connectionContext.ConnectionRequestContexts)
            {
                SendConnectionStatusChangedNotification(connectionContext, connectionRequestContext);
            }
        }

        /// <summary>
        /// Queues a DeviceRecordsAvailableEvent for the request's client unless the request is
        /// cancelled or one is already waiting unread for this client and connection.
        /// QueryDeviceRecords clears the flag, so a client gets one event per batch of reads,
        /// however many packets arrive in between.
        /// </summary>
        private static void SendDeviceRecordsAvailableNotification(ConnectionContext connectionContext, ConnectionRequestContext connectionRequestContext)
        {
            if (connectionRequestContext.IsCancelled) return;
            var appDomainClientId = connectionRequestContext.AppDomainClientId;
            var notificationEvent = new DeviceRecordsAvailableEvent(appDomainClientId, connectionContext.ConnectionId);

            lock (_pendingNotificationRequests)
            {
                // Checked and set together inside the queue lock, so concurrent packets for the
                // same client enqueue only one event.
                if (connectionContext.HasOutstandingDeviceRecordsAvailableNotification(appDomainClientId)) return;
                connectionContext.SetHasOutstandingDeviceRecordsAvailableNotification(appDomainClientId);

                _pendingNotificationRequests.Enqueue(new NotificationRequest(appDomainClientId, connectionRequestContext.AppDomainClientState.AppDomainCallback, nameof(DeviceRecordsAvailableEvent), DeviceRecordsAvailableEvent.EventIdentifierTypeId, notificationEvent.Serialize()));
                _notificationRequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Queues the raw response bytes for the one request that sent a PICL query. There is no
        /// flag here: every routed response produces its own event.
        /// </summary>
        private static void SendRunPiclQueryResponseNotification(ConnectionRequestContext connectionRequestContext, byte[] piclResponseAsBytes)
        {
            if (connectionRequestContext.IsCancelled) return;
            var appDomainClientId = connectionRequestContext.AppDomainClientId;
            var notificationEvent = new RunPiclQueryResponseEvent(connectionRequestContext.ConnectionRequestId, piclResponseAsBytes);

            lock (_pendingNotificationRequests)
            {
                _pendingNotificationRequests.Enqueue(new NotificationRequest(appDomainClientId, connectionRequestContext.AppDomainClientState.AppDomainCallback, nameof(RunPiclQueryResponseEvent), RunPiclQueryResponseEvent.EventIdentifierTypeId, notificationEvent.Serialize()));
                var appDomainClientIdentifier = connectionRequestContext.ConnectionRequestId;
                // The packet is parsed again as a PiclObject only to write its JSON into the debug
                // log.
                string serializedPiclObject = (piclResponseAsBytes.CopyToPiclObject<PiclObject>(piclResponseAsBytes.Length)).SerializeObjectToJson<PiclObject>();
                Logger.Debug($"Notification Enqueued | EventId: {nameof(RunPiclQueryResponseEvent)} | EventTypeId: RunPiclQueryResponseEventTypeId | AppDomainClientId: [SessionGuid: {appDomainClientId.SessionGuid}, SessionNum: {appDomainClientId.SessionNumber}] | ConnectionId: [ConnGuid: {appDomainClientIdentifier.ConnectionGuid}, ConnNum: {appDomainClientIdentifier.ConnectionNumber}, Behavior: {appDomainClientIdentifier.ConnectionBehavior}] | Payload: {serializedPiclObject}");
                _notificationRequestSemaphore.Release();
            }
        }

        /// <summary>
        /// Calls the per-request overload for every request on the connection; the flag check there
        /// limits the queue to one event per client.
        /// </summary>
        private static void SendDeviceRecordsAvailableNotification(ConnectionContext connectionContext)
        {
            foreach (var connectionRequestContext in connectionContext.ConnectionRequestContexts)
            {
                SendDeviceRecordsAvailableNotification(connectionContext, connectionRequestContext);
            }
        }

        /// <summary>
        /// Tries to move a parked request onto an existing active connection of type T that
        /// canShareExistingConnection accepts. It returns true when the request is attached, and
        /// false when none matched or the request was cancelled; wasCancelled tells those two
        /// apart.
        /// </summary>
        private static bool TryToUseAnExistingConnectionContext<T>(ConnectionRequestContext connectionRequestContext, Func<T, bool> canShareExistingConnection, out bool wasCancelled) where T : ConnectionContext
        {
            wasCancelled = false;
            // ACQUIRE
            lock (_requestIdToConnectionId)
            lock (_activeConnections)
            lock (_defaultConnectionContext)
            {
                // Checked under all three locks, so a stop cannot slip in between this check and
                // the move below.
                wasCancelled = connectionRequestContext.IsCancelled;
                if (wasCancelled)
                {
                    var currentFullName = connectionRequestContext.AppDomainClientState.FullName;
                    var currentConnectionRequestId = connectionRequestContext.ConnectionRequestId;
                    var currentCommandParametersString = connectionRequestContext.ConnectionParametersString;

                    Logger.Info($"Cancelled Cannot Reuse - {currentFullName}, {currentCommandParametersString}, connectionRequestId = {currentConnectionRequestId}");
                    return false;
                }

                // Connections are tried in list order and the first accepted one wins; only
                // contexts of type T are offered to the checker.
                foreach (var connectionContext in _activeConnections)
                {
                    if (!(connectionContext is T)) continue;
                    lock (connectionContext)
                    {
                        var tConnectionContext = connectionContext as T;
                        var pass = canShareExistingConnection.Invoke(tConnectionContext);
                        if (!pass) continue;

                        // The request leaves the default connection and joins the shared one, and
                        // the map is repointed, so StopMonitoringDevice now finds it on the shared
                        // connection.
                        _defaultConnectionContext.RemoveConnectionRequest(connectionRequestContext);
                        connectionContext.AddConnectionRequest(connectionRequestContext);
                        connectionRequestContext.IsConnecting = false;
                        _requestIdToConnectionId[connectionRequestContext.ConnectionRequestId] = connectionContext.ConnectionId;
                        SendConnectionStatusChangedNotification(connectionContext, connectionRequestContext);
                        // For an AlwaysOn request a records-available event is also queued at
                        // once, prompting its client to query records on the shared connection.
                        if (connectionRequestContext.ConnectionRequestId.ConnectionBehavior == ConnectionBehavior.AlwaysOn)
                        {
                            SendDeviceRecordsAvailableNotification(connectionContext, connectionRequestContext);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a connection through createNewConnection, registers it, moves the request onto it
        /// under the shared locks, starts packet processing and sends subscriptions. On any
        /// failure, including a cancel during the boot, the request keeps the error on whichever
        /// connection owns it. A connection that already took the request over is disconnected and
        /// stopped, and the client is notified unless the request was cancelled.
        /// </summary>
        private static void CreateAndAddConnectionContext(ConnectionRequestContext connectionRequestContext, Func<object, ConnectionContext> createNewConnection)
        {
            ConnectionContext newConnectionContext = null;
            // Tracks who owns the request: it stays the default connection until the move below,
            // and it decides the cleanup in the catch.
            var currentConnectionContext = _defaultConnectionContext;
            try
            {
                // A fresh lock object per connection, held through creation and registration and
                // handed to the new context.
                var callbackLock = new object();
                lock (callbackLock)
                {
                    // The boot runs here, outside the shared locks, so a slow device does not
                    // block commands that need those locks.
                    newConnectionContext = createNewConnection.Invoke(callbackLock);

                    // ACQUIRE
                    lock (_requestIdToConnectionId)
                    lock (_activeConnections)
                    lock (_defaultConnectionContext)
                    {
                        // A stop that arrived during the boot is honoured now: the new connection
                        // is dropped, and the catch below sees the request cancelled and sends
                        // nothing.
                        if (connectionRequestContext.IsCancelled)
                        {
                            var currentFullName = connectionRequestContext.AppDomainClientState.FullName;
                            var currentConnectionRequestId = connectionRequestContext.ConnectionRequestId;
                            var currentCommandParametersString = connectionRequestContext.ConnectionParametersString;

                            Logger.Info($"Connection Canceled {currentFullName}, connectionRequestId = {currentConnectionRequestId}");
                            connectionRequestContext.IsConnecting = false;
                            // Disconnected while currentConnectionContext is still the default, so
                            // the catch does not disconnect this connection again.
                            newConnectionContext.Disconnect();
                            throw new Exception("User Cancelled Connection");
                        }

                        // From here on, failures are cleaned up against the new connection rather
                        // than the default one.
                        currentConnectionContext = newConnectionContext;
                        _defaultConnectionContext.RemoveConnectionRequest(connectionRequestContext);
                        lock (newConnectionContext)
                        {
                            connectionRequestContext.IsConnecting = false;
                            newConnectionContext.AddConnectionRequest(connectionRequestContext);
                            _requestIdToConnectionId[connectionRequestContext.ConnectionRequestId] = newConnectionContext.ConnectionId;
                            // Added only after the request is attached and mapped, so any lookup
                            // in the active list finds the connection with its first request in
                            // place.
                            _activeConnections.AddLast(newConnectionContext);

                            var currentFullName = connectionRequestContext.AppDomainClientState.FullName;
                            var currentConnectionRequestId = connectionRequestContext.ConnectionRequestId;
                            var currentCommandParametersString = connectionRequestContext.ConnectionParametersString;
                            var logMessage = string.Empty;
                            if (connectionRequestContext is NetworkConnectionRequestContext)
                            {
                                logMessage = $"Created New Network Connection: {currentFullName}, {currentCommandParametersString}, connectionRequestId = {currentConnectionRequestId}";
                            }
                            else if (connectionRequestContext is UsbConnectionRequestContext)
                            {
                                logMessage = $"Created New USB Connection: {currentFullName}, {currentCommandParametersString}, connectionRequestId = {currentConnectionRequestId}";
                            }
                            if (!string.IsNullOrEmpty(logMessage))
                            {
                                Logger.Info(logMessage);
                            }

                            // The status event is queued before packet processing starts.
                            SendConnectionStatusChangedNotification(newConnectionContext, connectionRequestContext);
                            // From this call on, ProcessPacket, ProcessIsSlowConnection and
                            // ProcessException receive this connection's packets, slow-link
                            // changes and errors.
                            newConnectionContext.StartProcessingPackets(ProcessPacket, ProcessIsSlowConnection, ProcessException);
                            // A PICL Lite printer that reported upgrade mode during boot gets no
                            // subscriptions, and ProcessPiclLitePacket ignores its packets as
                            // well.
                            if (newConnectionContext.IsPiclLitePrinterInUpgradeMode) return;
                            // Sent while all shared locks and the connection lock are still held.
                            SendSubscriptionRequests(newConnectionContext);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                try
                {
                    var currentFullName = connectionRequestContext.AppDomainClientState.FullName;
                    var currentCommandParametersString = connectionRequestContext.ConnectionParametersString;
                    var currentConnectionRequestId = connectionRequestContext.ConnectionRequestId;

                    if (exception is System.Net.Sockets.SocketException socketEx)
                    {
                        Logger.Error($"Create Connection Failed: {currentFullName}, {currentCommandParametersString}, connectionRequestId = {currentConnectionRequestId}. {socketEx.Message} (ErrorCode: {socketEx.NativeErrorCode})");
                    }
                    else
                    {
                        Logger.Error($"Create Connection Failed: {currentFullName}, {currentCommandParametersString}, connectionRequestId = {currentConnectionRequestId}");
                        Logger.Error(exception);
                    }

                    // True when the failure happened before the move: the request is still parked
                    // on the default connection, and there is no connection of its own to close.
                    var usedDefaultConnection = currentConnectionContext == _defaultConnectionContext;
                    // ACQUIRE
                    lock (currentConnectionContext)
                    {
                        // The message is stored on the request, so QueryConnectionStatus reports
                        // why connecting stopped.
                        connectionRequestContext.Errors = new[] { exception.Message };
                        connectionRequestContext.IsConnecting = false;
                        if (!usedDefaultConnection)
                        {
                            currentConnectionContext.Disconnect();
                        }
                    }
                    try
                    {
                        // Packet tasks are stopped outside the connection lock, after Disconnect.
                        if (!usedDefaultConnection)
                        {
                            currentConnectionContext.StopPacketProcessingTasks();
                        }
                    }
                    catch (Exception exception2)
                    {
                        Logger.Debug(exception2);
                    }

                    lock (currentConnectionContext)
                    {
                        // Cancelled requests get no notification; this covers the user-cancel
                        // exception thrown above.
                        if (connectionRequestContext.IsCancelled)
                        {
                            Logger.Info($"No Notification Since Canceled {currentFullName}, {currentCommandParametersString}, connectionRequestId = {currentConnectionRequestId}");
                            return;
                        }

                        SendConnectionStatusChangedNotification(currentConnectionContext, connectionRequestContext);
                    }
                }
                catch (Exception exception2)
                {
                    // Errors during cleanup are only logged, so the worker loop goes on to the
                    // next request.
                    Logger.Error(exception2);
                }
            }
        }

        #region "Common Packet Processing"

        /// <summary>
        /// Connects the transport and then runs the handshake that fits the printer type; any
        /// exception propagates to the Create*Connection caller.
        /// </summary>
        private static void BootNewConnection(ConnectionContext newConnectionContext)
        {
            newConnectionContext.Connect();
            if (newConnectionContext.IsPiclLitePrinter)
            {
                BootNewPiclLiteConnection(newConnectionContext);
            }
            else
            {
                BootNewPiclConnection(newConnectionContext);
            }
        }

        /// <summary>
        /// Handshake for full PICL printers: it sends the boot requests plus a marker request with
        /// a one-off component and GUID, then reads responses until one echoes that pair back.
        /// Other responses read in the meantime are discarded. It throws "Print Not Responding"
        /// once the elapsed time passes the timeout.
        /// </summary>
        private static void BootNewPiclConnection(ConnectionContext newConnectionContext)
        {
            var component = "MonitoringEngine.Boot";
            // Two new GUIDs joined by a colon form a key that earlier traffic will not carry, so
            // the first matching response belongs to this boot.
            var guid = $"{Guid.NewGuid()}" + ":" + $"{Guid.NewGuid()}";

            // A copy, so adding the marker leaves the shared static list unchanged.
            var requests = new List<PropertyGetRequest>(_bootPiclRequests);
            requests.Add(new PropertyGetRequest { Component = component, GUID = guid });

            var piclObject = new PiclObject();
            piclObject.PropertyGetRequests = requests;

            var serial = string.Empty;
            var firmwareDriver = string.Empty;
            var piclRequestAsBytes = piclObject.ToByteArray(PiclGuidIdentifier.JSON_Picl_GUID);
            newConnectionContext.SendPiclRequest(piclRequestAsBytes);

            var timeBeforeRequest = DateTime.Now;
            
            // Only a USB context flagged as a BCS printer gets the 8000 ms limit; network contexts
            // always get 5000 ms.
            bool isBcs = newConnectionContext is UsbConnectionContext && ((UsbConnectionContext)newConnectionContext).IsBcsUsbPrinter;
            var timeoutMs = isBcs ? _bootTimeoutBcs : _bootTimeoutDefault;

            // The elapsed time is checked only between reads, and each ReadPiclResponse call is
            // also given the full timeout.
            while (true)
            {
                var timeSinceRequest = DateTime.Now.Subtract(timeBeforeRequest);
                if (timeSinceRequest.TotalMilliseconds > timeoutMs)
                {
                    throw new Exception("Print Not Responding");
                }

                var responseAsBytes = newConnectionContext.ReadPiclResponse(false, timeoutMs);
                var picl = responseAsBytes.ToPiclObject<PiclObject>();
                if (picl.PropertyGetResponses != null)
                {
                    var foundMatch = false;
                    foreach (var response in picl.PropertyGetResponses)
                    {
                        if (response.Component == component && response.GUID == guid)
                        {
                            foundMatch = true;
                            break;
                        }
                    }

                    // Responses without the marker do not end the handshake; the loop reads again.
                    if (!foundMatch) continue;

                    break;
                }
                else
                {
                    // A packet with no property responses is logged and the loop reads the next
                    // one.
                    Logger.Error("In BootNewPiclConnection(), PICL response cannot be equal to null");
                }
            }
            newConnectionContext.FirmwareDriver = firmwareDriver;

            // A serial number the context already has, such as one given with a USB request, is
            // kept.
            if (string.IsNullOrWhiteSpace(newConnectionContext.SerialNumber))
            {
                newConnectionContext.SerialNumber = serial;
            }
        }

        /// <summary>
        /// Handshake for PICL Lite printers: it asks for one property, waits for its response and
        /// stores the converted value in IsPiclLitePrinterInUpgradeMode. It always uses the default
        /// timeout and throws a message naming the property ID when no answer arrives.
        /// </summary>
        private static void BootNewPiclLiteConnection(ConnectionContext newConnectionContext)
        {
            var propRequest = "0037";
            var requests = new List<PiclLiteStructs.PropertyGetRequest>();

            var bootRequest = new PiclLiteStructs.PropertyGetRequest { ID = propRequest };

            requests.Add(bootRequest);

            var piclLiteObject = new PiclLiteObject() { PropertyGetRequests = requests };
            var piclRequestAsBytes = piclLiteObject.ToByteArray(PiclGuidIdentifier.JSON_PiclLite_GUID);
            newConnectionContext.SendPiclRequest(piclRequestAsBytes);

            var timeBeforeRequest = DateTime.Now;
            var timeoutMs = _bootTimeoutDefault;

            while (true)
            {
                var timeSinceRequest = DateTime.Now.Subtract(timeBeforeRequest);
                if (timeSinceRequest.TotalMilliseconds > timeoutMs)
                {
                    throw new Exception($"While booting new PICL Lite USB connection, request ID: {propRequest} did not return a response before timeout (ms): {timeoutMs}");
                }
                // Each read also gets the full timeout; the elapsed check runs only between reads.
                var responseAsBytes = newConnectionContext.ReadPiclResponse(false, timeoutMs);
                var picl = responseAsBytes.ToPiclObject<PiclLiteObject>();
                // Unlike the PICL handshake, packets without property responses are skipped
                // without a log entry.
                if (picl.PropertyGetResponses != null)
                {
                    var foundMatch = false;
                    foreach (var response in picl.PropertyGetResponses)
                    {
                        if (response.ID == "0037")
                        {
                            // Convert.ToBoolean turns the response value into the flag; a value it
                            // cannot convert throws out of the boot and fails the connection.
                            newConnectionContext.IsPiclLitePrinterInUpgradeMode = Convert.ToBoolean(response.Value);
                            foundMatch = true;
                            break;
                        }
                    }
                    if (foundMatch)
                        break;
                }
            }
        }

        /// <summary>
        /// Sends the subscription that keeps property updates flowing after a boot. PICL Lite
        /// printers get a fixed list of property IDs; full PICL printers get either subscribe-all
        /// or get-all, depending on the request options given when the connection was created.
        /// </summary>
        private static void SendSubscriptionRequests(ConnectionContext newConnectionContext)
        {
            if (newConnectionContext.IsPiclLitePrinter)
            {
                var subscribeRequests = new PiclLiteObject()
                {
                    PropertySubscribeRequests = new List<PiclLiteStructs.PropertyGetRequest>()
                    {
                        new PiclLiteStructs.PropertyGetRequest { ID = "0001" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0024" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0005" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0027" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0006" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0020" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0066" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "001F" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "005A" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0021" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "000A" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "004D" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0009" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0008" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0025" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "007D" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "001C" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0016" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0061" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0038" },
                        new PiclLiteStructs.PropertyGetRequest { ID = "0013" }
                    }
                };
                var piclRequestAsBytes = subscribeRequests.ToByteArray(PiclGuidIdentifier.JSON_PiclLite_GUID);
                newConnectionContext.SendPiclRequest(piclRequestAsBytes);
            }
            else
            {
                // Subscribe-all wins when both options are set; with neither, no request is sent.
                var subscribePiclAllProperties = newConnectionContext.SubscribeAllProperties;
                var getAllProperties = newConnectionContext.GetAllProperties;
                var subscribeRequests = new PiclObject();
                if (subscribePiclAllProperties)
                {
                    subscribeRequests.SubscribeAllCurrentAndNewProperties = true;
                }
                else if (getAllProperties)
                {
                    subscribeRequests.GetAllProperties = true;
                }
                else
                {
                    Logger.Debug($"SendSubscriptionRequests: SubscribeAllProperties and GetAllProperties are both false; skipping subscription request");
                    return;
                }
                var piclRequestAsBytes = subscribeRequests.ToByteArray(PiclGuidIdentifier.JSON_Picl_GUID);
                newConnectionContext.SendPiclRequest(piclRequestAsBytes);
            }
        }

        /// <summary>
        /// Callback given to StartProcessingPackets; it picks the parser from the connection's
        /// protocol flag.
        /// </summary>
        private static void ProcessPacket(ConnectionContext connectionContext, byte[] packet)
        {
            if (connectionContext.IsPiclLitePrinter)
            {
                ProcessPiclLitePacket(connectionContext, packet);
            }
            else
            {
                ProcessPiclPacket(connectionContext, packet);
            }
        }

        /// <summary>
        /// Parses one PICL packet and routes it. After the file-transfer bookkeeping, a packet
        /// whose property responses include a query marker goes to the one request named there.
        /// Otherwise each response becomes a device record stored on the connection, appended to
        /// every request on it and announced to their clients. Parse and routing errors are logged
        /// and the packet is dropped.
        /// </summary>
        private static void ProcessPiclPacket(ConnectionContext connectionContext, byte[] packet)
        {
            try
            {
                var piclObject = packet.ToPiclObject<PiclObject>();

                // ProcessPiclPacketResponse may replace packet through ref, so the bytes later
                // forwarded to a query can differ from the bytes that arrived.
                lock (connectionContext)
                {
                    ProcessPiclPacketResponse(connectionContext, piclObject, ref packet);
                }

                // Packets with no property responses, such as file-transfer replies, stop here;
                // their results wait on the connection for the next single-response packet.
                if (piclObject.PropertyGetResponses == null || piclObject.PropertyGetResponses.Count < 1)
                {
                    return;
                }

                lock (connectionContext)
                {
                    var deviceRecords = new List<DeviceRecord>(piclObject.PropertyGetResponses.Count);
                    var connectionRequestIdString = string.Empty;
                    // When several marker responses appear, the GUID of the last one is used.
                    foreach (var response in piclObject.PropertyGetResponses)
                    {
                        if (response.Component == "MonitoringEngine.PiclQuery" || response.Component == "MonitoringEngine.FileTransferQuery")
                        {
                            connectionRequestIdString = response.GUID;
                        }
                    }

                    // Query replies go only to the request that asked and are not stored as device
                    // records.
                    if (!string.IsNullOrWhiteSpace(connectionRequestIdString))
                    {
                        try
                        {
                            // Throws on an id that is not of the form "guid:number"; the catch
                            // below logs that.
                            var connectionRequestContext = GetConnectionRequestContextFromCollection(connectionContext, connectionRequestIdString);
                            if (connectionRequestContext != null)
                            {
                                SendRunPiclQueryResponseNotification(connectionRequestContext, packet);
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.Error(exception);
                        }
                    }
                    else
                    {
                        foreach (var response in piclObject.PropertyGetResponses)
                        {
                            // Responses that match the network heartbeat component and GUID are
                            // skipped, so a heartbeat-only packet produces no records and no
                            // notification.
                            if (response.Component == NetworkConnectionContext.HeartBeatComponent && response.GUID == NetworkConnectionContext.HeartBeatGUID) continue; // ignores heart beat response

                            var deviceRecord = new DeviceRecord(response.Component, response.GUID, string.Empty, response.Value, response.Status);
                            var currentItems = connectionContext.DeviceRecords;
                            // The old entry is removed first, so the fresh record and its new
                            // number take its place.
                            if (currentItems.ContainsKey(deviceRecord))
                            {
                                currentItems.Remove(deviceRecord);
                            }
                            // Only successful reads go back into the connection's current set: a
                            // failed read removes the property from it, yet the failed record is
                            // still passed on to the requests below.
                            if (deviceRecord.IsSuccess())
                            {
                                currentItems[deviceRecord] = connectionContext.GetNextDeviceRecordNumber();
                            }
                            deviceRecords.Add(deviceRecord);
                        }
                        // Empty only when every response was a heartbeat.
                        if (deviceRecords.Count < 1) return;

                        // Every request on the connection receives the same records, so two
                        // clients sharing a device both see each value.
                        foreach (var connectionRequestContext in connectionContext.ConnectionRequestContexts)
                        {
                            connectionRequestContext.DeviceRecords.AddRange(deviceRecords);
                            // Called once per request, but the per-client flag keeps it to one
                            // queued event per client until that client queries.
                            SendDeviceRecordsAvailableNotification(connectionContext);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Runs under the connection lock. It records file-transfer results for the connection, then
        /// splices them into its next single-response packet so the client gets them as one
        /// property response.
        /// </summary>
        private static void ProcessPiclPacketResponse(ConnectionContext connectionContext, PiclObject piclObject, ref byte[] packet)
        {
            // For BCS USB printers, a multi-response packet with any response GUID containing
            // SubstratePrinterPropertiesGroupKey.Group is kept whole; the next single-response
            // packet without a stored status is appended to it and sent in its place.
            if (connectionContext.IsBcsUsbPrinter && piclObject.PropertyGetResponses != null && piclObject.PropertyGetResponses.Count > 1)
            {
                foreach (var response in piclObject.PropertyGetResponses)
                {
                    if (response.GUID.Contains(SubstratePrinterPropertiesGroupKey.Group))
                    {
                        connectionContext.LastRequestResponsePiclObject = piclObject;
                    }
                }                    
            }
       
            // A packet with no property responses is checked for each file-transfer reply kind in
            // turn; the first one with a non-blank name or location is recorded, and the rest are
            // ignored.
            if (piclObject.PropertyGetResponses == null)
            {
                // A download result becomes a full path built from location and name, with the
                // download result as status.
                if (!string.IsNullOrWhiteSpace(piclObject.FileDownloadResponse.Name))
                {
                    connectionContext.LastRequestResponseValue = Path.Combine(piclObject.FileDownloadResponse.Location, piclObject.FileDownloadResponse.Name);
                    connectionContext.LastRequestResponseStatus = piclObject.FileDownloadResponse.Result;
                    return;
                }
                else if (!string.IsNullOrWhiteSpace(piclObject.FileUploadResponse.FileName))
                {
                    // The upload's payload is written to disk under the file name from the reply;
                    // only its status is kept for the next response.
                    WritePrinterAnalyticsFile(piclObject.FileUploadResponse.FileName, packet);
                    connectionContext.LastRequestResponseStatus = piclObject.FileUploadResponse.ServiceResult;
                    return;
                } 
                else if (!string.IsNullOrWhiteSpace(piclObject.GetFreeMemoryResponse.Location))
                {
                    // The free memory amount is kept as decimal text.
                    connectionContext.LastRequestResponseValue = $"{piclObject.GetFreeMemoryResponse.FreeMemoryBytes}";
                    connectionContext.LastRequestResponseStatus = piclObject.GetFreeMemoryResponse.Result;
                    return;
                }
                else if (!string.IsNullOrWhiteSpace(piclObject.FileDeleteResponse.FileName))
                {
                    connectionContext.LastRequestResponseStatus = piclObject.FileDeleteResponse.ServiceResult;
                    return;
                }
                else if (!string.IsNullOrWhiteSpace(piclObject.DirectoryBrowseResponse.Location))
                {
                    // An empty file list leaves the stored value as it was and sets only the
                    // status.
                    if (piclObject.DirectoryBrowseResponse.DirectoryFiles.Count > 0)
                    {
                        string directoryFiles = "";
                        foreach (var c in piclObject.DirectoryBrowseResponse.DirectoryFiles)
                        {
                            directoryFiles += c + "*";
                        }
                        // Joins the names with '*' and drops the trailing one: files "a.log" and
                        // "b.log" give "a.log*b.log".
                        connectionContext.LastRequestResponseValue = directoryFiles.Remove(directoryFiles.Length -1, 1);
                    }
                    connectionContext.LastRequestResponseStatus = piclObject.DirectoryBrowseResponse.ServiceResult;
                    return;
                }
            }
            else if (piclObject.PropertyGetResponses != null && piclObject.PropertyGetResponses.Count == 1)
            {
                // A single-response packet either updates the stored value and status, when it
                // carries one of three watched properties, or is merged with what is stored.
                var component = piclObject.PropertyGetResponses[0].Component;
                var guid = piclObject.PropertyGetResponses[0].GUID;
                // These three properties overwrite the stored value and status, and the packet
                // itself is left unchanged.
                if ((component == UpgradeInProgressPropertyKey.ComponentKey.Component && guid == UpgradeInProgressPropertyKey.CompoundKey) ||
                    (component == MotionSuspendedPropertyKey.ComponentKey.Component && guid == MotionSuspendedPropertyKey.CompoundKey) ||
                    (component == UpgradeProcessCheckPropertyKey.ComponentKey.Component && guid == UpgradeProcessCheckPropertyKey.CompoundKey))
                {
                    connectionContext.LastRequestResponseValue = piclObject.PropertyGetResponses[0].Value;
                    connectionContext.LastRequestResponseStatus = piclObject.PropertyGetResponses[0].Status;
                    return;
                }
                
                // A stored status, whether from an earlier file-transfer reply or a watched
                // property, is sent in place of this packet: one response with this packet's
                // component and GUID but the stored value and status, after which the store is
                // cleared.
                if (connectionContext.LastRequestResponseStatus != null)
                {
                    piclObject.PropertyGetResponses = new List<PropertyGetResponse>() {
                        new PropertyGetResponse { Component = component,
                            GUID = guid,
                            Value = connectionContext.LastRequestResponseValue,
                            Status = connectionContext.LastRequestResponseStatus
                        }
                    };

                    // packet is replaced through ref, so ProcessPiclPacket forwards these rebuilt
                    // bytes to the querying request.
                    packet = piclObject.ToByteArray(PiclGuidIdentifier.JSON_PiclFileTransfer_GUID);

                    connectionContext.LastRequestResponseValue = null;
                    connectionContext.LastRequestResponseStatus = null;
                }
                else if (connectionContext.LastRequestResponsePiclObject != null)
                {
                    // The stored multi-response object gets this packet's key appended with an
                    // empty value and status, and that whole object replaces the packet.
                    connectionContext.LastRequestResponsePiclObject.PropertyGetResponses.Add(new PropertyGetResponse
                    {Component = component, GUID = guid, Value = "", Status = ""});

                    packet = connectionContext.LastRequestResponsePiclObject.ToByteArray(PiclGuidIdentifier.JSON_PiclFileTransfer_GUID);

                    // Cleared so the stored object is used for one reply only.
                    connectionContext.LastRequestResponsePiclObject = null;
                }
            }
        }

        /// <summary>
        /// Reports whether a packet holds exactly one property response and that response is one of
        /// the three watched keys that ProcessPiclPacketResponse stores. PropertyGetResponses must
        /// not be null.
        /// </summary>
        private static bool IsPiclPrinterGetResponseOperationMatch(PiclObject piclObject)
        {
            if (piclObject.PropertyGetResponses.Count == 1)
            {
                var component = piclObject.PropertyGetResponses[0].Component;
                var guid = piclObject.PropertyGetResponses[0].GUID;
                if ((component == UpgradeInProgressPropertyKey.ComponentKey.Component && guid == UpgradeInProgressPropertyKey.CompoundKey) ||
                    (component == MotionSuspendedPropertyKey.ComponentKey.Component && guid == MotionSuspendedPropertyKey.CompoundKey) ||
                    (component == UpgradeProcessCheckPropertyKey.ComponentKey.Component && guid == UpgradeProcessCheckPropertyKey.CompoundKey))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// PICL Lite counterpart of ProcessPiclPacket. After writing any analytics payload, it
        /// routes a query reply to the request named after the marker response, or turns the
        /// responses into device records for every request on the connection. Packets from a
        /// printer in upgrade mode, or with no property responses, are ignored.
        /// </summary>
        private static void ProcessPiclLitePacket(ConnectionContext connectionContext, byte[] packet)
        {
            try
            {
                var piclClient = packet.ToPiclObject<PiclLiteObject>();

                // The upgrade-mode flag comes from the boot handshake, so such a connection yields
                // neither device records nor query replies.
                if (piclClient.PropertyGetResponses == null || piclClient.PropertyGetResponses.Count < 1 || connectionContext.IsPiclLitePrinterInUpgradeMode)
                {
                    return;
                }

                lock (connectionContext)
                {
                    // Runs before routing, so an analytics reply is written to disk even when it
                    // is also forwarded to a query.
                    SetPiclLiteFileTransferResponseValues(piclClient, packet);

                    var deviceRecords = new List<DeviceRecord>(piclClient.PropertyGetResponses.Count);
                    var connectionRequestIdString = string.Empty;
                    var foundMonitoringEngineQueryId = false;
                    // Once the marker is seen, each later response overwrites the id: for IDs [A,
                    // marker, id] the id wins, and RunPiclQuery places the id last.
                    foreach (var response in piclClient.PropertyGetResponses)
                    {
                        if (foundMonitoringEngineQueryId)
                        {
                            connectionRequestIdString = response.ID;
                        }

                        if (response.ID == "MonitoringEngine.PiclQuery" || response.ID == "MonitoringEngine.FileTransferQuery")
                        {
                            foundMonitoringEngineQueryId = true;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(connectionRequestIdString))
                    {
                        try
                        {
                            var connectionRequestContext = GetConnectionRequestContextFromCollection(connectionContext, connectionRequestIdString);                            

                            if (connectionRequestContext != null)
                            {
                                // The response is sent only to the request that asked. A
                                // malformed id throws in the lookup above.
                                SendRunPiclQueryResponseNotification(connectionRequestContext, packet);
                            }
                        }
                        catch (Exception exception)
                        {
                            Logger.Error(exception);
                        }
                    }
                    else
                    {
                        // Without a query id, every response in the packet is treated as a device
                        // record.
                        var currentItems = connectionContext.DeviceRecords;
                        foreach (var response in piclClient.PropertyGetResponses)
                        {
                            // PICL Lite has no component and GUID pair, so the property ID fills
                            // both the first and third arguments and the GUID is empty.
                            var deviceRecord = new DeviceRecord(response.ID, string.Empty, response.ID, response.Value, response.Status);

                            // Same rule as the PICL path: the old entry is removed, and only
                            // successful reads go back into the connection's current set.
                            if (currentItems.ContainsKey(deviceRecord))
                            {
                                currentItems.Remove(deviceRecord);
                            }
                            if (deviceRecord.IsSuccess())
                            {
                                currentItems[deviceRecord] = connectionContext.GetNextDeviceRecordNumber();
                            }
                            deviceRecords.Add(deviceRecord);
                        }
                        if (deviceRecords.Count < 1) return;

                        // As in the PICL path, the repeated calls queue at most one event per
                        // client.
                        foreach (var connectionRequestContext in connectionContext.ConnectionRequestContexts)
                        {
                            connectionRequestContext.DeviceRecords.AddRange(deviceRecords);
                            SendDeviceRecordsAvailableNotification(connectionContext);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        /// <summary>
        /// Looks for an analytics reply among PICL Lite responses, first by an ID containing "0099"
        /// and then by one containing "009A". When its value is a positive size, it writes the
        /// packet payload to the lifetime or the snapshot file.
        /// </summary>
        private static void SetPiclLiteFileTransferResponseValues(PiclLiteObject piclClient, byte[] packet)
        {
            var responsePage = piclClient?.PropertyGetResponses?.FirstOrDefault(x => x.ID.Contains("0099"));
            // VERSION 6.3 AND LOWER
            if (responsePage?.ID == null)
            {
                responsePage = piclClient?.PropertyGetResponses?.FirstOrDefault(x => x.ID.Contains("009A"));
            }
            if (responsePage?.ID != null)
            {
                // The value must parse as an int above zero; "0", empty or non-numeric values
                // write nothing.
                if (int.TryParse(responsePage?.Value, out int fileSize))
                {
                    if (fileSize > 0)
                    {
                        // The file name depends on which ID matched, not on where that response
                        // sits in the packet.
                        if (responsePage?.ID.Contains("0099") == true)
                            WritePrinterAnalyticsFile(_lifetimeAnalyticsFileNameLz4, packet);
                        else
                            WritePrinterAnalyticsFile(_snapshotAnalyticsFileNameLz4, packet);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the request on this connection whose id matches text of the form "guid:number",
        /// comparing only the GUID and number fields. It returns null when none matches, and throws
        /// FormatException, IndexOutOfRangeException or OverflowException on malformed text, which
        /// the callers catch.
        /// </summary>
        private static ConnectionRequestContext GetConnectionRequestContextFromCollection(ConnectionContext connectionContext, string piclQueryConnectionRequestId)
        {
            var splitString = piclQueryConnectionRequestId.Split(':');
            var connectionRequestIdGuid = new Guid(splitString[0]);
            // Text such as "…:42" gives number 42; anything after a second colon is ignored, and
            // the behavior part of the id is not compared.
            var connectionRequestIdNumber = int.Parse(splitString[1]);

            // Cannot compare using ToString() method - Requests with serial number results in incorrect GUID string
            return connectionContext.ConnectionRequestContexts.FirstOrDefault(item => item.ConnectionRequestId.ConnectionGuid == connectionRequestIdGuid && item.ConnectionRequestId.ConnectionNumber == connectionRequestIdNumber);
        }

        /// <summary>
        /// Saves the file payload carried in a raw response packet to a temp folder, replacing any
        /// older copy. The 32-bit number after the header is read in machine byte order, and that
        /// many bytes are skipped before the payload; everything from there to the end of the
        /// packet is written. Any failure is logged at debug level and otherwise ignored.
        /// </summary>
        private static void WritePrinterAnalyticsFile(string fileName, byte[] packet)
        {
            try
            {
                // 16 is the number of bytes HEADER bytes in the response that are irrelevent
                const int fileSizeStartLocation = 16;
                const int fileSizeBytes = 4;
                var fileSize = BitConverter.ToInt32(packet, fileSizeStartLocation);
                // Example: in a 1,000-byte packet whose number reads 100, the payload starts at 16
                // + 4 + 100 = 120, and 880 bytes are written.
                var fileContentsStartLocation = fileSizeStartLocation + fileSizeBytes + fileSize;
                var fileContents = new byte[packet.Length - fileContentsStartLocation];
                Buffer.BlockCopy(packet, fileContentsStartLocation, fileContents, 0, packet.Length - fileContentsStartLocation);
                // Path.GetFileName keeps only the last part of the given name, so the file always
                // lands in this folder.
                var filePath = Path.Combine(Path.GetTempPath(), "Syranex Corp", "Analytics", Path.GetFileName(fileName));

                // Deleted first because OpenOrCreate does not truncate an existing file, so a
                // shorter payload would otherwise leave old bytes at the end.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                
                // FileStream does not create missing directories; if the folder is absent the
                // write throws, and only the debug message records it.
                using (var stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    stream.Write(fileContents, 0, fileContents.Length);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug("While copying printer analytics file to disk, exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Called from the packet tasks when the link speed changes; the flag is stored, and every
        /// request on the connection gets a status event, subject to the per-client flag.
        /// </summary>
        private static void ProcessIsSlowConnection(ConnectionContext connectionContext, bool isSlowConnection)
        {
            lock (connectionContext)
            {
                connectionContext.IsSlowConnection = isSlowConnection;
                SendConnectionStatusChangedNotification(connectionContext);
            }
        }

        /// <summary>
        /// Keeps the first error on each request: requests that already have errors keep them, the
        /// rest get this message, and then all clients are notified.
        /// </summary>
        private static void ProcessException(ConnectionContext connectionContext, Exception exception)
        {
            lock (connectionContext)
            {
                var errors = new[] { exception.Message };
                foreach (var connectionRequestContext in connectionContext.ConnectionRequestContexts)
                {
                    // Example: request A with no errors gets the new message, while request B,
                    // still showing "timeout", keeps that text.
                    if (connectionRequestContext.Errors == null || connectionRequestContext.Errors.Length == 0)
                    {
                        connectionRequestContext.Errors = errors;
                    }
                }
                SendConnectionStatusChangedNotification(connectionContext);
            }
        }

        /// <summary>
        /// Builds a new list on each call from 12 fixed component and key pairs.
        /// </summary>
        private static List<PropertyGetRequest> GetPiclBootRequestProperties(string firmwareName)
        {
            return new List<PropertyGetRequest>()
            {
                new PropertyGetRequest { Component = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734", GUID = "2EBF9DEF-D51C-47FE-935E-5EDCC530B867" + ":" + "4CD7D6EA-691E-46E9-95F5-65896B8969EC" },
                new PropertyGetRequest { Component = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734", GUID = "2EBF9DEF-D51C-47FE-935E-5EDCC530B867" + ":" + "583003D8-FD30-4A86-9CBB-D06C985CFB14" },
                new PropertyGetRequest { Component = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734", GUID = "99A61D40-20CE-41EA-A579-EB92C6ED94C6" + ":" + "615A1B78-0D71-4906-AB27-ACA389014EAE" },
                new PropertyGetRequest { Component = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734", GUID = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3" + ":" + "778B241E-BEA5-4600-8871-D5EAF833B775" },
                new PropertyGetRequest { Component = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734", GUID = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3" + ":" + "1F59F145-04F2-4199-ABC9-4FA9BDEC89EB" },
                new PropertyGetRequest { Component = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734", GUID = "CC359C57-F0F2-44E3-9940-3F1BFF1685BC" + ":" + "3CA46968-3332-4DA5-AAFA-4069F9B72BF6" },
                new PropertyGetRequest { Component = "9829BC5B-6892-46DB-A8AA-A6FEAB588255", GUID = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3" + ":" + "FDD5E022-1AC4-4955-B53A-79603F258D61" },
                new PropertyGetRequest { Component = "9829BC5B-6892-46DB-A8AA-A6FEAB588255", GUID = "CC359C57-F0F2-44E3-9940-3F1BFF1685BC" + ":" + "65ABA871-842C-4CFD-95D9-D7BDB13E2F8F" },
                new PropertyGetRequest { Component = "9829BC5B-6892-46DB-A8AA-A6FEAB588255", GUID = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3" + ":" + "B80EB2EA-4F49-423A-875C-8ACB1ACB9734" + "-" + "66F24997-5BCA-4301-BA5A-B20B8B7104A4" },
                new PropertyGetRequest { Component = "9829BC5B-6892-46DB-A8AA-A6FEAB588255", GUID = "CC359C57-F0F2-44E3-9940-3F1BFF1685BC" + ":" + "B80EB2EA-4F49-423A-875C-8ACB1ACB9734" + "-" + "EDA248E8-17DC-4340-88C3-DBA33AA682C8" },
                new PropertyGetRequest { Component = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734", GUID = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3" + ":" + "921C0E3E-45F4-466E-B748-CA1509E75C9D" },
                new PropertyGetRequest { Component = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734", GUID = "99A61D40-20CE-41EA-A579-EB92C6ED94C6" + ":" + "890AF444-4F6B-44E9-B3F6-EA0239DE6317" },
            };
        }

        #endregion


        /// <summary>
        /// Maps command ids to handlers. Each key is the command class name via nameof, so clients
        /// must send that exact, case-sensitive name. Nine commands are registered, and Execute
        /// rejects any other id.
        /// </summary>
        private static readonly Dictionary<string, CommandStub> _commandMappings = new Dictionary<string, CommandStub>()
        {
            {nameof(ConnectToMonitoringServiceCommand), new CommandStub<ConnectToMonitoringServiceCommand>(ConnectToMonitoringService, ConnectToMonitoringServiceCommand.Create, false)},
            {nameof(DisconnectFromMonitoringServiceCommand), new CommandStub<DisconnectFromMonitoringServiceCommand>(DisconnectFromMonitoringService, DisconnectFromMonitoringServiceCommand.Create)},
            {nameof(StartMonitoringUsbDeviceCommand), new CommandStub<StartMonitoringUsbDeviceCommand>(StartMonitoringUsbDevice, StartMonitoringUsbDeviceCommand.Create)},
            {nameof(StartMonitoringNetworkDeviceCommand), new CommandStub<StartMonitoringNetworkDeviceCommand>(StartMonitoringNetworkDevice, StartMonitoringNetworkDeviceCommand.Create)},
            {nameof(StopMonitoringDeviceCommand), new CommandStub<StopMonitoringDeviceCommand>(StopMonitoringDevice, StopMonitoringDeviceCommand.Create)},
            {nameof(QueryCollectedDeviceRecordsCommand), new CommandStub<QueryCollectedDeviceRecordsCommand>(QueryDeviceRecords, QueryCollectedDeviceRecordsCommand.Create)},
            {nameof(QueryConnectionStatusCommand), new CommandStub<QueryConnectionStatusCommand>(QueryConnectionStatus, QueryConnectionStatusCommand.Create)},
            {nameof(RunPiclQueryCommand), new CommandStub<RunPiclQueryCommand>(RunPiclQuery, RunPiclQueryCommand.Create)},
            {nameof(PrintDebugDiagnosticsCommand), new CommandStub<PrintDebugDiagnosticsCommand>(PrintDebugDiagnostics, PrintDebugDiagnosticsCommand.Create, false)}

        };

        /// <summary>
        /// Read and set only inside the client lock in StartMonitoringEngineService.
        /// </summary>
        private static bool _monitoringEngineWasStarted = false;
        private static Task _monitoringEngineTask = null;

        /// <summary>
        /// Starts at 1 and only grows through Interlocked.Increment, so real connection numbers
        /// begin at 2 and never equal the default connection's -1.
        /// </summary>
        private static long _nextConnectionId = 1;
        /// <summary>
        /// Shared by USB and network requests; by the same start-at-1 rule, the first request gets
        /// 2.
        /// </summary>
        private static long _nextConnectionRequestId = 1;

        /// <summary>
        /// Static fields initialize in textual order: this id must come before the default context
        /// that uses it, and that context before _activeConnections, which starts with it;
        /// reordering them would initialize with nulls. Its number -1 can never come from the
        /// counters.
        /// </summary>
        private static readonly ConnectionIdentifier _defaultConnectionContextId = new ConnectionIdentifier(Guid.Empty, -1, ConnectionBehavior.Once);
        private static readonly ConnectionContext _defaultConnectionContext = new DefaultConnectionContext(_defaultConnectionContextId);
        /// <summary>
        /// Maps each live request id to the connection that owns it, comparing keys with
        /// ConnectionIdentifierComparer; its lock is the outermost one in the engine's lock order.
        /// </summary>
        private static readonly Dictionary<ConnectionIdentifier, ConnectionIdentifier> _requestIdToConnectionId = new Dictionary<ConnectionIdentifier, ConnectionIdentifier>(ConnectionIdentifierComparer.Instance);
        /// <summary>
        /// Holds the default connection from the start, and StopMonitoringDevice never removes it,
        /// so parked requests always have an owner in the list.
        /// </summary>
        private static readonly LinkedList<ConnectionContext> _activeConnections = new LinkedList<ConnectionContext>(new ConnectionContext[] { _defaultConnectionContext });

        /// <summary>
        /// Session counter for clients; the first ConnectToMonitoringService call gets session
        /// number 2.
        /// </summary>
        private static long _nextAppDomainSessionId = 1;
        /// <summary>
        /// Written by ConnectToMonitoringService and DisconnectFromMonitoringService and read by
        /// Execute and PrintDebugDiagnostics, all while the client lock is held.
        /// </summary>
        private static readonly Dictionary<AppDomainClientIdentifier, AppDomainClientContext> _appDomainClients = new Dictionary<AppDomainClientIdentifier, AppDomainClientContext>(AppDomainClientIdentifierComparer.Instance);

        /// <summary>
        /// Starts at 0 and is released once per queued notification, so
        /// ProcessNotificationRequestsTask wakes once per entry.
        /// </summary>
        private static readonly SemaphoreSlim _notificationRequestSemaphore = new SemaphoreSlim(0);
        /// <summary>
        /// Locked by every producer and by the consumer; its lock is always taken last, inside any
        /// connection or map locks.
        /// </summary>
        private static readonly Queue<NotificationRequest> _pendingNotificationRequests = new Queue<NotificationRequest>();

        /// <summary>
        /// Each semaphore and queue pair forms one producer-consumer channel: the start command
        /// handler enqueues and releases, and the matching worker loop waits and dequeues.
        /// </summary>
        private static readonly SemaphoreSlim _networkConnectionRequestsSemaphore = new SemaphoreSlim(0);
        private static readonly Queue<NetworkConnectionRequestContext> _pendingNetworkConnectionRequests = new Queue<NetworkConnectionRequestContext>();

        /// <summary>
        /// Same channel pattern for USB requests, drained by UsbConnectionServiceTask.
        /// </summary>
        private static readonly SemaphoreSlim _usbConnectionRequestsSemaphore = new SemaphoreSlim(0);
        private static readonly Queue<UsbConnectionRequestContext> _pendingUsbConnectionRequests = new Queue<UsbConnectionRequestContext>();
    }
}
