using TORVOVO.ShellAppCommunication.HostView;
using HostView = TORVOVO.ShellAppCommunication.HostView;
using System;

namespace TORVOVO.Shell.Host
{
    /// <summary>
    /// Uses the contract's FileChangedAppEventArgs (the same fields as Host.FileChangedAppEventArgs).
    /// Raises FileChanged for each recent-file change. With no subscriber the event is null, so
    /// each method throws NullReferenceException.
    /// </summary>
    public class HostFileService : IHostFileService
    {
        public event EventHandler<HostView.FileChangedAppEventArgs> FileChanged;

        public void AddRecentFile(string applicationName, string filePath, string fileName)
        {
            FileChanged(this, new HostView.FileChangedAppEventArgs(applicationName, filePath, fileName, HostView.FileAction.Added));
        }

        public void RemoveRecentFile(string applicationName, string filePath)
        {
            // A removal carries only the path; the file name is passed as null.
            FileChanged(this, new HostView.FileChangedAppEventArgs(applicationName, filePath, null, HostView.FileAction.Deleted));
        }

        public void UpdateRecentFile(string applicationName, string filePath, string fileName)
        {
            FileChanged(this, new HostView.FileChangedAppEventArgs(applicationName, filePath, fileName, HostView.FileAction.Updated));
        }
    }
}
