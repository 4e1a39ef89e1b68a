/*
 * Holds an optional thickness for each of the four border sides, with null meaning unset; GridCell
 * streams only the sides that have a value. The shorter constructors give all four sides one
 * value.
 */
namespace PrintEngine.UDF
{
    public class NullableThickness
    {
        public NullableThickness() : this(default(double?))
        {
        }

        public NullableThickness(double? thickness) : this(thickness, thickness, thickness, thickness)
        {
        }

        public NullableThickness(double? left, double? top, double? right, double? bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double? Bottom { get; set; }

        public double? Left { get; set; }

        public double? Right { get; set; }

        public double? Top { get; set; }
    }
}
