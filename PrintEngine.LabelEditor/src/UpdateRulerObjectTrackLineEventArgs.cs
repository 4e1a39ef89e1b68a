using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Routed event used by objects in the editor canvas to request ruler object tracking lines update
    /// </summary>
    public class UpdateRulerObjectTrackLineEventArgs : RoutedEventArgs
    {
        #region Properties

        /// <summary>
        ///  Coordinates on the Label and object dimensions
        /// </summary>
        public Rect NewObjectBounds { get; private set; }

        /// <summary>
        ///  Flag to toggle visibility of the object tracking lines
        /// </summary>
        public bool ShowObjectTrackingLines { get; private set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Initialize the instance with an event and a source.
        /// </summary>
        /// <param name="routedEvent">The routed event to be associated with this new instance.</param>
        /// <param name="source">
        /// An alternative source that will be reported when the event is handled. This pre-populates the
        /// Source property.
        /// </param>
        /// <param name="newObjectBounds">Coordinates on the Label and object dimensions.</param>
        /// <param name="showObjectTrackingLines">Flag to toggle visibility of the object tracking lines.</param>
        public UpdateRulerObjectTrackLineEventArgs(RoutedEvent routedEvent, object source, Rect newObjectBounds,
                                                   bool showObjectTrackingLines)
            : base(routedEvent, source)
        {
            // Rect is a value type, so the bounds are copied here. Later changes made by the
            // sender do not reach handlers. The bounds are in label coordinates with the object's
            // dimensions.
            this.NewObjectBounds = newObjectBounds;
            // Both values have private setters and are fixed at construction, so each instance
            // describes exactly one tracking-line update.
            this.ShowObjectTrackingLines = showObjectTrackingLines;
        }
        #endregion
    }
}
