using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// ShapeCreatedEventArgs : EventArgs class containing information about a Shape that has been newly 
    /// created and not yet added to the Surface.  Useful if you want to cancel the creation of a Shape.
    /// </summary>
    public class ShapeCreatedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets the newly created Shape.
        /// </summary>
        public IShape NewShape { get; protected set; }

        /// <summary>
        /// Creates a new instance of ShapeCreatedEventArgs.
        /// </summary>
        /// <param name="id">Routed Event Identifier</param>
        /// <param name="newShape">Shape object created.</param>
        public ShapeCreatedEventArgs(RoutedEvent id, IShape newShape)
            : base(id)
        {
            // The shape is not yet on the surface when this event fires, so handlers can still
            // reject it.
            NewShape = newShape;
        }
    }
}
