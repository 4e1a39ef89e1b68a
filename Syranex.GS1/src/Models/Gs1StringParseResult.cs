using System.Collections.Generic;
using System.Linq;

namespace Syranex.GS1.Models
{
    /// <summary>
    /// Result of parsing a concatenated GS1 data string into element strings.
    /// </summary>
    public class Gs1StringParseResult
    {
        /// <summary>
        /// Gets the parse completion status.
        /// </summary>
        public Gs1StringParseStatus Status { get; }

        /// <summary>
        /// Gets a value indicating whether the input was fully parsed and valid.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Gets parsed elements in input order.
        /// </summary>
        public IReadOnlyList<Gs1ElementStringData> Elements { get; }

        /// <summary>
        /// Gets the detected barcode/application-system type, when available.
        /// </summary>
        public Gs1BarcodeType? DetectedBarcodeType { get; }

        /// <summary>
        /// Gets the user-facing parse error when parsing is partial or fails.
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Gets the unparsed suffix when partial parsing succeeded up to a point.
        /// </summary>
        public string UnparsedRemainder { get; }

        /// <summary>
        /// Gets semantic validation errors from element validation.
        /// </summary>
        public IReadOnlyList<Gs1ElementValidationError> Errors { get; }

        private Gs1StringParseResult(
            Gs1StringParseStatus status,
            bool isValid,
            IReadOnlyList<Gs1ElementStringData> elements,
            Gs1BarcodeType? detectedBarcodeType,
            string errorMessage,
            string unparsedRemainder,
            IReadOnlyList<Gs1ElementValidationError> errors)
        {
            Status = status;
            IsValid = isValid;
            // Elements and Errors are never null; ErrorMessage and UnparsedRemainder may be.
            Elements = elements ?? new List<Gs1ElementStringData>();
            DetectedBarcodeType = detectedBarcodeType;
            ErrorMessage = errorMessage;
            UnparsedRemainder = unparsedRemainder;
            Errors = errors ?? new List<Gs1ElementValidationError>();
        }

        public static Gs1StringParseResult FullRead(
            IEnumerable<Gs1ElementStringData> elements,
            Gs1BarcodeType? detectedBarcodeType = null)
        {
            return new Gs1StringParseResult(
                Gs1StringParseStatus.FullRead,
                isValid: true,
                elements: (elements?.ToList()) ?? new List<Gs1ElementStringData>(),
                detectedBarcodeType: detectedBarcodeType,
                errorMessage: null,
                unparsedRemainder: null,
                errors: null);
        }

        public static Gs1StringParseResult FullReadWithErrors(
            IEnumerable<Gs1ElementStringData> elements,
            IEnumerable<Gs1ElementValidationError> errors,
            Gs1BarcodeType? detectedBarcodeType = null)
        {
            // Status is FullRead but IsValid is false, so callers must check both to tell parse
            // success from validation success.
            return new Gs1StringParseResult(
                Gs1StringParseStatus.FullRead,
                isValid: false,
                elements: (elements?.ToList()) ?? new List<Gs1ElementStringData>(),
                detectedBarcodeType: detectedBarcodeType,
                errorMessage: null,
                unparsedRemainder: null,
                errors: (errors?.ToList()) ?? new List<Gs1ElementValidationError>());
        }

        public static Gs1StringParseResult Partial(
            IEnumerable<Gs1ElementStringData> elements,
            string errorMessage,
            string unparsedRemainder = null,
            Gs1BarcodeType? detectedBarcodeType = null)
        {
            // Errors is left empty here; the problem is reported only through ErrorMessage and
            // UnparsedRemainder.
            return new Gs1StringParseResult(
                Gs1StringParseStatus.PartialRead,
                isValid: false,
                elements: (elements?.ToList()) ?? new List<Gs1ElementStringData>(),
                detectedBarcodeType: detectedBarcodeType,
                errorMessage: errorMessage,
                unparsedRemainder: unparsedRemainder,
                errors: null);
        }

        public static Gs1StringParseResult NotGs1(string errorMessage = null)
        {
            return new Gs1StringParseResult(
                Gs1StringParseStatus.NotGs1String,
                isValid: false,
                elements: new List<Gs1ElementStringData>(),
                detectedBarcodeType: null,
                errorMessage: errorMessage ?? "The input is not a recognized GS1 string.",
                unparsedRemainder: null,
                errors: null);
        }
    }
}
