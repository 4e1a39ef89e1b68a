// Stand-in for Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine, the Burn engine as a
// bootstrapper application sees it. Burn is a host program and is not rebuilt: this engine keeps
// the bundle variables, writes its log through Trace, and applies a plan with no packages, so an
// apply begins and completes at once with success.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public sealed class Engine
    {
        public Engine()
        {
            StringVariables = new Variables<string>();
        }

        internal BootstrapperApplication Application { get; set; }

        public Variables<string> StringVariables { get; }

        public void Detect()
        {
            Log(LogLevel.Verbose, "Detect: no packages in this engine.");
        }

        public void Plan(LaunchAction action)
        {
            Log(LogLevel.Verbose, $"Plan: {action}");
        }

        public void Apply(IntPtr hwndParent)
        {
            Application?.RaiseApplyBegin(new ApplyBeginEventArgs());
            Application?.RaiseApplyComplete(new ApplyCompleteEventArgs(0));
        }

        public void Quit(int exitCode)
        {
            Log(LogLevel.Verbose, $"Quit: {exitCode}");
        }

        public void Log(LogLevel level, string message)
        {
            Trace.WriteLine($"[{level}] {message}");
        }
    }

    /// <summary>The bundle variables of one type, by name.</summary>
    public sealed class Variables<T>
    {
        private readonly Dictionary<string, T> _values = new Dictionary<string, T>();

        public T this[string name]
        {
            get
            {
                T value;
                if (!_values.TryGetValue(name, out value))
                    throw new KeyNotFoundException($"Variable {name} is not set.");
                return value;
            }
            set { _values[name] = value; }
        }

        public bool Contains(string name)
        {
            return _values.ContainsKey(name);
        }
    }
}
