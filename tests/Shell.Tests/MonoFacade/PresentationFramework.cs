// Mono only (built by the test project with mcs as PresentationFramework, never compiled into the
// tests): Mono has no WPF, and the add-in discovery reads App.Instance, whose class derives from
// WPF's Application and holds the main window (a Window). This facade holds just those base types (and the two
// methods App overrides) so that the class loads, and the FrameworkElement a running add-in's UI is; no App is started in the tests (a test may set App.Instance) and nothing here runs. It carries WPF's public key
// (delay-signed), taken from Mono's WindowsBase, which shares it. The label editor's and the common
// components' and the UDF tests use it too: for the alignment that text objects and their clipboard copies hold,
// and the resource streams that the editor's configuration reader would open for a pack URI (here
// the configuration is a plain file).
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

        public static System.Windows.Resources.StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            return null;
        }

        public static System.Windows.Resources.StreamResourceInfo GetRemoteStream(Uri uriRemote)
        {
            return null;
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

    public class FrameworkElement
    {
    }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public System.IO.Stream Stream { get; private set; }
    }
}
