using System.Windows;
using PrintEngine.LabelEditor.CommandHistory;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Routed event used by the editor canvas to ask an editor control to add a new item to its history
    /// </summary>
    public class PushHistoryItemEventArgs : RoutedEventArgs
    {
        #region Properties

        /// <summary>
        /// The history to be pushed
        /// </summary>
        public IHistoryItem HistoryItem { get; private set; }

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
        /// <param name="history">The history to be pushed.</param>
        public PushHistoryItemEventArgs(RoutedEvent routedEvent, object source, IHistoryItem history)
            : base(routedEvent, source)
        {
            // The history item is stored as given; null is not rejected here.
            this.HistoryItem = history;
            // Handled starts false so the request reaches handlers on the route. A handler sets it
            // to true to stop further handling.
            this.Handled = false;
        }
        #endregion
    }
}
