using System;

namespace TORVOVO.ShellAppCommunication.AddInView
{
    /// <summary>The shell, as an application sees it after Initialize.</summary>
    public interface IHost
    {
        IntPtr MainWindowHandle { get; }

        /// <summary>Null when no user is signed in.</summary>
        IUser UserProfile { get; }

        IProductEnvironmentService GetProductEnvironmentService();

        IHostFileService GetHostFileService();

        IApplicationManagementService GetIApplicationManagementService();

        /// <summary>
        /// A service of another application (loading it when needed), e.g. its
        /// IApplicationFileService or IApplicationCustomExtensionService; null when it has none.
        /// </summary>
        object GetApplicationService(string applicationName, string serviceName);
    }
}
