/*
 * Contract for an update manager: start an update check, receive its outcome through
 * CheckForUpdateCompleted, and try to install.
 */
using System;

namespace TORVOVO.Shell.AutoUpdates
{
    public interface IShellUpdateManager
    {
        event EventHandler<CheckForUpdateEventArgs> CheckForUpdateCompleted;

        void CheckForUpdate();

        bool TryInstallUpdate();
    }
}
