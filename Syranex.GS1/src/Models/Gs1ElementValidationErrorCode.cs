/*
 * Names the ways a GS1 element value can fail validation, so callers can branch on a code rather
 * than on message text.
 */
namespace Syranex.GS1.Models
{
    /// <summary>
    /// Error codes for GS1 element validation failures.
    /// </summary>
    public enum Gs1ElementValidationErrorCode
    {
        /// <summary>
        /// Values are implicit and numbered from zero in declaration order, so inserting a member
        /// here shifts the number of every member after it.
        /// </summary>
        ValueRequired,
        LengthTooShort,
        LengthTooLong,
        InvalidCharacters,
        CheckDigitInvalid,
        InvalidDateValue,
        InvalidCurrencyCode,
        GcpInvalid,
        GcpTooShort,
        CompleteStringInvalid,
        InvalidCountryCode,
        InvalidCountryCodeList_Length,
        InvalidCountryCodeList_Value
    }
}
