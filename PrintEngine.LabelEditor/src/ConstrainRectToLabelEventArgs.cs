/*
 * Routed event arguments that hand handlers a fixed rectangle and let them return a translation in
 * Result.
 */
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    public class ConstrainRectToLabelEventArgs : RoutedEventArgs
    {
        public Rect Bounds { get; private set; }

        public TranslateTransform Result { get; set; }

        public ConstrainRectToLabelEventArgs( RoutedEvent routedEvent, object source, Rect bounds ) : base( routedEvent, source ) { Bounds = bounds; }
    }
}
