using System.Collections.Generic;
using System.Windows;
using PrintEngine.LabelEditor.CommandHistory;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Fires when the editor is being closed and applies back the resized objects text,
    /// widths, heights and the label dimensions caused by auto-sizing functionality.
    /// Designed primarily to update model objects on the main UDF design page and notify
    /// the main app about inner label dimensions change.
    /// </summary>
    public class EndCloseEditingEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Returns IEnumerable of ResizedObjects that contain the list of objects and
        /// the new values to be applied back on the main design page.
        /// </summary>
        public IEnumerable<ResizedEntity> ResizedObjects
        {
            // The setter is private and no constructor shown assigns it, so ResizedObjects stays
            // null on instances built here. Callers treat null as no resize information available.
            get;
            private set;
        }

        /// <summary>
        /// Returns routed event args object with the given ID and the source of the event. If ResizedObjects
        /// returns null - no resized info is available.
        /// </summary>
        /// <returns></returns>
        public EndCloseEditingEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {            
        }       

    }
}
