/*
 * An attached HighlightedItem property for an ItemsControl: whenever it is set to a data item, the
 * control asks that item's container to bring itself into view.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Presentation
{
    public static class ItemsControlAttachedBehavior
    {
        #region HighlightedItem

        public static readonly DependencyProperty HighlightedItemProperty = DependencyProperty.RegisterAttached("HighlightedItem", typeof(object), typeof(ItemsControlAttachedBehavior), new PropertyMetadata(null, OnHighlightedItemChanged));

        public static object GetHighlightedItem(ItemsControl itemsControl)
        {
            return itemsControl.GetValue(HighlightedItemProperty);
        }

        public static void SetHighlightedItem(ItemsControl itemsControl, object value)
        {
            itemsControl.SetValue(HighlightedItemProperty, value);
        }

        private static void OnHighlightedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == HighlightedItemProperty)
            {
                var itemsControl = (ItemsControl)d;
                if (e.NewValue != null)
                {
                    // Only realised containers are found. If the item has no container yet, or its
                    // container is not a FrameworkElement, nothing scrolls. Setting the property
                    // to null does nothing either.
                    if (itemsControl.ItemContainerGenerator.ContainerFromItem(e.NewValue) is FrameworkElement container)
                    {
                        container.BringIntoView();
                    }
                }
            }
        }

        #endregion
    }
}
