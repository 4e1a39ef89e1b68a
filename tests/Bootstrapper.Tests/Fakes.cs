using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using TORVOVO.Bootstrapper.UI;

namespace Bootstrapper.Tests
{
    /// <summary>The bundle engine's variables and log, as the proxy hands them to the model.</summary>
    internal sealed class FakeBootstrapperApplication : IBootstrapperApplicationProxy
    {
        /// <summary>
        /// These are the engine variables the model reads. DefaultLanguage en-US is why passing
        /// en-US is not a localization.
        /// </summary>
        public readonly Dictionary<string, string> Variables = new Dictionary<string, string>
        {
            ["DefaultLanguage"] = "en-US",
            ["SupportedLanguages"] = "en-US+de-DE+fr-FR",
            ["ManufacturerInstallDir"] = "Syranex Corp",
            ["WixBundleName"] = "Syranex Workstation",
        };

        /// <summary>
        /// Only messages logged at Error level are kept (see EngineLog).
        /// </summary>
        public readonly List<string> ErrorLog = new List<string>();

        public string this[string name]
        {
            // An unknown variable reads as null rather than throwing as the dictionary indexer
            // would.
            get => Variables.TryGetValue(name, out var value) ? value : null;
            // Setting adds the variable or overwrites it. The tests read the model's output back
            // through this.
            set => Variables[name] = value;
        }

        /// <summary>
        /// None of these events is ever raised, so tests drive the model only through variables and
        /// the command line.
        /// </summary>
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

        /// <summary>
        /// Planning, applying and quitting do nothing.
        /// </summary>
        public void EnginePlan(LaunchAction action) { }
        public void EngineApply(IntPtr hwndParent) { }
        public void EngineQuit(int exitCode) { }
        public void Shutdown() { }

        public void EngineLog(LogLevel level, string message)
        {
            if (level == LogLevel.Error)
                ErrorLog.Add(message);
        }

        public bool EngineContainsStringVariable(string variableName) => Variables.ContainsKey(variableName);
    }

    /// <summary>A 64-bit Windows machine with nothing installed, seen from a 32-bit installer.</summary>
    internal sealed class FakeEnvironment : IEnvironmentManager
    {
        /// <summary>
        /// Both paths default to the x86 folder, as a 32-bit process on a 64-bit system sees them.
        /// </summary>
        public string ProgramFilesPath { get; set; } = @"C:\Program Files (x86)";
        public string ProgramFilesX86Path { get; set; } = @"C:\Program Files (x86)";
        /// <summary>
        /// Null unless a test sets it.
        /// </summary>
        public string PackagesCacheFolder { get; set; }
        public bool Is64BitProcess { get; set; }
        public bool Is64BitOperatingSystem { get; set; } = true;
        public bool IsLink360DesktopInstalled { get; set; }
        public bool Is32SyranexWorkstationInstalled { get; set; }
        public bool Is64SyranexWorkstationInstalled { get; set; }
        public bool IsBonjourInstalled { get; set; }
        /// <summary>
        /// Nothing is installed, yet the installed language still reads as en-US.
        /// </summary>
        public bool IsAde32Installed() => false;
        public bool IsAde64Installed() => false;
        public string SyranexWorkstationInstallPath() => null;
        public string GetInstalledSyranexWorkstationLanguageName() => "en-US";
    }
}
