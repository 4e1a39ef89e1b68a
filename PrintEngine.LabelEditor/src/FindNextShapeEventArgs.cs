using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Filled in by a handler; NextShape matters only when FoundNextShape is true.
    /// </summary>
    public class FindNextShapeEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Filter this function based on the shape type. Set to null to return all shape types.'
        /// </summary>
        public Type FilterType { get; set; }

        public IShape NextShape { get; set; }

        public bool FoundNextShape { get; set; }

        public FindNextShapeEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
