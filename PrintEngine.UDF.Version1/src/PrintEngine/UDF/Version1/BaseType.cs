/*
 * Enumerates value bases, Numeric through Custom, implicitly numbered 0 to 6 after the explicit
 * zero on Numeric.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrintEngine.UDF.Version1
{
    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
    public enum BaseType
    {
        Numeric = 0,
        Alphabetic,
        AlphaNumeric,
        Hex,
        Octal,
        Binary,
        Custom
    }
}
