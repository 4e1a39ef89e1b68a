using System;
using System.IO;

namespace TELRALOR.Common.Services
{
    /// <summary>
    /// Paths and facts about the running printer utility.
    /// </summary>
    public static class TelralorHelper
    {
        /// <summary>
        /// The folder that holds this assembly and the files shipped beside it.
        /// </summary>
        public static string InstallPath => Path.GetDirectoryName(typeof(TelralorHelper).Assembly.Location);

        /// <summary>
        /// True when the utility runs on its own, not started from another program; its own logs
        /// are then part of the printer-log export.
        /// </summary>
        public static bool IsStandAloneApp { get; set; } = true;

        /// <summary>
        /// The utility's log folder.
        /// </summary>
        public static string LogsPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Syranex", "Syranex Print Utility Logs");

        /// <summary>
        /// The logo drawn at the top of PDF reports.
        /// </summary>
        public static string LogoPath => Path.Combine(InstallPath, "Assets", "Logo.png");

        /// <summary>
        /// The list of third-party packages shown on the About tab.
        /// </summary>
        public static string BuildPackageInfoPath() => Path.Combine(InstallPath, "Assets", "PackageInfo.xml");
    }
}
