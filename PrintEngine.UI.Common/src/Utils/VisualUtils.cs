// Written for the build: tree helpers that the validator callouts, the editor's automation
// peers (PrintEngine.LabelEditor) and TORVOVO.Common.Components call: ancestor and child searches over the WPF element tree.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace PrintEngine.UI.Common.Utils
{
    public static class VisualUtils
    {
        /// <summary>
        /// The visual parent, or the logical parent where the element has no visual one (not yet
        /// in a visual tree, or a content element).
        /// </summary>
        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
            if (element is Visual || element is Visual3D)
                parent = VisualTreeHelper.GetParent(element);
            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// The nearest ancestor of element that is of the given type (or derives from it); null if none.
        /// </summary>
        public static DependencyObject FindAncestor(DependencyObject element, Type type)
        {
            if (element == null)
                return null;
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (type.IsInstanceOfType(parent))
                    return parent;
            }
            return null;
        }

        public static T FindParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            return FindAncestor(element, typeof(T)) as T;
        }

        /// <summary>
        /// Calls action for every visual descendant of root that is a T, depth first.
        /// </summary>
        public static void TraverseTreeOfChildren<T>(DependencyObject root, Action<T> action) where T : DependencyObject
        {
            root.FindChildren<T>(() => true, action);
        }

        /// <summary>
        /// Walks the visual descendants of root depth first, calling action for each T, while
        /// continueSearch returns true.
        /// </summary>
        public static void FindChildren<T>(this DependencyObject root, Func<bool> continueSearch, Action<T> action) where T : DependencyObject
        {
            if (root == null || !(root is Visual || root is Visual3D))
                return;
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count && continueSearch(); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is T)
                    action((T)child);
                if (continueSearch())
                    child.FindChildren(continueSearch, action);
            }
        }

        /// <summary>
        /// The element named name in parent's name scope, else the first visual descendant of type T
        /// with that name; null if none.
        /// </summary>
        public static T FindChildByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            var named = (parent as FrameworkElement)?.FindName(name) as T;
            if (named != null)
                return named;

            T found = null;
            parent.FindChildren<T>(() => found == null, child =>
            {
                if (child.Name == name)
                    found = child;
            });
            return found;
        }
    }
}
