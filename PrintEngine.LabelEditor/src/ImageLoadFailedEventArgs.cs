using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{

    /// <summary>
    /// Carries the path, the image entity and the exception from a failed image load.
    /// </summary>
    public class ImageLoadFailedEventArgs : RoutedEventArgs
    {
        public string ImagePath { get; private set; }
        public UDF.ImageEntity Image { get; private set; }
        public Exception Exception { get; private set; }

        /// <summary>
        /// Expect subscribers to set CancelFurtherProcessing to true  if they 
        /// don't want any other events to get fired.
        /// </summary>
        public bool CancelFurtherProcessing { get; set; }

        public ImageLoadFailedEventArgs(RoutedEvent routedEvent, object source, string imagePath, UDF.ImageEntity image, Exception exception)
            : base(routedEvent, source)
        {
            this.ImagePath = imagePath;
            this.Image = image;
            this.Exception = exception;
        }
    }
}
