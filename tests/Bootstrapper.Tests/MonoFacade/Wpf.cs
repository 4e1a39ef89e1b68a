// Mono only (built twice by the test project with mcs, as PresentationFramework and as
// PresentationCore, and never compiled into the tests): Mono has no WPF, yet the bootstrapper
// model has a field of the wizard window's type and one of ImageSource, and Mono loads the types of
// a class's fields with the class. These facades hold just those base types so that the model can
// be created; nothing here draws. They carry WPF's public key (delay-signed), taken from Mono's
// WindowsBase, which shares it.
using System.Reflection;
[assembly: AssemblyVersion("4.0.0.0")]

#if PRESENTATIONFRAMEWORK
namespace System.Windows
{
    public class Window
    {
    }
}
#else
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}
#endif
