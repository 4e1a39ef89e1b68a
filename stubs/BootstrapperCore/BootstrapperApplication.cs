// Stand-in for Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication, the base
// of a managed bootstrapper UI. The host (Burn, or a test) hands over the engine and command through
// Start, which runs the application; the engine raises the events below.
using System;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public abstract class BootstrapperApplication
    {
        public Engine Engine { get; private set; }

        public Command Command { get; private set; }

        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        public event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
        public event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        public event EventHandler<ExecuteFilesInUseEventArgs> ExecuteFilesInUse;

        /// <summary>The host's entry: binds the engine to this application and runs it.</summary>
        public void Start(Engine engine, Command command)
        {
            Engine = engine;
            Command = command;
            engine.Application = this;
            Run();
        }

        protected abstract void Run();

        internal void RaiseApplyBegin(ApplyBeginEventArgs e) => ApplyBegin?.Invoke(this, e);

        internal void RaiseApplyComplete(ApplyCompleteEventArgs e) => ApplyComplete?.Invoke(this, e);
    }
}
