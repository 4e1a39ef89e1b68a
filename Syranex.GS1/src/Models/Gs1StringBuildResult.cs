/*
 * Immutable result of turning element values into an AI data string, built only through its
 * factory methods; Data and Errors are never null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Syranex.GS1.Models
{
    /// <summary>
    /// Result of converting element values into an AI data string.
    /// </summary>
    public class Gs1StringBuildResult
    {
        public bool IsValid { get; }

        public string Data { get; }

        public IReadOnlyList<Gs1ElementValidationError> Errors { get; }

        private Gs1StringBuildResult(bool isValid, string data, IReadOnlyList<Gs1ElementValidationError> errors)
        {
            IsValid = isValid;
            // Null inputs are normalised here, so every factory path yields non-null Data and
            // Errors.
            Data = data ?? string.Empty;
            Errors = errors ?? new List<Gs1ElementValidationError>();
        }

        public static Gs1StringBuildResult Success(string data)
        {
            return new Gs1StringBuildResult(true, data, new List<Gs1ElementValidationError>());
        }

        /// <summary>
        /// Keeps the built data but marks the result invalid, even when the error list turns out
        /// empty.
        /// </summary>
        public static Gs1StringBuildResult SuccessWithErrors(string data, IEnumerable<Gs1ElementValidationError> errors)
        {
            var errorList = (errors?.ToList()) ?? new List<Gs1ElementValidationError>();
            return new Gs1StringBuildResult(false, data ?? string.Empty, errorList);
        }

        /// <summary>
        /// Any partially built data is dropped: a failed build always has empty Data.
        /// </summary>
        public static Gs1StringBuildResult Failed(IEnumerable<Gs1ElementValidationError> errors)
        {
            var errorList = (errors?.ToList()) ?? new List<Gs1ElementValidationError>();
            return new Gs1StringBuildResult(false, string.Empty, errorList);
        }
    }
}
