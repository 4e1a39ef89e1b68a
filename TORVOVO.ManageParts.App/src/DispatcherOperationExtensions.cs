// Written for the build: SplashScreenHelper.ShowAsync hands back a DispatcherOperation, which this app
// awaits with ConfigureAwait like a Task; this awaits the operation's task.
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace TORVOVO.ManageParts.App
{
    public static class DispatcherOperationExtensions
    {
        public static ConfiguredTaskAwaitable ConfigureAwait(this DispatcherOperation operation, bool continueOnCapturedContext)
        {
            return operation.Task.ConfigureAwait(continueOnCapturedContext);
        }
    }
}
