// Written for the build: the defaults that the unit-conversion extension methods (PrintEngine.Common, PrintEngine.Common.Framework, ExportUDF) fall back on.
namespace PrintEngine.Common
{
    /// <summary>
    /// Default values for unit conversions.
    /// </summary>
    public static class UnitConvert
    {
        /// <summary>Resolution used when no DPI is given: WPF's 96 device-independent units per inch, in
        /// which the renderers and the editor measure.</summary>
        public const double DefaultDpi = 96.0;

        /// <summary>Number of decimals used for rounding and comparisons when none is given.</summary>
        public const int DefaultPrecision = 3;

        /// <summary>Part dimensions are stored in ten-thousandths of an inch.</summary>
        public const int DefaultPartDimension = 10000;
    }
}
