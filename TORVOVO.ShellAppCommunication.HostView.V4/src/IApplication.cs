using System.Windows;
using TORVOVO.ShellAppCommunication.HostView;

namespace TORVOVO.ShellAppCommunication
{
    /// <summary>
    /// An application add-in as the shell sees it (host view; activated through the add-in store).
    /// </summary>
    public interface IApplication
    {
        void Initialize(IHost host);

        void Activate();

        FrameworkElement GetApplicationUI();

        /// <summary>A service the application offers, e.g. "IApplicationFileService"; null when it has none.</summary>
        object GetService(string serviceName);

        bool CanClose();

        bool Close();
    }
}
