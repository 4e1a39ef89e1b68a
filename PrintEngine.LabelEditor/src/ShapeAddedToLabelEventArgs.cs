using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Event args for when a shape is added to a label
    /// </summary>
    public class ShapeAddedToLabelEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Get the associated Label with the shape.
        /// </summary>
        /// <value>The parent label.</value>
        public Label ParentLabel { get; private set; }

        /// <summary>
        /// Initialize the instance with an event and source
        /// </summary>
        /// <param name="routedEvent"></param>
        /// <param name="parentLabel"></param>
        public ShapeAddedToLabelEventArgs(RoutedEvent routedEvent, Label parentLabel)
            : base(routedEvent)
        {
            // Only the routed event goes to the base, so Source is left for the raising element to
            // fill in when the event is raised.
            this.ParentLabel = parentLabel;
        }
    }
}
