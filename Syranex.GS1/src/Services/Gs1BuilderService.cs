/*
 * Builds, parses and checks GS1 element-string data for barcodes, human-readable text and Digital
 * Link URIs. Single-element checks go to an element validator, with localized messages added on
 * failure, and whole-string checks go to a full-string validator. BuildString validates every
 * element, pads fixed-length values only for barcode data, then picks human-readable, plain
 * DataBar, Digital Link or concatenated barcode output. ParseString works the other way: it
 * dispatches on the input's shape (DataBar, URI, parenthesised HRI or raw data with an optional
 * symbology prefix) and resolves AI codes through one lazily loaded, per-instance lookup of AI
 * definitions. The check-digit and mask-text helpers use the same definitions to pad values and
 * describe the expected format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Syranex.GS1.Interfaces;
using Syranex.GS1.Models;

namespace Syranex.GS1.Services
{
    /// <summary>
    /// Stateful only through its private collaborators and the lazily built AI lookup; every public
    /// method otherwise works on its arguments or on the element data it is handed.
    /// </summary>
    public class Gs1BuilderService : IGs1BuilderService
    {
        private readonly IGs1ElementValidator _validator = new Gs1Validator();
        /// <summary>
        /// CreateIfAvailable may yield null, in which case the managed-only validator is used, so
        /// this field is never left null by the initializer.
        /// </summary>
        private readonly IFullGs1StringValidator _stringValidator =
            SyntaxEngine.FullGs1StringValidator.CreateIfAvailable()
            ?? SyntaxEngine.FullGs1StringValidator.CreateManagedOnly();
        /// <summary>
        /// Source of the AI definitions; it is only read once per instance, through GetAiLookup.
        /// </summary>
        private readonly Gs1DataLoader _dataLoader = new Gs1DataLoader();
        /// <summary>
        /// Supplies localized format words for BuildMaskText; a missing translation falls back to
        /// the English default at the call site.
        /// </summary>
        private readonly Gs1UiStringsProvider _uiStrings = new Gs1UiStringsProvider();
        /// <summary>
        /// Guards the one-time build of _aiLookupCache so concurrent first calls load the
        /// definitions only once.
        /// </summary>
        private readonly object _aiLookupCacheLock = new object();
        /// <summary>
        /// Null until the first lookup is needed; after that it maps each AI code (ordinal, first
        /// definition wins) to its definition for validation, padding and parsing.
        /// </summary>
        private Dictionary<string, ElementString> _aiLookupCache;

        /// <summary>Group separator character used between variable-length element strings in barcode data.</summary>
        private const char GroupSeparator = '\x1D';

        #region Validation

        /// <summary>
        /// Validates one element and, only when it fails, attaches messages formatted for the given
        /// culture; a passing result from the element validator is returned unchanged.
        /// </summary>
        public Gs1ElementStringValidationResult ValidateElementString(
            Gs1ElementStringData elementStringData,
            CultureInfo culture = null)
        {
            // A null element is reported the same way as a blank value, so callers see a
            // ValueRequired error rather than an exception.
            if (elementStringData == null)
            {
                var errors = new[] { new Gs1ElementValidationError(Gs1ElementValidationErrorCode.ValueRequired) };
                var msgs = Gs1LocalizationService.FormatValidationErrors(errors, culture);
                return Gs1ElementStringValidationResult.Failed(errors, msgs);
            }

            // Whitespace-only values count as missing, e.g. "   " fails with ValueRequired before
            // any pattern check.
            if (string.IsNullOrWhiteSpace(elementStringData.Value))
            {
                var errors = new[] { new Gs1ElementValidationError(Gs1ElementValidationErrorCode.ValueRequired) };
                var msgs = Gs1LocalizationService.FormatValidationErrors(errors, culture);
                return Gs1ElementStringValidationResult.Failed(errors, msgs);
            }

            // With no pattern there is nothing to check against, so the element passes without
            // consulting its definition or the lookup.
            if (string.IsNullOrEmpty(elementStringData.Regex))
            {
                return Gs1ElementStringValidationResult.Valid();
            }

            var effectiveDefinition = ResolveValidationDefinition(elementStringData);
            var result = _validator.ValidateElementString(effectiveDefinition, elementStringData.Value);

            if (!result.IsValid)
            {
                var msgs = Gs1LocalizationService.FormatValidationErrors(result.Errors, culture);
                return Gs1ElementStringValidationResult.Failed(result.Errors, msgs);
            }

            return result;
        }

        /// <summary>
        /// Resolves the culture name through CultureResolutionHelper, then uses the CultureInfo
        /// overload.
        /// </summary>
        public Gs1ElementStringValidationResult ValidateElementStringByCultureName(
            Gs1ElementStringData elementStringData,
            string cultureName)
        {
            return ValidateElementString(elementStringData, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        /// <summary>
        /// Wraps the definition and value in element data so both overloads share one validation
        /// path.
        /// </summary>
        public Gs1ElementStringValidationResult ValidateElementString(
            ElementString elementString,
            string value,
            CultureInfo culture = null)
        {
            var data = new Gs1ElementStringData(elementString, value);
            return ValidateElementString(data, culture);
        }

        public Gs1ElementStringValidationResult ValidateElementStringByCultureName(
            ElementString elementString,
            string value,
            string cultureName)
        {
            var data = new Gs1ElementStringData(elementString, value);
            return ValidateElementString(data, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        /// <summary>
        /// Passes the caller's own format words through to the validator; BuildMaskText uses the
        /// same call with default or translated words.
        /// </summary>
        public string GetValueRangeAndFormat(
            ElementString elementString,
            string numericFormatText,
            string alphaNumericFormatText,
            string charactersText)
        {
            return _validator.GetValueRangeAndFormat(
                elementString,
                numericFormatText,
                alphaNumericFormatText,
                charactersText);
        }

        /// <summary>
        /// Returns the validator's minimum and maximum character counts for the definition.
        /// </summary>
        public (int resultMin, int resultMax) GetAllowedCharsRange(ElementString elementString)
        {
            return _validator.GetAllowedCharsRange(elementString);
        }

        /// <summary>
        /// A range such as "1 - 20" marks a variable length; a fixed one is a single number such as
        /// "14".
        /// </summary>
        private const string VariableLengthIndicator = " - ";

        /// <summary>
        /// Only the exact " - " substring counts, so "1-20" without spaces is reported as fixed;
        /// blank or null input is treated as not variable.
        /// </summary>
        public bool IsVariableLength(string characterRange)
        {
            if (string.IsNullOrWhiteSpace(characterRange))
            {
                return false;
            }

            return characterRange.Contains(VariableLengthIndicator);
        }

        /// <summary>
        /// Whole-string checks (combinations and order of AIs) are delegated to the full-string
        /// validator chosen in the field initializer.
        /// </summary>
        public (bool isValid, string errorMessage) ValidateCompleteString(
            IList<Gs1ElementStringData> elementStrings,
            CultureInfo culture = null)
        {
            return _stringValidator.ValidateCompleteString(elementStrings, culture);
        }

        /// <summary>
        /// Same as ValidateCompleteString, with the culture resolved from its name first.
        /// </summary>
        public (bool isValid, string errorMessage) ValidateCompleteStringByCultureName(
            IList<Gs1ElementStringData> elementStrings,
            string cultureName)
        {
            return _stringValidator.ValidateCompleteString(elementStrings, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        /// <inheritdoc />
        public (bool isValid, string errorMessage, string fieldIdentifier)
            ValidateCompleteStringDetailed(
                IList<Gs1ElementStringData> elementStrings,
                CultureInfo culture = null)
        {
            return _stringValidator.ValidateCompleteStringDetailed(elementStrings, culture);
        }

        /// <inheritdoc />
        public (bool isValid, string errorMessage, string fieldIdentifier, bool wasTranslated)
            ValidateCompleteStringDetailedWithDefaultUntranslatedError(
                IList<Gs1ElementStringData> elementStrings,
                CultureInfo culture = null)
        {
            return _stringValidator.ValidateCompleteStringDetailedWithDefaultUntranslatedError(
                elementStrings,
                culture);
        }

        /// <summary>
        /// Culture-name variant of the detailed check that also reports whether the message was
        /// translated.
        /// </summary>
        public (bool isValid, string errorMessage, string fieldIdentifier, bool wasTranslated)
            ValidateCompleteStringDetailedWithDefaultUntranslatedErrorByCultureName(
                IList<Gs1ElementStringData> elementStrings,
                string cultureName)
        {
            return _stringValidator.ValidateCompleteStringDetailedWithDefaultUntranslatedError(
                elementStrings,
                CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        #endregion

        #region String Building

        /// <summary>
        /// Produces either HRI text or encodable data; validation problems do not stop the build
        /// when some value is present, they are returned alongside the string via
        /// SuccessWithErrors.
        /// </summary>
        public Gs1StringBuildResult BuildString(
            IList<Gs1ElementStringData> elementStrings,
            Gs1BarcodeType barcodeType,
            Gs1StringBuildMode mode,
            bool includeSymbologyPrefix = false,
            string digitalLinkBaseUrl = null,
            Gs1HriSpacingMode spacingMode = Gs1HriSpacingMode.Standard,
            bool isMultiLine = false)
        {
            // A null or empty list cannot produce any output, so it fails before validation runs.
            if (elementStrings == null || elementStrings.Count == 0)
            {
                return Gs1StringBuildResult.Failed(
                    new[] { new Gs1ElementValidationError(Gs1ElementValidationErrorCode.ValueRequired) });
            }

            // Validate each element string — but only report errors when at least one
            // element has a non-empty value (user has actually entered data).
            var validationErrors = ValidateAll(elementStrings);
            // Each blank element already contributes a ValueRequired error in ValidateAll, so an
            // all-blank list fails with one such error per element.
            bool allEmpty = elementStrings.All(es => string.IsNullOrWhiteSpace(es.Value));
            if (allEmpty)
            {
                return Gs1StringBuildResult.Failed(
                    validationErrors.Count > 0
                        ? validationErrors
                        : new List<Gs1ElementValidationError> { new Gs1ElementValidationError(Gs1ElementValidationErrorCode.ValueRequired) });
            }

            // Pad fixed-length element strings with leading zeros before building.
            // The mask forces the digit keyboard immediately, so the user may not
            // have entered all required digits. We pad silently to produce a valid
            // barcode string, but only do this for barcode data, not for human-readable
            // strings (where we want to preserve the user's actual input for display).
            var paddedStrings = validationErrors.Count > 0 && mode == Gs1StringBuildMode.BarcodeData
                ? PadFixedLengthValues(elementStrings)
                : elementStrings;

            // Assigned on each path below: HRI, plain DataBar, Digital Link or concatenated
            // barcode data.
            string result;

            // HRI output is built from the unpadded list, since padding only applies in
            // BarcodeData mode, and it ignores barcodeType and the Digital Link URL.
            if (mode == Gs1StringBuildMode.HumanReadable)
            {
                result = BuildHumanReadable(paddedStrings, spacingMode, isMultiLine);
                if (validationErrors.Count > 0)
                {
                    return Gs1StringBuildResult.SuccessWithErrors(result, validationErrors);
                }
                return Gs1StringBuildResult.Success(result);
            }

            // Barcode data mode — handle per-symbology output format
            if (barcodeType == Gs1BarcodeType.Gs1DataBar)
            {
                // GS1 DataBar encodes a single GTIN (AI 01) as a raw 14-digit
                // numeric string — no AI prefix, no FNC1, no parentheses.
                if (elementStrings.Count != 1)
                {
                    // Plain DataBar carries exactly one element; any other count fails with
                    // ValueRequired, even when values are present.
                    return Gs1StringBuildResult.Failed(
                        new[] { new Gs1ElementValidationError(Gs1ElementValidationErrorCode.ValueRequired) });
                }
                // The padded value is used verbatim with no AI prefix, e.g. AI 01 with
                // "9520123456788" padded to a 14-digit fixed length becomes "09520123456788".
                result = paddedStrings[0].Value;
            }
            else if (!string.IsNullOrWhiteSpace(digitalLinkBaseUrl))
            {
                // A non-blank base URL switches every symbology except plain DataBar to Digital
                // Link output; includeSymbologyPrefix is not used on this path.
                result = BuildDigitalLinkUri(paddedStrings, digitalLinkBaseUrl);
            }
            else
            {
                // Concatenated AI+value data, with group separators and an optional symbology
                // prefix.
                result = BuildBarcodeData(paddedStrings, barcodeType, includeSymbologyPrefix);
            }

            // Errors from blank or malformed elements travel with the built string so the caller
            // can show both.
            if (validationErrors.Count > 0)
            {
                return Gs1StringBuildResult.SuccessWithErrors(result, validationErrors);
            }
            return Gs1StringBuildResult.Success(result);
        }

        #endregion

        #region String Parsing

        /// <summary>
        /// Returns NotGs1 when the input does not match any supported form, Partial when parsing
        /// stops part-way, and FullRead when every part was resolved.
        /// </summary>
        public Gs1StringParseResult ParseString(string input, Gs1BarcodeType? barcodeType = null)
        {
            // Blank input is rejected before any lookup is loaded.
            if (string.IsNullOrWhiteSpace(input))
            {
                return Gs1StringParseResult.NotGs1();
            }

            // ── GS1 DataBar: encodes 01 as a raw 14-digit numeric string ──
            // No AI prefix, no symbology prefix, no FNC1. Handle before
            // the generic digit dispatch.
            if (barcodeType == Gs1BarcodeType.Gs1DataBar)
            {
                // When the caller states plain DataBar, the whole input is taken as the AI 01
                // value, without checking its length or whether it is all digits.
                return ParseDataBarValue(input);
            }

            // Loaded here so the three parsers below share the same cached lookup.
            var aiLookup = GetAiLookup();

            // ── Digital Link URI: https://domain/01/09520123456788/21/SN001 ──
            if (input.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                input.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return ParseDigitalLinkUri(input, aiLookup);
            }

            // ── Human-Readable: (01) 09520123456788 (21) SN001 ──
            if (input.StartsWith("(", StringComparison.Ordinal))
            {
                // Any input starting with "(" is treated as HRI, even if the bracket does not hold
                // an AI code.
                return ParseHri(input, aiLookup);
            }

            // ── Barcode data: optional symbology prefix + AI digits ──
            Gs1BarcodeType? detectedType = null;
            // Holds the input with any recognized symbology prefix removed; positions reported in
            // errors are relative to this string.
            var data = input;

            // Strip symbology prefix if present
            if (input.Length >= 3 && input[0] == ']')
            {
                // Symbology prefixes are always three characters: "]" plus two more, e.g. "]d2".
                var prefix = input.Substring(0, 3);
                // Only the four known prefixes are stripped; an unknown one such as "]X9" stays in
                // the data and then fails the digit check below.
                if (PrefixToBarcodeType.TryGetValue(prefix, out var detected))
                {
                    // The detected type is what parse results report; an explicit barcodeType only
                    // affects effectiveType.
                    detectedType = detected;
                    data = input.Substring(3);
                }
            }

            // An explicit barcodeType from the caller takes precedence over the type read from the
            // prefix.
            var effectiveType = barcodeType ?? detectedType;

            if (string.IsNullOrWhiteSpace(data))
            {
                // E.g. input "]C1" alone strips to an empty string and is rejected here.
                return Gs1StringParseResult.NotGs1("Input contained only a symbology prefix with no data.");
            }

            // Barcode data must start with a digit (AI codes are 2–4 digits).
            // Any other starting character means it's not GS1 encoded data.
            if (!char.IsDigit(data[0]))
            {
                // char.IsDigit accepts any Unicode decimal digit, but the AI lookup only holds the
                // codes in the loaded definitions.
                return Gs1StringParseResult.NotGs1("Input does not start with a recognized GS1 format.");
            }

            // Walks the data AI by AI, splitting fixed-length values by count and variable-length
            // values at group separators.
            return ParseBarcodeData(data, aiLookup, effectiveType, detectedType);
        }

        #endregion

        #region Check Digit Normalization

        /// <summary>
        /// Completes a short numeric value in place for definitions with a check digit, either by
        /// computing the check digit or by adding leading zeros.
        /// </summary>
        public void NormalizeCheckDigitValue(Gs1ElementStringData elementStringData)
        {
            if (elementStringData == null)
            {
                return;
            }

            // Only definitions flagged with checkDigit are normalized; anything else leaves the
            // value untouched.
            var definition = elementStringData.Definition;
            if (definition?.checkDigit != true)
            {
                return;
            }

            // Length up to and including the check digit, e.g. 14 for a single 14-digit numeric
            // component marked as the check digit.
            var componentLength = GetCheckDigitComponentLength(definition);
            if (componentLength == null)
            {
                return;
            }

            var value = elementStringData.Value;
            // Values under three characters, blank values and values with any non-ASCII-digit
            // character are left as typed.
            if (string.IsNullOrWhiteSpace(value) || value.Length < 3 || !ContainsOnlyDigits(value))
            {
                return;
            }

            // A value already at or beyond the full length is not trimmed or recalculated.
            if (value.Length >= componentLength.Value)
            {
                return;
            }

            if (elementStringData.ShouldAddCheckDigit)
            {
                // The body is padded to one less than the full length and the check digit
                // appended, e.g. length 14 and "952012345678" give body "0952012345678"; weights
                // 3,1,3… from the right sum to 102, so the check digit is 8 and the value becomes
                // "09520123456788".
                var bodyWithoutCheck = value.PadLeft(componentLength.Value - 1, '0');
                var checkDigit = CalculateGs1CheckDigit(bodyWithoutCheck);
                elementStringData.Value = bodyWithoutCheck + checkDigit;
            }
            else
            {
                // The user is taken to have typed the check digit, so only zeros are added:
                // "952012345678" with length 14 becomes "00952012345678".
                elementStringData.Value = value.PadLeft(componentLength.Value, '0');
            }
        }

        #endregion

        #region Mask Text Generation

        /// <summary>
        /// English-only mask text with no date hint; returns null for a null definition or when the
        /// validator yields no format text.
        /// </summary>
        public string BuildMaskText(ElementString definition)
        {
            if (definition == null)
            {
                return null;
            }

            // Use standard card text strings as defaults (no localization context).
            // The resource strings use {0} and {1} as positional format placeholders
            // for min and max length — these are substituted by GetValueRangeAndFormat.
            var desired = _validator.GetValueRangeAndFormat(
                definition,
                "numeric",
                "alphanumeric",
                "characters");

            if (string.IsNullOrEmpty(desired))
            {
                // No regex — no format info available
                return null;
            }

            return desired;
        }

        /// <summary>
        /// Culture-aware mask text: format words come from the UI strings provider, each with an
        /// English fallback, and date-type definitions get a format hint from their description.
        /// </summary>
        public string BuildMaskText(ElementString definition, CultureInfo culture)
        {
            if (definition == null)
            {
                return null;
            }

            var numericFormatText = _uiStrings.GetTranslation("GS1BarcodeValueValidation_NumericFormatText", culture) ?? "numeric";
            var alphaNumericFormatText = _uiStrings.GetTranslation("GS1BarcodeValueValidation_AlphaNumericFormatText", culture) ?? "alphanumeric";
            var charactersText = _uiStrings.GetTranslation("GS1BarcodeValueValidation_CharactersText", culture) ?? "characters";

            var desired = _validator.GetValueRangeAndFormat(
                definition,
                numericFormatText,
                alphaNumericFormatText,
                charactersText);

            if (string.IsNullOrEmpty(desired))
            {
                return null;
            }

            // Append date/time format hint for date-semantic keys.
            // The description contains e.g. "(YYMMDD)" and "(YYMMDDHHMM)" — show
            // the last hint as the concrete order-of-comparison format.
            var dateHint = ExtractDateHintFromDescription(definition);
            // Only definitions with a date or time component and a bracketed hint in the
            // description reach this branch.
            if (dateHint != null)
            {
                // Strip any existing "(see YYmmdd convention)" parenthetical produced
                // by GetValueRangeAndFormat — it is replaced by the date hint.
                var existingParen = desired.LastIndexOf(" (");
                if (existingParen >= 0)
                {
                    desired = desired.Substring(0, existingParen);
                }

                // E.g. "6 numeric (see convention)" becomes "6 numeric (YYMMDD)" when the
                // description ends in "(YYMMDD)".
                desired = desired + " " + dateHint;
            }

            return desired;
        }

        /// <summary>
        /// Sets MaskText from the element's own definition; a null definition gives null mask text.
        /// </summary>
        public void AddMaskText(Gs1ElementStringData elementString)
        {
            if (elementString == null)
            {
                return;
            }

            elementString.MaskText = BuildMaskText(elementString.Definition);
        }

        /// <summary>
        /// Culture-aware variant; a null element is ignored rather than rejected.
        /// </summary>
        public void AddMaskText(Gs1ElementStringData elementString, CultureInfo culture)
        {
            if (elementString == null)
            {
                return;
            }

            elementString.MaskText = BuildMaskText(elementString.Definition, culture);
        }

        /// <summary>
        /// Resolves the culture name with CultureResolutionHelper before setting the mask text.
        /// </summary>
        public void AddMaskTextByCultureName(Gs1ElementStringData elementString, string cultureName)
        {
            AddMaskText(elementString, CultureResolutionHelper.TryCreateCulture(cultureName));
        }

        /// <summary>
        /// Extracts a format hint from element strings that represent date/time values.
        /// For elements with multiple instances (min/max), the last instance is chosen
        /// because order-of-comparison suffixes typically specify the most precise format.
        /// </summary>
        private static string ExtractDateHintFromDescription(ElementString definition)
        {
            // A description may contain brackets for other reasons, so the hint is only taken when
            // a component really is a date or time format.
            if (!HasDateTimeComponents(definition.components))
            {
                return null;
            }

            var description = definition.description;
            if (string.IsNullOrEmpty(description))
            {
                return null;
            }

            // The last "(" and the last ")" are used independently; if the last ")" comes before
            // the last "(" no hint is returned.
            var openIndex = description.LastIndexOf('(');
            var closeIndex = description.LastIndexOf(')');
            if (openIndex >= 0 && closeIndex > openIndex)
            {
                // The brackets are kept, e.g. "Expiry date (YYMMDD)" yields "(YYMMDD)".
                return description.Substring(openIndex, closeIndex - openIndex + 1);
            }

            return null;
        }

        /// <summary>
        /// True as soon as any component's format is a date or time format according to
        /// Gs1Validator; null or empty component arrays give false.
        /// </summary>
        private static bool HasDateTimeComponents(ElementStringComponents[] components)
        {
            if (components == null || components.Length == 0)
            {
                return false;
            }

            foreach (var component in components)
            {
                if (Gs1Validator.IsDateOrTimeFormat(component.format))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Private — Validation

        /// <summary>
        /// Collects the errors of every element in list order; messages are formatted without a
        /// culture and only the error codes are kept.
        /// </summary>
        private List<Gs1ElementValidationError> ValidateAll(IList<Gs1ElementStringData> elementStrings)
        {
            var allErrors = new List<Gs1ElementValidationError>();
            foreach (var es in elementStrings)
            {
                // Each element goes through the full single-element check, so a blank element adds
                // ValueRequired and an element with no pattern adds nothing.
                var result = ValidateElementString(es);
                if (!result.IsValid)
                {
                    allErrors.AddRange(result.Errors);
                }
            }
            return allErrors;
        }

        /// <summary>
        /// Priority is the element's attached definition, then the loaded definition for its Index,
        /// then a minimal one built from Index and Regex alone.
        /// </summary>
        private ElementString ResolveValidationDefinition(Gs1ElementStringData elementStringData)
        {
            if (elementStringData.Definition != null)
            {
                return elementStringData.Definition;
            }

            // Look up from loaded data using the index as AI code
            if (!string.IsNullOrWhiteSpace(elementStringData.Index))
            {
                // May trigger the one-time load of AI definitions.
                var lookup = GetAiLookup();
                if (lookup.TryGetValue(elementStringData.Index, out var found))
                {
                    return found;
                }
            }

            // Fallback: construct a minimal definition
            return new ElementString
            {
                applicationIdentifier = elementStringData.Index,
                regex = elementStringData.Regex
            };
        }

        /// <summary>
        /// For fixed-length element strings whose value is shorter than required,
        /// left-pads with zeros to produce a compliant barcode string.
        /// Only called when validation has already determined the string is incomplete.
        /// </summary>
        private IList<Gs1ElementStringData> PadFixedLengthValues(IList<Gs1ElementStringData> elementStrings)
        {
            // Every element whose AI has a fixed total length is padded, not only the ones that
            // failed validation.
            var aiLookup = GetAiLookup();
            var result = new List<Gs1ElementStringData>(elementStrings.Count);

            foreach (var es in elementStrings)
            {
                // Elements whose AI is not in the lookup pass through unchanged.
                if (!aiLookup.TryGetValue(es.Index, out var def))
                {
                    result.Add(es);
                    continue;
                }

                // Null for definitions that need a separator or have any variable-length
                // component; such values are never padded.
                var fixedLength = GetFixedValueLength(def);
                if (fixedLength == null)
                {
                    result.Add(es);
                    continue;
                }

                // A null or blank value is padded too, to all zeros, so it is no longer skipped by
                // the builders.
                var value = es.Value ?? string.Empty;
                if (value.Length < fixedLength.Value)
                {
                    // Longer values are not truncated, e.g. fixed length 14 turns "12345" into
                    // "00000000012345" but leaves a 15-character value as it is.
                    value = value.PadLeft(fixedLength.Value, '0');
                }

                // A new list is returned, so the caller's list keeps its original entries.
                result.Add(es.WithValue(value));
            }

            return result;
        }

        #endregion

        #region Private — Building

        /// <summary>
        /// Emits "(AI)" followed by the value for each non-blank element, with no separator between
        /// elements on a single line.
        /// </summary>
        private static string BuildHumanReadable(
            IList<Gs1ElementStringData> elementStrings,
            Gs1HriSpacingMode spacingMode,
            bool isMultiLine)
        {
            // Healthcare spacing adds one space after the closing bracket: "(01)
            // 09520123456788(21) SN001" versus the standard "(01)09520123456788(21)SN001".
            var separator = spacingMode == Gs1HriSpacingMode.Healthcare ? " " : "";
            var sb = new StringBuilder();
            var first = true;

            foreach (var es in elementStrings)
            {
                // Blank elements are skipped and do not count as the first line, so no leading
                // line break appears.
                if (string.IsNullOrWhiteSpace(es.Value))
                {
                    continue;
                }

                if (isMultiLine && !first)
                {
                    // Multi-line output puts each element on its own CRLF-terminated line, except
                    // the last.
                    sb.Append("\r\n");
                }

                first = false;
                sb.Append('(');
                sb.Append(es.Index);
                sb.Append(')');
                sb.Append(separator);
                sb.Append(es.Value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Concatenates AI code and value for each non-blank element, inserting a group separator
        /// where a variable-length value is not the last element.
        /// </summary>
        private static string BuildBarcodeData(
            IList<Gs1ElementStringData> elementStrings,
            Gs1BarcodeType barcodeType,
            bool includeSymbologyPrefix)
        {
            var sb = new StringBuilder();

            // Prepend symbology prefix if requested
            if (includeSymbologyPrefix && SymbologyPrefixes.TryGetValue(barcodeType, out var prefix))
            {
                sb.Append(prefix);
            }

            for (int i = 0; i < elementStrings.Count; i++)
            {
                var es = elementStrings[i];
                if (string.IsNullOrWhiteSpace(es.Value))
                {
                    continue;
                }

                sb.Append(es.Index);
                sb.Append(es.Value);

                // Insert GS separator after variable-length element strings (except in GS1 DataBar)
                if (i < elementStrings.Count - 1 && es.IsVariableLength)
                {
                    // Plain DataBar returns earlier in BuildString and never carries a group
                    // separator; DataBar Expanded uses one like the other symbologies.
                    if (barcodeType != Gs1BarcodeType.Gs1DataBar)
                    {
                        sb.Append(GroupSeparator);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a GS1 Digital Link URI from element strings.
        /// Primary-key AIs become path segments; qualifier AIs become path segments;
        /// data attributes become query parameters.
        /// Example: https://id.gs1.org/01/09520123456788/21/SN001?10=LOT-A
        /// </summary>
        private static string BuildDigitalLinkUri(
            IList<Gs1ElementStringData> elementStrings,
            string baseUrl)
        {
            baseUrl = baseUrl?.TrimEnd('/') ?? string.Empty;

            var pathSegments = new StringBuilder();
            var queryParams = new List<string>();

            // First pass: collect primary-key AIs as path segments (treat as key paths)
            foreach (var es in elementStrings)
            {
                if (string.IsNullOrWhiteSpace(es.Value))
                {
                    continue;
                }

                // A path may hold several primary keys if several are present; they keep their
                // input order.
                if (PrimaryKeyAIs.Contains(es.Index))
                {
                    pathSegments.Append('/');
                    pathSegments.Append(Uri.EscapeDataString(es.Index));
                    pathSegments.Append('/');
                    pathSegments.Append(Uri.EscapeDataString(es.Value));
                }
            }

            // Second pass: collect qualifiers as path segments, data attributes as query params
            foreach (var es in elementStrings)
            {
                if (string.IsNullOrWhiteSpace(es.Value))
                {
                    continue;
                }

                if (PrimaryKeyAIs.Contains(es.Index))
                {
                    continue; // already in path
                }

                // E.g. [17 "261231", 10 "LOT-A", 01 GTIN] yields "/01/<gtin>/10/LOT-A" in the path
                // and "17=261231" in the query.
                if (QualifierAIs.Contains(es.Index))
                {
                    pathSegments.Append('/');
                    pathSegments.Append(Uri.EscapeDataString(es.Index));
                    pathSegments.Append('/');
                    pathSegments.Append(Uri.EscapeDataString(es.Value));
                }
                else
                {
                    // Both code and value are percent-encoded, so "LOT A" is written as "LOT%20A".
                    queryParams.Add(Uri.EscapeDataString(es.Index) + "=" + Uri.EscapeDataString(es.Value));
                }
            }

            // Assemble: base + path + query
            var result = new StringBuilder();
            result.Append(baseUrl);
            result.Append(pathSegments);

            // The "?" is only added when at least one non-path AI is present.
            if (queryParams.Count > 0)
            {
                result.Append('?');
                for (int q = 0; q < queryParams.Count; q++)
                {
                    if (q > 0)
                    {
                        result.Append('&');
                    }
                    result.Append(queryParams[q]);
                }
            }

            return result.ToString();
        }

        #endregion

        #region Private — Parsing

        /// <summary>
        /// Parses a GS1 DataBar value: a raw 14-digit numeric string with no
        /// AI prefix, symbology prefix, or FNC1. The entire string encodes
        /// AI 01 (GTIN-14).
        /// </summary>
        private Gs1StringParseResult ParseDataBarValue(string input)
        {
            // Uses the loaded AI 01 definition; if the data has no AI 01, the input is reported as
            // not GS1.
            var aiLookup = GetAiLookup();
            if (!aiLookup.TryGetValue("01", out var gtinDef))
            {
                return Gs1StringParseResult.NotGs1("AI 01 definition not found.");
            }

            var element = ToElement(gtinDef, "01", input);

            // The result is always marked as plain DataBar, as the caller asked for that type.
            return Gs1StringParseResult.FullRead(
                new[] { element }, Gs1BarcodeType.Gs1DataBar);
        }

        /// <summary>
        /// Double-checked locking: the unlocked null check keeps later calls lock-free, and the
        /// second check inside the lock stops two threads from loading the data twice.
        /// </summary>
        private Dictionary<string, ElementString> GetAiLookup()
        {
            if (_aiLookupCache == null)
            {
                lock (_aiLookupCacheLock)
                {
                    if (_aiLookupCache == null)
                    {
                        _aiLookupCache = BuildAiLookup(_dataLoader.LoadApplicationIdentifiers());
                    }
                }
            }

            return _aiLookupCache;
        }

        /// <summary>
        /// Ordinal keys mean AI codes match exactly; entries without an AI are dropped, and for a
        /// duplicate AI the first definition in load order is kept.
        /// </summary>
        private static Dictionary<string, ElementString> BuildAiLookup(IList<ElementString> elementStrings)
        {
            var lookup = new Dictionary<string, ElementString>(StringComparer.Ordinal);
            foreach (var es in elementStrings)
            {
                if (!string.IsNullOrEmpty(es.applicationIdentifier) && !lookup.ContainsKey(es.applicationIdentifier))
                {
                    lookup[es.applicationIdentifier] = es;
                }
            }

            return lookup;
        }

        /// <summary>
        /// Total value length when every component has a fixed length, e.g. components of 1 and 17
        /// give 18; null when a separator is required, any component varies, or the total is zero.
        /// </summary>
        private static int? GetFixedValueLength(ElementString es)
        {
            // AIs that require a separator are always parsed as variable length, even if their
            // components look fixed.
            if (es.separatorRequired == true)
            {
                return null;
            }

            var total = 0;
            foreach (var comp in es.components)
            {
                if (!comp.fixedLength || comp.length == null)
                {
                    return null;
                }

                total += comp.length.Value;
            }

            return total > 0 ? total : (int?)null;
        }

        /// <summary>
        /// Sums fixed numeric component lengths up to and including the first one flagged as a
        /// check digit, e.g. [N1, N17 check digit] gives 18; a non-numeric, variable or unsized
        /// component before that, or no check-digit flag at all, gives null.
        /// </summary>
        private static int? GetCheckDigitComponentLength(ElementString es)
        {
            if (es.components == null)
            {
                return null;
            }

            var total = 0;
            foreach (var comp in es.components)
            {
                if (!comp.fixedLength || comp.length == null || comp.type != "N")
                {
                    return null;
                }

                total += comp.length.Value;
                if (comp.checkDigit == true)
                {
                    return total;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds element data from the definition and the parsed value; all parsers create their
        /// elements through this one method.
        /// </summary>
        private static Gs1ElementStringData ToElement(ElementString definition, string aiCode, string value)
        {
            return new Gs1ElementStringData(definition, value);
        }

        /// <summary>
        /// Tries to match a known AI code at the given position, longest code first.
        /// </summary>
        private static bool TryMatchAi(
            string data,
            int position,
            Dictionary<string, ElementString> aiLookup,
            out string aiCode,
            out ElementString definition)
        {
            // Candidate lengths longer than the remaining data are skipped, so a 2-digit tail can
            // still match a 2-digit AI.
            var remaining = data.Length - position;
            // Longest first, so when both a 4-digit code and its 2-digit start are known AIs, the
            // 4-digit code wins.
            foreach (var length in AiCodeLengths)
            {
                if (remaining < length)
                {
                    continue;
                }

                var candidate = data.Substring(position, length);
                if (aiLookup.TryGetValue(candidate, out definition))
                {
                    aiCode = candidate;
                    return true;
                }
            }

            aiCode = null;
            definition = null;
            return false;
        }

        /// <summary>
        /// Maps output types to their symbology identifiers; must stay the inverse of
        /// PrefixToBarcodeType so built data parses back to the same type.
        /// </summary>
        private static readonly Dictionary<Gs1BarcodeType, string> SymbologyPrefixes =
            new Dictionary<Gs1BarcodeType, string>
            {
                { Gs1BarcodeType.Gs1_128, "]C1" },
                { Gs1BarcodeType.Gs1DataMatrix, "]d2" },
                { Gs1BarcodeType.Gs1QRCode, "]Q3" },
                { Gs1BarcodeType.Gs1DataBarExpanded, "]e0" },
            };

        /// <summary>
        /// Ordinal lookup, so prefix case matters: "]D2" is not recognized while "]d2" is.
        /// </summary>
        private static readonly Dictionary<string, Gs1BarcodeType> PrefixToBarcodeType =
            new Dictionary<string, Gs1BarcodeType>(StringComparer.Ordinal)
            {
                { "]C1", Gs1BarcodeType.Gs1_128 },
                { "]d2", Gs1BarcodeType.Gs1DataMatrix },
                { "]Q3", Gs1BarcodeType.Gs1QRCode },
                { "]e0", Gs1BarcodeType.Gs1DataBarExpanded },
            };

        /// <summary>
        /// AIs written first in a Digital Link path, before any qualifier.
        /// </summary>
        private static readonly HashSet<string> PrimaryKeyAIs = new HashSet<string>(StringComparer.Ordinal)
        {
            "00", "01", "02", "8003", "8004", "8006", "8010", "8013", "8017", "8018", "414", "417"
        };

        /// <summary>
        /// AIs that follow the primary keys as path segments; AIs in neither set go to the query
        /// string.
        /// </summary>
        private static readonly HashSet<string> QualifierAIs = new HashSet<string>(StringComparer.Ordinal)
        {
            "10", "21", "22", "235", "8011", "254", "7040"
        };

        /// <summary>
        /// Order matters: TryMatchAi tries these lengths in sequence and stops at the first match.
        /// </summary>
        private static readonly int[] AiCodeLengths = new[] { 4, 3, 2 };

        /// <summary>
        /// Matches two to four digits in brackets; text in brackets with letters or more digits is
        /// treated as part of a value.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex HriPattern =
            new System.Text.RegularExpressions.Regex(@"\((\d{2,4})\)", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Each value is the trimmed text between one "(AI)" and the next, or the end of input,
        /// e.g. "(01) 09520123456788 (21) SN001" gives 01 = "09520123456788" and 21 = "SN001".
        /// </summary>
        private static Gs1StringParseResult ParseHri(string input, Dictionary<string, ElementString> aiLookup)
        {
            var elementStrings = new List<Gs1ElementStringData>();
            var matches = HriPattern.Matches(input);

            if (matches.Count == 0)
            {
                // Input that starts with "(" but has no bracketed 2–4 digit code is not treated as
                // GS1.
                return Gs1StringParseResult.NotGs1("Input starts with '(' but contains no valid AI codes in parentheses.");
            }

            for (int i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                var aiCode = match.Groups[1].Value;
                var valueStart = match.Index + match.Length;
                var valueEnd = i + 1 < matches.Count ? matches[i + 1].Index : input.Length;
                // Any text before the first match is ignored, and a value that itself contains
                // "(dd)" is split at that point.
                var value = input.Substring(valueStart, valueEnd - valueStart).Trim();

                // Parsing stops at the first unknown AI; everything from its "(" onward becomes
                // the unparsed remainder.
                if (!aiLookup.TryGetValue(aiCode, out var definition))
                {
                    // Unknown AI — return what we have as partial.
                    var unparsedRemainder = input.Substring(match.Index);

                    // With nothing recognized before the unknown AI, the whole input is rejected
                    // instead of returning an empty partial result.
                    if (elementStrings.Count == 0)
                    {
                        return Gs1StringParseResult.NotGs1(
                            "Unrecognized Application Identifier: (" + aiCode + ").");
                    }

                    return Gs1StringParseResult.Partial(
                        elementStrings,
                        "Unrecognized Application Identifier: (" + aiCode + ").",
                        unparsedRemainder);
                }

                elementStrings.Add(ToElement(definition, aiCode, value));
            }

            return Gs1StringParseResult.FullRead(elementStrings);
        }

        /// <summary>
        /// Consumes data left to right; effectiveType is accepted here, while results carry
        /// detectedType, the type taken from the prefix.
        /// </summary>
        private static Gs1StringParseResult ParseBarcodeData(
            string data,
            Dictionary<string, ElementString> aiLookup,
            Gs1BarcodeType? effectiveType,
            Gs1BarcodeType? detectedType)
        {
            var elementStrings = new List<Gs1ElementStringData>();
            int i = 0;

            while (i < data.Length)
            {
                // Skip group separators
                if (data[i] == GroupSeparator)
                {
                    i++;
                    continue;
                }

                // When no AI matches, parsing stops; earlier elements are kept as a partial
                // result.
                if (!TryMatchAi(data, i, aiLookup, out var aiCode, out var definition) || aiCode == null || definition == null)
                {
                    // Can't match any AI at this position
                    var remainder = data.Substring(i);
                    if (elementStrings.Count == 0)
                    {
                        return Gs1StringParseResult.NotGs1(
                            $"No recognized Application Identifier at position {i}.");
                    }

                    return Gs1StringParseResult.Partial(
                        elementStrings,
                        $"No recognized Application Identifier at position {i}.",
                        remainder,
                        detectedType);
                }

                i += aiCode.Length;

                // Determine value length
                int? valueLength = GetFixedValueLength(definition);
                string value;

                if (valueLength != null)
                {
                    // Too few characters left for a fixed-length value, e.g. AI 01 needing 14 with
                    // only 10 remaining.
                    if (i + valueLength.Value > data.Length)
                    {
                        var partialValue = data.Substring(i);
                        if (elementStrings.Count == 0)
                        {
                            return Gs1StringParseResult.NotGs1(
                                $"AI ({aiCode}) requires {valueLength.Value} characters " +
                                $"but only {data.Length - i} remain.");
                        }

                        return Gs1StringParseResult.Partial(
                            elementStrings,
                            $"AI ({aiCode}) requires {valueLength.Value} characters " +
                            $"but only {data.Length - i} remain.",
                            aiCode + partialValue,
                            detectedType);
                    }

                    value = data.Substring(i, valueLength.Value);
                    i += valueLength.Value;
                }
                else
                {
                    // Variable-length: find next GS separator or end of data
                    var gsIndex = data.IndexOf(GroupSeparator, i);
                    // Without a separator the variable-length value takes the rest of the data, so
                    // any AI after it would be read as part of the value.
                    if (gsIndex >= 0)
                    {
                        value = data.Substring(i, gsIndex - i);
                        i = gsIndex; // Will be skipped by the separator check at top of loop
                    }
                    else
                    {
                        value = data.Substring(i);
                        i = data.Length;
                    }
                }

                elementStrings.Add(ToElement(definition, aiCode, value));
            }

            // Reached only for data made up entirely of group separators, since other input either
            // yields an element or returns earlier.
            if (elementStrings.Count == 0)
            {
                return Gs1StringParseResult.NotGs1("No element strings could be extracted from the input.");
            }

            return Gs1StringParseResult.FullRead(elementStrings, detectedType);
        }

        /// <summary>
        /// Parses a GS1 Digital Link URI into element strings.
        /// Handles formats like https://id.gs1.org/01/09520000047931/21/21
        /// and https://example.com/01/09520000047931?21=21&amp;10=LOT-A
        /// </summary>
        private static Gs1StringParseResult ParseDigitalLinkUri(string input, Dictionary<string, ElementString> aiLookup)
        {
            var elementStrings = new List<Gs1ElementStringData>();

            // Parse the input as an absolute URI
            Uri uri;
            try
            {
                // A malformed URI throws UriFormatException, which is turned into a NotGs1 result.
                uri = new Uri(input, UriKind.Absolute);
            }
            catch (UriFormatException)
            {
                return Gs1StringParseResult.NotGs1("Input looks like a URL but is not a valid URI.");
            }

            // Parse path segments: /01/09520000047931/21/SERIAL
            var path = uri.AbsolutePath;
            // Empty entries are dropped, so double slashes or a trailing slash do not create empty
            // segments.
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < segments.Length; i++)
            {
                var aiCode = Uri.UnescapeDataString(segments[i]);

                // Segments before the first known AI, such as a path prefix in "/shop/01/...", are
                // skipped silently.
                if (aiLookup.TryGetValue(aiCode, out var definition))
                {
                    // This is an AI segment — the next segment is its value
                    if (i + 1 < segments.Length)
                    {
                        var value = Uri.UnescapeDataString(segments[i + 1]);
                        elementStrings.Add(ToElement(definition, aiCode, value));
                        // Advances past the value segment so it is not tested as an AI code on the
                        // next pass.
                        i++; // Skip the value segment
                    }
                    else
                    {
                        // AI with no value — incomplete
                        return Gs1StringParseResult.Partial(
                            elementStrings,
                            "AI (" + aiCode + ") in path has no corresponding value segment.",
                            detectedBarcodeType: Gs1BarcodeType.Gs1QRCode);
                    }
                }
                else if (elementStrings.Count > 0)
                {
                    // Non-AI segment after AI segments have been parsed — partial
                    return Gs1StringParseResult.Partial(
                        elementStrings,
                        "Unexpected path segment '" + aiCode + "' is not a recognized AI.",
                        detectedBarcodeType: Gs1BarcodeType.Gs1QRCode);
                }
            }

            // Parse query parameters: ?21=21&10=LOT-A
            var query = uri.Query;
            if (!string.IsNullOrEmpty(query))
            {
                // Remove leading '?'
                if (query.StartsWith("?", StringComparison.Ordinal))
                {
                    query = query.Substring(1);
                }

                var pairs = query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var pair in pairs)
                {
                    var eqIndex = pair.IndexOf('=');
                    // Pairs with no "=" or an empty name such as "=x" are skipped rather than
                    // failing the parse.
                    if (eqIndex <= 0)
                    {
                        continue;
                    }

                    var aiCode = Uri.UnescapeDataString(pair.Substring(0, eqIndex));
                    var value = Uri.UnescapeDataString(pair.Substring(eqIndex + 1));

                    // Only names that are known AI codes are accepted; any other query parameter,
                    // including ones unrelated to GS1, ends parsing with a partial result.
                    if (aiLookup.TryGetValue(aiCode, out var definition))
                    {
                        elementStrings.Add(ToElement(definition, aiCode, value));
                    }
                    else
                    {
                        // Unknown query parameter — partial result
                        return Gs1StringParseResult.Partial(
                            elementStrings,
                            "Query parameter '" + aiCode + "' is not a recognized Application Identifier.",
                            detectedBarcodeType: Gs1BarcodeType.Gs1QRCode);
                    }
                }
            }

            // E.g. a plain web address with no AI segments or parameters is reported as not GS1.
            if (elementStrings.Count == 0)
            {
                return Gs1StringParseResult.NotGs1("URI does not contain any recognized GS1 Application Identifiers.");
            }

            return Gs1StringParseResult.FullRead(elementStrings, Gs1BarcodeType.Gs1QRCode);
        }

        /// <summary>
        /// Mod-10 check digit with weight 3 on the rightmost digit and alternating 3,1 leftward,
        /// e.g. "0952012345678" sums to 102, giving (10 − 2) mod 10 = 8; the input must be ASCII
        /// digits only.
        /// </summary>
        private static char CalculateGs1CheckDigit(string digits)
        {
            int sum = 0;
            for (int i = digits.Length - 1; i >= 0; i--)
            {
                var value = digits[i] - '0';
                var fromRight = digits.Length - i;
                sum += value * (fromRight % 2 == 1 ? 3 : 1);
            }

            // The outer modulo maps a sum that is a multiple of 10 to check digit 0 instead of 10.
            var checkDigit = (10 - (sum % 10)) % 10;
            return (char)('0' + checkDigit);
        }

        /// <summary>
        /// Accepts only ASCII 0–9, unlike char.IsDigit, so full-width or other Unicode digits make
        /// normalization skip the value; an empty string returns true.
        /// </summary>
        private static bool ContainsOnlyDigits(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] < '0' || value[i] > '9')
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
