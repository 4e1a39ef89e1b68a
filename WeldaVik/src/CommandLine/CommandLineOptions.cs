using System.Collections.Generic;
using System.IO;
using TORVOVO.Common.CommandLine;

namespace TORVOVO.Shell.CommandLine
{
    /// <summary>
    /// A class which will parse the application command line (on construction) and allow external
    /// classes to query specific arguments.
    /// </summary>
    internal class CommandLineOptions
    {
        #region Object Construction

        public CommandLineOptions()
        {
        }

        /// <summary>
        /// Parsing happens here and not in the constructor, so an instance made with new
        /// CommandLineOptions() has every flag false and every path null.
        /// </summary>
        public static CommandLineOptions Load()
        {
            CommandLineOptions commandLineOptions = new CommandLineOptions();

            //Parse the built-in WPF command line options
            commandLineOptions.ParseOptions();

            return commandLineOptions;
        }

        #endregion Object Construction

        #region Public Options

        public bool InstallAppsPackageFromCommandLine { get; private set; }

        public bool DownloadAndInstallAppFromId { get; private set; }
        public bool RebuildAddinStore { get; private set; }
        public int AppIdToDownloadAndInstall { get; private set; }

        /// <summary>
        /// Indicates the load option
        /// </summary>
        public bool LoadFileFromCommandLine { get; private set; }

        /// <summary>
        /// Path to the saved label
        /// </summary>
        public string PathToFile { get; private set; }

        public List<string> PathListToAppsPackages { get; private set; }
        public bool RestartVELMENIX { get; private set; }

        /// <summary>
        /// RestartVELMENIX is not counted, so a command line that only asks for a restart reports
        /// no parameters.
        /// </summary>
        public bool HasAnyCmdParameters
        {
            get { return LoadFileFromCommandLine || InstallAppsPackageFromCommandLine || DownloadAndInstallAppFromId || RebuildAddinStore; }
        }

        #endregion Public Options

        #region Private Helper Methods

        /// <summary>
        /// Parses the VELMENIX command line options.
        /// </summary>
        private void ParseOptions()
        {
            // Get a list of the command-line arguments
            var arguments = ArgumentsFactory.GetArguments();

            // Iterate through each of the arguments, parsing for our
            // necessary flags
            foreach (Argument argument in arguments)
            {
                // Switch names are matched case-sensitively, so "L" or "Install" fall through and
                // are ignored.
                switch (argument.Switch)
                {
                    // Only the first sub-argument is used. PathToFile keeps the path even when the
                    // file is missing; only the flag depends on File.Exists.
                    case "l":
                        // Set the filepath
                        PathToFile = argument.SubArguments[0];
                        if (File.Exists(PathToFile))
                        {
                            LoadFileFromCommandLine = true;
                        }
                        break;

                    case "install":
                        // The flag is set even when none of the listed paths exist, leaving an
                        // empty list. A repeated switch replaces the earlier list instead of
                        // adding to it.
                        List<string> pathListToAppsPackages = new List<string>();

                        foreach (string path in argument.SubArguments)
                        {
                            if (File.Exists(path))
                            {
                                pathListToAppsPackages.Add(path);
                            }
                        }
                        PathListToAppsPackages = pathListToAppsPackages;
                        InstallAppsPackageFromCommandLine = true;
                        break;

                    // int.Parse throws on a non-numeric id or one outside the Int32 range, and
                    // that exception leaves ParseOptions and Load.
                    case "download":
                        //AppServices Delegation would happen here.
                        //This bool ensures that the Install is being triggered from the command Lin.
                        AppIdToDownloadAndInstall = int.Parse(argument.SubArguments[0]);
                        DownloadAndInstallAppFromId = true;
                        break;

                    case "restart":
                        //App Services Restart would happen here.
                        RestartVELMENIX = true;
                        break;

                    case "RebuildAddinStore":
                        RebuildAddinStore = true;
                        break;
                }
            }
        }

        #endregion Private Helper Methods
    }
}
