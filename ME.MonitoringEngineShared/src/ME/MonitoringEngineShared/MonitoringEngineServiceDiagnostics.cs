/*
 * Runs the debug diagnostics command on the loaded engine and returns the info text from a generic
 * result. It returns an empty string when no engine has been loaded or when the result is not
 * generic.
 */
using ME.MonitoringEngineShared.Commands;

namespace ME.MonitoringEngineShared
{
    public class MonitoringEngineServiceDiagnostics
    {
        public static string PrintDebugDiagnostics(bool printDiagnosticsInfo = false, bool logDiagnosticsInfo = false)
        {
            var monitoringEngineServiceInterface = MonitoringEngineServiceLoader.Instance;
            if (monitoringEngineServiceInterface == null)
            {
                return string.Empty;
            }

            var command = new PrintDebugDiagnosticsCommand(printDiagnosticsInfo, logDiagnosticsInfo);
            // No target connection or extra payload is passed; the result arrives as a type id
            // plus JSON bytes, which CommandResult interprets.
            monitoringEngineServiceInterface.Execute(null, PrintDebugDiagnosticsCommand.CommandId, PrintDebugDiagnosticsCommand.CommandTypeId, command.Serialize(), null, out string commandResultTypeId, out byte[] commandResultAsJsonBytes);
            var commandResult = new CommandResult<GenericCommandResult>(commandResultTypeId, commandResultAsJsonBytes);
            if (commandResult.IsGenericResult)
            {
                return commandResult.ExpectedCommandResult.Info;
            }

            return string.Empty;
        }
    }
}
