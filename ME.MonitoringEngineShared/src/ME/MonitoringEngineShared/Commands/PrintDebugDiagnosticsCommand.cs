/*
 * Holds two switches, one for printing and one for logging diagnostic info, plus a version.
 * Serialize goes through the inherited SerializeToJson, and Create rebuilds an instance from bytes
 * through DeserializeFromJson.
 */
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands;

[DataContract]
public class PrintDebugDiagnosticsCommand : SerializedJsonObjectBase<PrintDebugDiagnosticsCommand>
{
    public const string CommandId = "PrintDebugDiagnosticsCommand";
    public const string CommandTypeId = "PrintDebugDiagnosticsCommandTypeId";

    /// <summary>
    /// With no arguments the command prints but does not log; every construction fixes Version at
    /// 1.
    /// </summary>
    public PrintDebugDiagnosticsCommand(bool printDiagnosticInfo = true, bool logDiagnosticInfo = false)
    {
        Version = 1;
        PrintDiagnosticInfo = printDiagnosticInfo;
        LogDiagnosticInfo = logDiagnosticInfo;
    }

    [DataMember]
    public int Version { get; private set; }

    [DataMember]
    public bool PrintDiagnosticInfo { get; private set; }

    [DataMember]
    public bool LogDiagnosticInfo { get; private set; }

    public static PrintDebugDiagnosticsCommand Create(string commandResultTypeId, byte[] commandResultAsJsonBytes)
    {
        return DeserializeFromJson(commandResultAsJsonBytes);
    }

    public byte[] Serialize()
    {
        return SerializeToJson(this);
    }
}
