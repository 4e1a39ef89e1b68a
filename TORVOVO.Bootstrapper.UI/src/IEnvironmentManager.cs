namespace TORVOVO.Bootstrapper.UI
{
    /// <summary>
    /// The machine as the installer sees it: folders, bitness and the products already installed.
    /// </summary>
    public interface IEnvironmentManager
    {
        string ProgramFilesPath { get; }

        string ProgramFilesX86Path { get; }

        /// <summary>The folder that embedded packages (external packs) are copied to.</summary>
        string PackagesCacheFolder { get; }

        bool Is64BitProcess { get; }

        bool Is64BitOperatingSystem { get; }

        bool IsLink360DesktopInstalled { get; }

        bool Is32SyranexWorkstationInstalled { get; }

        bool Is64SyranexWorkstationInstalled { get; }

        bool IsBonjourInstalled { get; }

        bool IsAde32Installed();

        bool IsAde64Installed();

        string SyranexWorkstationInstallPath();

        /// <summary>The culture name of the installed workstation's language; null if none.</summary>
        string GetInstalledSyranexWorkstationLanguageName();
    }
}
