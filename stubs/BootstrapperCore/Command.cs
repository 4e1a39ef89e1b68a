// Stand-in for Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Command: the action, display and
// arguments the bundle was started with, as the host hands them over.
namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public sealed class Command
    {
        private readonly string[] _args;

        public Command(LaunchAction action, Display display, string[] args)
        {
            Action = action;
            Display = display;
            _args = args ?? new string[0];
        }

        public LaunchAction Action { get; }

        public Display Display { get; }

        /// <summary>The arguments the engine did not consume itself (e.g. /BIT:x64).</summary>
        public string[] GetCommandLineArgs()
        {
            return (string[])_args.Clone();
        }
    }
}
