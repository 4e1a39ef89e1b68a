using System;

namespace TORVOVO.ShellAppCommunication.HostView
{
    /// <summary>Recent-file changes that applications report to the shell.</summary>
    public interface IHostFileService
    {
        event EventHandler<FileChangedAppEventArgs> FileChanged;

        void AddRecentFile(string applicationName, string filePath, string fileName);

        void RemoveRecentFile(string applicationName, string filePath);

        void UpdateRecentFile(string applicationName, string filePath, string fileName);
    }

    public enum FileAction
    {
        Added,
        Deleted,
        Updated
    }

    /// <summary>
    /// All values are fixed in the constructor.
    /// </summary>
    public class FileChangedAppEventArgs : EventArgs
    {
        public FileChangedAppEventArgs(string applicationName, string filePath, string fileName, FileAction action)
        {
            ApplicationName = applicationName;
            FilePath = filePath;
            FileName = fileName;
            Action = action;
        }

        public string ApplicationName { get; }

        public string FilePath { get; }

        /// <summary>Null for a removal.</summary>
        public string FileName { get; }

        public FileAction Action { get; }
    }
}
