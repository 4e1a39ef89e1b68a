/*
 * Attached properties that collapse whichever children of a Panel or ItemsControl do not fit in
 * its current width or height, so the container shows only whole items. Setting either property to
 * true hooks the container's Loaded event, its IsVisibleChanged event and changes to its
 * ActualWidth or ActualHeight to a handler that reruns the fit. Setting it false unhooks the
 * Loaded and size handlers. Each run collects children through GetChildrenList, reads one item
 * size per container from a weak cache, and walks the children in order, keeping each one visible
 * while room remains. The horizontal and vertical paths differ only in the axis and the cache they
 * use.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TORVOVO.Presentation
{
    public static class ContainerBehaviors
    {

        #region Dictionary

        /// <summary>
        /// Item size is measured once per container from its first child and kept for the life of
        /// the container, so later changes to item size are not picked up. The tables hold the
        /// containers weakly, so they do not keep a container alive.
        /// </summary>
        private static ConditionalWeakTable<FrameworkElement, object> _itemWidthCache = new ConditionalWeakTable<FrameworkElement, object>();

        /// <summary>
        /// Per-container item height for the vertical path, filled the same way as the width table.
        /// The size is boxed as object because the table stores reference values.
        /// </summary>
        private static ConditionalWeakTable<FrameworkElement, object> _itemHeightCache = new ConditionalWeakTable<FrameworkElement, object>();

        #endregion

        #region HideInvisibleChildrenHorizontally

        /// <summary>
        /// Attach with true to a Panel or ItemsControl. The change callback casts its target to
        /// FrameworkElement, so any other target throws an InvalidCastException.
        /// </summary>
        public static readonly DependencyProperty HideInvisibleChildrenHorizontallyProperty = DependencyProperty.RegisterAttached("HideInvisibleChildrenHorizontally", typeof(bool), typeof(ContainerBehaviors), new PropertyMetadata(OnHideInvisibleChildrenHorizontallyPropertyChanged));

        public static bool GetHideInvisibleChildrenHorizontally(DependencyObject obj)
        {
            return (bool)obj.GetValue(HideInvisibleChildrenHorizontallyProperty);
        }

        public static void SetHideInvisibleChildrenHorizontally(DependencyObject obj, bool value)
        {
            obj.SetValue(HideInvisibleChildrenHorizontallyProperty, value);
        }

        private static void OnHideInvisibleChildrenHorizontallyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (FrameworkElement)d;
            var newValue = (bool)e.NewValue;
            if (newValue)
            {
                panel.Loaded += HideInvisibleChildrenHorizontally;
                // IsVisibleChanged passes DependencyPropertyChangedEventArgs, which the handler's
                // signature does not accept, so a lambda adapts the call.
                panel.IsVisibleChanged += (s, arg) => HideInvisibleChildrenHorizontally(s, EventArgs.Empty);

                // ActualWidth has no change event of its own; the property descriptor provides
                // one, so every resize reruns the fit.
                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(FrameworkElement.ActualWidthProperty, typeof(FrameworkElement));
                dpd.AddValueChanged(panel, HideInvisibleChildrenHorizontally);
            }
            else
            {
                panel.Loaded -= HideInvisibleChildrenHorizontally;
                panel.IsVisibleChanged -= (s, arg) => HideInvisibleChildrenHorizontally(s, EventArgs.Empty);

                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(FrameworkElement.ActualWidthProperty, typeof(FrameworkElement));
                dpd.RemoveValueChanged(panel, HideInvisibleChildrenHorizontally);
            }
        }

        private static void HideInvisibleChildrenHorizontally(object sender, EventArgs e)
        {
            var container = (FrameworkElement)sender;

            // Before load, the container and child sizes are not yet laid out. The Loaded
            // subscription runs the fit once they are.
            if (!container.IsLoaded)
            {
                return;
            }

            var children = GetChildrenList(container);

            // With no children there is nothing to size from, so nothing is cached. The first
            // later run that finds children does the caching.
            if (!children.Any())
            {
                return;
            }

            // Applied on every run. A ScrollViewer that takes this attached value from the
            // container then shows no vertical bar while the horizontal fit is active.
            ScrollViewer.SetVerticalScrollBarVisibility(container, ScrollBarVisibility.Hidden); // HACK

            // Only the first child's width is used, taken on the first run that has children. If
            // that child is collapsed at that moment, its ActualWidth is 0, the cached width is 0
            // and every later run shows all children.
            if (!_itemWidthCache.TryGetValue(container, out object cachedWidth))
            {
                cachedWidth = children.First().ActualWidth;
                _itemWidthCache.Add(container, cachedWidth);
            }

            double itemWidth = (double)cachedWidth;
            double availableWidth = container.ActualWidth;

            // Greedy fit in child order: with ActualWidth 250 and item width 100, the first child
            // leaves 150 and the second leaves 50, and every child after that is collapsed since
            // 50 < 100. A collapsed child is shown again on a later run once the width allows it.
            foreach (var child in children)
            {
                if (availableWidth >= itemWidth)
                {
                    availableWidth -= itemWidth;
                    child.Visibility = Visibility.Visible;
                }
                else
                {
                    child.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region HideInvisibleChildrenVertically

        /// <summary>
        /// Vertical counterpart of the horizontal property, with the same target rules and the same
        /// hooks, except that it watches ActualHeight.
        /// </summary>
        public static readonly DependencyProperty HideInvisibleChildrenVerticallyProperty = DependencyProperty.RegisterAttached("HideInvisibleChildrenVertically", typeof(bool), typeof(ContainerBehaviors), new PropertyMetadata(OnHideInvisibleChildrenVerticallyPropertyChanged));

        public static bool GetHideInvisibleChildrenVertically(DependencyObject obj)
        {
            return (bool)obj.GetValue(HideInvisibleChildrenVerticallyProperty);
        }

        public static void SetHideInvisibleChildrenVertically(DependencyObject obj, bool value)
        {
            obj.SetValue(HideInvisibleChildrenVerticallyProperty, value);
        }

        private static void OnHideInvisibleChildrenVerticallyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (FrameworkElement)d;
            var newValue = (bool)e.NewValue;
            if (newValue)
            {
                panel.Loaded += HideInvisibleChildrenVertically;
                panel.IsVisibleChanged += (s, arg) => HideInvisibleChildrenVertically(s, EventArgs.Empty);

                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(FrameworkElement.ActualHeightProperty, typeof(FrameworkElement));
                dpd.AddValueChanged(panel, HideInvisibleChildrenVertically);
            }
            else
            {
                panel.Loaded -= HideInvisibleChildrenVertically;
                panel.IsVisibleChanged -= (s, arg) => HideInvisibleChildrenVertically(s, EventArgs.Empty);

                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(FrameworkElement.ActualHeightProperty, typeof(FrameworkElement));
                dpd.RemoveValueChanged(panel, HideInvisibleChildrenVertically);
            }
        }

        /// <summary>
        /// Mirrors the horizontal handler on the vertical axis, using ActualHeight, the height
        /// cache and the horizontal scroll bar. The same order, caching and zero-size rules apply:
        /// with ActualHeight 70 and item height 30, two children stay visible and the rest
        /// collapse.
        /// </summary>
        private static void HideInvisibleChildrenVertically(object sender, EventArgs e)
        {
            var container = (FrameworkElement)sender;

            if (!container.IsLoaded)
            {
                return;
            }

            var children = GetChildrenList(container);

            if (!children.Any())
            {
                return;
            }

            ScrollViewer.SetHorizontalScrollBarVisibility(container, ScrollBarVisibility.Hidden); // HACK

            if (!_itemHeightCache.TryGetValue(container, out object cachedHeight))
            {
                cachedHeight = children.First().ActualHeight;
                _itemHeightCache.Add(container, cachedHeight);
            }

            double itemHeight = (double)cachedHeight;
            double availableHeight = container.ActualHeight;

            foreach (var child in children)
            {
                if (availableHeight >= itemHeight)
                {
                    availableHeight -= itemHeight;
                    child.Visibility = Visibility.Visible;
                }
                else
                {
                    child.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the children the fit works on, in display order: a Panel's FrameworkElement
        /// children, or an ItemsControl's realised item containers. Any other container yields an
        /// empty list, which the handlers treat as nothing to do.
        /// </summary>
        private static List<FrameworkElement> GetChildrenList(FrameworkElement container)
        {
            if (container is Panel panel)
            {
                return panel.Children.OfType<FrameworkElement>().ToList();
            }
            else if (container is ItemsControl itemsControl)
            {
                var children = new List<FrameworkElement>();

                // ItemsSource must be set, since a foreach over a null source throws. i counts
                // every item, realised or not, so it stays equal to the item's index.
                int i = 0;
                // Containers are looked up by index in ItemsSource order; the cast requires
                // ListViewItem containers, and unrealised containers come back null and are skipped.
                foreach (var item in itemsControl.ItemsSource)
                {
                    var itemContainer = (ListViewItem)itemsControl.ItemContainerGenerator.ContainerFromIndex(i);
                    if (itemContainer != null)
                    {
                        children.Add(itemContainer);
                    }
                    i++;
                }

                return children;
            }

            return new List<FrameworkElement>();
        }
    }
}
