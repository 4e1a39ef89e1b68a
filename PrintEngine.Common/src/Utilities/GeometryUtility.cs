/*
 * Computes the geometry of a curved milled profile from its width, height and material thickness.
 * GetMagnehelicOuterRadius solves a cubic in closed form to get an end-angle cosine, then derives
 * an outer radius from it. The degree methods turn a radius and width into angles in radians. The
 * infelicity methods combine these into a thickness-scaled height correction and return 0 when the
 * math yields NaN.
 */
using System;

namespace PrintEngine.Common.Utilities
{
    public static class GeometryUtility
    {
        public static double GetMagnehelicOuterRadius(double top, double left, double width, double height, double thickness)
        {
            var oneThird = 1d / 3d;

            // half the width of the milled portion
            var halfWidth = width / 2d;

            // height of the milled portion
            var depth = height;

            // thickness of the material
            var radius = thickness;

            // coefficients of the cubic equation a * k³ + b * k² + c * k + d = 0
            var a = radius * radius;
            var b = -2d * halfWidth * radius;
            var c = halfWidth * halfWidth + depth * depth - radius * radius;
            var d = 2d * halfWidth * radius - 2d * halfWidth * depth;

            // These are the closed-form cubic terms: q = 2b³ − 9abc + 27a²d, and s is the square
            // root of q² − 4(b² − 3ac)³. Math.Sqrt gives NaN when that value is negative.
            var q = 2d * Math.Pow(b, 3d) - 9d * a * b * c + 27d * a * a * d;
            var s = Math.Sqrt(q * q - 4d * Math.Pow(b * b - 3d * a * c, 3d));

            // real cube root of (q - s) / 2
            var lowerCubeRoot = q - s > 0d
                ? Math.Pow((q - s) / 2d, oneThird)
                : -Math.Pow((s - q) / 2d, oneThird);

            // Here k = −b/(3a) minus the two cube-root terms over 3a. The lower root keeps its
            // sign explicitly because Math.Pow returns NaN for a negative base with a fractional
            // exponent.
            var cosEndAngle = -b / (3d * a)
                - 1d / (3d * a) * Math.Pow((q + s) / 2d, oneThird)
                - 1d / (3d * a) * lowerCubeRoot;

            var outerRadius = halfWidth / cosEndAngle;

            // When the height exceeds half the width, the solved radius is replaced by half the
            // width; for example, width 10 and height 6 give 5.
            if (height > width / 2d)
                outerRadius = width / 2d;

            return outerRadius;
        }
        public static double GetMagnehelicEndDegree(double outerRadius, double width)
        {
            // The ratio is rounded to 6 places before Acos. For example, width 10 and radius 5
            // give exactly 1, so the angle is 0. A ratio above 1 gives NaN.
            return Math.Acos(Math.Round(width / 2 / outerRadius, 6));
        }
        public static double GetMagnehelicStartDegree(double outerRadius, double width)
        {
            return Math.PI - GetMagnehelicEndDegree(outerRadius, width);
        }
        public static double GetMagnehelicStartAngleByUserHeight(double width, double userHeight)
        {
            // For example, width 10 and userHeight 5 give atan(1) = π/4, so the angle is π − π/2 =
            // π/2.
            return Math.PI - 2 * Math.Atan(width / 2 / userHeight);
        }
        public static double GetCurvatureHeightInfelicityByUserHeight(double width, double userHeight, double thickness)
        {
            var angle = GetMagnehelicStartAngleByUserHeight(width, userHeight);
            // sin(π/2 − angle) equals cos(angle); the angle π/2 gives 0.
            var heightInf = thickness * Math.Sin((Math.PI / 2) - angle);
            if (!double.IsNaN(heightInf))
                return heightInf;
            return 0;
        }
        public static double GetCurvatureHeightInfelicity(double width, double height, double thickness)
        {
            var outRadius = GeometryUtility.GetMagnehelicOuterRadius(0, 0, width, height, thickness);
            var dEndAngle = GeometryUtility.GetMagnehelicEndDegree(outRadius, width);
            var heightInf = thickness * Math.Sin(dEndAngle);
            if (!double.IsNaN(heightInf))
                return heightInf;
            return 0;
        }
    }
}
