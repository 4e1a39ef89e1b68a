/*
 * Scrolls a ScrollViewer itself on mouse wheel input and marks the event handled, except while a
 * ComboBox inside it has its drop-down open, so the open list can take the wheel.
 */
using TELRALOR.Common.Extensions;
using Microsoft.Xaml.Behaviors;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELRALOR.Common.UI.Behaviors;

public class ScrollViewerBehavior : Behavior<ScrollViewer>
{
    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if(AssociatedObject.FindDescendants<ComboBox>().Where(cb => cb.IsDropDownOpen).Count() == 0)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;

            // A wheel notch up with Delta 120 moves the offset 120 units toward the top.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
