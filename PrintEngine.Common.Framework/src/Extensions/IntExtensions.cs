using System;

namespace PrintEngine.Common.Framework.Extensions
{
    public static class IntExtensions
    {
        public static bool IsInRange(this int value, int min, int max)
        {
            // Bounds are inclusive; if min is greater than max nothing is in range.
            return ((min <= value) && (value <= max));
        }

        public static bool IsInRangeStrictBoth(this int value, int min, int max)
        {
            return ((min < value) && (value < max));
        }

        public static bool IsInRangeStrictUpper(this int value, int min, int max)
        {
            return ((min <= value) && (value < max));
        }

        public static bool IsInRangeStrictLow(this int value, int min, int max)
        {
            return ((min < value) && (value <= max));
        }

        /// <summary>
        /// Converts a unitless value to inches.
        /// </summary>
        public static double PartDimensionInInches(this int value)
        {
            return (Convert.ToDouble(value) / UnitConvert.DefaultPartDimension);
        }

        /// <summary>
        /// Invoke actions multiple times
        /// eg -  3.Times(i => SomeAction(i));
        /// </summary>
        /// <param name="repeatCount">Number of times the delegates to be invoked</param>
        /// <param name="action">Delegates wants to invoke multiple times. Current count will be passed from caller to delegates</param>
        public static void Times(this int repeatCount, Action<int> action)
        {
            // Counts from 1 to repeatCount inclusive; zero or negative counts invoke nothing.
            for (int i = 1; i <= repeatCount; i++)
            {
                action(i);
            }
        }

        public static string ToBinaryString(this int x)
        {
            char[] b = new char[sizeof(int) * 8]; // worst case buffer size
            int pos = 0;

            while (x != 0)
            {
                b[pos++] = ((x & 1) == 1) ? '1' : '0';
                // The unsigned shift stops sign bits from refilling, so negative values end after
                // 32 digits.
                x = (int)((uint)x >> 1);
            }

            Array.Reverse(b, 0, pos);
            // Zero has no set bits and gives an empty string rather than "0".
            return new string(b, 0, pos);
        }
    }

}
