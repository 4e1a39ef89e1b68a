using System.Collections.Generic;
using System.IO;

namespace TORVOVO.ShellAppCommunication.AddInView
{
    /// <summary>Recent-file changes an application reports to the shell.</summary>
    public interface IHostFileService
    {
        void AddRecentFile(string applicationName, string filePath, string fileName);

        void RemoveRecentFile(string applicationName, string filePath);

        void UpdateRecentFile(string applicationName, string filePath, string fileName);
    }

    public interface IApplicationManagementService
    {
        /// <summary>
        /// Application id to its properties ("Name", "Type", "Icon", "Installed", ...); filters go
        /// through GetApplicationPropertiesOutOfBandArguments.
        /// </summary>
        Dictionary<string, Dictionary<string, object>> GetApplicationsProperties();

        /// <summary>Application id to its icon (PNG bytes) for the applications that have one.</summary>
        Dictionary<string, byte[]> GetApplicationsIcons();

        void NavigateToApplication(string applicationName);

        void NavigateHome();
    }

    /// <summary>The file service an application offers to the shell and to other applications.</summary>
    public interface IApplicationFileService
    {
        int OpenedFilesCount { get; }

        bool IsFileOpened(string filePath);

        bool OpenFile(string filePath);

        /// <summary>Opens a label given as a stream (e.g. a cloud label).</summary>
        bool OpenFile(Stream fileStream);
    }

    /// <summary>An extension's entry point, handed the editing context of the app that opens it.</summary>
    public interface IApplicationCustomExtensionService
    {
        bool InitializeWithEditingContext(Dictionary<string, object> sourceEditingContext);
    }
}
