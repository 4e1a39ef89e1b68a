/*
 * Forwards every call on the IMonitoringEngineService_1 remoting interface to the shared
 * MonitoringEngineService.Instance, passing arguments and out results through unchanged. The
 * object is a MarshalByRefObject whose lifetime lease is disabled, so it stays reachable by remote
 * callers until Disconnect unregisters it.
 */
using ME.MonitoringEngineShared;
using PrintEngine.Logging;
using System;
using System.Runtime.Remoting;
using System.Security.Permissions;

namespace ME.MonitoringEngine
{
    internal class MonitoringEngineServiceClient : MarshalByRefObject, IMonitoringEngineService_1
    {
        private Guid _guidIdentifier = Guid.NewGuid();

        public bool Execute(byte[] appDomainClientIdAsJson,
            string commandId,
            string commandArgumentsTypeId,
            byte[] commandArgumentsAsJsonBytes,
            MarshalByRefObject commandCallback,
            out string commandResultTypeId,
            out byte[] commandResultAsJsonBytes)
        {
            return MonitoringEngineService.Instance.Execute(appDomainClientIdAsJson,
                commandId,
                commandArgumentsTypeId,
                commandArgumentsAsJsonBytes,
                commandCallback,
                out commandResultTypeId,
                out commandResultAsJsonBytes);
        }

        public bool StartMonitoringEngineService(string commandArgumentsTypeId,
            byte[] commandArgumentsAsJson, out string commandResultTypeId, out byte[] commandResultAsJsonBytes)
        {
            return MonitoringEngineService.Instance.StartMonitoringEngineService(commandArgumentsTypeId,
                commandArgumentsAsJson,
                out commandResultTypeId,
                out commandResultAsJsonBytes);
        }

        public void Disconnect()
        {
            try
            {
                // Stops this object from taking further remote calls; any failure is logged at
                // debug level and swallowed, so callers never see an exception from Disconnect.
                RemotingServices.Disconnect(this);
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Debug(e);
            }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease gives this remoted object an unlimited lifetime; under the default
            // lease it would expire and later remote calls would fail.
            return null;
        }
    }
}
