// Mono only (built by the test project with mcs as PresentationFramework, never compiled into the
// tests): Mono has no WPF, and the add-in discovery reads App.Instance, whose class derives from
// WPF's Application and holds the main window (a Window). This facade holds just those base types (and the two
// methods App overrides) so that the class loads; App.Instance stays null (no App is started in the tests) and nothing here runs. It carries WPF's public key
// (delay-signed), taken from Mono's WindowsBase, which shares it.
using System.Reflection;
[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public class Application : System.Windows.Threading.DispatcherObject
    {
        protected virtual void OnStartup(StartupEventArgs e)
        {
        }

        protected virtual void OnExit(ExitEventArgs e)
        {
        }
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ExitEventArgs : EventArgs
    {
    }

    public class Window
    {
    }
}
