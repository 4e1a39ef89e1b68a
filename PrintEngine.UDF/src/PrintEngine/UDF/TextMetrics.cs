using System;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Measured extents of a piece of text, all in pixels. Marked Serializable, so its properties
    /// travel with its serialized form.
    /// </summary>
    [Serializable]
    public class TextMetrics
    {
        /// <summary>
        /// Width in pixels of the tight-fit bounding box.
        /// </summary>
        public double Width { get; set; }
        /// <summary>
        /// Width in pixels of the wrapping width.
        /// </summary>
        public double WrapWidth { get; set; }
        /// <summary>
        /// Height in pixels of the tight-fit bounding box.
        /// </summary>
        public double Height { get; set; }
        /// <summary>
        /// Starting X of of the tight-fit bounding box.
        /// </summary>
        public double Start { get; set; }
        /// <summary>
        /// The space between the top bound of the tight-fit bounding box and the top bound of the text area.
        /// </summary>
        public double TopWhitespace { get; set; }
        /// <summary>
        /// The space between the bottom bound of the text area and the bottom bound of the tight-fit bounding box.
        /// </summary>
        public double BottomWhitespace { get; set; }

        public TextMetrics()
        {
            // Starts at double.MaxValue, above any real X, so the first smaller X compared against
            // it takes its place.
            Start = double.MaxValue;
        }
    }
}
