using System;

namespace PrintEngine.Common.Framework.Extensions
{
    public static class DoubleExtensions
    {
        public static double Round(this double value, int decimals) => Math.Round(value, decimals);

        public static double Square(this double value) => (value * value);

        public static double DotsToInches(this double dots)
        {
            // The single-argument unit conversions all use UnitConvert.DefaultDpi; pass a dpi
            // explicitly for printers with other resolutions.
            return dots.DotsToInches(UnitConvert.DefaultDpi);
        }

        public static double DotsToInches(this double dots, double dpi)
        {
            return dots / dpi;
        }

        public static double DotsToMM(this double dots)
        {
            return dots.DotsToMM(UnitConvert.DefaultDpi);
        }

        public static double DotsToMM(this double dots, double dpi)
        {
            // 25.4 mm per inch; e.g. 300 dots at 300 dpi gives 25.4 mm.
            return (dots / dpi) * 25.4;
        }

        public static double InchesToDots(this double inches)
        {
            return inches.InchesToDots(UnitConvert.DefaultDpi);
        }

        public static double InchesToDots(this double inches, double dpi)
        {
            return inches * dpi;
        }

        public static double MMToDots(this double mm)
        {
            return mm.MMToDots(UnitConvert.DefaultDpi);
        }

        public static double MMToDots(this double mm, double dpi)
        {
            return (mm / 25.4) * dpi;
        }

        public static string DotsToInchesString(this double value)
        {
            return DotsToInchesString(value, UnitConvert.DefaultDpi, UnitConvert.DefaultPrecision);
        }

        public static string DotsToInchesString(this double value, double dpi, int precision)
        {
            // ToString uses the current culture, so the decimal separator depends on the machine
            // locale.
            return Math.Round(value.DotsToInches(dpi), precision).ToString();
        }

        public static string DotsToMMString(this double value)
        {
            return DotsToMMString(value, UnitConvert.DefaultDpi, UnitConvert.DefaultPrecision);
        }

        public static string DotsToMMString(this double value, double dpi, int precision)
        {
            return Math.Round(value.DotsToMM(dpi), precision).ToString();
        }

        public static double InchesToMM(this double inches)
        {
            return inches * 25.4;
        }

        public static double MMToInches(this double mm)
        {
            return mm / 25.4;
        }

        public static double InchesToLogicalUnits(this double inches)
        {
            // WPF logical units are 1/96 inch, so 2 inches gives 192.
            return inches * 96.0;
        }

        public static double DotsToLogicalUnits(this double dots, double dpi)
        {
            double inches = dots.DotsToInches(dpi);
            return inches.InchesToLogicalUnits();
        }

        public static double ParseDotsFromStringInches(string value)
        {
            // Double.Parse uses the current culture and throws on null or non-numeric text.
            return Double.Parse(value).InchesToDots();
        }
        public static double ParseDotsFromStringMM(string value)
        {
            return Double.Parse(value).MMToDots();
        }

        /// <summary>
        /// Compares the specified doubles to the default precision.
        /// </summary>
        /// <param name="value1">First number.</param>
        /// <param name="value2">Second number.</param>
        /// <returns></returns>
        public static int CompareTo(this double value1, double value2)
        {
            return value1.CompareTo(value2, UnitConvert.DefaultPrecision);
        }

        /// <summary>
        /// Compares the specified doubles to the specified precision.
        /// </summary>
        /// <param name="value1">First number.</param>
        /// <param name="value2">Second number.</param>
        /// <param name="precision">Precision.</param>
        /// <returns></returns>
        public static int CompareTo(this double value1, double value2, int precision)
        {
            // Values are scaled and rounded before comparing; at precision 2, 1.004 and 1.0 both
            // become 100 and compare equal.
            double newVal1 = Math.Round(value1 * Math.Pow(10, precision));
            double newVal2 = Math.Round(value2 * Math.Pow(10, precision));

            if (newVal1 < newVal2)
            {
                return -1;
            }
            if (newVal1 > newVal2)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Determines whether double1, the first number, is equal to double2, the second number, to the specified default precision.
        /// </summary>
        public static bool IsEqual(double value1, double value2)
        {
            return IsEqual(value1, value2, UnitConvert.DefaultPrecision);
        }

        /// <summary>
        /// Determines whether double1, the first number, is equal to double2, the second number, to the specified precision.
        /// </summary>
        public static bool IsEqual(double value1, double value2, int precision)
        {
            return value1.CompareTo(value2, precision) == 0;
        }

        public static double DegreesToRadians(this double degrees)
        {
            return degrees * (Math.PI / 180);
        }

        public static double RadiansToDegrees(this double radians)
        {
            return radians * (180 / Math.PI);
        }

        public static double RadiansToDegrees360(this double radians)
        {
            // The result keeps the sign of the input, e.g. -90 degrees stays -90; use
            // NormalizeDegrees for a 0 to 360 range.
            return (radians * (180 / Math.PI)) % 360;
        }

        private static double NormalizePeriodicValue(double value, double period)
        {
            //https://stackoverflow.com/a/29309357/143684
            value %= period;
            // C# % keeps the dividend's sign, so a negative remainder is shifted up by one period,
            // e.g. -30 becomes 330.
            return value < 0 ? value + period : value;
        }

        public static double NormalizeDegrees(this double degrees)
        {
            return DoubleExtensions.NormalizePeriodicValue(degrees, 360);
        }

        public static double NormalizeRadians(this double degrees)
        {
            return DoubleExtensions.NormalizePeriodicValue(degrees, Math.PI * 2);
        }

        public static double DotsToPoints(this double dots)
        {
            // Treats the input as 96-per-inch units, not printer dots, and rounds to the nearest
            // half point, e.g. 100 gives 75.0.
            double points = dots * 72.0 / 96.0;
            return Math.Round(points * 2, 0) / 2;
        }

        public static double PointsToDots(this double points)
        {
            return points * 96.0 / 72.0;
        }

        /// <summary>
        /// Tells if a double lesser than given maximum and greater than a given minimum value
        /// </summary>
        public static bool IsInRange(this double value, double min, double max)
        {
            // Bounds match within DoubleAccuracy, so a value 0.00005 below min still counts as in
            // range.
            return ((min < value || value.IsEqualTo(min)) && (value.IsEqualTo(max) || value < max));
        }

        /// <summary>
        /// Tells if a double greater than a given minimum and lesser than a given maximum value
        /// </summary>
        public static bool IsInRangeStrictBoth(this double value, double min, double max)
        {
            // The tolerance also excludes values just inside either bound, e.g. min + 0.00005.
            return (min < value && !value.IsEqualTo(min) && !value.IsEqualTo(max) && value < max);
        }

        /// <summary>
        /// Tells if a double greater than a given minimum and lesser than or equal to a given maximum value
        /// </summary>
        public static bool IsInRangeStrictLow(this double value, double min, double max)
        {
            return (min < value && !value.IsEqualTo(min) && (value.IsEqualTo(max) || value < max));
        }

        /// <summary>
        /// Tells if a double greater than or equal to a given minimum and lesser than a given maximum value
        /// </summary>
        public static bool IsInRangeStrictUpper(this double value, double min, double max)
        {
            return ((min < value || value.IsEqualTo(min)) && !value.IsEqualTo(max) && value < max);
        }

        /// <summary>
        /// Comparison with error
        /// </summary>
        public static bool IsEqualTo(this double value, double value2)
        {
            // Absolute tolerance of 0.0001, independent of magnitude; unlike CompareTo it does not
            // round.
            return Math.Abs(value - value2) < DoubleAccuracy;
        }

        #region ConstEqualPrecision

        private const double DoubleAccuracy = 0.0001;

        #endregion

        /// <summary>
        /// Converts a unitless value to a 10,000 part dimension.
        /// </summary>
        public static int PartDimensionInTenThousandths(this double value)
        {
            // Convert.ToInt32 rounds to even at .5 and throws OverflowException when the scaled
            // value is out of int range.
            return Convert.ToInt32(value * UnitConvert.DefaultPartDimension);
        }

        /// <summary>
        /// Decimals to nullable double.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static double? DecimalNullableToDoubleNullable(this decimal? value)
        {
            if (value.HasValue)
            {
                return Convert.ToDouble(value);
            }
            return null;
        }

        /// <summary>
        /// Doubles to nullable Decimal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static decimal? DoubleNullableToDecimalNullable(this double? value)
        {
            if (value.HasValue)
            {
                return Convert.ToDecimal(value);
            }
            return null;
        }

        public static decimal? SafeDoubleToNullableDecimal(this double value)
        {
            // Clamps instead of throwing, as a cast of an out-of-range double to decimal would;
            // NaN passes both checks and fails on the cast.
            if (value < (double)decimal.MinValue)
                return decimal.MinValue;

            if (value > (double)decimal.MaxValue)
                return decimal.MaxValue;

            return (decimal?)value;
        }
    }
}
