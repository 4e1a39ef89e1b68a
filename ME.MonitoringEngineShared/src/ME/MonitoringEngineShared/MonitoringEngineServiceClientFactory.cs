/*
 * Holds process-wide static state for talking to the monitoring engine: the loaded service
 * interface, the version the service reported, and three named client connections.
 * StartTheMonitoringEngineService must run first; it loads the interface, sends a start command
 * and stores the reported version. Each Create...Connection method refuses to work unless that
 * version is at least 7. It reuses an existing connection if present and otherwise registers a new
 * client through CreateMonitoringEngineServiceConnection. ShutdownMonitoringEngine disconnects the
 * connections, shuts the loader down and clears the stored interface and version so the sequence
 * can start again.
 */
using System;
using System.IO;

using PrintEngine.Logging;
using ME.MonitoringEngineShared.Commands;

namespace ME.MonitoringEngineShared
{
    public class MonitoringEngineServiceClientFactory
    {
        /// <summary>
        /// Set by StartTheMonitoringEngineService and cleared by ShutdownMonitoringEngine; when
        /// non-null, a later start call returns true at once.
        /// </summary>
        private static IMonitoringEngineService_1 _monitoringEngineInterface = null;

        /// <summary>
        /// Null until the service answers the start command; MonitoringEngineServiceVersionIsOk
        /// treats null as not usable.
        /// </summary>
        private static int? _monitoringEngineServiceVersion = null;

        public static MonitoringEngineServiceClientConnection MonitoringEngineServiceDefaultConnection { get; internal set; }

        public static MonitoringEngineServiceClientConnection MonitoringEngineServiceBidiConnection { get; internal set; }

        public static MonitoringEngineServiceClientConnection MonitoringEngineServiceRunPiclQueryConnection { get; internal set; }

        public static MonitoringEngineServiceClientConnection MonitoringEngineServiceQueryConnection { get; internal set; }

        public static bool StartTheMonitoringEngineService(string pathToTheMonitoringEngineServiceFolder, string pathToLogsFolder, out string message)
        {
            message = null;

            // Ignore if the monitoring engine interface is already loaded
            if (_monitoringEngineInterface != null)
            {
                return true;
            }

            // CodeBase is a URI, so its escaped path is unescaped before taking the directory that
            // the API assembly is looked up in.
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(new System.UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).Path));
            string assemblyPath = Path.Combine(path, "ME.MonitoringEngineApi.1.dll");

            string fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(assemblyPath).FileVersion;
            // A version mismatch is only logged; start-up continues with whatever assembly is
            // present.
            if (fileVersion != "1.0.0.1")
            {
                ProxyLogger.Instance.Error("not using the latest 3rd-party ME.MonitoringEngineApi.1.dll assembly");
            }

            // Create the Monitoring Engine API
            _monitoringEngineInterface = MonitoringEngineServiceLoader.CreateMonitoringEngineServiceInterface(pathToTheMonitoringEngineServiceFolder, out message);
            if (_monitoringEngineInterface == null)
            {
                ProxyLogger.Instance.Error("Could Not Create Monitoring Engine Interface");
                return false;
            }

            // Start the monitoring engine service
            string commandReponseTypeId;
            var startCommand = new StartMonitoringServiceCommand(4, pathToLogsFolder);
            byte[] response;
            _monitoringEngineInterface.StartMonitoringEngineService(StartMonitoringServiceCommand.CommandArgumentsTypeId, startCommand.Serialize(), out commandReponseTypeId, out response);
            // A generic result in place of StartMonitoringServiceCommandResult means start-up
            // fails without recording a version.
            var commandResult = new CommandResult<StartMonitoringServiceCommandResult>(commandReponseTypeId, response);
            if (commandResult.IsGenericResult)
            {
                // Not supported version
                return false;
            }
            // Remembeer our version
            _monitoringEngineServiceVersion = commandResult.ExpectedCommandResult.MonitoringEngineVersion;

            // A version below 7 stays stored, but every later connection request then fails.
            if (!MonitoringEngineServiceVersionIsOk())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only after a successful start that reported version 7 or higher; for example a
        /// reported 6 gives false and 7 gives true.
        /// </summary>
        public static bool MonitoringEngineServiceVersionIsOk()
        {
            if (!_monitoringEngineServiceVersion.HasValue)
            {
                return false;
            }
            return _monitoringEngineServiceVersion.Value >= 7;
        }

        /// <summary>
        /// Returns true without a new request when the default connection already exists. If
        /// registration fails the property is assigned null, so a later call tries again.
        /// </summary>
        public static bool CreateDefaultMonitoringEngineServiceConnection(string appName, string connectionName, MarshalByRefObject appCallback)
        {
            if (!MonitoringEngineServiceVersionIsOk())
            {
                ProxyLogger.Instance.Error("No monitoring engine service connection is available");
                return false;
            }

            if (MonitoringEngineServiceDefaultConnection != null)
            {
                return true;
            }

            MonitoringEngineServiceClientConnection monitoringEngineServiceClient;
            var rc = CreateMonitoringEngineServiceConnection(appName, connectionName, ConnectionBehavior.Standard, appCallback, out monitoringEngineServiceClient);
            MonitoringEngineServiceDefaultConnection = monitoringEngineServiceClient;
            return rc;
        }

        public static bool CreateBidiMonitoringEngineServiceConnection(string appName, string connectionName, MarshalByRefObject appCallback)
        {
            if (!MonitoringEngineServiceVersionIsOk())
            {
                ProxyLogger.Instance.Error("No monitoring engine service connection is available");
                return false;
            }

            if (MonitoringEngineServiceBidiConnection != null)
            {
                return true;
            }

            MonitoringEngineServiceClientConnection monitoringEngineServiceClient;
            var rc = CreateMonitoringEngineServiceConnection(appName, connectionName, ConnectionBehavior.Standard, appCallback, out monitoringEngineServiceClient);
            MonitoringEngineServiceBidiConnection = monitoringEngineServiceClient;
            return rc;
        }

        public static bool CreatePiclQueryMonitoringEngineServiceConnection(string appName, string connectionName, MarshalByRefObject appCallback)
        {
            if (!MonitoringEngineServiceVersionIsOk())
            {
                ProxyLogger.Instance.Error("No monitoring engine service connection is available");
                return false;
            }

            if (MonitoringEngineServiceRunPiclQueryConnection != null)
            {
                return true;
            }

            MonitoringEngineServiceClientConnection monitoringEngineServiceClient;
            // Unlike the default and bidi connections, this one is created with
            // ConnectionBehavior.DirectQuery.
            var rc = CreateMonitoringEngineServiceConnection(appName, connectionName, ConnectionBehavior.DirectQuery, appCallback, out monitoringEngineServiceClient);
            MonitoringEngineServiceRunPiclQueryConnection = monitoringEngineServiceClient;
            return rc;
        }

        /// <summary>
        /// Each connection is disconnected in its own try block, so an exception from one is logged
        /// and does not skip the others. Each property is set to null whether or not Disconnect
        /// succeeded.
        /// </summary>
        public static void ShutdownMonitoringEngine()
        {
            try
            {
                if (MonitoringEngineServiceDefaultConnection != null)
                {
                    MonitoringEngineServiceDefaultConnection.Disconnect();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
            finally
            {
                MonitoringEngineServiceDefaultConnection = null;
            }

            try
            {
                if (MonitoringEngineServiceBidiConnection != null)
                {
                    MonitoringEngineServiceBidiConnection.Disconnect();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
            finally
            {
                MonitoringEngineServiceBidiConnection = null;
            }

            try
            {
                if (MonitoringEngineServiceRunPiclQueryConnection != null)
                {
                    MonitoringEngineServiceRunPiclQueryConnection.Disconnect();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
            finally
            {
                MonitoringEngineServiceRunPiclQueryConnection = null;
            }

            // Clearing the interface and version afterwards lets StartTheMonitoringEngineService
            // load and start the service again instead of returning early.
            MonitoringEngineServiceLoader.ShutDownMonitoringEngine();
            _monitoringEngineInterface = null;
            _monitoringEngineServiceVersion = null;
        }

        internal static bool CreateMonitoringEngineServiceConnection(string appName, string connectionName, ConnectionBehavior connectionBehavior, MarshalByRefObject appCallback, out MonitoringEngineServiceClientConnection monitoringEngineServiceClient)
        {
            // The callback must implement IMonitoringEngineServiceCallback_1 because it is passed
            // to Execute with the connect command; a null callback also fails the is check.
            if (!(appCallback is IMonitoringEngineServiceCallback_1) || appCallback == null)
            {
                monitoringEngineServiceClient = null;
                throw new ArgumentException("invalid callback interface type");
            }

            if (_monitoringEngineInterface == null)
            {
                throw new InvalidOperationException("invalid monitoring engine interface");
            }

            if (!MonitoringEngineServiceVersionIsOk())
            {
                throw new InvalidOperationException("invalid monitoring engine service is running");
            }

            // Connect to the monitoring engine service, register as an application
            string commandReponseTypeId;
            var connectCommand = new ConnectToMonitoringServiceCommand(appName, connectionName);
            byte[] response;
            _monitoringEngineInterface.Execute(null, ConnectToMonitoringServiceCommand.CommandId, ConnectToMonitoringServiceCommand.CommandArgumentsTypeId, connectCommand.Serialize(), appCallback, out commandReponseTypeId, out response);
            var commandResult = new CommandResult<ConnectToMonitoringEngineServiceCommandResult>(commandReponseTypeId, response);
            // A generic result means the service did not accept the registration; the caller gets
            // false and a null connection.
            if (commandResult.IsGenericResult)
            {
                monitoringEngineServiceClient = null;
                return false;
            }

            // Create the monitoring engine instance
            monitoringEngineServiceClient = new MonitoringEngineServiceClientConnection(_monitoringEngineInterface, connectionBehavior, appCallback, commandResult.ExpectedCommandResult.AppDomainClientId);
            return true;
        }
    }
}
