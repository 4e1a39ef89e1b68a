using System;

namespace TORVOVO.ShellAppCommunication.HostView
{
    /// <summary>The services the shell hands to each application it initializes.</summary>
    public interface IHost
    {
        IntPtr MainWindowHandle { get; }

        IUser UserProfile { get; }

        IProductEnvironmentService GetProductEnvironmentService();

        IHostFileService GetHostFileService();

        IApplicationManagementService GetIApplicationManagementService();

        object GetApplicationService(string applicationName, string serviceName);
    }
}
