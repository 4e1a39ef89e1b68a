// Written for the build: the routed-event data of PreviewSurface.PreviewSelected (the file whose
// preview was clicked).
using System.Windows;

namespace LabelPreview
{
    public class PreviewSelectedEventArgs : RoutedEventArgs
    {
        public string FileName { get; private set; }

        public PreviewSelectedEventArgs(RoutedEvent routedEvent, object source, string fileName)
            : base(routedEvent, source)
        {
            FileName = fileName;
        }
    }
}
