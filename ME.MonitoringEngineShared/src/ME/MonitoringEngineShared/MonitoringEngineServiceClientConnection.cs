/*
 * Wraps one application's command channel to the engine. Each command method follows the same
 * path: return false if the connection is already disconnected, build and serialise a command
 * object, and send it through Execute with the client id bytes and the command's identifiers. It
 * then wraps the returned type id and bytes in a CommandResult and treats a generic result as
 * failure. The connection behavior given to the constructor goes into both start-monitoring
 * commands. Disconnect sends the disconnect command, detaches the remoted callback and nulls every
 * field, so each later call fails at its first check.
 */
using ME.MonitoringEngineShared.Commands;
using System;

namespace ME.MonitoringEngineShared
{
    /// <summary>
    /// Wraps one application's session with the engine; every call sends the client id bytes
    /// serialised once in the constructor. After Disconnect all calls return false.
    /// </summary>
    public class MonitoringEngineServiceClientConnection
    {
        /// <summary>
        /// Null after Disconnect; every method tests it first and returns false.
        /// </summary>
        IMonitoringEngineService_1 _monitoringEngineServiceInterface;
        /// <summary>
        /// Computed once in the constructor and sent as the first argument of every Execute call.
        /// </summary>
        byte[] _appDomainClientIdAsJsonBytes;
        /// <summary>
        /// Used only by Disconnect, which passes it to RemotingServices.Disconnect so the engine
        /// can no longer call into it.
        /// </summary>
        MarshalByRefObject _appCallback;
        /// <summary>
        /// Kept because the disconnect command takes the identifier object rather than its
        /// serialised bytes.
        /// </summary>
        AppDomainClientIdentifier _appDomainClientId;
        /// <summary>
        /// Passed unchanged into every StartMonitoringNetworkDeviceCommand and
        /// StartMonitoringUsbDeviceCommand.
        /// </summary>
        ConnectionBehavior _connectionBehavior;

        public MonitoringEngineServiceClientConnection(IMonitoringEngineService_1 monitoringEngineServiceInterface, ConnectionBehavior connectionBehavior, MarshalByRefObject appCallback, AppDomainClientIdentifier appDomainClientId)
        {
            _monitoringEngineServiceInterface = monitoringEngineServiceInterface;
            _connectionBehavior = connectionBehavior;
            _appCallback = appCallback;
            _appDomainClientIdAsJsonBytes = appDomainClientId.Serialize();
            _appDomainClientId = appDomainClientId;
        }

        /// <summary>
        /// By default all properties are subscribed but not fetched up front; portNumber may be
        /// null and is passed through as given.
        /// </summary>
        public bool StartMonitoringNetworkPrinter(string hostnameOrIpAddress, int? portNumber, out ConnectionIdentifier connectionRequestId, bool subscribeAllProperties = true, bool getAllProperties = false)
        {
            // Assigned first, so every false return leaves the output null.
            connectionRequestId = null;
            if (_monitoringEngineServiceInterface == null)
            {
                return false;
            }

            var command = new StartMonitoringNetworkDeviceCommand(hostnameOrIpAddress, portNumber, _connectionBehavior, false, null, subscribeAllProperties, getAllProperties);
            // Execute's own return value is ignored; success is judged only by whether the result
            // is the generic (failure) result.
            _monitoringEngineServiceInterface.Execute(_appDomainClientIdAsJsonBytes, StartMonitoringNetworkDeviceCommand.CommandId, StartMonitoringNetworkDeviceCommand.CommandArgumentsTypeId, command.Serialize(), null, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);
            var commandResult = new CommandResult<StartMonitoringNetworkDeviceCommandResult>(commandResultTypeId, commandResultAsJsonBytes);
            if (commandResult.IsGenericResult)
            {
                return false;
            }

            // ExpectedCommandResult is read only after a non-generic result, so the identifier
            // comes from the start command's own result type.
            connectionRequestId = commandResult.ExpectedCommandResult.ConnectionRequestId;
            return true;
        }

        /// <summary>
        /// Unlike the network variant, both property flags must be given and the output parameter
        /// comes last; connectionRequestId is null on every false return.
        /// </summary>
        public bool StartMonitoringUsbPrinter(string serialNumber, string port, uint vid, uint pid, string driverName, bool isPiclLitePrinter, bool isBcsUsbPrinter, bool subscribeAllProperties, bool getAllProperties, out ConnectionIdentifier connectionRequestId)
        {
            connectionRequestId = null;
            if (_monitoringEngineServiceInterface == null)
            {
                return false;
            }

            var command = new StartMonitoringUsbDeviceCommand(serialNumber, port, vid, pid, _connectionBehavior, driverName, isPiclLitePrinter, isBcsUsbPrinter, subscribeAllProperties, getAllProperties);
            _monitoringEngineServiceInterface.Execute(_appDomainClientIdAsJsonBytes, StartMonitoringUsbDeviceCommand.CommandId, StartMonitoringUsbDeviceCommand.CommandArgumentsTypeId, command.Serialize(), null, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);
            var commandResult = new CommandResult<StartMonitoringUsbDeviceCommandResult>(commandResultTypeId, commandResultAsJsonBytes);
            if (commandResult.IsGenericResult)
            {
                return false;
            }

            connectionRequestId = commandResult.ExpectedCommandResult.ConnectionRequestId;
            return true;
        }

        /// <summary>
        /// Reports only whether the engine answered with a non-generic result; nothing from the
        /// result is read.
        /// </summary>
        public bool StopMonitoringPrinter(ConnectionIdentifier connectionRequestId)
        {
            if (_monitoringEngineServiceInterface == null)
            {
                return false;
            }

            var command = new StopMonitoringDeviceCommand(connectionRequestId);
            _monitoringEngineServiceInterface.Execute(_appDomainClientIdAsJsonBytes, StopMonitoringDeviceCommand.CommandId, StopMonitoringDeviceCommand.CommandArgumentsTypeId, command.Serialize(), null, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);
            var commandResult = new CommandResult<StopMonitoringDeviceCommandResult>(commandResultTypeId, commandResultAsJsonBytes);
            if (commandResult.IsGenericResult)
            {
                return false;
            }

            return true;
        }

        public bool QueryConnectionStatus(ConnectionIdentifier connectionId, out ConnectionStatus[] connectionStatusArray)
        {
            // Outputs are set to empty, not null, so callers can enumerate them even when the call
            // fails.
            connectionStatusArray = new ConnectionStatus[0];
            if (_monitoringEngineServiceInterface == null)
            {
                return false;
            }

            var command = new QueryConnectionStatusCommand(connectionId);
            _monitoringEngineServiceInterface.Execute(_appDomainClientIdAsJsonBytes, QueryConnectionStatusCommand.CommandId, QueryConnectionStatusCommand.CommandArgumentsTypeId, command.Serialize(), null, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);
            // Decoded as the default status result type, whose array replaces the empty one only
            // on success.
            var commandResult = new CommandResult<QueryConnectionStatusCommandDefaultResult>(commandResultTypeId, commandResultAsJsonBytes);
            if (commandResult.IsGenericResult)
            {
                return false;
            }

            connectionStatusArray = commandResult.ExpectedCommandResult.ConnectionStatusArray;
            return true;
        }

        /// <summary>
        /// On failure serialNumber stays an empty string and the array stays empty, so callers need
        /// no null checks.
        /// </summary>
        public bool QueryCollectedDeviceRecords(ConnectionIdentifier connectionId, out string serialNumber, out CollectedDeviceRecords[] collectedDeviceRecordsArray)
        {
            serialNumber = string.Empty;
            collectedDeviceRecordsArray = new CollectedDeviceRecords[0];

            if (_monitoringEngineServiceInterface == null)
            {
                return false;
            }

            var command = new QueryCollectedDeviceRecordsCommand(connectionId);
            _monitoringEngineServiceInterface.Execute(_appDomainClientIdAsJsonBytes, QueryCollectedDeviceRecordsCommand.CommandId, QueryCollectedDeviceRecordsCommand.CommandArgumentsTypeId, command.Serialize(), null, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);
            var commandResult = new CommandResult<QueryCollectedDeviceRecordsCommandResult>(commandResultTypeId, commandResultAsJsonBytes);
            if (commandResult.IsGenericResult)
            {
                return false;
            }

            serialNumber = commandResult.ExpectedCommandResult.SerialNumber;
            collectedDeviceRecordsArray = commandResult.ExpectedCommandResult.CollectedDeviceRecordsArray;
            return true;
        }

        /// <summary>
        /// Only the result type is checked; no payload is read, so true says the command was
        /// accepted, not what the query returned.
        /// </summary>
        public bool RunPiclQuery(ConnectionIdentifier connectionId, ConnectionIdentifier connectionRequestId, byte[] piclQueryAsBytes)
        {
            if (_monitoringEngineServiceInterface == null)
            {
                return false;
            }

            var command = new RunPiclQueryCommand(connectionId, connectionRequestId, piclQueryAsBytes);
            _monitoringEngineServiceInterface.Execute(_appDomainClientIdAsJsonBytes, RunPiclQueryCommand.CommandId, RunPiclQueryCommand.CommandArgumentsTypeId, command.Serialize(), null, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);
            var commandResult = new CommandResult<RunPiclQueryCommandResult>(commandResultTypeId, commandResultAsJsonBytes);
            if (commandResult.IsGenericResult)
            {
                return false;
            }

            return true;
        }

        public bool RunFileTransferOperation(ConnectionIdentifier connectionId, ConnectionIdentifier connectionRequestId, byte[] fileQueryAsBytes)
        {
            if (_monitoringEngineServiceInterface == null)
            {
                return false;
            }

            // Sent as a RunPiclQueryCommand payload under the file transfer command identifiers.
            var command = new RunPiclQueryCommand(connectionId, connectionRequestId, fileQueryAsBytes);
            _monitoringEngineServiceInterface.Execute(_appDomainClientIdAsJsonBytes, RunFileTransferOperationCommand.CommandId, RunFileTransferOperationCommand.CommandArgumentsTypeId, command.Serialize(), null, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);
            // The result is decoded as the file transfer result type even though the payload uses
            // the query command's shape.
            var commandResult = new CommandResult<RunFileTransferOperationCommandResult>(commandResultTypeId, commandResultAsJsonBytes);
            if (commandResult.IsGenericResult)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the engine's answer if Execute completes, false if Execute throws, and false on
        /// any call after the first.
        /// </summary>
        public bool Disconnect()
        {
            if (_monitoringEngineServiceInterface == null)
            {
                return false;
            }

            try
            {
                var command = new DisconnectFromMonitoringServiceCommand(_appDomainClientId);
                // Returns the engine's answer directly; the finally block still tears down the
                // connection.
                return _monitoringEngineServiceInterface.Execute(_appDomainClientIdAsJsonBytes, DisconnectFromMonitoringServiceCommand.CommandId, DisconnectFromMonitoringServiceCommand.CommandArgumentsTypeId, command.Serialize(), null, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);
            }
            catch (Exception ex)
            {
                // Logged as an error, unlike the callback detach below, which is logged only at
                // debug level.
                PrintEngine.Logging.ProxyLogger.Instance.Error(ex);
            }
            finally
            {
                // Disconnecting the callback stops the engine from calling into this domain;
                // failures here are only logged so the fields are always cleared.
                try
                {
                    System.Runtime.Remoting.RemotingServices.Disconnect(_appCallback);
                }
                catch (Exception ex)
                {
                    PrintEngine.Logging.ProxyLogger.Instance.Debug(ex);
                }

                // Nulling the interface makes the guard at the top of every method return false
                // from now on.
                _monitoringEngineServiceInterface = null;
                _appCallback = null;
                _appDomainClientId = null;
                _appDomainClientIdAsJsonBytes = null;
            }

            // Reached only when Execute threw.
            return false;
        }
    }
}
