using System.Windows;
using TORVOVO.ShellAppCommunication;

namespace TORVOVO.Shell.Addins
{
    /// <summary>
    /// A running add-in as the shell holds it: its name, its host view and the UI it gave.
    /// </summary>
    public class ApplicationProxy
    {
        public ApplicationProxy(string applicationName, IApplication application, FrameworkElement applicationControl)
        {
            ApplicationName = applicationName;
            Application = application;
            ApplicationControl = applicationControl;
        }

        public string ApplicationName { get; private set; }

        public IApplication Application { get; private set; }

        public FrameworkElement ApplicationControl { get; private set; }

        public void ActivateApplication()
        {
            Application.Activate();
        }
    }
}
