using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Syranex.GS1.Interfaces;
using Syranex.GS1.Models;

namespace Syranex.GS1.Services
{
    /// <summary>
    /// Checks one AI value against its definition: presence, length, characters (the definition's
    /// regex, else the component character sets), check digits and date/time components.
    /// </summary>
    public class Gs1Validator : IGs1ElementValidator
    {
        /// <summary>GS1 AI encodable character set 82 (component type X).</summary>
        private const string Cset82 = "!\"%&'()*+,-./0123456789:;<=>?ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";

        /// <summary>GS1 AI encodable character set 39 (component type Y).</summary>
        private const string Cset39 = "#-/0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>GS1 AI encodable character set 64 (component type Z).</summary>
        private const string Cset64 = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz=";

        /// <summary>
        /// True for a component format made only of date/time letters, such as YYMMDD or HHMM.
        /// </summary>
        public static bool IsDateOrTimeFormat(string format)
        {
            return !string.IsNullOrWhiteSpace(format)
                && format.All(c => "YMDHS".IndexOf(char.ToUpperInvariant(c)) >= 0);
        }

        public Gs1ElementStringValidationResult ValidateElementString(ElementString elementString, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Gs1ElementStringValidationResult.Failed(new[] { new Gs1ElementValidationError(Gs1ElementValidationErrorCode.ValueRequired) });
            }

            var errors = new List<Gs1ElementValidationError>();
            var (min, max) = GetAllowedCharsRange(elementString);
            if (min > 0 && value.Length < min)
            {
                errors.Add(new Gs1LengthValidationError(Gs1ElementValidationErrorCode.LengthTooShort, value.Length, min, max));
            }
            else if (max > 0 && value.Length > max)
            {
                errors.Add(new Gs1LengthValidationError(Gs1ElementValidationErrorCode.LengthTooLong, value.Length, min, max));
            }

            if (!HasValidCharacters(elementString, value, errors.Count == 0))
            {
                errors.Add(new Gs1ElementValidationError(Gs1ElementValidationErrorCode.InvalidCharacters, elementString?.applicationIdentifier));
            }

            if (errors.Count == 0)
            {
                ValidateComponents(elementString, value, errors);
            }

            return errors.Count == 0 ? Gs1ElementStringValidationResult.Valid() : Gs1ElementStringValidationResult.Failed(errors);
        }

        /// <summary>
        /// E.g. "14 numeric characters" or "1 - 20 alphanumeric characters", plus " (see YYMMDD
        /// convention)" for a date component. Texts holding {0}/{1} get the minimum and maximum.
        /// Empty when the definition has no components.
        /// </summary>
        public string GetValueRangeAndFormat(ElementString elementString, string numericFormatText, string alphaNumericFormatText, string charactersText)
        {
            var components = elementString?.components;
            if (components == null || components.Length == 0)
            {
                return string.Empty;
            }

            var (min, max) = GetAllowedCharsRange(elementString);
            var range = min == max ? max.ToString(CultureInfo.InvariantCulture) : string.Format(CultureInfo.InvariantCulture, "{0} - {1}", min, max);
            var kind = components.All(c => c.type == "N") ? numericFormatText : alphaNumericFormatText;
            var text = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", range, kind, charactersText);

            var dateComponent = components.FirstOrDefault(c => IsDateOrTimeFormat(c.format));
            if (dateComponent != null)
            {
                text += " (see " + dateComponent.format + " convention)";
            }

            try
            {
                return string.Format(CultureInfo.InvariantCulture, text, min, max);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        /// <summary>
        /// Sums the components: a mandatory fixed one adds its length to both bounds, a mandatory
        /// variable one adds 1 to the minimum, an optional one adds nothing to the minimum.
        /// (0, 0) when the definition has no components.
        /// </summary>
        public (int resultMin, int resultMax) GetAllowedCharsRange(ElementString elementString)
        {
            int min = 0, max = 0;
            foreach (var component in elementString?.components ?? Array.Empty<ElementStringComponents>())
            {
                var length = component.length ?? 0;
                max += length;
                if (!component.optional)
                {
                    min += component.fixedLength ? length : Math.Min(1, length);
                }
            }

            return (min, max);
        }

        /// <summary>
        /// The regex is matched only when the length is right, as it fixes the lengths too; otherwise
        /// only the characters are checked.
        /// </summary>
        private static bool HasValidCharacters(ElementString elementString, string value, bool lengthIsValid)
        {
            if (lengthIsValid && !string.IsNullOrEmpty(elementString?.regex))
            {
                return Regex.IsMatch(value, "^(?:" + elementString.regex + ")$");
            }

            var components = elementString?.components;
            if (components == null || components.Length == 0)
            {
                return true;
            }

            var allowed = components.All(c => c.type == "N") ? "0123456789" : Cset82;
            return value.All(c => allowed.IndexOf(c) >= 0);
        }

        /// <summary>
        /// Walks the components while their start offset is known (all earlier ones fixed-length)
        /// and checks each one's characters, check digit and date/time fields.
        /// </summary>
        private static void ValidateComponents(ElementString elementString, string value, List<Gs1ElementValidationError> errors)
        {
            var offset = 0;
            foreach (var component in elementString?.components ?? Array.Empty<ElementStringComponents>())
            {
                if (offset >= value.Length)
                {
                    return;
                }

                var length = component.length ?? (value.Length - offset);
                var segment = value.Substring(offset, Math.Min(length, value.Length - offset));
                var ai = elementString.applicationIdentifier;

                if (!segment.All(c => ComponentCharset(component.type).IndexOf(c) >= 0))
                {
                    errors.Add(new Gs1ElementValidationError(Gs1ElementValidationErrorCode.InvalidCharacters, ai));
                    return;
                }

                if (component.checkDigit == true && segment.Length == length && !HasValidCheckDigit(segment))
                {
                    errors.Add(new Gs1ElementValidationError(Gs1ElementValidationErrorCode.CheckDigitInvalid, ai));
                }

                if (IsDateOrTimeFormat(component.format) && !IsValidDateTime(segment, component.format))
                {
                    errors.Add(new Gs1ElementValidationError(Gs1ElementValidationErrorCode.InvalidDateValue, ai));
                }

                if (!component.fixedLength)
                {
                    return;
                }

                offset += length;
            }
        }

        private static string ComponentCharset(string type)
        {
            switch (type)
            {
                case "N": return "0123456789";
                case "Y": return Cset39;
                case "Z": return Cset64;
                default: return Cset82;
            }
        }

        /// <summary>
        /// Modulo-10 check: weights 3,1,3,... from the digit left of the check digit leftwards.
        /// </summary>
        private static bool HasValidCheckDigit(string digits)
        {
            var sum = 0;
            for (int i = digits.Length - 2, weight = 3; i >= 0; i--, weight = 4 - weight)
            {
                sum += (digits[i] - '0') * weight;
            }

            return (10 - sum % 10) % 10 == digits[digits.Length - 1] - '0';
        }

        /// <summary>
        /// Reads the format in two-letter fields (YY, MM, DD, HH, MM, SS; an MM after HH is minutes).
        /// Only the fields the value holds are checked; DD may be 00 (end of month). A 2-digit year
        /// is taken as 20YY.
        /// </summary>
        private static bool IsValidDateTime(string segment, string format)
        {
            format = format.ToUpperInvariant();
            int year = 2000, month = 1;
            var afterHour = false;
            for (int i = 0; i + 1 < format.Length && i + 1 < segment.Length; i += 2)
            {
                var field = int.Parse(segment.Substring(i, 2), CultureInfo.InvariantCulture);
                switch (format.Substring(i, 2))
                {
                    case "YY":
                        year = 2000 + field;
                        break;
                    case "MM":
                        if (afterHour ? field > 59 : field < 1 || field > 12)
                        {
                            return false;
                        }

                        month = afterHour ? month : field;
                        break;
                    case "DD":
                        if (field > DateTime.DaysInMonth(year, month))
                        {
                            return false;
                        }

                        break;
                    case "HH":
                        afterHour = true;
                        if (field > 23)
                        {
                            return false;
                        }

                        break;
                    case "SS":
                        if (field > 59)
                        {
                            return false;
                        }

                        break;
                }
            }

            return true;
        }
    }
}
