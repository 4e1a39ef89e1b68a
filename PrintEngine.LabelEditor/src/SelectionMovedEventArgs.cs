using PrintEngine.LabelEditor.CommandHistory;
using System;
using System.Collections.Generic;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    #region SelectionMovedEventArgs
    /// <summary>
    /// EventArgs used when a selection is moved.
    /// </summary>
    public class SelectionMovedEventArgs : RoutedEventArgs
    {
        #region Properties

        /// <summary>
        /// Gets a set of Shape and Original Data objects for each moved shape.
        /// </summary>
        public IEnumerable<MovedEntity> MovedObjects { get; private set; }

        #endregion

        /// <summary>
        /// Creates an instance of SelectionMovedEventArgs.
        /// </summary>
        /// <param name="routedEvent">The Routed Event that triggered the creation.</param>
        /// <param name="source">The object that the event is operating on.</param>
        /// <param name="movedObjects">
        /// A list of items that were moved within the SelectionAdorner.
        /// </param>
        public SelectionMovedEventArgs(RoutedEvent routedEvent, object source, IEnumerable<MovedEntity> movedObjects)
            : base(routedEvent, source)
        {
            // The sequence is stored as given, with no copy or null check, so later changes to the
            // source collection show through.
            MovedObjects = movedObjects;
        }
    }
    #endregion
}
