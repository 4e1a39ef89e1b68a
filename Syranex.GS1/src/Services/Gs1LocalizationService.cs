/*
 * Turns GS1 validation results into localized text for users, and fills in localized descriptions
 * for application identifiers (AIs). Element-level validation errors map by error code to UI
 * string keys. When the shared UI strings provider returns no translation, built-in English text
 * is used instead. Free-text engine errors go through a fixed chain of regular expressions:
 * required AIs, invalid AI pairs, ISO 3166 country code, the AI linter pipe format, then any G/L
 * error code; the first step that yields text wins. The context-aware variant also checks the
 * selected element strings against their "requires" definitions to compute missing AIs, and flags
 * its raw fallbacks as warnings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Syranex.GS1.Interfaces;
using Syranex.GS1.Models;
using Newtonsoft.Json.Linq;

namespace Syranex.GS1.Services
{
    public class Gs1LocalizationService
    {
        /// <summary>
        /// Used only by ApplyLocalizedDescriptions and GetLocalizedDescription. It may be null, in
        /// which case ApplyLocalizedDescriptions does nothing.
        /// </summary>
        private readonly IGs1LocalizationProvider _localizationProvider;
        /// <summary>
        /// One instance shared by every static method. Each GetTranslation result that is null is
        /// followed either by an English fallback or by a null result that lets the caller move on.
        /// </summary>
        private static readonly Gs1UiStringsProvider _uiStringsProvider = new Gs1UiStringsProvider();

        /// <summary>
        /// Matches a code such as "G1012" or "L0020": a G or L followed by exactly four digits,
        /// standing as a whole word.
        /// </summary>
        private static readonly Regex _errorCodeRegex = new Regex(@"\b([GL]\d{4})\b", RegexOptions.Compiled);
        /// <summary>
        /// Captures a two- to four-digit number in parentheses, e.g. "(01)" gives "01". It matches
        /// any such number, whether or not the text labels it as an AI.
        /// </summary>
        private static readonly Regex _parenthesizedAiRegex = new Regex(@"\((\d{2,4})\)", RegexOptions.Compiled);
        /// <summary>
        /// Captures the number after the word "AI" and whitespace, e.g. "AI 8003" gives "8003".
        /// </summary>
        private static readonly Regex _aiPrefixRegex = new Regex(@"\bAI\s+(\d{2,4})\b", RegexOptions.Compiled);
        /// <summary>
        /// Matches the worded required-AI message. Group 1 is the source AI in "AI (nn)". Group 2
        /// is the raw missing list after the colon, which may hold commas, semicolons, slashes,
        /// spaces and hyphenated ranges.
        /// </summary>
        private static readonly Regex _requiredAisRegex = new Regex(
            @"Required\s+AIs?\s+for\s+AI\s+\((\d{2,4})\)\s+are\s+not\s+satisfied:\s*([0-9,\s;/\-]+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches the pipe-delimited form of the G1012 error. Group 1 is the source AI and group 2
        /// the raw missing list.
        /// </summary>
        private static readonly Regex _requiredAisPipeRegex = new Regex(
            @"REQUIRED_AIS_NOT_SATISFIED\|G1012\|(\d{2,4})\|([0-9,\s;/\-]+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches the pipe form "AI_LINTER_ERROR|code|AI|code|". Group 1 is the AI and group 2 the
        /// second code, which becomes the resource key suffix. The trailing pipe is required for a
        /// match.
        /// </summary>
        private static readonly Regex _aiLinterPipeRegex = new Regex(
            @"AI_LINTER_ERROR\|[GL]\d{4}\|(\d{2,4})\|([GL]\d{4})\|",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Uses the same prefix as the linter pipe pattern, but group 2 captures everything after
        /// the second code as detail text. Singleline lets that detail span several lines.
        /// </summary>
        private static readonly Regex _aiLinterGenericRegex = new Regex(
            @"AI_LINTER_ERROR\|[GL]\d{4}\|(\d{2,4})\|[GL]\d{4}\|(.+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Finds one AI or one range such as "3100 - 3105"; spaces are allowed around the hyphen.
        /// </summary>
        private static readonly Regex _aiListRegex = new Regex(@"\d{2,4}(?:\s*-\s*\d{2,4})?", RegexOptions.Compiled);
        /// <summary>
        /// Detects a leftover composite-format placeholder such as "{0}" or "{1:D2}", meaning a
        /// template was not filled in.
        /// </summary>
        private static readonly Regex _unresolvedPlaceholderRegex = new Regex(@"\{\d+[^}]*\}", RegexOptions.Compiled);
        /// <summary>
        /// Matches the worded invalid-pair error. Groups 1 and 2 are the two AIs in the order they
        /// appear.
        /// </summary>
        private static readonly Regex _invalidAiPairsDesktopRegex = new Regex(
            @"It\s+is\s+invalid\s+to\s+pair\s+AI\s+\((\d{2,4})\)\s+with\s+AI\s+\((\d{2,4})\)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches the pipe form of the G1011 invalid-pair error. Groups 1 and 2 are the two AIs.
        /// </summary>
        private static readonly Regex _invalidAiPairsPipeRegex = new Regex(
            @"INVALID_AI_PAIRS\|G1011\|(\d{2,4})\|(\d{2,4})",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Recognizes the country-code error by its wording alone; the AI is extracted separately.
        /// </summary>
        private static readonly Regex _iso3166ThreeDigitCountryCodeRegex = new Regex(
            @"valid\s+ISO\s+3166\s+three-digit\s+country\s+code",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public Gs1LocalizationService(IGs1LocalizationProvider localizationProvider)
        {
            _localizationProvider = localizationProvider;
        }

        /// <summary>
        /// Overwrites each element's description when a localized one is found and leaves it as it
        /// was otherwise. A null list or a null provider makes the call a no-op.
        /// </summary>
        public void ApplyLocalizedDescriptions(IList<ElementString> elementStrings)
        {
            if (elementStrings == null || _localizationProvider == null)
            {
                return;
            }

            foreach (ElementString elementString in elementStrings)
            {
                string localizedDescription = GetLocalizedDescription(elementString.applicationIdentifier);
                if (localizedDescription != null)
                {
                    elementString.description = localizedDescription;
                }
            }
        }

        /// <summary>
        /// Picks a UI string key per error code, falling back to English text when the provider
        /// returns null. When MinLength equals MaxLength, length errors use the "Exact" wording:
        /// min 14, max 14, actual 12 gives "Too short: expected 14 characters, got 12.". On the
        /// too-long path, min 1, max 20, actual 25 gives "Too long: maximum 20 characters, got
        /// 25.". A length code on an error that is not a Gs1LengthValidationError, and any unlisted
        /// code, give the generic invalid-value text. A null error gives an empty string.
        /// </summary>
        public static string FormatValidationError(Gs1ElementValidationError error, CultureInfo culture = null)
        {
            if (error == null)
            {
                return string.Empty;
            }

            switch (error.ErrorCode)
            {
                case Gs1ElementValidationErrorCode.ValueRequired:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_ValueRequired", culture)
                        ?? "Value is required.";
                case Gs1ElementValidationErrorCode.LengthTooShort:
                    // In the range template, min and max fill {0} and {1} and the actual length
                    // fills {2}. The exact template takes only the expected length and the actual
                    // one.
                    if (error is Gs1LengthValidationError tooShortError)
                    {
                        return tooShortError.MinLength == tooShortError.MaxLength
                            ? FormatTemplate(
                                _uiStringsProvider.GetTranslation("Gs1ElementString_TooShortExact", culture)
                                ?? "Too short: expected {0} characters, got {1}.",
                                tooShortError.MinLength,
                                tooShortError.ActualLength)
                            : FormatTemplate(
                                _uiStringsProvider.GetTranslation("Gs1ElementString_TooShort", culture)
                                ?? "Too short: expected {0}–{1} characters, got {2}.",
                                tooShortError.MinLength,
                                tooShortError.MaxLength,
                                tooShortError.ActualLength);
                    }

                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidValue", culture)
                        ?? "Invalid value.";
                case Gs1ElementValidationErrorCode.LengthTooLong:
                    if (error is Gs1LengthValidationError tooLongError)
                    {
                        return tooLongError.MinLength == tooLongError.MaxLength
                            ? FormatTemplate(
                                _uiStringsProvider.GetTranslation("Gs1ElementString_TooLongExact", culture)
                                ?? "Too long: expected {0} characters, got {1}.",
                                tooLongError.MaxLength,
                                tooLongError.ActualLength)
                            : FormatTemplate(
                                _uiStringsProvider.GetTranslation("Gs1ElementString_TooLong", culture)
                                ?? "Too long: maximum {0} characters, got {1}.",
                                tooLongError.MaxLength,
                                tooLongError.ActualLength);
                    }

                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidValue", culture)
                        ?? "Invalid value.";
                case Gs1ElementValidationErrorCode.InvalidCharacters:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidCharacters", culture)
                        ?? "Data contains invalid characters.";
                case Gs1ElementValidationErrorCode.CheckDigitInvalid:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidCheckDigit", culture)
                        ?? "Invalid check digit.";
                case Gs1ElementValidationErrorCode.InvalidDateValue:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidDateValue", culture)
                        ?? "The value contains an invalid date or time.";
                case Gs1ElementValidationErrorCode.InvalidCurrencyCode:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidCurrencyCode", culture)
                        ?? "A valid ISO 4217 three-digit currency code is required.";
                case Gs1ElementValidationErrorCode.GcpInvalid:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidCompanyPrefix", culture)
                        ?? "The GS1 Company Prefix is invalid.";
                case Gs1ElementValidationErrorCode.GcpTooShort:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_TooShortForCompanyPrefix", culture)
                        ?? "Value is too short to contain a valid GS1 Company Prefix.";
                case Gs1ElementValidationErrorCode.CompleteStringInvalid:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_CompleteStringInvalid", culture)
                        ?? "The barcode data failed validation.";
                case Gs1ElementValidationErrorCode.InvalidCountryCode:
                    // Shares the engine's L0020 resource key, so element-level and engine-level
                    // country-code errors read alike. A null AI becomes an empty string, which
                    // leaves "()" in the text.
                    return FormatTemplate(
                        _uiStringsProvider.GetTranslation("GS1Error_L0020", culture)
                        ?? "Application identifier ({0}): Valid ISO 3166 three-digit country code required.",
                        error?.ApplicationIdentifier ?? string.Empty);
                case Gs1ElementValidationErrorCode.InvalidCountryCodeList_Value:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidCountryCodeList_Value", culture)
                        ?? "List contains one or more invalid ISO 3166 three-digit country codes.";
                case Gs1ElementValidationErrorCode.InvalidCountryCodeList_Length:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidCountryCodeList_Length", culture)
                        ?? "Invalid length for a list of three-digit ISO 3166 country codes. Length must be one of the following: 3, 6, 9, 12, 15";
                default:
                    return _uiStringsProvider.GetTranslation("Gs1ElementString_InvalidValue", culture)
                        ?? "Invalid value.";
            }
        }

        /// <summary>
        /// Converts the name with CultureResolutionHelper.TryCreateCulture and delegates, so both
        /// overloads share one mapping.
        /// </summary>
        public static string FormatValidationError(Gs1ElementValidationError error, string cultureName)
        {
            return FormatValidationError(error, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        /// <summary>
        /// string.Format throws FormatException when the template is malformed or uses an index
        /// beyond the arguments, e.g. "{2}" with two arguments. The template is then returned still
        /// holding its placeholders, which callers detect with ContainsUnresolvedPlaceholders.
        /// </summary>
        private static string FormatTemplate(string template, params object[] args)
        {
            try
            {
                return string.Format(template, args);
            }
            catch (FormatException)
            {
                return template;
            }
        }

        /// <summary>
        /// Produces one message per error in input order, with an empty string for each null entry.
        /// A null sequence gives an empty list.
        /// </summary>
        public static IReadOnlyList<string> FormatValidationErrors(IEnumerable<Gs1ElementValidationError> errors, CultureInfo culture = null)
        {
            List<string> messages = new List<string>();
            if (errors == null)
            {
                return messages;
            }

            foreach (var error in errors)
            {
                messages.Add(FormatValidationError(error, culture));
            }

            return messages;
        }

        public static IReadOnlyList<string> FormatValidationErrors(IEnumerable<Gs1ElementValidationError> errors, string cultureName)
        {
            return FormatValidationErrors(errors, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        /// <summary>
        /// Runs the full chain, including the invalid-pair check.
        /// </summary>
        public static string ResolveEngineError(string engineErrorMessage, CultureInfo culture = null)
        {
            return ResolveEngineError(engineErrorMessage, culture, false);
        }

        /// <summary>
        /// Returns the first non-null result from the recognizers. Order matters because one
        /// message can match several patterns; for example, a worded G1012 text also holds
        /// parenthesized AIs. skipInvalidAiPairsCheck lets the context-aware caller skip a check it
        /// has already made. When nothing matches, or a code's template cannot be filled, the input
        /// is returned unchanged, and callers compare against it to see that nothing was resolved.
        /// </summary>
        private static string ResolveEngineError(
            string engineErrorMessage,
            CultureInfo culture,
            bool skipInvalidAiPairsCheck)
        {
            // Empty or whitespace input has nothing to parse, so the generic barcode-failure text
            // is used.
            if (string.IsNullOrWhiteSpace(engineErrorMessage))
            {
                return GetCompleteStringInvalidMessage(culture);
            }

            string requiredAisMessage = ResolveRequiredAisError(engineErrorMessage, culture);
            if (requiredAisMessage != null)
            {
                return requiredAisMessage;
            }

            if (!skipInvalidAiPairsCheck)
            {
                string invalidPairsMessage = ResolveInvalidAiPairsError(engineErrorMessage, culture);
                if (invalidPairsMessage != null)
                {
                    return invalidPairsMessage;
                }
            }

            string countryCodeMessage = ResolveIso3166CountryCodeError(engineErrorMessage, culture);
            if (countryCodeMessage != null)
            {
                return countryCodeMessage;
            }

            string aiLinterMessage = ResolveAiLinterError(engineErrorMessage, culture);
            if (aiLinterMessage != null)
            {
                return aiLinterMessage;
            }

            // Last resort: looks up "GS1Error_" plus the first G/L code found, e.g.
            // "GS1Error_L0021", and fills its placeholders with AIs taken from the message.
            string errorCode = ExtractGs1ErrorCode(engineErrorMessage);
            if (errorCode != null)
            {
                string resourceKey = $"GS1Error_{errorCode}";
                string locale = _uiStringsProvider.GetTranslation(resourceKey, culture);
                if (locale != null)
                {
                    // A null result means the template needs arguments the message could not
                    // supply. In that case the code falls through to returning the raw message.
                    string formatted = FormatEngineErrorTemplate(locale, engineErrorMessage);
                    if (formatted != null)
                    {
                        return formatted;
                    }
                }
            }

            return engineErrorMessage;
        }

        public static string ResolveEngineError(string engineErrorMessage, string cultureName)
        {
            return ResolveEngineError(engineErrorMessage, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        /// <summary>
        /// Same as the detailed variant, but drops the warning flag.
        /// </summary>
        public static string ResolveEngineErrorFromContext(
            string engineErrorMessage,
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture = null)
        {
            return ResolveEngineErrorFromContextDetailed(engineErrorMessage, elementStrings, culture).message;
        }

        /// <summary>
        /// Resolves an engine message using the selected element strings as extra context.
        /// isWarning is true only when no localized text was produced and the raw message, or a
        /// lightly reshaped linter detail, is returned. With a null or empty element list every
        /// context step returns null, so only message-based resolution remains.
        /// </summary>
        public static (string message, bool isWarning) ResolveEngineErrorFromContextDetailed(
            string engineErrorMessage,
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture = null)
        {
            // With no message, only the context is left: the method reports the first unmet
            // requirement found there, or else the generic failure text.
            if (string.IsNullOrWhiteSpace(engineErrorMessage))
            {
                return (ResolveEngineErrorFromContextOrFallback(elementStrings, culture), false);
            }

            string requiredAisMessage;
            (string sourceAi, string missingAi)? requiredAisError = TryParseRequiredAisError(engineErrorMessage);
            if (requiredAisError.HasValue)
            {
                requiredAisMessage = ResolveRequiredAisError(requiredAisError.Value, elementStrings, culture);
                if (requiredAisMessage != null)
                {
                    return (requiredAisMessage, false);
                }

                return (FormatRequiredAisError(requiredAisError.Value.sourceAi, requiredAisError.Value.missingAi, culture), false);
            }

            string invalidPairsMessage = ResolveInvalidAiPairsError(engineErrorMessage, culture);
            if (invalidPairsMessage != null)
            {
                return (invalidPairsMessage, false);
            }

            string countryCodeMessage = ResolveIso3166CountryCodeError(engineErrorMessage, culture);
            if (countryCodeMessage != null)
            {
                return (countryCodeMessage, false);
            }

            string aiLinterMessage = ResolveAiLinterError(engineErrorMessage, culture);
            if (aiLinterMessage != null)
            {
                return (aiLinterMessage, false);
            }

            // Here the message either carries the G1012 code in a form the parsers did not catch,
            // or holds unfilled placeholders. In both cases the element strings are checked
            // directly for an unmet requirement.
            if (string.Equals(ExtractGs1ErrorCode(engineErrorMessage), "G1012", StringComparison.OrdinalIgnoreCase)
                || ContainsUnresolvedPlaceholders(engineErrorMessage))
            {
                requiredAisMessage = ResolveRequiredAisError(elementStrings, culture);
                if (requiredAisMessage != null)
                {
                    return (requiredAisMessage, false);
                }
            }

            // The invalid-pair check already ran above and returned null, so it is skipped here.
            // If the result equals the input ordinally, nothing was resolved.
            string resolved = ResolveEngineError(engineErrorMessage, culture, skipInvalidAiPairsCheck: true);
            bool wasResolved = !string.Equals(resolved, engineErrorMessage, StringComparison.Ordinal);
            // A result that is only the generic failure text, or that still has placeholders, is
            // replaced by a context-derived required-AI message when one exists, since that names
            // a specific cause.
            if (!wasResolved
                || IsCompleteStringInvalidMessage(resolved, culture)
                || ContainsUnresolvedPlaceholders(resolved))
            {
                requiredAisMessage = ResolveRequiredAisError(elementStrings, culture);
                if (requiredAisMessage != null)
                {
                    return (requiredAisMessage, false);
                }
            }

            // Unresolved output is returned as a warning: first as "Error AI nn - detail" when the
            // message is in linter pipe form, otherwise verbatim. A resolved generic failure text
            // without placeholders falls through and is returned without the warning flag.
            if (!wasResolved || ContainsUnresolvedPlaceholders(resolved))
            {
                string genericMessage = TryFormatGenericAiLinterError(engineErrorMessage);
                if (genericMessage != null)
                {
                    return (genericMessage, true);
                }

                return (engineErrorMessage, true);
            }

            return (resolved, false);
        }

        /// <summary>
        /// Builds plain, unlocalized text from a linter pipe message, e.g. AI 17 with detail "bad
        /// date" gives "Error AI 17 - bad date". Returns null when the pattern fails or the trimmed
        /// detail is empty.
        /// </summary>
        private static string TryFormatGenericAiLinterError(string engineErrorMessage)
        {
            Match match = _aiLinterGenericRegex.Match(engineErrorMessage);
            if (!match.Success)
            {
                return null;
            }

            string applicationIdentifier = match.Groups[1].Value;
            string rawDetail = match.Groups[2].Value.Trim();
            if (string.IsNullOrEmpty(rawDetail))
            {
                return null;
            }

            return $"Error AI {applicationIdentifier} - {rawDetail}";
        }

        /// <summary>
        /// Uses whatever missing list the message holds, without consulting any definitions.
        /// </summary>
        private static string ResolveRequiredAisError(string message, CultureInfo culture)
        {
            (string sourceAi, string missingAi)? error = TryParseRequiredAisError(message);
            if (!error.HasValue)
            {
                return null;
            }

            return FormatRequiredAisError(error.Value.sourceAi, error.Value.missingAi, culture);
        }

        /// <summary>
        /// Needs both the ISO 3166 wording and an extractable AI; the AI fills {0} of the L0020
        /// template. Returns null when either is absent or no L0020 translation exists, so the
        /// chain continues.
        /// </summary>
        private static string ResolveIso3166CountryCodeError(string message, CultureInfo culture)
        {
            if (!_iso3166ThreeDigitCountryCodeRegex.IsMatch(message))
            {
                return null;
            }

            string applicationIdentifier = ExtractApplicationIdentifier(message);
            if (applicationIdentifier != null)
            {
                return FormatGs1Error("L0020", applicationIdentifier, culture);
            }

            return null;
        }

        /// <summary>
        /// Uppercases the captured code because the pattern ignores case, so "l0020" and "L0020"
        /// both map to "GS1Error_L0020". A missing translation gives null.
        /// </summary>
        private static string ResolveAiLinterError(string message, CultureInfo culture)
        {
            Match aiLinterMatch = _aiLinterPipeRegex.Match(message);
            if (!aiLinterMatch.Success)
            {
                return null;
            }

            string applicationIdentifier = aiLinterMatch.Groups[1].Value;
            string errorCode = aiLinterMatch.Groups[2].Value.ToUpperInvariant();
            return FormatGs1Error(errorCode, applicationIdentifier, culture);
        }

        /// <summary>
        /// Tries the worded form first, then the pipe form. Both put the two AIs in groups 1 and 2,
        /// so one formatting path serves both.
        /// </summary>
        private static string ResolveInvalidAiPairsError(string message, CultureInfo culture)
        {
            Match match = _invalidAiPairsDesktopRegex.Match(message);
            if (!match.Success)
            {
                match = _invalidAiPairsPipeRegex.Match(message);
            }

            if (!match.Success)
            {
                return null;
            }

            return FormatTemplate(
                _uiStringsProvider.GetTranslation("GS1Error_G1011", culture)
                ?? "Application identifier ({0}) cannot be paired with application identifier ({1}).",
                match.Groups[1].Value,
                match.Groups[2].Value);
        }

        /// <summary>
        /// Returns null rather than a fallback when the key has no translation, so callers can try
        /// the next recognizer.
        /// </summary>
        private static string FormatGs1Error(string errorCode, string applicationIdentifier, CultureInfo culture)
        {
            string resourceKey = $"GS1Error_{errorCode}";
            string locale = _uiStringsProvider.GetTranslation(resourceKey, culture);
            if (locale != null)
            {
                return FormatTemplate(locale, applicationIdentifier);
            }

            return null;
        }

        /// <summary>
        /// Replaces the engine's missing list with one recomputed from the source element's
        /// requirements and the current selection. It returns null when the source element or its
        /// requirements are not found, or when nothing is missing.
        /// </summary>
        private static string ResolveRequiredAisError(
            (string sourceAi, string missingAi) requiredAisError,
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture)
        {
            List<string> expandedMissingAis = ExpandMissingRequiredAis(requiredAisError.sourceAi, elementStrings);
            if (expandedMissingAis != null)
            {
                return FormatRequiredAisError(
                    requiredAisError.sourceAi,
                    string.Join(",", expandedMissingAis),
                    culture);
            }

            return null;
        }

        /// <summary>
        /// Normalizes the raw list first, e.g. "21, 22; 3100 - 3105" becomes "21,22,3100-3105".
        /// </summary>
        private static string FormatRequiredAisError(string sourceAi, string missingAis, CultureInfo culture)
        {
            string locale = _uiStringsProvider.GetTranslation("GS1Error_G1012", culture)
                ?? "Application identifier ({0}) is missing required application identifiers: ({1}).";
            string normalizedMissingAis = NormalizeAiList(missingAis);
            return FormatTemplate(locale, sourceAi, normalizedMissingAis);
        }

        /// <summary>
        /// Tries the worded form, then the pipe form; group 1 is the source AI and group 2 the raw
        /// missing list. Returns null if neither matches.
        /// </summary>
        private static (string sourceAi, string missingAi)? TryParseRequiredAisError(string message)
        {
            Match match = _requiredAisRegex.Match(message);
            if (match.Success)
            {
                return (match.Groups[1].Value, match.Groups[2].Value);
            }

            match = _requiredAisPipeRegex.Match(message);
            if (match.Success)
            {
                return (match.Groups[1].Value, match.Groups[2].Value);
            }

            return null;
        }

        private static string ResolveEngineErrorFromContextOrFallback(
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture)
        {
            return ResolveRequiredAisError(elementStrings, culture)
                ?? GetCompleteStringInvalidMessage(culture);
        }

        /// <summary>
        /// Reports the first element string, in list order, whose requirements are not met. The
        /// list from FindMissingRequiredAis is already comma-joined, so it is not normalized again.
        /// </summary>
        private static string ResolveRequiredAisError(IList<Gs1ElementStringData> elementStrings, CultureInfo culture)
        {
            (string sourcAi, string missingAi)? unsatisfied = FindUnsatisfiedRequiredAssociation(elementStrings);
            if (!unsatisfied.HasValue)
            {
                return null;
            }

            return FormatTemplate(
                _uiStringsProvider.GetTranslation("GS1Error_G1012", culture)
                ?? "Application identifier ({0}) is missing required application identifiers: ({1}).",
                unsatisfied.Value.sourcAi,
                unsatisfied.Value.missingAi);
        }

        /// <summary>
        /// A template without placeholders is returned as is. Otherwise the AIs found in the
        /// message fill the placeholders in order of discovery, e.g. "... (01) ... (21)" puts 01 in
        /// {0} and 21 in {1}. Null is returned when no AI is found or placeholders remain, for
        /// example when the template needs more arguments than were found.
        /// </summary>
        private static string FormatEngineErrorTemplate(string template, string message)
        {
            if (!ContainsUnresolvedPlaceholders(template))
            {
                return template;
            }

            List<string> arguments = ExtractApplicationIdentifiers(message);
            if (arguments.Count == 0)
            {
                return null;
            }

            string formatted = FormatTemplate(template, arguments.ToArray());
            return ContainsUnresolvedPlaceholders(formatted) ? null : formatted;
        }

        /// <summary>
        /// Returns the first G/L code in the message, or null.
        /// </summary>
        private static string ExtractGs1ErrorCode(string message)
        {
            Match match = _errorCodeRegex.Match(message);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Prefers a parenthesized AI and only then looks for "AI nn". Returns null when neither is
        /// present.
        /// </summary>
        private static string ExtractApplicationIdentifier(string message)
        {
            Match match = _parenthesizedAiRegex.Match(message);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }

            match = _aiPrefixRegex.Match(message);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Collects AIs in three passes: parenthesized ones, then "AI nn" forms, then AIs from
        /// linter pipe segments. Duplicates are dropped, so the first occurrence fixes each AI's
        /// position and hence its placeholder index.
        /// </summary>
        private static List<string> ExtractApplicationIdentifiers(string message)
        {
            List<string> applicationIdentifiers = new List<string>();

            foreach (Match match in _parenthesizedAiRegex.Matches(message))
            {
                AddApplicationIdentifier(applicationIdentifiers, match.Groups[1].Value);
            }

            foreach (Match match in _aiPrefixRegex.Matches(message))
            {
                AddApplicationIdentifier(applicationIdentifiers, match.Groups[1].Value);
            }

            foreach (Match match in _aiLinterPipeRegex.Matches(message))
            {
                AddApplicationIdentifier(applicationIdentifiers, match.Groups[1].Value);
            }

            return applicationIdentifiers;
        }

        /// <summary>
        /// Adds an AI only if it is not already listed, which keeps first-seen order.
        /// </summary>
        private static void AddApplicationIdentifier(List<string> applicationIdentifiers, string applicationIdentifier)
        {
            if (!applicationIdentifiers.Contains(applicationIdentifier))
            {
                applicationIdentifiers.Add(applicationIdentifier);
            }
        }

        /// <summary>
        /// Keeps each AI or range token in order, strips its inner whitespace and drops repeats;
        /// separators between tokens are discarded. Input with no two-digit run gives an empty
        /// string.
        /// </summary>
        private static string NormalizeAiList(string aiList)
        {
            MatchCollection matches = _aiListRegex.Matches(aiList);
            List<string> normalizedAis = new List<string>();

            foreach (Match match in matches)
            {
                AddApplicationIdentifier(normalizedAis, NormalizeAiToken(match.Value));
            }

            return string.Join(",", normalizedAis);
        }

        /// <summary>
        /// Removes spaces around a range hyphen, e.g. "3100 - 3105" becomes "3100-3105".
        /// </summary>
        private static string NormalizeAiToken(string applicationIdentifier)
        {
            return new string(applicationIdentifier.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// Builds the selected set from every non-blank Index, compared ordinally. Walks the
        /// elements in order and returns the first one with a non-empty requires list that still
        /// has missing AIs, with those AIs comma-joined. Returns null when nothing is missing or
        /// the list is null or empty.
        /// </summary>
        private static (string sourcAi, string missingAi)? FindUnsatisfiedRequiredAssociation(
            IList<Gs1ElementStringData> elementStrings)
        {
            if (elementStrings == null || elementStrings.Count == 0)
            {
                return null;
            }

            HashSet<string> selectedAis = new HashSet<string>(
                elementStrings.Select(e => e.Index).Where(index => !string.IsNullOrWhiteSpace(index)),
                StringComparer.Ordinal);

            foreach (Gs1ElementStringData elementString in elementStrings)
            {
                string sourceAi = elementString.Index;
                List<JToken> requires = elementString.Definition?.requires;
                if (string.IsNullOrWhiteSpace(sourceAi) || requires == null || requires.Count == 0)
                {
                    continue;
                }

                List<string> missingAis = FindMissingRequiredAis(sourceAi, requires, selectedAis);
                if (missingAis.Count > 0)
                {
                    return (sourceAi, string.Join(",", missingAis));
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the first element whose Index equals sourceAi ordinally. Returns null when there is
        /// no such element, it has no requirements, or nothing is missing, so callers can fall
        /// back.
        /// </summary>
        private static List<string> ExpandMissingRequiredAis(
            string sourceAi,
            IList<Gs1ElementStringData> elementStrings)
        {
            if (elementStrings == null || elementStrings.Count == 0)
            {
                return null;
            }

            Gs1ElementStringData sourceElement = elementStrings.FirstOrDefault(
                e => string.Equals(e.Index, sourceAi, StringComparison.Ordinal));
            List<JToken> requires = sourceElement?.Definition?.requires;
            if (requires == null || requires.Count == 0)
            {
                return null;
            }

            HashSet<string> selectedAis = new HashSet<string>(
                elementStrings.Select(e => e.Index).Where(index => !string.IsNullOrWhiteSpace(index)),
                StringComparer.Ordinal);

            List<string> missing = FindMissingRequiredAis(sourceAi, requires, selectedAis);
            return missing.Count == 0 ? null : missing;
        }

        /// <summary>
        /// Treats each entry of requires as a group whose AIs, other than the source AI, must all
        /// be present. As soon as one group is fully present, the requirement is met and an empty
        /// list is returned. Otherwise the unmet AIs of every group come back, each once, in
        /// first-seen order. Example: source "01" with requires [["10"],["21"]] and selected
        /// {"01","21"} gives an empty list because the second group is met; selected {"01"} gives
        /// ["10","21"].
        /// </summary>
        private static List<string> FindMissingRequiredAis(
            string sourceAi,
            List<JToken> requires,
            HashSet<string> selectedAis)
        {
            List<string> result = new List<string>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);

            foreach (JToken requirement in requires)
            {
                List<string> alternatives = ExtractRequiredAis(requirement)
                    .Where(ai => !string.Equals(ai, sourceAi, StringComparison.Ordinal))
                    .ToList();

                // A group that names nothing, or only the source AI, is skipped rather than
                // counted as met.
                if (alternatives.Count == 0)
                {
                    continue;
                }

                List<string> unsatisfiedAlternatives = alternatives
                    .Where(ai => !IsRequiredAiSatisfied(ai, selectedAis))
                    .ToList();

                if (unsatisfiedAlternatives.Count == 0)
                {
                    return new List<string>();
                }

                foreach (string ai in unsatisfiedAlternatives)
                {
                    if (seen.Add(ai))
                    {
                        result.Add(ai);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// An exact match satisfies the requirement. Otherwise a "start-end" range is met by any
        /// numeric selected AI within it, bounds included: "3100-3105" is met by "3103" but not by
        /// "3106". A hyphen at either end, non-numeric bounds, or a plain AI that is not selected
        /// all give false.
        /// </summary>
        private static bool IsRequiredAiSatisfied(string requiredAi, HashSet<string> selectedAis)
        {
            if (selectedAis.Contains(requiredAi))
            {
                return true;
            }

            int separator = requiredAi.IndexOf('-');
            if (separator <= 0 || separator >= requiredAi.Length - 1)
            {
                return false;
            }

            if (!int.TryParse(requiredAi.Substring(0, separator), out int rangeStart)
                || !int.TryParse(requiredAi.Substring(separator + 1), out int rangeEnd))
            {
                return false;
            }

            return selectedAis.Any(ai =>
                int.TryParse(ai, out int value)
                && value >= rangeStart
                && value <= rangeEnd);
        }

        /// <summary>
        /// An array gives one string per element, with blank ones dropped. An object with both
        /// "start" and "end" gives one range string "start-end", the form IsRequiredAiSatisfied
        /// parses. Anything else is taken as a single string, or nothing if it is blank.
        /// </summary>
        private static List<string> ExtractRequiredAis(JToken requirement)
        {
            if (requirement.Type == JTokenType.Array)
            {
                return requirement.Select(token => token.ToString())
                    .Where(value => !string.IsNullOrWhiteSpace(value))
                    .ToList();
            }

            if (requirement.Type == JTokenType.Object
                && requirement["start"] != null
                && requirement["end"] != null)
            {
                return new List<string>
                {
                    $"{requirement["start"]}-{requirement["end"]}"
                };
            }

            string text = requirement.ToString();
            return string.IsNullOrWhiteSpace(text) ? new List<string>() : new List<string> { text };
        }

        /// <summary>
        /// Applied both to templates before formatting and to formatted output, to tell filled text
        /// from unfilled.
        /// </summary>
        private static bool ContainsUnresolvedPlaceholders(string message)
        {
            return _unresolvedPlaceholderRegex.IsMatch(message);
        }

        private static string GetCompleteStringInvalidMessage(CultureInfo culture)
        {
            return _uiStringsProvider.GetTranslation("Gs1ElementString_CompleteStringInvalid", culture)
                ?? "The barcode data failed validation.";
        }

        /// <summary>
        /// Compares ordinally with the generic failure text for the same culture, so it detects
        /// that message when this class produced it.
        /// </summary>
        private static bool IsCompleteStringInvalidMessage(string message, CultureInfo culture)
        {
            return string.Equals(
                message,
                GetCompleteStringInvalidMessage(culture),
                StringComparison.Ordinal);
        }

        /// <summary>
        /// Tries the exact AI first. When that gives nothing and the AI is numeric, it retries once
        /// with a group key: 91 to 99 map to "91", and anything else is rounded down to tens, e.g.
        /// "17" tries "10" and "7003" tries "7000". No retry happens when the group key equals the
        /// AI, as with "91" or "10", and a non-numeric AI gives null.
        /// </summary>
        private string GetLocalizedDescription(string applicationIdentifier)
        {
            string description = _localizationProvider.GetLocalizedDescription(applicationIdentifier);
            if (!string.IsNullOrEmpty(description))
            {
                return description;
            }

            if (int.TryParse(applicationIdentifier, out int applicationIdentifierNumber))
            {
                string groupedAi = applicationIdentifierNumber >= 91 && applicationIdentifierNumber <= 99
                    ? "91"
                    : (applicationIdentifierNumber / 10 * 10).ToString();

                if (groupedAi != applicationIdentifier)
                {
                    return _localizationProvider.GetLocalizedDescription(groupedAi);
                }
            }

            return null;
        }
    }
}
