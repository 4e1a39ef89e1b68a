// Written for the build: runs the Manage Files screen's slow work off the UI thread.
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace TORVOVO.ManageFiles.App
{
    internal static class Utilities
    {
        /// <summary>
        /// Runs the work on a thread-pool thread; the caller, awaiting on the owner's UI thread,
        /// resumes there when the work ends (a fault in the work is rethrown at the await).
        /// </summary>
        public static Task RunInBackgroundThread(DispatcherObject owner, Action work)
        {
            return Task.Run(work);
        }
    }
}
