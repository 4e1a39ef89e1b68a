/*
 * Routed event arguments through which handlers report whether a shape lies inside the label
 * bounds.
 */
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class CheckIfShapeIsInLabelBoundsEventArgs : RoutedEventArgs
    {
        public bool ShapeIsInLabelBounds { get; set; }

        public CheckIfShapeIsInLabelBoundsEventArgs( RoutedEvent routedEvent, object source ) : base( routedEvent, source ) { }
    }
}
