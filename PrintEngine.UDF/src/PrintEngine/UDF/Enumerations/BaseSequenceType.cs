/*
 * Kinds of sequence base, shown through a localizing converter; values start at 1, so a default 0
 * matches no member.
 */
using System.ComponentModel;

namespace PrintEngine.UDF.Enumerations
{
    [TypeConverter(typeof(UDFEnumLocalizeConverter))]
    public enum BaseSequenceType
    {
        Numeric     = 1,
        Alphabetic  = 2,
        AlphaNumeric = 3,
        Hex         = 4,
        Octal       = 5,
        Binary      = 6,
        Constant    = 7,
        Custom      = 8
    };
}
