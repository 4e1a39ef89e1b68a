using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Result flags are set by the handler; MovedToNewLabelSurface reports that the search crossed
    /// onto another surface.
    /// </summary>
    public class FindShapeOnNextLabelEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Filter this function based on the shape type. Set to null to return all shape types.'
        /// </summary>
        public Type ShapeFilterType { get; set; }

        // When true, only return objects on a visible label.
        public bool FilterOutNonVisibleLabels { get; set; }

        public IShape NextShape { get; set; }

        public bool FoundNextShape { get; set; }

        public bool MovedToNewLabelSurface { get; set; }

        public FindShapeOnNextLabelEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
