/*
 * A ContentControl that raises a ContentChanged event whenever its Content dependency property
 * changes. The static constructor overrides Content's metadata for this type and attaches a change
 * callback. That callback forwards the old and new values to subscribers.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.BatchPrint.App
{
    public class ContentControlExt : ContentControl
    {
        public ContentControlExt()
            : base()
        { 
        
        }

        static ContentControlExt()
        {
            // Overriding metadata once in the static constructor makes the callback apply to every
            // instance of this type without per-instance subscription.
            ContentProperty.OverrideMetadata(
                typeof(ContentControlExt), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnContentChanged)));
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var contentControlExt = d as ContentControlExt;

            // Checked before building args, so no allocation happens when nobody listens.
            if (contentControlExt.ContentChanged != null)
            {
                DependencyPropertyChangedEventArgs args = new DependencyPropertyChangedEventArgs(ContentProperty, e.OldValue, e.NewValue);

                contentControlExt.ContentChanged(contentControlExt, args);
            }
        }

        public event DependencyPropertyChangedEventHandler ContentChanged;
    }
}
