using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class FindShapeOnPreviousLabelEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Filter the event broker function on a shape type. Set to null to return any shape type.
        /// </summary>
        public Type ShapeFilterType { get; set; }

        // When true, only return objects on a visible label.
        public bool FilterOutNonVisibleLabels { get; set; }

        // The shape that was found.
        public IShape PreviousShape { get; set; }

        // When false, the caller has to call the next delegate in the chain or do more work to find a shape.
        // FindPreviousShape in the EditorSurface already asked the containing control for a shape, and has no idea what
        //  to do next if the control could not find a shape. If FoundPreviousShape is true, then the control has
        //  provided a shape that was a match and now EditorSurface has something to do with that shape.
        public bool FoundPreviousShape { get; set; }
        
        /// <summary>
        /// Set by the handler when the shape it found is on a different label surface from the one
        /// where the search started.
        /// </summary>
        public bool MovedToNewLabelSurface { get; set; }

        public FindShapeOnPreviousLabelEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
