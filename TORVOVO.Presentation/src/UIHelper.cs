// Written for the build: visual tree look-ups of the open and manage-files pages: the nearest
// ancestor of a type (a check box under the clicked item, the page a tab sits on, the dialog
// host), and a named child (the page's open buttons).
using System.Windows;
using System.Windows.Media;

namespace TORVOVO.Presentation
{
    public static class UIHelper
    {
        /// <summary>The nearest visual (else logical) ancestor of type T, or null.</summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : class
        {
            DependencyObject current = GetParent(element);
            while (current != null && !(current is T))
            {
                current = GetParent(current);
            }
            return current as T;
        }

        /// <summary>The first element of type T named childName below parent (depth first), or null.</summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : FrameworkElement
        {
            if (parent == null)
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                var element = child as T;
                if (element != null && element.Name == childName)
                {
                    return element;
                }
                T found = FindChild<T>(child, childName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                {
                    return parent;
                }
            }
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
