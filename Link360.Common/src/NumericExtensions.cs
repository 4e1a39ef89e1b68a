using System;

namespace Link360.Common
{
    public static class NumericExtensions
    {
        /// <summary>
        /// Cuts a value to the given number of decimal places without rounding, e.g. 1.239 with 2
        /// places gives 1.23 and -1.239 gives -1.23.
        /// </summary>
        public static double TruncateDigitsAfterDecimal(this double value, int decimalPlaces)
        {
            var factor = Math.Pow(10, decimalPlaces);
            return Math.Truncate(value * factor) / factor;
        }
    }
}
