using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Filled in by a handler; PreviousShape matters only when FoundPreviousShape is true.
    /// </summary>
    public class FindPreviousShapeEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Filter this function based on the shape type. Set to null to return all shape types.'
        /// </summary>
        public Type FilterType { get; set; }

        public IShape PreviousShape { get; set; }

        public bool FoundPreviousShape { get; set; }

        public FindPreviousShapeEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
