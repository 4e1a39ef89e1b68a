/*
 * Combines and rotates WPF Thickness values side by side; each method returns a new Thickness and
 * leaves its inputs unchanged.
 */
using System.Windows;

namespace PrintEngine.Common.Framework.Extensions
{
    public static class ThicknessExtensions
    {
        /// <summary>
        /// Sides are added pairwise, so (1, 2, 3, 4) plus (1, 1, 1, 1) gives (2, 3, 4, 5).
        /// </summary>
        public static Thickness Expand(this Thickness thickness, Thickness addThickness)
        {
            return new Thickness()
            {
                Left = thickness.Left + addThickness.Left,
                Top = thickness.Top + addThickness.Top,
                Right = thickness.Right + addThickness.Right,
                Bottom = thickness.Bottom + addThickness.Bottom
            };
        }

        /// <summary>
        /// Each side is multiplied only by the matching side of the other Thickness; no side mixes
        /// with another.
        /// </summary>
        public static Thickness Multiply(this Thickness first, Thickness second)
        {
            return new Thickness()
            {
                Left = first.Left * second.Left,
                Right = first.Right * second.Right,
                Top = first.Top * second.Top,
                Bottom = first.Bottom * second.Bottom
            };
        }

        /// <summary>
        /// Each value moves one side counter-clockwise: (Left, Top, Right, Bottom) = (1, 2, 3, 4)
        /// becomes (2, 3, 4, 1). This exactly undoes Rotate90.
        /// </summary>
        public static Thickness RotateMinus90(this Thickness thickness)
        {
            return new Thickness()
            {
                Right = thickness.Bottom,
                Top = thickness.Right,
                Left = thickness.Top,
                Bottom = thickness.Left
            };
        }

        /// <summary>
        /// Each value moves one side clockwise: (1, 2, 3, 4) becomes (4, 1, 2, 3), so the old Left
        /// value ends up on Top.
        /// </summary>
        public static Thickness Rotate90(this Thickness thickness)
        {
            return new Thickness()
            {
                Left = thickness.Bottom,
                Top = thickness.Left,
                Right = thickness.Top,
                Bottom = thickness.Right
            };
        }
    }
}
