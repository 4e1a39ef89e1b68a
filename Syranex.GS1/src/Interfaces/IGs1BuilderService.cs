using Syranex.GS1.Models;
using System.Collections.Generic;
using System.Globalization;

namespace Syranex.GS1.Interfaces
{
    /// <summary>
    /// Service responsible for building GS1 barcode strings from element strings
    /// </summary>
    public interface IGs1BuilderService
    {
        /// <summary>
        /// Validates an entire element string
        /// </summary>
        /// <param name="elementStringData">Element string data</param>
        /// <param name="culture">Culture for localization</param>
        /// <returns>Validation result</returns>
        Gs1ElementStringValidationResult ValidateElementString(Gs1ElementStringData elementStringData, CultureInfo culture = null);

        /// <summary>
        /// Validates an entire element string using a CLDR culture name
        /// </summary>
        /// <param name="elementStringData">Element string data</param>
        /// <param name="cultureName">CLDR culture name</param>
        /// <returns>Validation result</returns>
        Gs1ElementStringValidationResult ValidateElementStringByCultureName(Gs1ElementStringData elementStringData, string cultureName);

        /// <summary>
        /// Validates an element string value
        /// </summary>
        /// <param name="elementString">Element string definition</param>
        /// <param name="value">Value to validate</param>
        /// <param name="culture">Culture for localization</param>
        /// <returns>Validation result</returns>
        Gs1ElementStringValidationResult ValidateElementString(ElementString elementString, string value, CultureInfo culture = null);

        /// <summary>
        /// Validates an element string value using a CLDR culture name
        /// </summary>
        /// <param name="elementString">Element string definition</param>
        /// <param name="value">Value to validate</param>
        /// <param name="cultureName">CLDR culture name</param>
        /// <returns>Validation result</returns>
        Gs1ElementStringValidationResult ValidateElementStringByCultureName(ElementString elementString, string value, string cultureName);

        /// <summary>
        /// Normalizes check digit value for validation
        /// </summary>
        /// <param name="elementStringData">Element string element string data</param>
        void NormalizeCheckDigitValue(Gs1ElementStringData elementStringData);

        /// <summary>
        /// Gets the value range and format for an element string
        /// </summary>
        /// <param name="elementString">Element string being validated</param>
        /// <param name="numericFormatText">Format text for numeric values</param>
        /// <param name="alphaNumericFormatText">Format text for alphanumeric values</param>
        /// <param name="charactersText">Format text for character length</param>
        /// <returns>Value range and format description</returns>
        string GetValueRangeAndFormat(ElementString elementString, string numericFormatText, string alphaNumericFormatText, string charactersText);

        /// <summary>
        /// Gets the allowed character range for an element string
        /// </summary>
        /// <param name="elementString">Element string definition</param>
        /// <returns>Tuple of (minimum length, maximum length)</returns>
        (int resultMin, int resultMax) GetAllowedCharsRange(ElementString elementString);

        /// <summary>
        /// Checks if the character range is variable length
        /// </summary>
        /// <param name="characterRange">Character range description</param>
        /// <returns>True if variable length, false otherwise</returns>
        bool IsVariableLength(string characterRange);

        /// <summary>
        /// Validates a complete GS1 string
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate</param>
        /// <param name="culture">Culture for localization</param>
        /// <returns>Tuple of (isValid, errorMessage)</returns>
        (bool isValid, string errorMessage) ValidateCompleteString(IList<Gs1ElementStringData> elementStrings, CultureInfo culture = null);

        /// <summary>
        /// Validates a complete GS1 string using a CLDR culture name
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate</param>
        /// <param name="cultureName">CLDR culture name</param>
        /// <returns>Tuple of (isValid, errorMessage)</returns>
        (bool isValid, string errorMessage) ValidateCompleteStringByCultureName(IList<Gs1ElementStringData> elementStrings, string cultureName);

        /// <summary>
        /// Validates a complete GS1 string with detailed error information
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate</param>
        /// <param name="culture">Culture for localization</param>
        /// <returns>Tuple of (isValid, errorMessage, fieldIdentifier)</returns>
        (bool isValid, string errorMessage, string fieldIdentifier) ValidateCompleteStringDetailed(IList<Gs1ElementStringData> elementStrings, CultureInfo culture = null);

        /// <summary>
        /// Validates a complete GS1 string with detailed error information and translation success tracking
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate</param>
        /// <param name="culture">Culture for localization</param>
        /// <returns>Tuple of (isValid, errorMessage, fieldIdentifier, wasTranslated)</returns>
        (bool isValid, string errorMessage, string fieldIdentifier, bool wasTranslated) ValidateCompleteStringDetailedWithDefaultUntranslatedError(IList<Gs1ElementStringData> elementStrings, CultureInfo culture = null);

        /// <summary>
        /// Validates a complete GS1 string with detailed error information using a CLDR culture name
        /// </summary>
        /// <param name="elementStrings">List of element strings to validate</param>
        /// <param name="cultureName">CLDR culture name</param>
        /// <returns>Tuple of (isValid, errorMessage, fieldIdentifier, wasTranslated)</returns>
        (bool isValid, string errorMessage, string fieldIdentifier, bool wasTranslated) ValidateCompleteStringDetailedWithDefaultUntranslatedErrorByCultureName(IList<Gs1ElementStringData> elementStrings, string cultureName);

        /// <summary>
        /// Builds a GS1 string from element strings
        /// </summary>
        /// <param name="elementStrings">List of element strings</param>
        /// <param name="barcodeType">Output barcode type</param>
        /// <param name="mode">Output mode</param>
        /// <param name="includeSymbologyPrefix">Whether to include symbology prefix</param>
        /// <param name="digitalLinkBaseUrl">Base URL for digital-link encoding</param>
        /// <param name="spacingMode">Display spacing mode. Healthcare removes spaces after (01),(8013),(8014),(8017),(8018),(8110),(8112).</param>
        /// <param name="isMultiLine">Whether the output should be formatted for multi-line display (replaces AI spaces with newlines)</param>
        /// <returns>Output string result</returns>
        Gs1StringBuildResult BuildString(IList<Gs1ElementStringData> elementStrings, Gs1BarcodeType barcodeType, Gs1StringBuildMode mode, bool includeSymbologyPrefix = false, string digitalLinkBaseUrl = null, Gs1HriSpacingMode spacingMode = Gs1HriSpacingMode.Standard, bool isMultiLine = false);

        /// <summary>
        /// Parses a GS1 string data
        /// </summary>
        /// <param name="input">Input string to parse</param>
        /// <param name="barcodeType">Detected barcode type</param>
        /// <returns>Output string result</returns>
        Gs1StringParseResult ParseString(string input, Gs1BarcodeType? barcodeType = null);

        /// <summary>
        /// Builds mask text for an element string definition.
        /// Masked = '#0#', Multiline = '#0\n#', PackedMasked = '#0' + length + '#'
        /// </summary>
        string BuildMaskText(ElementString definition);

        /// <summary>
        /// Builds mask text for an element string definition with culture support
        /// </summary>
        /// <param name="definition">Element string definition</param>
        /// <param name="culture">Culture for localization</param>
        /// <returns>Mask text</returns>
        string BuildMaskText(ElementString definition, CultureInfo culture);

        /// <summary>
        /// Adds mask text to an element string data
        /// </summary>
        /// <param name="elementString">Element string data to add mask to</param>
        void AddMaskText(Gs1ElementStringData elementString);

        /// <summary>
        /// Adds mask text to an element string data with culture support
        /// </summary>
        /// <param name="elementString">Element string data to add mask to</param>
        /// <param name="culture">Culture for localization</param>
        void AddMaskText(Gs1ElementStringData elementString, CultureInfo culture);

        /// <summary>
        /// Adds mask text to an element string data using a CLDR culture name
        /// </summary>
        /// <param name="elementString">Element string data to add mask to</param>
        /// <param name="cultureName">CLDR culture name</param>
        void AddMaskTextByCultureName(Gs1ElementStringData elementString, string cultureName);
    }
}
