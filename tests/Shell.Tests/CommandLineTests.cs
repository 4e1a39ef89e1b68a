using System;
using System.IO;
using TORVOVO.Common.CommandLine;
using TORVOVO.Shell.CommandLine;
using Xunit;

namespace Shell.Tests
{
    public class CommandLineTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "shell-cmd-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// ArgumentsFactory.CommandLine is static. Each test replaces it, and Dispose restores it.
        /// </summary>
        private readonly Func<string[]> _programCommandLine = ArgumentsFactory.CommandLine;

        public CommandLineTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            ArgumentsFactory.CommandLine = _programCommandLine;
            Directory.Delete(_folder, true);
        }

        private static CommandLineOptions Load(params string[] arguments)
        {
            // Element 0 stands for the program, as in the process command line.
            var commandLine = new string[arguments.Length + 1];
            commandLine[0] = "WeldaVik.exe";
            arguments.CopyTo(commandLine, 1);
            ArgumentsFactory.CommandLine = () => commandLine;
            return CommandLineOptions.Load();
        }

        private string CreateFile(string name)
        {
            var path = Path.Combine(_folder, name);
            // The files have to exist, because Load drops paths that do not.
            File.WriteAllText(path, "x");
            return path;
        }

        [Fact]
        public void LoadReadsEachSwitchAndIgnoresAnUnknownOne()
        {
            var label = CreateFile("label.l6f");
            var pack = CreateFile("apps.zip");

            // missing.zip is left out of the package list, and -unknown with its value changes
            // nothing.
            var options = Load("-l", label, "-install", pack, Path.Combine(_folder, "missing.zip"),
                "-download", "42", "-restart", "-RebuildAddinStore", "-unknown", "value");

            Assert.True(options.LoadFileFromCommandLine);
            Assert.Equal(label, options.PathToFile);
            Assert.True(options.InstallAppsPackageFromCommandLine);
            Assert.Equal(new[] { pack }, options.PathListToAppsPackages);
            Assert.True(options.DownloadAndInstallAppFromId);
            Assert.Equal(42, options.AppIdToDownloadAndInstall);
            Assert.True(options.RestartVELMENIX);
            Assert.True(options.RebuildAddinStore);
            Assert.True(options.HasAnyCmdParameters);
        }

        [Fact]
        public void AFileThatDoesNotExistIsNotOpenedAndRestartAloneIsNoCommand()
        {
            // A missing file is not opened, and -restart on its own does not count as a command.
            var options = Load("-l", Path.Combine(_folder, "gone.l6f"), "-restart");

            Assert.False(options.LoadFileFromCommandLine);
            Assert.True(options.RestartVELMENIX);
            Assert.False(options.HasAnyCmdParameters);
        }

        [Fact]
        public void NoArgumentsGiveNoCommand()
        {
            var options = Load();

            Assert.False(options.HasAnyCmdParameters);
            Assert.False(options.RestartVELMENIX);
            // Without -install, the package list stays null rather than empty.
            Assert.Null(options.PathListToAppsPackages);
        }

        [Fact]
        public void ADownloadIdThatIsNotANumberIsRefused()
        {
            // A non-numeric download id makes Load throw.
            Assert.Throws<FormatException>(() => Load("-download", "abc"));
        }
    }
}
