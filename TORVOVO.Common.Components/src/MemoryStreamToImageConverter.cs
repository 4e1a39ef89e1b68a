namespace TORVOVO.Common.Components
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// A converter to convert the category or categoryItem preview image data to a thumbnail image that WPF can bind to.
    /// </summary>
    [ValueConversion(typeof(System.IO.MemoryStream), typeof(System.Windows.Controls.Image))]
    public class MemoryStreamToImageConverter : IValueConverter
    {
        /// <summary>
        /// Converts the MemoryStream to a thumbnail image.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The Bitmap Image.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty BitmapImage is returned rather than null when there is no usable data, so
            // the binding target always receives an image object.
            BitmapImage __result = new BitmapImage();
            MemoryStream __stream = value as MemoryStream;
            // Streams that cannot seek are rejected because the stream is rewound before decoding.
            if (__stream == null || !__stream.CanSeek)
            {
                return __result;
            }

            if (__stream.Length <= 0)
            {
                return __result;
            }

            // Rewind first, since an earlier reader may have left the position at the end and
            // decoding would then find no data.
            __stream.Seek(0, SeekOrigin.Begin);
            __result.BeginInit();
            __result.StreamSource = __stream;
            // OnLoad reads the whole stream during EndInit, so the image no longer depends on the
            // stream after this call.
            __result.CacheOption = BitmapCacheOption.OnLoad; // Fix XPS generation issues
            __result.EndInit();
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it.
            __result.Freeze(); // Fix memory leak
            return __result;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Returns null.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
