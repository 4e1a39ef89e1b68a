using PrintEngine.LabelEditor.CommandHistory;
using System.Collections.Generic;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    #region SelectionResizedEventArgs
    /// <summary>
    /// EventArgs used when a selection is resized.
    /// </summary>
    public class SelectionResizedEventArgs : RoutedEventArgs
    {
        #region Properties

        /// <summary>
        /// Gets a collection of Shape and OriginalData objects.
        /// </summary>
        public IEnumerable<ResizedEntity> ResizedObjects { get; private set; }

        #endregion

        /// <summary>
        /// Creates an instance of SelectionResizedEventArgs.
        /// </summary>
        /// <param name="routedEvent">The Routed Event that triggered the creation.</param>
        /// <param name="source">The object that the event is operating on.</param>
        /// <param name="resizedObjects">
        /// A list of items that were resized within the SelectionAdorner.
        /// </param>
        public SelectionResizedEventArgs(RoutedEvent routedEvent, object source, IEnumerable<ResizedEntity> resizedObjects)
            : base(routedEvent, source)
        {
            // The sequence is stored as given, with no copy or null check, so later changes to the
            // source collection show through.
            ResizedObjects = resizedObjects;
        }
    }
    #endregion
}
