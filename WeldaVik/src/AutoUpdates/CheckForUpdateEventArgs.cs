using System;

namespace TORVOVO.Shell.AutoUpdates
{
    /// <summary>Raised by IShellUpdateManager when its check for a shell update has ended.</summary>
    public class CheckForUpdateEventArgs : EventArgs
    {
    }
}
