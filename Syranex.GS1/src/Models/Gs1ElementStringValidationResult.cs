/*
 * Immutable outcome of validating element values, built only through its factory methods. Validity
 * is derived from the error list rather than passed in, so Failed with a null or empty error list
 * still yields IsValid true. Null inputs become empty lists, so Errors and ErrorMessages are never
 * null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Syranex.GS1.Models
{
    /// <summary>
    /// Validation result for one or more AI element values.
    /// </summary>
    public class Gs1ElementStringValidationResult
    {
        /// <summary>
        /// Gets a value indicating whether no validation errors were returned.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Gets semantic validation errors.
        /// </summary>
        public IReadOnlyList<Gs1ElementValidationError> Errors { get; }

        /// <summary>
        /// Gets user-facing error messages.
        /// </summary>
        public IReadOnlyList<string> ErrorMessages { get; }

        /// <summary>
        /// Private so that IsValid can only come from the factory rules.
        /// </summary>
        private Gs1ElementStringValidationResult(bool isValid, IReadOnlyList<Gs1ElementValidationError> errors, IReadOnlyList<string> errorMessages)
        {
            IsValid = isValid;
            Errors = errors;
            ErrorMessages = errorMessages;
        }

        public static Gs1ElementStringValidationResult Valid()
        {
            return new Gs1ElementStringValidationResult(
                isValid: true,
                errors: new List<Gs1ElementValidationError>(),
                errorMessages: new List<string>());
        }

        public static Gs1ElementStringValidationResult Failed(IEnumerable<Gs1ElementValidationError> errors)
        {
            // ToList takes a snapshot, so later changes to the caller's sequence do not affect the
            // result.
            var errorList = (errors?.ToList()) ?? new List<Gs1ElementValidationError>();
            return new Gs1ElementStringValidationResult(
                isValid: errorList.Count == 0,
                errors: errorList,
                errorMessages: new List<string>());
        }

        public static Gs1ElementStringValidationResult Failed(
            IEnumerable<Gs1ElementValidationError> errors,
            IEnumerable<string> errorMessages)
        {
            var errorList = (errors?.ToList()) ?? new List<Gs1ElementValidationError>();
            // Messages are kept independently of errors: their counts need not match, and messages
            // never affect IsValid.
            var messageList = (errorMessages?.ToList()) ?? new List<string>();
            return new Gs1ElementStringValidationResult(
                isValid: errorList.Count == 0,
                errors: errorList,
                errorMessages: messageList);
        }
    }
}
