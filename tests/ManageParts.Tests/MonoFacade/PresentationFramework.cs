// Mono only (built by the test project with mcs as PresentationFramework, never compiled into the
// tests): the rest of the UserControl chain, and CollectionViewSource.GetDefaultView, which the parts
// lists' search filter asks for the view of its items: here there is no view (null), which the filter
// takes as "nothing to filter". It carries WPF's public key (delay-signed), taken from Mono's
// WindowsBase, which shares it.
using System.Reflection;
[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
    }
}

namespace System.Windows.Controls
{
    public class Control : System.Windows.FrameworkElement
    {
    }

    public class ContentControl : Control
    {
    }

    public class UserControl : ContentControl
    {
    }
}

namespace System.Windows.Data
{
    public class CollectionViewSource
    {
        public static System.ComponentModel.ICollectionView GetDefaultView(object source)
        {
            return null;
        }
    }
}
