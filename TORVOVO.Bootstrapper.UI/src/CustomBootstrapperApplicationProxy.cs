/*
 * Wraps a CustomBootstrapperApplication so callers can use its engine and events through
 * IBootstrapperApplicationProxy. The indexer reads and writes the engine's string variables. The
 * constructor subscribes to ten events on the wrapped application, and each private handler
 * re-raises the matching proxy event. The remaining methods pass plan, apply, quit, log and
 * variable checks straight to the engine, while Shutdown goes to the application's dispatcher.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace TORVOVO.Bootstrapper.UI
{
    /// <summary>
    /// Class that proxy all the code that calls methods on the CustomBootstrapperApplication instance
    /// </summary>
    internal class CustomBootstrapperApplicationProxy : IBootstrapperApplicationProxy
    {
        // Members
        private CustomBootstrapperApplication CustomBootstrapperApplication { get; set; }
        
        /// <summary>
        /// Keyed by engine string variable name; ExternalPacksManager reads WixBundleOriginalSource
        /// through this indexer.
        /// </summary>
        public string this[string name]
        {
            get 
            {
                // The Contains check comes first, so a name the engine does not define yields null
                // instead of reaching the engine's own indexer.
                return CustomBootstrapperApplication.Engine.StringVariables.Contains(name)
                    ? CustomBootstrapperApplication.Engine.StringVariables[name]
                    : null;
            }
            set
            {
                // Unlike the getter, assignment runs no Contains check and goes straight to the
                // engine.
                CustomBootstrapperApplication.Engine.StringVariables[name] = value;
            }
        }

        // Events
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

        // Constructor
        public CustomBootstrapperApplicationProxy(CustomBootstrapperApplication customBootstrapperApplication)
        {
            // The proxy subscribes once, here, so relaying starts as soon as it is constructed.
            // Each handler reads the proxy event only when the source fires, so listeners added to
            // the proxy later still get every event raised after that point.
            CustomBootstrapperApplication = customBootstrapperApplication;
            CustomBootstrapperApplication.ExecutePackageBegin += OnExecutePackageBegin;
            CustomBootstrapperApplication.Progress += OnProgress;
            CustomBootstrapperApplication.ExecuteProgress += OnExecuteProgress;
            CustomBootstrapperApplication.ExecuteMsiMessage += OnExecuteMsiMessage;
            CustomBootstrapperApplication.CacheAcquireProgress += OnCacheAcquireProgress;
            CustomBootstrapperApplication.DetectPackageComplete += OnDetectPackageComplete;
            CustomBootstrapperApplication.Error += OnError;
            CustomBootstrapperApplication.ApplyBegin += OnApplyBegin;
            CustomBootstrapperApplication.ApplyComplete += OnApplyComplete;
            CustomBootstrapperApplication.ExecuteFilesInUse += OnExecuteFilesInUse;
        }

        // Event Handlers that raises a proxy event
        private void OnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e) => ExecuteFilesInUse?.Invoke(sender, e);
        /// <summary>
        /// Every relay passes on the original sender and the same args object, so a listener that
        /// changes e changes what the source sees. With no proxy subscribers, the null-conditional
        /// invoke drops the event.
        /// </summary>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e) => ApplyComplete?.Invoke(sender, e);
        private void OnApplyBegin(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ApplyBeginEventArgs e) => ApplyBegin?.Invoke(sender, e);
        private void OnError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e) => Error?.Invoke(sender, e);
        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e) => DetectPackageComplete?.Invoke(sender, e);
        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e) => ExecuteProgress?.Invoke(sender, e);
        private void OnProgress(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ProgressEventArgs e) => Progress?.Invoke(sender, e);
        private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e) => ExecuteMsiMessage?.Invoke(sender, e);
        private void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e) => CacheAcquireProgress?.Invoke(sender, e);
        private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e) => ExecutePackageBegin?.Invoke(sender, e);

        
        // Methods - Wrapp call to CustomBootstrapperApplication Engine property 
        public void EnginePlan(LaunchAction action)
        {
            // These wrappers check neither state nor order, so callers must sequence plan, apply
            // and quit themselves.
            CustomBootstrapperApplication.Engine.Plan(action);
        }

        public void EngineApply(IntPtr hwndParent)
        {
            CustomBootstrapperApplication.Engine.Apply(hwndParent);
        }

        public void EngineQuit(int exitCode)
        {
            CustomBootstrapperApplication.Engine.Quit(exitCode);
        }

        public void Shutdown()
        {
            // This is the only call that goes to the application rather than its Engine.
            CustomBootstrapperApplication.ShutdownDispatcher();
        }

        public void EngineLog(LogLevel level, string message)
        {
            CustomBootstrapperApplication.Engine.Log(level, message);
        }

        public bool EngineContainsStringVariable(string variableName)
        {
            // Uses the same lookup as the indexer getter, which lets callers tell an undefined
            // variable from a null value.
            return CustomBootstrapperApplication.Engine.StringVariables.Contains(variableName);
        }
    }
}
