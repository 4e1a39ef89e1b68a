/*
 * On Windows 7 only, runs an external WinUsb installer executable for a named driver and waits for
 * it to finish. It skips the run when an installed.txt marker exists under the driver's folder in
 * the unpacked location. RunInstaller returns NoError when it skips, the installer's exit code
 * when it runs, or null when launching or waiting throws. In that last case the exception is
 * logged. The error-code constants are exit values the caller can compare against that exit code.
 */
using PrintEngine.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace MonitoringEngineShared
{
    public class MonitoringEngineServiceWinUsbInstaller
    {

        #region Error Codes

        /// <summary>
        /// Each code is 1 shifted left by 28 plus a small index. For example, (1 &lt;&lt; 28) + 1 =
        /// 268435457. The codes therefore never equal NoError (0).
        /// </summary>
        public const int SourceFolderExistsError = (1 << 28) + 1;
        public const int CreateDestinationFolderError = (1 << 28) + 2;
        public const int SourcePackageCannotReadError = (1 << 28) + 3;
        public const int UnzipError = (1 << 28) + 4;
        public const int RemoveExistingError = (1 << 28) + 5;
        public const int ArgumentsError = (1 << 28) + 6;
        public const int NoWinUsbDevicesError = (1 << 28) + 7;
        public const int VidPidError = (1 << 28) + 8;

        public const int NoError = 0;
        #endregion

        public static bool IsThisWindows7()
        {
            // Matches only OS version 6.1. Every other version makes RunInstaller return NoError
            // without doing anything.
            return (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1);
        }

        const string _installStatusFileName = "installed.txt";

        public static bool IsWinUsbDriverInstalled(string unpackedWinUsbDriverFolder, string driverName)
        {
            // The marker path is unpackedWinUsbDriverFolder\driverName\installed.txt. Only whether
            // the file exists is checked, not what it contains.
            if (File.Exists(Path.Combine(unpackedWinUsbDriverFolder, driverName, _installStatusFileName)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The int? result separates three outcomes: NoError when skipped, an exit code when run,
        /// and null when an exception was caught.
        /// </summary>
        public static int? RunInstaller(string windowsSevenInstallerFolder, string unpackedWinUsbDriverFolder, string driverName)
        {
            if ( !IsThisWindows7() )
            {
                return NoError;
            }

            if (IsWinUsbDriverInstalled(unpackedWinUsbDriverFolder, driverName))
            { return NoError; }

            try
            {
                // Install the WinUsb driver
                // Determine 32/64 bit.
                string pathToUsbInstaller;
                // The installer binary is chosen by OS bitness, not by the bitness of this
                // process. A 32-bit process on 64-bit Windows still gets the x64 installer.
                if (Environment.Is64BitOperatingSystem)
                {
                    // 64 bit OS.
                    pathToUsbInstaller = Path.Combine(windowsSevenInstallerFolder, "runtime\\x64_installer\\Syranex_WinUsb_Installer.exe");
                }
                else
                {
                    // 32 bit OS.
                    pathToUsbInstaller = Path.Combine(windowsSevenInstallerFolder, "runtime\\x86_installer\\Syranex_WinUsb_Installer.exe");
                }

                string pathToLocalWinUsbDriver = Path.Combine(windowsSevenInstallerFolder, driverName);
                string pathToUnpackedFolder = Path.Combine(unpackedWinUsbDriverFolder, driverName);

                // Passes three arguments, each wrapped in quotes so paths with spaces stay single
                // arguments: the installer folder, the driver folder inside it, and the unpacked
                // destination for the driver.
                string installerArguments = "\"" + windowsSevenInstallerFolder + "\" " + 
                                            "\"" + pathToLocalWinUsbDriver + "\" " + 
                                            "\"" + pathToUnpackedFolder + "\"";

                using (Process process = new Process())
                {
                    ProcessStartInfo proStartInf = new ProcessStartInfo(pathToUsbInstaller, installerArguments);
                    proStartInf.CreateNoWindow = false;
                    proStartInf.WindowStyle = ProcessWindowStyle.Minimized;
                    proStartInf.UseShellExecute = true;
                    process.StartInfo = proStartInf;
                    process.Start();
                    // Blocks the caller until the installer exits, however long that takes.
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing executable, is logged and turned into null
                // instead of being thrown.
                ProxyLogger.Instance.Error(ex);
                return null;
            }
        }

    }
}
