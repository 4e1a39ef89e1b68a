/*
 * Validation error that adds the measured length and the allowed minimum and maximum to an error
 * code; this constructor leaves the AI identifier unset.
 */
namespace Syranex.GS1.Models
{
    /// <summary>
    /// Specialized validation error carrying concrete length bounds.
    /// </summary>
    public class Gs1LengthValidationError : Gs1ElementValidationError
    {
        public int ActualLength { get; }

        public int MinLength { get; }

        public int MaxLength { get; }

        public Gs1LengthValidationError(
            Gs1ElementValidationErrorCode errorCode,
            int actualLength,
            int minLength,
            int maxLength)
            : base(errorCode)
        {
            ActualLength = actualLength;
            MinLength = minLength;
            MaxLength = maxLength;
        }
    }
}
