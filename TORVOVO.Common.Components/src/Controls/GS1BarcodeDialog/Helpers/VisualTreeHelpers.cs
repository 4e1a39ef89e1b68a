namespace TORVOVO.Common.Components.Controls.GS1BarcodeDialog.Helpers
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public static class
        VisualTreeHelpers
    {
        // Walk up the visual tree to find the parent control of type T
        public static T
            FindVisualParent<T>
            (this DependencyObject child)
            where T:
                DependencyObject
        {
            // Starts at the parent, so the child itself is never returned even if it is a T;
            // returns null once the root is passed without a match.
            var parent = VisualTreeHelper.GetParent(child);
            while (
                parent != null &&
                !(parent is T))
            {
                parent =
                    VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }

        // Recursively find a child control of a specific type and by Name
        public static T FindChild<T>(
            this DependencyObject parent,
            string childName)
            where T:
                FrameworkElement
        {
            if (parent == null) return null;
            // Depth-first in child index order; the first match wins and the parent itself is
            // never tested.
            var count = VisualTreeHelper.GetChildrenCount(parent);
            // Handle case where parent is a ContentControl with a single content child
            if (count == 0)
            {
                // A ContentControl with no visual children, for example before its template is
                // applied, is searched through its Content instead.
                var cc = parent as ContentControl;
                if (cc != null)
                {
                    if (cc.Content is DependencyObject contentChild)
                    {
                        var foundInContent = CheckMatchAndRecurse<T>(contentChild, childName);
                        if (foundInContent != null)
                        {
                            return foundInContent;
                        }
                    }
                }
            }
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = CheckMatchAndRecurse<T>(child, childName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        // Recursively search the visual tree for the first visual matching type T
        public static T FindChildByType<T>(this DependencyObject parent) where T : FrameworkElement
        {
            if (parent == null)
            {
                return null;
            }

            // Each child is tested before its own subtree, so a match deep under the first child
            // beats a direct match at the second child.
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            // Handle ContentControl-as-wrapper scenario like FindChild does
            if (childCount == 0)
            {
                if (parent is ContentControl contentControl && contentControl.Content is DependencyObject content)
                {
                    if (content is T matchContent)
                    {
                        return matchContent;
                    }

                    var foundInContent = FindChildByType<T>(content);
                    if (foundInContent != null)
                    {
                        return foundInContent;
                    }
                }
            }

            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    return match;
                }

                var found = FindChildByType<T>(child);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        // Helper method to check a single child's type and name
        private static T CheckMatchAndRecurse<T>(DependencyObject child, string childName) where T : FrameworkElement
        {
            // 1. Check if the current child matches all criteria (Type and Name)
            if (child is T frameworkChild &&
                frameworkChild.Name == childName)
            {
                return frameworkChild;
            }

            // 2. Recurse deeper if no match found at this level
            return FindChild<T>(child, childName);
        }

        public static void
            UpdateElementMarginByName<T>(
                this DependencyObject parent,
                string name,
                Thickness newMargin)
            where T:
                FrameworkElement
        {
            // A missing element leaves the tree unchanged and gives the caller no signal.
            var item = FindChild<T>(parent, name);
            if (item is not null)
            {
                item.Margin = newMargin;
            }
        }

        // Generic helper to hide an element by name within a visual subtree
        public static void HideElementByName(this DependencyObject parent, string name)
        {
            var element = FindChild<FrameworkElement>(parent, name);
            if (element != null)
            {
                // Collapsed also frees the layout space, unlike Hidden.
                element.Visibility = Visibility.Collapsed;
            }
        }

        // Typed overload to hide a specific control type by name
        public static void HideElementByName<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            var element = FindChild<T>(parent, name);
            if (element != null)
            {
                element.Visibility = Visibility.Collapsed;
            }
        }

        // Set the Height of an element (typed) by name within a visual subtree
        public static void SetHeightByName<T>(this DependencyObject root, string name, double height) where T : FrameworkElement
        {
            var element = FindChild<T>(root, name);
            if (element is not null)
            {
                element.Height = height;
            }
        }

        // Set the RowSpan attached property for an element (typed) by name
        public static void SetRowSpanByName<T>(this DependencyObject root, string name, int rowSpan) where T : FrameworkElement
        {
            var element = FindChild<T>(root, name);
            if (element is not null)
            {
                Grid.SetRowSpan(element, rowSpan);
            }
        }

        // Set the Height of a specific Grid row for a named Grid inside the visual subtree
        public static void SetGridRowHeight(this DependencyObject root, string gridName, int rowIndex, double pixelHeight)
        {
            var grid = FindChild<Grid>(root, gridName);
            if (grid is not null)
            {
                // An out-of-range index is ignored; for example, rowIndex 3 on a grid with 3 rows
                // does nothing.
                if (rowIndex >= 0 && rowIndex < grid.RowDefinitions.Count)
                {
                    // A pixel length replaces any Star or Auto sizing the row had.
                    grid.RowDefinitions[rowIndex].Height = new GridLength(pixelHeight);
                }
            }
        }

        // Set the Width of a specific Grid column for a named Grid inside the visual subtree
        public static void SetGridColumnWidth(this DependencyObject root, string gridName, int columnIndex, double pixelWidth)
        {
            var grid = FindChild<Grid>(root, gridName);
            if (grid is not null)
            {
                if (columnIndex >= 0 && columnIndex < grid.ColumnDefinitions.Count)
                {
                    // A pixel length replaces any Star or Auto sizing the column had.
                    grid.ColumnDefinitions[columnIndex].Width = new GridLength(pixelWidth);
                }
            }
        }

        // Wrap an element (typed) in a ScrollViewer named scrollViewerName and set desired heights
        public static ScrollViewer WrapElementInScrollViewer<T>(this DependencyObject root, string elementName, string scrollViewerName, double maxHeight) where T : FrameworkElement
        {
            var element = FindChild<T>(root, elementName);
            if (element == null) return null;
            // If the element is already inside a ScrollViewer, prefer reusing it
            if (element.Parent is ScrollViewer existingScrollViewer)
            {
                // The reused viewer gets the same settings as a new one, so both paths give the
                // same result.
                existingScrollViewer.Name = scrollViewerName;
                existingScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                existingScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                existingScrollViewer.CanContentScroll = false;
                existingScrollViewer.MaxHeight = maxHeight;
                // Setting Height equal to MaxHeight fixes the viewport at maxHeight even when the
                // content is shorter.
                existingScrollViewer.Height = maxHeight;
                // Let the element size itself
                element.Height = double.NaN;
                return existingScrollViewer;
            }
            if (element.Parent is not Panel parentPanel)
            {
                // Unsupported parent (e.g., ContentControl) => nothing to wrap
                return null;
            }

            var index = parentPanel.Children.IndexOf(element);
            // Returns null before any change is made to the tree.
            if (index < 0) return null;

            // Remove element from parent and wrap in a ScrollViewer
            parentPanel.Children.RemoveAt(index);
            
                // The ListView's own scrolling is switched off so the outer viewer does all of the
                // scrolling, pixel by pixel rather than per item.
                if (element is ListView lv)
                {
                    ScrollViewer.SetVerticalScrollBarVisibility(lv, ScrollBarVisibility.Disabled);
                    ScrollViewer.SetHorizontalScrollBarVisibility(lv, ScrollBarVisibility.Disabled);
                    ScrollViewer.SetCanContentScroll(lv, false);
                }
                // Auto height lets the element grow to its full content height, which gives the
                // viewer something to scroll.
                element.Height = double.NaN;
            
            // The element was removed from the panel first because it can have only one parent;
            // assigning it as Content while it is still in the panel would throw.
            var scrollViewer = new ScrollViewer
            {
                Name = scrollViewerName,
                Content = element,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                CanContentScroll = false,
                MaxHeight = maxHeight,
                Height = maxHeight
            };

            // Inserting at the old index keeps the sibling order in the panel.
            parentPanel.Children.Insert(index, scrollViewer);

            return scrollViewer;
        }
    }
}
