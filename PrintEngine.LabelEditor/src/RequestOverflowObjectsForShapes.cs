using PrintEngine.UDF;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// args for request closing editing of shapes (to handle overflow)
    /// </summary>
    public class RequestCloseEditingForShapesArgs : RoutedEventArgs
    {
        /// <summary>
        /// entity to close
        /// </summary>
        public EntityBase EntityToClose
        {
            get;
            private set;
        }

        /// <summary>
        /// call to close
        /// </summary>
        public RequestCloseEditingForShapesArgs(RoutedEvent id, EntityBase eb) : base(id)
        {
            // The entity is stored as given; null is not checked.
            EntityToClose = eb;
        }
    }

    /// <summary>
    /// request open editing for given shape
    /// </summary>
    public class RequestOpenEditingForShapesArgs : RoutedEventArgs
    {
        /// <summary>
        /// Entity whose shape editing is requested to open. It is set only by the constructor.
        /// </summary>
        public EntityBase EntityToOpen
        {
            get;
            private set;
        }

        /// <summary>
        /// Only the routed event is passed, so Source is filled in when the event is raised.
        /// </summary>
        public RequestOpenEditingForShapesArgs(RoutedEvent id, EntityBase eb) : base(id)
        {
            EntityToOpen = eb;
        }
    }
}
