// Written for the build: lengths between the ruler unit the user works in, inches, and the parts
// database's part units (ten-thousandths of an inch), as the terminal block layout, Fraction and
// the extended print options use them.
using PrintEngine.LabelEditor;

namespace TORVOVO.Common.Components
{
    public static class TerminalBlockUnitOfMeasureExtensions
    {
        public const double PartUnitsPerInch = 10000.0;

        private const double MillimetersPerInch = 25.4;

        public static double ToInches(this double value, RulerUnit unit)
        {
            return unit == RulerUnit.Millimeter ? value / MillimetersPerInch : value;
        }

        public static double FromInches(this double inches, RulerUnit unit)
        {
            return unit == RulerUnit.Millimeter ? inches * MillimetersPerInch : inches;
        }

        public static double ToInches(this int value, RulerUnit unit)
        {
            return ((double)value).ToInches(unit);
        }

        public static double FromInches(this int inches, RulerUnit unit)
        {
            return ((double)inches).FromInches(unit);
        }

        public static double ToPartUnits(this double value, RulerUnit unit)
        {
            return value.ToInches(unit) * PartUnitsPerInch;
        }

        public static double FromPartUnits(this int partUnits, RulerUnit unit = RulerUnit.Inch)
        {
            return (partUnits / PartUnitsPerInch).FromInches(unit);
        }
    }
}
