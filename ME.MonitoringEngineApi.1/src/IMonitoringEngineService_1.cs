using System;

namespace ME.MonitoringEngineShared
{
    /// <summary>
    /// Version 1 of the monitoring engine's entry interface, reached from client AppDomains by
    /// .NET Remoting. Commands and results travel as type-tagged JSON bytes.
    /// </summary>
    public interface IMonitoringEngineService_1
    {
        bool StartMonitoringEngineService(string commandArgumentsTypeId, byte[] commandArgumentsAsJson, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);

        bool Execute(byte[] appDomainClientIdAsJson, string commandId, string commandArgumentsTypeId, byte[] commandArgumentsAsJsonBytes, MarshalByRefObject commandCallback, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);

        void Disconnect();
    }
}
