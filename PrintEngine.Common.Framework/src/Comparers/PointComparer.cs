// Written for the build: the point comparer PrintEngine.UDF's GridOutlineBuilder groups line ends with.
using System;
using System.Collections.Generic;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;

namespace PrintEngine.Common.Framework.Comparers
{
    /// <summary>
    /// Points are equal when both coordinates are equal at the default precision (see DoubleExtensions.IsEqual).
    /// </summary>
    public class PointComparer : IEqualityComparer<Point>
    {
        public bool Equals(Point x, Point y)
        {
            return DoubleExtensions.IsEqual(x.X, y.X) && DoubleExtensions.IsEqual(x.Y, y.Y);
        }

        public int GetHashCode(Point obj)
        {
            return Rounded(obj.X).GetHashCode() ^ (Rounded(obj.Y).GetHashCode() * 397);
        }

        private static double Rounded(double value)
        {
            // The same scaling and rounding as DoubleExtensions.CompareTo, so equal points hash alike.
            return Math.Round(value * Math.Pow(10, UnitConvert.DefaultPrecision)) + 0.0;
        }
    }
}
