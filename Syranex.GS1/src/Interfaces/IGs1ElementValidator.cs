using Syranex.GS1.Models;

namespace Syranex.GS1.Interfaces
{
    /// <summary>
    /// Service responsible for validating individual GS1 element strings
    /// </summary>
    public interface IGs1ElementValidator
    {
        /// <summary>
        /// Validates an element string
        /// </summary>
        /// <param name="elementString">Element string definition</param>
        /// <param name="value">Value to validate</param>
        /// <returns>Validation result</returns>
        Gs1ElementStringValidationResult ValidateElementString(ElementString elementString, string value);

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
    }
}
