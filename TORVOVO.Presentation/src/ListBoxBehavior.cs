/*
 * An attached AutoScrollToCurrentItem flag for a ListBox: while it is true, each selection change
 * scrolls the list's ScrollViewer to the vertical offset given by the collection's current
 * position. The change callback adds or removes one shared static handler. That handler passes
 * Items.CurrentPosition to OnAutoScrollToCurrentItem, which checks the range before scrolling.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Presentation
{
    public class ListBoxBehavior : DependencyObject
    {
        #region AutoScrollToCurrentItem

        public static readonly DependencyProperty AutoScrollToCurrentItemProperty = DependencyProperty.RegisterAttached("AutoScrollToCurrentItem", typeof(bool), typeof(ListBoxBehavior), new UIPropertyMetadata(false, OnAutoScrollToCurrentItemChanged));

        public static bool GetAutoScrollToCurrentItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollToCurrentItemProperty);
        }

        public static void SetAutoScrollToCurrentItem(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToCurrentItemProperty, value);

        }

        /// <summary>
        /// Targets that are not a ListBox are ignored without error, although the property value is
        /// still stored on them.
        /// </summary>
        public static void OnAutoScrollToCurrentItemChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            if (s is ListBox)
            {
                var listBox = s as ListBox;
                bool enabled = (bool)e.NewValue;

                // The same static handler is used on each change, so the removals below match an
                // earlier subscription: turning the property off detaches the handler, and
                // setting it true twice adds only one.
                SelectionChangedEventHandler EvHandler = OnListBoxSelectionChanged;

                if (enabled)
                {
                    listBox.SelectionChanged -= EvHandler;
                    listBox.SelectionChanged += EvHandler;
                }
                else
                    listBox.SelectionChanged -= EvHandler;
            }

        }

        /// <summary>
        /// Uses the collection view's current position rather than SelectedIndex as the index to
        /// scroll to.
        /// </summary>
        private static void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox != null)
                OnAutoScrollToCurrentItem(listBox, listBox.Items.CurrentPosition);
        }

        /// <summary>
        /// Public, so callers can scroll to an index directly. The index is used as the vertical
        /// offset without conversion. It must lie in 0..Count-1 and an item must be selected, so a
        /// CurrentPosition of -1 or one at or past the end does nothing, as does a missing
        /// ScrollViewer. Example: index 3 with 10 items scrolls to offset 3.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox != null && listBox.Items != null && listBox.SelectedItem != null && 
                listBox.Items.Count > index && index >= 0)
            {
                ScrollViewer scrollView = listBox.GetChild<ScrollViewer>();
                if (scrollView != null)
                    scrollView.ScrollToVerticalOffset(index);
            }
        }

        #endregion
    }
}
