namespace PrintEngine.Common.ExtensionMethods
{
    using System;
    using System.Drawing;

    using Utilities;

    /// <summary>
    /// Extension methods for integers
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static class IntExtensions
    {
        /// <summary>
        /// Returns true if min and max are both inclusive: min <= value <= max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool IsInRange(this int value, int min, int max)
        {
            // Inclusive at both ends; !(value > max) is the same as value <= max for ints.
            return min <= value && !(value > max);
        }

        /// <summary>
        /// Returns true if value is between min and max: min < value < max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool IsInRangeStrictBoth(this int value, int min, int max)
        {
            return min < value && value < max;
        }

        /// <summary>
        /// Returns true if min <= value < max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool IsInRangeStrictUpper(this int value, int min, int max)
        {
            return min <= value && value < max;
        }

        /// <summary>
        /// Returns true is min < value <= max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool IsInRangeStrictLow(this int value, int min, int max)
        {
            return min < value && !(value > max);
        }

        /// <summary>
        /// Returns the part dimension in inches (value divided by the default part dimension)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double PartDimensionInInches(this int value)
        {
            // Inverse of PartDimensionInTenThousandths, e.g. 15000 gives 1.5 when
            // DefaultPartDimension is 10,000.
            return Convert.ToDouble(value) / UnitConvert.DefaultPartDimension;
        }

        /// <summary>
        /// Repeats an action n number times
        /// </summary>
        /// <param name="repeatCount"></param>
        /// <param name="action"></param>
        public static void Times(this int repeatCount, Action<int> action)
        {
            // The action gets indexes from 1 up to repeatCount; zero or a negative count runs
            // nothing.
            for (int i = 1; i <= repeatCount; i++)
                // ReSharper disable once PossibleNullReferenceException
                action(i);
        }

        /// <summary>
        /// Returns the binary digits without leading zeros, e.g. 5 gives "101". Negative values use
        /// their two's-complement bits, so -1 gives thirty-two '1' characters, and 0 gives an empty
        /// string.
        /// </summary>
        public static string ToBinaryString(this int x)
        {
            char[] b = new char[32];
            int pos = 0;
            uint bits = (uint)x;

            while (bits != 0)
            {
                b[pos++] = ((bits & 1) == 1) ? '1' : '0';
                bits >>= 1;
            }

            // Bits are collected least significant first, so only the filled part of the buffer is
            // reversed.
            Array.Reverse(b, 0, pos);
            return new string(b, 0, pos);
        }

        /// <summary>
        /// Returns a new color from this int
        /// </summary>
        /// <param name="colorAsInt"></param>
        /// <returns></returns>
        public static Color ToColor(this int colorAsInt)
        {
            // GetBytes follows the machine's byte order, so on little-endian systems bytes[0] is
            // the lowest byte. 0xRRGGBB therefore maps to red, green, blue; the top byte is
            // ignored and alpha is 255.
            byte[] bytes = BitConverter.GetBytes(colorAsInt);
            return Color.FromArgb(bytes[2], bytes[1], bytes[0]);
        }
    }
}
