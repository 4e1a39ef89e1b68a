using System.Collections.Generic;
using System.Globalization;
using Syranex.GS1.Models;

namespace Syranex.GS1.Interfaces
{
    /// <summary>
    /// Validates a complete GS1 element string representation.
    /// </summary>
    public interface IFullGs1StringValidator
    {
        /// <summary>
        /// Validates a complete string of element strings.
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate.</param>
        /// <param name="culture">Culture for localized error messages. Uses CurrentUICulture when null.</param>
        /// <returns>Tuple with validation status and optional localized error message.</returns>
        (bool IsValid, string ErrorMessage) ValidateCompleteString(IList<Gs1ElementStringData> elementStrings, CultureInfo culture = null);

        /// <summary>
        /// Validates with culture specified by name for error messages.
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate.</param>
        /// <param name="cultureName">Culture name (e.g. "en-US", "de-DE") for error messages.</param>
        /// <returns>Tuple with validation status and optional localized error message.</returns>
        (bool IsValid, string ErrorMessage) ValidateCompleteStringByCultureName(IList<Gs1ElementStringData> elementStrings, string cultureName);

        /// <summary>
        /// Validates whether AI elements are currently valid and complete enough for downstream usage.
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate.</param>
        /// <returns><c>true</c> when valid; otherwise <c>false</c>.</returns>
        bool IsCompleteStringValid(IList<Gs1ElementStringData> elementStrings);

        /// <summary>
        /// Validates the complete string and returns both localized and native validation messages.
        /// The native message is the original message returned by the underlying GS1 validator (without additional localization).
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate.</param>
        /// <param name="culture">Culture for localized error messages. Uses CurrentUICulture when null.</param>
        /// <returns>Tuple with validation status, localized message, and native message when available.</returns>
        (bool IsValid, string ErrorMessage, string NativeErrorMessage) ValidateCompleteStringDetailed(IList<Gs1ElementStringData> elementStrings, CultureInfo culture = null);

        /// <summary>
        /// Validates the complete string and returns both localized and native validation messages,
        /// plus a flag indicating whether strict mode could fulfill the request without fallback.
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate.</param>
        /// <param name="culture">Culture for localized error messages. Uses CurrentUICulture when null.</param>
        /// <returns>
        /// Tuple with validation status, localized message, raw native message, and whether strict mode
        /// achieved a localized error rendering.
        /// </returns>
        (bool IsValid, string ErrorMessage, string NativeErrorMessage, bool StrictCouldFormatMessage) ValidateCompleteStringDetailedWithDefaultUntranslatedError(
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture = null);
    }
}
