namespace Syranex.GS1.Models
{
    /// <summary>
    /// Machine-readable validation error.
    /// </summary>
    public class Gs1ElementValidationError
    {
        public Gs1ElementValidationErrorCode ErrorCode { get; }

        /// <summary>
        /// Gets the AI involved in the error, when known.
        /// </summary>
        public string ApplicationIdentifier { get; }

        /// <summary>
        /// ApplicationIdentifier stays null when the AI is not known.
        /// </summary>
        public Gs1ElementValidationError(Gs1ElementValidationErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public Gs1ElementValidationError(Gs1ElementValidationErrorCode errorCode, string applicationIdentifier)
        {
            ErrorCode = errorCode;
            ApplicationIdentifier = applicationIdentifier;
        }
    }
}
