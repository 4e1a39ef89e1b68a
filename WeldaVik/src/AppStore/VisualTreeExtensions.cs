using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace TORVOVO.Shell
{
    /// <summary>Walks the visual tree up or down from an element.</summary>
    public static class VisualTreeExtensions
    {
        /// <summary>The nearest ancestor of type T with the given name; null if there is none.</summary>
        public static T FindParent<T>(this DependencyObject child, string name) where T : FrameworkElement
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                var element = parent as T;
                if (element != null && element.Name == name)
                {
                    return element;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>Every descendant of type T, depth first.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var match = child as T;
                if (match != null)
                {
                    yield return match;
                }
                foreach (var descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }
    }

    /// <summary>Whether the code runs inside a XAML designer rather than the program.</summary>
    public static class WpfDesigner
    {
        public static bool IsDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}
