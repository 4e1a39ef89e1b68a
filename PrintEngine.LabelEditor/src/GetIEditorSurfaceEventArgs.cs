/*
 * Routed request answered by setting EditorSurface; it stays null when no handler sets one.
 */
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class GetIEditorSurfaceEventArgs : RoutedEventArgs
    {
        public IEditorSurface EditorSurface { get; set; }

        public GetIEditorSurfaceEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
