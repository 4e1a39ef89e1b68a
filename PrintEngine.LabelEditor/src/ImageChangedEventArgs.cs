/*
 * Routed event data carrying an image shape and its image path; handlers may replace ImagePath,
 * but ImageShape is fixed at construction.
 */
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class ImageChangedEventArgs : RoutedEventArgs
    {
        public string ImagePath { get; set; }
        public IShape ImageShape { get; private set; }

        public ImageChangedEventArgs(RoutedEvent routedEvent, object source, string imagePath, IShape imageShape)
            : base(routedEvent, source)
        {
            this.ImagePath = imagePath;
            ImageShape = imageShape;
        }
    }
}
