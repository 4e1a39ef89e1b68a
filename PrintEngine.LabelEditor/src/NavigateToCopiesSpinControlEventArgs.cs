/*
 * Routed-event arguments carrying a settable MovedToCopiesSpinControl flag alongside the routed
 * event and its source.
 */
using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class NavigateToCopiesSpinControlEventArgs : RoutedEventArgs
    {
        public NavigateToCopiesSpinControlEventArgs(RoutedEvent routedEvent, Object source) : base(routedEvent, source)
        {
        }

        public bool MovedToCopiesSpinControl { get; set; }
    }
}
