/*
 * String-level arithmetic for label counters: each method parses its string arguments into
 * NumericValue with the given base sequence, works on those, and returns a string, a bool or a
 * count. Increment with a range wraps the result inside min..max and reports how many wraps
 * occurred. The step counter walks from start to end to size a run of labels.
 * GetBaseSequenceByType supplies the standard alphabets, and the exception classes report bad
 * sequences, values with foreign symbols and results below zero.
 */
using System;
using System.Linq;
using PrintEngine.UDF.Enumerations;

namespace PrintEngine.UDF.Databinding.SerializedData
{
    public static class StringMath {
        /// <summary>
        /// Count returned when no end is given and no limit is set.
        /// </summary>
        private const int MaxNumberOfLabels = 10000;

        /// <summary>
        /// Keeps the first occurrence of each character, in order, so any non-empty result passes
        /// IsValidBase.
        /// </summary>
        public static string TrimToBaseSequence(string str) {
            return new string(str.Distinct().ToArray());
        }

        /// <summary>
        /// Digit range check used by Normalize: a digit must be below notationBase, non-negative
        /// unless it is the head digit, and non-zero in bijective notation.
        /// </summary>
        public static bool IsNormalized(int digit, int notationBase, bool hasZero, bool headDigit) {
            if (digit >= notationBase)
                return false;

            if (!headDigit && digit < 0)
                return false;

            if (!hasZero && digit == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Unbounded: "Z" + 1 with A..Z gives "AA", decimal "99" + 1 gives "100", and going below
        /// zero throws NegativeResultException.
        /// </summary>
        public static string Increment(string value, int increment, string baseSequence) {
            NumericValue numericValue = new NumericValue(value, baseSequence);
            numericValue.Add(increment);
            return numericValue.GetStringValue();
        }

        /// <summary>
        /// A zero increment returns value untouched, skipping validation and leaving overflow
        /// unchanged. Example with A..Z and "Y", 3, "A", "Z": Y+3 is AB, one wrap of 26 gives "B",
        /// and overflow is 1.
        /// </summary>
        public static string Increment(string value, int increment, string minValue, string maxValue, string baseSequence, ref int overflow) {
            if (increment == 0) return value;

            NumericValue valueToDecrement = new NumericValue(value, baseSequence);
            NumericValue minNumericValue = new NumericValue(minValue, baseSequence);
            NumericValue maxNumericValue = new NumericValue(maxValue, baseSequence);

            valueToDecrement.Add(increment);
            overflow = valueToDecrement.TrimToRange(minNumericValue, maxNumericValue);

            return valueToDecrement.GetStringValue();
        }

        /// <summary>
        /// Rejects null, empty and any repeated character, because a repeat would make symbol
        /// lookup ambiguous.
        /// </summary>
        public static bool IsValidBase(string baseSequence) {
            if (string.IsNullOrEmpty(baseSequence))
                return false;

            for(int i = 0; i < baseSequence.Length; i++)
                for(int j = i + 1; j < baseSequence.Length; j++)
                    if (baseSequence[i] == baseSequence[j])
                        return false;

            return true;
        }

        /// <summary>
        /// An empty value passes and parses as zero.
        /// </summary>
        public static bool IsValidValueAgainstBase(string value, string baseSequence) {
            if (!IsValidBase(baseSequence))
                throw new InvalidBaseSequenceException(baseSequence);

            if (value == null)
                throw new ArgumentNullException("value");

            foreach (char c in value) {
                if (!baseSequence.Contains(c))
                    return false;
            }

            return true;
        }

        public static bool LessOrEqualThan(string firstValue, string secondValue, string baseSequence) {
            NumericValue firstNumericValue = new NumericValue(firstValue, baseSequence);
            NumericValue secondNumericValue = new NumericValue(secondValue, baseSequence);

            return NumericValue.Compare(firstNumericValue, secondNumericValue) <= 0;
        }

        public static bool LessThan(string firstValue, string secondValue, string baseSequence) {
            NumericValue firstNumericValue = new NumericValue(firstValue, baseSequence);
            NumericValue secondNumericValue = new NumericValue(secondValue, baseSequence);

            return NumericValue.Compare(firstNumericValue, secondNumericValue) < 0;
        }

        /// <summary>
        /// Counts the values start, start+step, ... that are not above end, capped by resultLimit.
        /// Example in decimal from "1" to "10" with step 3: 1, 4, 7, 10 gives 4. A non-positive
        /// step returns 1, and an empty end returns resultLimit or MaxNumberOfLabels without
        /// parsing.
        /// </summary>
        public static int CalculateNumberOfStepsFromStartEndStep(string start, string end, int step, string baseSequence, int? resultLimit) {
            int result = 0;

            if (step <= 0)
                return 1;

            if (string.IsNullOrEmpty(end)) {
                result = resultLimit == null ? MaxNumberOfLabels : (int)resultLimit;
                return result;
            }

            NumericValue startValue = new NumericValue(start, baseSequence);
            NumericValue endValue = new NumericValue(end, baseSequence);
            // nextNumericValue is the same object as startValue, or endValue after the swap, so
            // the loop advances it in place.
            NumericValue nextNumericValue = startValue;

            // Swaps the bounds so counting always runs upward from the smaller one.
            if (NumericValue.Compare(endValue, startValue) < 0) {
                nextNumericValue = endValue;
                endValue = startValue;
            }

            while (NumericValue.Compare(nextNumericValue, endValue) <= 0 && (resultLimit == null || resultLimit > result)) {
                nextNumericValue.Add(step);
                result++;
            }

            return result;
        }

        /// <summary>
        /// Every sequence except the alphabetic one starts with '0' and so is positional;
        /// alphabetic is bijective. Custom and Constant give an empty string, which IsValidBase
        /// rejects, so callers using those types need their own sequence.
        /// </summary>
        public static string GetBaseSequenceByType(BaseSequenceType baseSequenceType) {
            switch (baseSequenceType) {
                case BaseSequenceType.Numeric:
                    return "0123456789";
                case BaseSequenceType.Alphabetic:
                    return "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                case BaseSequenceType.AlphaNumeric:
                    return "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                case BaseSequenceType.Hex:
                    return "0123456789ABCDEF";
                case BaseSequenceType.Octal:
                    return "01234567";
                case BaseSequenceType.Binary:
                    return "01";
                case BaseSequenceType.Custom:
                    return string.Empty;
                case BaseSequenceType.Constant:
                    return string.Empty;
                default:
                    throw new ArgumentException("Unknown BaseSequenceType enum value.", "baseSequenceType");
            }
        }
    }

    public class StringMathException : Exception {
        public StringMathException() { }
        public StringMathException(string message) : base(message) { }
        public StringMathException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Derives from Exception directly, so catching StringMathException does not catch it.
    /// </summary>
    public class DifferentNotationsException : Exception {
        public DifferentNotationsException() { }
    }

    /// <summary>
    /// Holds the rejected sequence.
    /// </summary>
    public class InvalidBaseSequenceException : StringMathException {
        public readonly string BaseSequence;

        public InvalidBaseSequenceException(string baseSequence) {
            this.BaseSequence = baseSequence;
        }
    }

    /// <summary>
    /// Holds the value that contained a symbol outside the sequence, together with that sequence.
    /// </summary>
    public class InvalidArgumentException : StringMathException {
        public readonly string BaseSequence;
        public readonly string Value;

        public InvalidArgumentException(string value, string baseSequence) {
            this.Value = value;
            this.BaseSequence = baseSequence;
        }
    }

    /// <summary>
    /// Thrown by GetStringValue when the result is below what the notation can write.
    /// </summary>
    public class NegativeResultException : StringMathException {
        public NegativeResultException() : base() { }
    }
}
