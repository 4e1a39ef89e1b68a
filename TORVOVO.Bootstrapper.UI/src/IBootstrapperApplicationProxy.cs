using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace TORVOVO.Bootstrapper.UI
{
    /// <summary>
    /// What the model needs of the bootstrapper application: the engine's string variables (an
    /// unknown one reads as null), its events, and plan, apply, quit and log.
    /// </summary>
    public interface IBootstrapperApplicationProxy
    {
        string this[string name] { get; set; }

        event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        event EventHandler<ProgressEventArgs> Progress;
        event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
        event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
        event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        event EventHandler<ErrorEventArgs> Error;
        event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        event EventHandler<ExecuteFilesInUseEventArgs> ExecuteFilesInUse;

        void EnginePlan(LaunchAction action);

        void EngineApply(IntPtr hwndParent);

        void EngineQuit(int exitCode);

        /// <summary>Stops the application's dispatcher.</summary>
        void Shutdown();

        void EngineLog(LogLevel level, string message);

        bool EngineContainsStringVariable(string variableName);
    }
}
