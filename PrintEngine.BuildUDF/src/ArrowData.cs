/*
 * Holds seven arrow dimensions, each set once by the constructor; private setters keep them
 * read-only outside the class.
 */
using System.Xml.Serialization;

namespace PrintEngine.BuildUDF
{
    public class ArrowData
    {
        public double ArrowSize { get; private set; }
        public double StemWidth { get; private set; }
        public double StemHeight { get; private set; }
        public double HeadWidth { get; private set; }
        public double HeadLength { get; private set; }
        public double LeftMargin { get; private set; }
        public double TopMargin { get; private set; }
        /// <summary>
        /// Takes head length before head width, the reverse of the property order, so positional
        /// callers must pass them in this order.
        /// </summary>
        public ArrowData(double arrowSize, double stemWidth, double stemHeight, double headLength, double headWidth, double leftMargin, double topMargin)
        {
            ArrowSize = arrowSize;
            StemWidth = stemWidth;
            StemHeight = stemHeight;
            HeadLength = headLength;
            HeadWidth = headWidth;
            LeftMargin = leftMargin;
            TopMargin = topMargin;
        }
    }
}
