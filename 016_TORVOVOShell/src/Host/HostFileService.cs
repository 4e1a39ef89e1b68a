using TORVOVO.ShellAppCommunication.HostView;
using System;

namespace TORVOVO.Shell.Host
{
    /// <summary>
    /// Raises FileChanged for each recent-file change. With no subscriber the event is null, so
    /// each method throws NullReferenceException.
    /// </summary>
    public class HostFileService : IHostFileService
    {
        public event EventHandler<FileChangedAppEventArgs> FileChanged;

        public void AddRecentFile(string applicationName, string filePath, string fileName)
        {
            FileChanged(this, new FileChangedAppEventArgs(applicationName, filePath, fileName, FileAction.Added));
        }

        public void RemoveRecentFile(string applicationName, string filePath)
        {
            // A removal carries only the path; the file name is passed as null.
            FileChanged(this, new FileChangedAppEventArgs(applicationName, filePath, null, FileAction.Deleted));
        }

        public void UpdateRecentFile(string applicationName, string filePath, string fileName)
        {
            FileChanged(this, new FileChangedAppEventArgs(applicationName, filePath, fileName, FileAction.Updated));
        }
    }
}
