/*
 * Holds an optional colour for each of the four sides of a cell border, with null meaning the side
 * has no colour set. The parameterless and single-colour constructors give all four sides one
 * value.
 */
using System.Windows.Media;

namespace PrintEngine.UDF
{
    public class BorderColor
    {
        public BorderColor() : this(default(Color?))
        {
        }

        public BorderColor(Color? uniformColor) : this(uniformColor, uniformColor, uniformColor, uniformColor)
        {
        }

        public BorderColor(Color? left, Color? top, Color? right, Color? bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Color? Bottom { get; set; }

        public Color? Left { get; set; }

        public Color? Right { get; set; }

        public Color? Top { get; set; }
    }
}
