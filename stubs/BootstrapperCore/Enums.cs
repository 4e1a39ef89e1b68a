// Stand-in for the WiX v3 bootstrapper enums (LaunchAction, Display, LogLevel, Result,
// InstallMessage): only the values the bootstrapper UI uses, plus Full, the display of a normal run.
namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    /// <summary>What the bundle was started to do.</summary>
    public enum LaunchAction
    {
        Unknown,
        Uninstall,
        Install,
        Repair
    }

    /// <summary>How much UI the bundle was asked to show.</summary>
    public enum Display
    {
        Unknown,
        Embedded,
        Passive,
        Full
    }

    public enum LogLevel
    {
        Error,
        Verbose
    }

    /// <summary>The answer a handler gives the engine.</summary>
    public enum Result
    {
        None,
        Ok,
        Cancel
    }

    /// <summary>Kind of a Windows Installer message.</summary>
    public enum InstallMessage
    {
        Error,
        Warning,
        Info
    }
}
