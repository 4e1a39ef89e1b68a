using System.AddIn.Pipeline;
using System.Windows;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.ShellAppCommunication
{
    /// <summary>
    /// What an application add-in implements (add-in view; its class carries the AddIn attribute
    /// with the application id).
    /// </summary>
    [AddInBase]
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
