/*
 * Describes one block of the image by its four corner pixels, plus the pass in which the trapezoid
 * helper may process it alongside other blocks of the same pass.
 */
using System.Drawing;

namespace ImageProcessing.Parallelism
{
    internal class Trapezoid
    {
        internal Point TopLeftPixel { get; set; }
        internal Point TopRightPixel { get; set; }
        internal Point BottomLeftPixel { get; set; }
        internal Point BottomRightPixel { get; set; }
        internal int PassNumber { get; set; }

        internal Trapezoid()
        {
            PassNumber = 0;
        }

        internal Trapezoid(Point topLeft, Point topRight, Point bottomLeft, Point bottomRight, int passNum)
        {
            TopLeftPixel = topLeft;
            TopRightPixel = topRight;
            BottomLeftPixel = bottomLeft;
            BottomRightPixel = bottomRight;
            PassNumber = passNum;
        }

        /// <summary>
        /// Point.IsEmpty is true only at (0, 0), so this holds for a new instance whose corners
        /// were never set.
        /// </summary>
        internal bool IsEmpty()
        {
            if (TopLeftPixel.IsEmpty &&
                TopRightPixel.IsEmpty &&
                BottomLeftPixel.IsEmpty &&
                BottomRightPixel.IsEmpty)
                return true;

            return false;
        }
    }
}
