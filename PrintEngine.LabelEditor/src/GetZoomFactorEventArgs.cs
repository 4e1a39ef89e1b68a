/*
 * Routed request for a zoom factor; ZoomFactor stays null when no handler supplies one.
 */
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class GetZoomFactorEventArgs : RoutedEventArgs
    {
        public int? ZoomFactor { get; set; }

        public GetZoomFactorEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
