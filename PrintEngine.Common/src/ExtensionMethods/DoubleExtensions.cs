namespace PrintEngine.Common.ExtensionMethods
{
    using System;
    using Utilities;

    /// <summary>
    /// Extension methods for doubles
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static class DoubleExtensions
    {
        /// <summary>
        /// Tolerance for the IsEqualTo family: values closer than 0.0001 count as equal, e.g.
        /// 1.00005 equals 1.0 but 1.0002 does not.
        /// </summary>
        private const double DoubleAccuracy = .0001;

        /// <summary>
        /// Returns this double rounded to the decimal as specified.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="decimals">decimal place to round to</param>
        /// <returns></returns>
        public static double Round(this double value, int decimals)
        {
            return Math.Round(value, decimals);
        }

        /// <summary>
        /// Returns the square of this double.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Square(this double value)
        {
            return value * value;
        }

        /// <summary>
        /// Converts dots to inches.
        /// </summary>
        /// <param name="dots"></param>
        /// <returns></returns>
        public static double DotsToInches(this double dots)
        {
            // Uses UnitConvert.DefaultDpi, so results depend on that shared setting and not on the
            // printer actually in use.
            return DotsToInches(dots, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Convert dots to inches
        /// </summary>
        /// <param name="dots"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static double DotsToInches(this double dots, double dpi)
        {
            // Convert to inches
            return dots / dpi;
        }

        /// <summary>
        /// Converts dots to mm.
        /// </summary>
        /// <param name="dots"></param>
        /// <returns></returns>
        public static double DotsToMM(this double dots)
        {
            return DotsToMM(dots, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts dots to mm.
        /// </summary>
        /// <param name="dots"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static double DotsToMM(this double dots, double dpi)
        {
            // 25.4 mm per inch, so at 300 dpi, 600 dots gives 2 inches, which is 50.8 mm.
            return (dots / dpi) * 25.4;
        }

        /// <summary>
        /// Converts inches to dots.
        /// </summary>
        /// <param name="inches"></param>
        /// <returns></returns>
        public static double InchesToDots(this double inches)
        {
            return InchesToDots(inches, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Convert inches to dots.
        /// </summary>
        /// <param name="inches"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static double InchesToDots(this double inches, double dpi)
        {
            // converted to actual inches then to dots
            return inches * dpi;
        }

        /// <summary>
        /// Convert inches to dots.
        /// </summary>
        /// <param name="inches"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static float InchesToDots(this double inches, float dpi)
        {
            // converted to actual inches then to dots
            return (float)inches * dpi;
        }

        /// <summary>
        /// Converts mm to dots.
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double MMToDots(this double mm)
        {
            // Inverse of DotsToMM: at 300 dpi, 50.8 mm gives 600 dots.
            return MMToDots(mm, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts mm to dots.
        /// </summary>
        /// <param name="mm"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static double MMToDots(this double mm, double dpi)
        {
            return (mm / 25.4) * dpi;
        }

        /// <summary>
        /// Converts dots to inches, and returns inches as string, 
        /// rounded to the default precision.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DotsToInchesString(this double value)
        {
            return DotsToInchesString(value, UnitConvert.DefaultDpi, UnitConvert.DefaultPrecision);
        }

        /// <summary>
        /// Converts dots to inches, and returns inches as string, 
        /// rounded to the specified decimal place.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dpi"></param>
        /// <param name="precision"></param>
        /// <returns></returns>
        public static string DotsToInchesString(this double value, double dpi, int precision)
        {
            // Round first, then format with the current culture, so the decimal separator follows
            // the thread culture, e.g. "2,5" rather than "2.5".
            return Math.Round(DotsToInches(value, dpi), precision).ToString();
        }

        /// <summary>
        /// Converts dots to mm, and returns mm as string,
        /// rounded to the default precision
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DotsToMMString(this double value)
        {
            return DotsToMMString(value, UnitConvert.DefaultDpi, UnitConvert.DefaultPrecision);
        }

        /// <summary>
        ///  Converts dots to mm, and returns mm as string,
        ///  rounded to the specified decimal place
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dpi"></param>
        /// <param name="precision"></param>
        /// <returns></returns>
        public static string DotsToMMString(this double value, double dpi, int precision)
        {
            return Math.Round(DotsToMM(value, dpi), precision).ToString();
        }

        /// <summary>
        /// Converts inches to mm
        /// </summary>
        /// <param name="inches"></param>
        /// <returns></returns>
        public static double InchesToMM(this double inches)
        {
            // converted inches to actual inches then to mm
            return inches * 25.4;
        }
     
        /// <summary>
        /// Converts mm to inches.
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double MMToInches(this double mm)
        {
            return mm / 25.4;
        }

        /// <summary>
        /// Converts inches to logical units, used for screen display (96 per inch)
        /// </summary>
        /// <param name="inches"></param>
        /// <returns></returns>
        public static double InchesToLogicalUnits(this double inches)
        {
            // 96 logical units per inch is independent of printer dpi, so 1.5 inches gives 144
            // units.
            return inches * UnitConvert.DefaultDpi;
        }

        /// <summary>
        /// Returns this double as a double with converted dots to logical unit (96/inch)
        /// </summary>
        /// <param name="dots"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static double DotsToLogicalUnits(this double dots, double dpi)
        {
            // Goes through inches so that any printer dpi maps to screen units: 600 dots at 300
            // dpi gives 2 inches, which is 192 units.
            return InchesToLogicalUnits(DotsToInches(dots, dpi));
        }

        /// <summary>
        /// Parses inches from string and converts to double.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ParseDotsFromStringInches(string value)
        {
            // double.Parse uses the current culture and throws on null or unparsable text; the
            // result is in dots at the default dpi.
            return InchesToDots(double.Parse(value));
        }

        /// <summary>
        /// Parses mm from string and converts to double.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ParseDotsFromStringMM(string value)
        {
            return MMToDots(double.Parse(value));
        }

        /// <summary>
        /// Compares two values using the default precision
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static int CompareTo(this double value1, double value2)
        {
            return CompareTo(value1, value2, UnitConvert.DefaultPrecision);
        }

        /// <summary>
        /// Compares two values at a given precision
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static int CompareTo(this double value1, double value2, int precision)
        {
            // Both values are scaled and rounded to integers before comparing, so they are equal
            // when they round to the same step, e.g. with precision 2, 1.004 and 0.996 both give
            // 100 and compare as 0.
            var number1 = Math.Round(value1 * Math.Pow(10, precision));
            var number2 = Math.Round(value2 * Math.Pow(10, precision));

            if (number1 < number2)
            {
                return -1;
            }

            if (number1 > number2)
            {
                return 1;
            }

            // Also reached when either value is NaN, because both relational tests are false.
            return 0;
        }

        /// <summary>
        /// Determines if two values are equal using the default precision.
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static bool IsEqual(double value1, double value2)
        {
            return IsEqual(value1, value2, UnitConvert.DefaultPrecision);
        }

        /// <summary>
        /// Determines if two values are equal using a specific value for precision.
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="precision"></param>
        /// <returns></returns>
        public static bool IsEqual(double value1, double value2, int precision)
        {
            // Equality here depends on rounding steps, not on a fixed distance: with precision 2,
            // 1.004 and 1.006 differ by only 0.002 yet are unequal, because they round to 100 and
            // 101.
            return CompareTo(value1, value2, precision) == 0;
        }

        /// <summary>
        /// Return a double with degrees as radians
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        public static double DegreesToRadians(this double degrees)
        {
            return degrees * (Math.PI / 180);
        }

        /// <summary>
        /// Returns a double with radians as degrees
        /// </summary>
        /// <param name="radians"></param>
        /// <returns></returns>
        public static double RadiansToDegrees(this double radians)
        {
            return radians * (180 / Math.PI);
        }

        /// <summary>
        /// Returns the radians as degrees, taken modulo 360
        /// </summary>
        /// <param name="radians"></param>
        /// <returns></returns>
        public static double RadiansToDegrees360(this double radians)
        {
            // % binds after the multiplication, so the whole degree value is reduced; the sign of
            // the input is kept, e.g. -450 degrees gives -90, not 270.
            return (180 / Math.PI) * radians % 360;
        }

        private static double NormalizePeriodicValue(double value, double period)
        {
            // In C#, % keeps the sign of the dividend, so a negative input stays negative here and
            // is corrected below.
            value = value % period;

            // Moves the result into [0, period), e.g. -90 with period 360 gives 270.
            if (value < 0)
                value += period;

            return value;
        }

        /// <summary>
        /// Normalizes a value in degrees.
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        public static double NormalizeDegrees(this double degrees)
        {
            return NormalizePeriodicValue(degrees, 360);
        }

        /// <summary>
        /// Normalizes a value in radians into the range [0, 2 * PI)
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        public static double NormalizeRadians(this double degrees)
        {
            return NormalizePeriodicValue(degrees, Math.PI * 2);
        }

        /// <summary>
        /// Converts dots to points. In graphic arts typography,
        /// the point is 1/72 of an inch. 72 PPI!
        /// </summary>
        /// <param name="dots"></param>
        /// <returns></returns>
        public static double DotsToPoints(this double dots)
        {
            // Convert to inches by dividing dots by 96
            // then multiply by 72 for Points
            return dots * 72 / UnitConvert.DefaultDpi;
        }

        /// <summary>
        /// Converts points to dots. In graphic arts typography,
        /// the point is 1/72 of an inch. 72 PPI!
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static double PointsToDots(this double points)
        {
            // Convert to inches by dividing points by 72
            // then multiply by 96 for dots
            return points * UnitConvert.DefaultDpi / 72;
        }

        /// <summary>
        /// Returns true if min <= value <= max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool IsInRange(this double value, double min, double max)
        {
            // Each bound accepts values within DoubleAccuracy of it, so 0.99995 counts as inside
            // [1, 2].
            return (min < value || IsEqualTo(value, min))
                && (IsEqualTo(value, max) || value < max);
        }

        /// <summary>
        /// Returns true if min < value < max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool IsInRangeStrictBoth(this double value, double min, double max)
        {
            // A value within DoubleAccuracy of either bound counts as on the bound and is
            // excluded.
            return min < value && !IsEqualTo(value, min) &&
                !IsEqualTo(value, max) && value < max;
        }

        /// <summary>
        /// Returns true if min < value <= max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool IsInRangeStrictLow(this double value, double min, double max)
        {
            return min < value && !IsEqualTo(value, min) &&
                (IsEqualTo(value, max) || value < max);
        }

        /// <summary>
        /// Returns true if min <= value < max
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool IsInRangeStrictUpper(this double value, double min, double max)
        {
            return (min < value || IsEqualTo(value, min)) &&
                !IsEqualTo(value, max) && value < max;
        }

        /// <summary>
        /// Returns true if two numbers are equal within a reasonable amount of error.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static bool IsEqualTo(this double value, double value2)
        {
            // This is an absolute tolerance, so it does not scale with magnitude; it is too loose
            // for tiny values and strict for very large ones.
            return Math.Abs(value - value2) < DoubleAccuracy;
        }

        /// <summary>
        /// Returns the part dimension as an int (value times 10,000)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int PartDimensionInTenThousandths(this double value)
        {
            // Convert.ToInt32 rounds half to even and throws OverflowException when the scaled
            // value is outside the int range.
            return Convert.ToInt32(value * UnitConvert.DefaultPartDimension);
        }
        /// <summary>
        /// Returns a double? from a decimal? 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double? DecimalNullableToDoubleNullable(this decimal? value)
        {
            double? result = null;
            if (value != null)
            {
                result = Convert.ToDouble(value);
            }
            return result;
        }
        /// <summary>
        /// Returns a decimal? from a double?
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal? DoubleNullableToDecimalNullable(this double? value)
        {
            decimal? result = null;
            if (value != null)
            {
                // Convert.ToDecimal throws OverflowException for NaN, infinity, or magnitudes
                // beyond the range of decimal.
                result = Convert.ToDecimal(value);
            }
            return result;
        }
    }
}
