namespace PrintEngine.Common.ExtensionMethods
{
    using System;
    using PrintEngine.Common.Utilities;

    /// <summary>
    /// Extension methods for floats
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static class FloatExtensions
    {
        /// <summary>
        /// Same 0.0001 absolute tolerance as the double version, but float only holds about 7
        /// significant digits, so above roughly 1000 adjacent floats already differ by more than
        /// this.
        /// </summary>
        private const float _floatAccuracy = .0001f;

        /// <summary>
        /// Returns true if two numbers are equal within a reasonable amount of error.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static bool IsEqualTo(this float value, float value2)
        {
            // The subtraction is done in float, so rounding can occur before the tolerance test.
            return Math.Abs(value - value2) < _floatAccuracy;
        }

        /// <summary>
        /// Returns this float rounded to the decimal place as specified.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static float Round(this float value, int decimals)
        {
            return (float)Math.Round(value, decimals);
        }

        /// <summary>
        /// Converts dots to inches.
        /// </summary>
        /// <param name="dots"></param>
        /// <returns></returns>
        public static float DotsToInches(this float dots)
        {
            // Calls the overload that takes a double dpi, so the division is done in double and
            // only the result is narrowed to float.
            return DotsToInches(dots, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Convert dots to inches
        /// </summary>
        /// <param name="dots"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static float DotsToInches(this float dots, double dpi)
        {
            // Convert to inches
            return (float)(dots / dpi);
        }

        /// <summary>
        /// Converts dots to mm.
        /// </summary>
        /// <param name="dots"></param>
        /// <returns></returns>
        public static float DotsToMM(this float dots)
        {
            return DotsToMM(dots, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts dots to mm.
        /// </summary>
        /// <param name="dots"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static float DotsToMM(this float dots, double dpi)
        {
            // Computed in double and cast to float once, so narrowing happens only at the end.
            return (float)((dots / dpi) * 25.4);
        }

        /// <summary>
        /// Converts inches to dots.
        /// </summary>
        /// <param name="inches"></param>
        /// <returns></returns>
        public static float InchesToDots(this float inches)
        {
            return InchesToDots(inches, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Convert inches to dots.
        /// </summary>
        /// <param name="inches"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static float InchesToDots(this float inches, double dpi)
        {
            // converted to actual inches then to dots
            return (float)(inches * dpi);
        }

        /// <summary>
        /// Convert inches to dots.
        /// </summary>
        /// <param name="inches"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static float InchesToDots(this float inches, float dpi)
        {
            // converted to actual inches then to dots
            return inches * dpi;
        }

        /// <summary>
        /// Converts mm to dots.
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static float MMToDots(this float mm)
        {
            return MMToDots(mm, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts mm to dots.
        /// </summary>
        /// <param name="mm"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static float MMToDots(this float mm, double dpi)
        {
            // At 300 dpi, 25.4 mm gives 300 dots; the cast to float truncates precision only after
            // the full calculation.
            return (float)((mm / 25.4) * dpi);
        }

        /// <summary>
        /// Converts inches to logical units, used for screen display (96 per inch)
        /// </summary>
        /// <param name="inches"></param>
        /// <returns></returns>
        public static float InchesToLogicalUnits(this float inches) {
            return inches * 96;
        }

        /// <summary>
        /// Returns this float as a float with converted dots to logical units
        /// </summary>
        /// <param name="dots"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static float DotsToLogicalUnits(this float dots, double dpi)
        {
            // Same path as the double version: dots to inches to 96 units per inch.
            return InchesToLogicalUnits(DotsToInches(dots, dpi));
        }

        /// <summary>
        /// Compares two values using the default precision
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static int CompareTo(this float value1, float value2)
        {
            return CompareTo(value1, value2, UnitConvert.DefaultPrecision);
        }

        /// <summary>
        /// Compares two values at a given precision
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="precision"></param>
        /// <returns></returns>
        public static int CompareTo(this float value1, float value2, int precision)
        {
            // Float inputs are widened to double before scaling, so a float such as 0.1f carries
            // its binary error into the rounding step.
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

            return 0;
        }
    }
}
