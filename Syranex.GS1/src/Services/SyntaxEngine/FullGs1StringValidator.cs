using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Syranex.GS1.Interfaces;
using Syranex.GS1.Models;
using GS1.Encoders;

namespace Syranex.GS1.Services.SyntaxEngine
{
    /// <summary>
    /// Validates complete GS1 AI strings using the GS1 syntax engine and
    /// optionally enriches errors with element metadata (titles/descriptions).
    /// </summary>
    public class FullGs1StringValidator : IFullGs1StringValidator
    {
        /// <summary>
        /// Per-element validator required by the constructor; in the shown code it is only stored
        /// and never called.
        /// </summary>
        private readonly IGs1ElementValidator _elementValidator;
        /// <summary>
        /// Fixed at construction; false means every call goes straight to the per-field pattern
        /// checks.
        /// </summary>
        private readonly bool _engineAvailable;

        /// <summary>
        /// Private constructor to enforce factory pattern usage.
        /// Use <see cref="CreateIfAvailable"/> or <see cref="CreateManagedOnly"/> to obtain instances.
        /// </summary>
        /// <param name="engineAvailable">Indicates availability of <see cref="global::GS1.Encoders.GS1Encoder"/>.</param>
        /// <param name="elementValidator">Element validator used for per-element checks.</param>
        private FullGs1StringValidator(bool engineAvailable, IGs1ElementValidator elementValidator)
        {
            _engineAvailable = engineAvailable;
            _elementValidator = elementValidator ?? throw new ArgumentNullException(nameof(elementValidator));
        }

        /// <summary>
        /// Returns null, not a managed-only instance, when the native engine cannot be loaded, so
        /// callers must check for null or call CreateManagedOnly instead.
        /// </summary>
        public static FullGs1StringValidator CreateIfAvailable(IGs1ElementValidator elementValidator = null)
        {
            var validator = elementValidator ?? new Gs1Validator();
            // IsLibraryAvailable only catches DllNotFoundException; any other load failure (for
            // example a bad image format) is swallowed here and also yields null.
            try
            {
                if (IsLibraryAvailable())
                    return new FullGs1StringValidator(engineAvailable: true, elementValidator: validator);
            }
            catch
            {
            }

            return null;
        }

        public static FullGs1StringValidator CreateManagedOnly(IGs1ElementValidator elementValidator = null)
        {
            // Never probes the native engine, so it works on machines where the engine is not
            // installed.
            return new FullGs1StringValidator(engineAvailable: false, elementValidator: elementValidator ?? new Gs1Validator());
        }

        /// <summary>
        /// Checks whether the full element string set is syntactically valid.
        /// </summary>
        /// <param name="elementStrings">Elements in AI order.</param>
        /// <returns><c>true</c> when valid; otherwise <c>false</c>.</returns>
        public bool IsCompleteStringValid(IList<Gs1ElementStringData> elementStrings)
        {
            // Culture is null here, so the message is formatted with the current UI culture and
            // then thrown away; only the flag is returned.
            return ValidateCompleteString(elementStrings, culture: null).Item1;
        }

        /// <summary>
        /// Validates the full string and returns localized user-facing error message on failure.
        /// </summary>
        /// <param name="elementStrings">Elements in AI order.</param>
        /// <param name="culture">Optional validation culture. Uses current UI culture when null.</param>
        /// <returns>Validation status and optional localized error text.</returns>
        public (bool IsValid, string ErrorMessage) ValidateCompleteString(IList<Gs1ElementStringData> elementStrings, CultureInfo culture = null)
        {
            var result = ValidateCompleteStringDetailed(elementStrings, culture);
            return (result.IsValid, result.ErrorMessage);
        }

        /// <summary>
        /// Validates the full string and returns localized user-facing and native error messages.
        /// </summary>
        /// <param name="elementStrings">Elements in AI order.</param>
        /// <param name="culture">Optional validation culture. Uses current UI culture when null.</param>
        /// <returns>Validation status, localized message, and native error text when available.</returns>
        public (bool IsValid, string ErrorMessage, string NativeErrorMessage) ValidateCompleteStringDetailed(
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture = null)
        {
            var result = ValidateCompleteStringDetailedCore(elementStrings, culture);
            return (result.IsValid, result.ErrorMessage, result.NativeErrorMessage);
        }

        /// <summary>
        /// Validates the full string and returns details including whether strict mode could receive the localized message.
        /// </summary>
        /// <param name="elementStrings">Elements in AI order.</param>
        /// <param name="culture">Optional validation culture. Uses current UI culture when null.</param>
        public (bool IsValid, string ErrorMessage, string NativeErrorMessage, bool StrictCouldFormatMessage) ValidateCompleteStringDetailedWithDefaultUntranslatedError(
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture = null)
        {
            return ValidateCompleteStringDetailedCore(elementStrings, culture);
        }

        /// <summary>
        /// Single entry point for all public overloads, so the empty-input rule and engine fallback
        /// apply everywhere the same way.
        /// </summary>
        private (bool IsValid, string ErrorMessage, string NativeErrorMessage, bool StrictCouldFormatMessage) ValidateCompleteStringDetailedCore(
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture)
        {
            // Null and empty lists both fail with ValueRequired and never reach the engine or the
            // pattern checks.
            if (elementStrings == null || elementStrings.Count == 0)
            {
                var error = new Gs1ElementValidationError(Gs1ElementValidationErrorCode.ValueRequired);
                var required = Gs1LocalizationService.FormatValidationError(error, culture);
                return (false, required, string.Empty, StrictCouldFormatMessage: false);
            }

            // Any exception from the engine path drops to the pattern checks, so one call can give
            // engine-quality or pattern-only results depending on runtime failures.
            if (_engineAvailable)
            {
                try
                {
                    return ValidateCompleteStringWithEngineDetailed(elementStrings, culture);
                }
                catch
                {
                    // Fall back to regex-based validation when the engine fails.
                }
            }

            // The pattern path has no native message, so NativeErrorMessage is empty and
            // StrictCouldFormatMessage is always false.
            var regexResult = ValidateCompleteStringWithRegex(elementStrings, culture);
            return (regexResult.IsValid, regexResult.ErrorMessage, string.Empty, StrictCouldFormatMessage: false);
        }

        /// <summary>
        /// Validates the full string and formats errors using a culture resolved from a culture name string.
        /// </summary>
        /// <param name="elementStrings">Elements in AI order.</param>
        /// <param name="cultureName">Culture name in .NET culture-info format, e.g. "en-US" or "de-DE".</param>
        /// <returns>Validation status and optional localized error text.</returns>
        public (bool IsValid, string ErrorMessage) ValidateCompleteStringByCultureName(IList<Gs1ElementStringData> elementStrings, string cultureName)
        {
            return ValidateCompleteString(elementStrings, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        /// <summary>
        /// Validates the complete string using the GS1 encoder engine.
        /// </summary>
        /// <param name="elementStrings">Elements in AI order.</param>
        /// <param name="culture">Validation culture for localized messages.</param>
        /// <returns>Validation result and mapped error text.</returns>
        private (bool IsValid, string ErrorMessage) ValidateCompleteStringWithEngine(IList<Gs1ElementStringData> elementStrings, CultureInfo culture)
        {
            var result = ValidateCompleteStringWithEngineDetailed(elementStrings, culture);
            return (result.IsValid, result.ErrorMessage);
        }

        /// <summary>
        /// Validates the complete string using the GS1 encoder engine and returns the original native error message.
        /// </summary>
        /// <param name="elementStrings">Elements in AI order.</param>
        /// <param name="culture">Validation culture for localized messages.</param>
        /// <returns>Validation result, mapped localized message, and original native message when applicable.</returns>
        private (bool IsValid, string ErrorMessage, string NativeErrorMessage, bool StrictCouldFormatMessage) ValidateCompleteStringWithEngineDetailed(
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture)
        {
            // Elements with blank values are left out, so a list with only blank values yields an
            // empty string.
            string dataString = BuildAiDataString(elementStrings);
            // Catches lists that are non-empty but have only blank values, which the caller's
            // empty check lets through.
            if (string.IsNullOrEmpty(dataString))
            {
                var error = new Gs1ElementValidationError(Gs1ElementValidationErrorCode.ValueRequired);
                var required = Gs1LocalizationService.FormatValidationError(error, culture);
                return (false, required, string.Empty, StrictCouldFormatMessage: false);
            }

            // A new encoder per call; it is disposed whether validation passes or throws.
            using (var encoder = new GS1Encoder())
            {
                try
                {
                    // Setting AIdataStr runs the engine's checks and throws on invalid data, so
                    // reaching the next line means the whole string was accepted.
                    encoder.AIdataStr = dataString;
                    return (true, string.Empty, string.Empty, StrictCouldFormatMessage: false);
                }
                catch (Exception ex)
                {
                    // The raw engine text is kept separately so callers can show or log it next to
                    // the localized message.
                    var resolved = Gs1LocalizationService.ResolveEngineErrorFromContextDetailed(ex.Message, elementStrings, culture);
                    return (false, resolved.Item1, ex.Message, resolved.Item2);
                }
            }
        }

        /// <summary>
        /// Validates the string using per-element checks only (non-engine mode).
        /// </summary>
        /// <param name="elementStrings">Elements in AI order.</param>
        /// <param name="culture">Validation culture for localized message lookup.</param>
        /// <returns>Validation result.</returns>
        private (bool IsValid, string ErrorMessage) ValidateCompleteStringWithRegex(
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture)
        {
            // Stops at the first failing element, so at most one error is reported, and later
            // elements are not checked.
            foreach (var element in elementStrings)
            {
                // Whitespace-only counts as missing here; the engine path drops such elements
                // instead of failing.
                if (string.IsNullOrWhiteSpace(element.Value))
                    return (false, FormatElementValidationError(element, Gs1ElementValidationErrorCode.ValueRequired, culture));

                // An empty pattern means no character check; Regex.Match is not anchored by this
                // code, so a pattern without ^ and $ can match part of the value.
                if (!string.IsNullOrEmpty(element.Regex) && !Regex.Match(element.Value, element.Regex).Success)
                {
                    return (false, FormatElementValidationError(element, Gs1ElementValidationErrorCode.InvalidCharacters, culture));
                }
            }

            return (true, string.Empty);
        }

        /// <summary>
        /// Formats an element validation error and appends AI/title context when available.
        /// </summary>
        /// <param name="elementString">Element whose validation failed.</param>
        /// <param name="errorCode">Machine-readable validation error code.</param>
        /// <param name="culture">Validation culture for localized message lookup.</param>
        /// <returns>Localized message with element context.</returns>
        private static string FormatElementValidationError(Gs1ElementStringData elementString,
            Gs1ElementValidationErrorCode errorCode,
            CultureInfo culture)
        {
            var error = new Gs1ElementValidationError(errorCode);
            var message = Gs1LocalizationService.FormatValidationError(error, culture);
            var elementPrefix = FormatElementPrefix(elementString);
            // Falls back to the bare message when the element has neither identifier nor title.
            return string.IsNullOrEmpty(elementPrefix)
                ? message
                : string.Format(CultureInfo.InvariantCulture, "{0}: {1}", elementPrefix, message);
        }

        /// <summary>
        /// Builds a user-friendly element prefix containing index and title.
        /// </summary>
        /// <param name="elementString">Element to describe.</param>
        /// <returns>Formatted prefix such as "(01) GTIN".</returns>
        private static string FormatElementPrefix(Gs1ElementStringData elementString)
        {
            var index = elementString.Index;
            var title = elementString.Title;

            // For Index "01" and Title "GTIN" this gives "(01) GTIN"; a blank title gives "(01)";
            // a blank index gives the title alone.
            if (!string.IsNullOrWhiteSpace(index) && !string.IsNullOrWhiteSpace(title))
                return string.Format(CultureInfo.InvariantCulture, "({0}) {1}", index, title);

            if (!string.IsNullOrWhiteSpace(index))
                return string.Format(CultureInfo.InvariantCulture, "({0})", index);

            return title ?? string.Empty;
        }

        /// <summary>
        /// Builds the concatenated AI data string expected by encoder-based validation.
        /// </summary>
        /// <param name="elementStrings">Elements in AI order.</param>
        /// <returns>AI data string; empty when no usable element values are present.</returns>
        private static string BuildAiDataString(IList<Gs1ElementStringData> elementStrings)
        {
            // Each kept element becomes "(index)value", e.g. Index "01" and Value "123" give
            // "(01)123"; no separators are inserted.
            var dataString = string.Empty;
            foreach (var elementString in elementStrings)
            {
                if (!string.IsNullOrWhiteSpace(elementString.Value))
                    dataString += string.Format("({0}){1}", elementString.Index, elementString.Value);
            }

            return dataString;
        }

        /// <summary>
        /// Determines whether the native GS1 encoder can be loaded.
        /// </summary>
        /// <returns><c>true</c> when the GS1 encoder library is available, otherwise <c>false</c>.</returns>
        private static bool IsLibraryAvailable()
        {
            try
            {
                // Creating and disposing one encoder is the probe; only a missing native library
                // counts as unavailable.
                using (var encoder = new GS1Encoder())
                {
                    return true;
                }
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }
    }
}
