/*
 * Holds a non-negative integer written in any digit alphabet and does carry-based arithmetic on
 * it. The digit string is parsed into a list of ints, least significant first. A sequence starting
 * with '0' gives ordinary positional notation; any other gives bijective notation, where digits
 * run from 1 to the sequence length with no zero, so "Z" + 1 is "AA". Add, Substract and
 * TrimToRange change digits in place without carrying and clear the normalized flag. Normalize
 * then pushes carries and borrows, and Compare and GetStringValue call it before they read any
 * digit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrintEngine.UDF.Databinding.SerializedData
{
    internal class NumericValue
    {
        /// <summary>
        /// Digits with the least significant at index 0; between normalizations a digit may be out
        /// of range or negative.
        /// </summary>
        private readonly List<int> _value;
        private readonly string _baseSequence;
        /// <summary>
        /// Equals the sequence length for zero-based sequences and is one more for bijective ones,
        /// so the top symbol's value stays below it.
        /// </summary>
        private readonly int _notationBase;
        private readonly bool _hasZero;
        /// <summary>
        /// Cleared by every mutation; Normalize returns at once while it is set.
        /// </summary>
        public bool _isNormalized;

        /// <summary>
        /// Normalizes both values, then decides by the sign of the head digit, then by digit count,
        /// then by the first differing digit from the top. Only the sign of the result matters,
        /// since a digit difference such as 7 - 3 is returned as 4. Both arguments are modified.
        /// </summary>
        public static int Compare(NumericValue firstValue, NumericValue secondValue)
        {
            firstValue.Normalize();
            secondValue.Normalize();

            // An empty list stands for zero in bijective notation; a 0 digit lets the index
            // lookups below work.
            if (firstValue._value.Count == 0)
                firstValue._value.Add(0);
            if (secondValue._value.Count == 0)
                secondValue._value.Add(0);

            if (firstValue._value[firstValue._value.Count-1] < 0 && secondValue._value[secondValue._value.Count - 1] >= 0)
                return -1;

            if (firstValue._value[firstValue._value.Count - 1] >= 0 && secondValue._value[secondValue._value.Count - 1] < 0)
                return 1;

            if (firstValue._value.Count < secondValue._value.Count)
                return -1;

            if (firstValue._value.Count > secondValue._value.Count)
                return 1;

            for (int i = firstValue._value.Count - 1; i >= 0; i--)
            {
                int digitComparison = firstValue._value[i] - secondValue._value[i];
                if (digitComparison != 0)
                    return digitComparison;
            }

            return 0;
        }

        private void TrimZeroes()
        {
            while (_value.Count > 0 && _value[_value.Count - 1] == 0)
                _value.RemoveAt(_value.Count - 1);
        }

        /// <summary>
        /// Carries and borrows run from the lowest digit up, so each digit's excess lands on the
        /// next one before that one is checked. Only the head digit may stay negative, which marks
        /// a negative total.
        /// </summary>
        private void Normalize()
        {
            if (_isNormalized) return;

            // Equals the sequence length in both notations, which is what one position is worth
            // relative to the one below it.
            int nativeBase = _notationBase - (_hasZero ? 0 : 1);

            if (_value.Count == 0)
            {
                if (_hasZero)
                {
                    _value.Add(0);
                }
            }
            else
            {
                TrimZeroes();

                for (int i = 0; i < _value.Count; i++)
                {
                    while (!(StringMath.IsNormalized(_value[i], _notationBase, _hasZero, i + 1 == _value.Count)))
                    {
                        // Decimal example: [13] becomes [3, 1]. Bijective A..Z example: 52 gives
                        // quotient 2 and digit 0, which the zero step below turns into 26 with one
                        // less carried, yielding "AZ".
                        while (_value[i] >= _notationBase)
                        {
                            if (i + 1 == _value.Count)
                                _value.Add(0);

                            int quotitent = _value[i] / nativeBase;
                            _value[i] -= quotitent * nativeBase;
                            _value[i + 1] += quotitent;
                        }

                        if (_value[i] < 0)
                        {
                            if (i + 1 == _value.Count)
                            {
                                break;
                            }
                            // Rounds the borrow up so the digit lands in 0..nativeBase-1: decimal
                            // -3 borrows 1 and becomes 7, and -10 borrows 1 and becomes 0.
                            int quotitent = (-_value[i] / nativeBase);
                            if (_value[i] % nativeBase < 0)
                                quotitent++;

                            _value[i] += quotitent * nativeBase;
                            _value[i + 1] -= quotitent;
                        }

                        // Bijective digits cannot be 0: a leading zero is dropped, otherwise the
                        // digit takes one from the next position and becomes nativeBase.
                        if (!_hasZero && _value[i] == 0)
                        {
                            if (i + 1 == _value.Count)
                            {
                                _value.RemoveAt(i);
                                break;
                            }

                            if (i + 2 == _value.Count && _value[i + 1] == 0)
                            {
                                _value.RemoveAt(i);
                                _value.RemoveAt(i);
                                break;
                            }

                            _value[i] += nativeBase;
                            _value[i + 1] -= 1;
                        }
                    }
                }

                // A one-symbol sequence is unary; a negative head is resolved by summing all
                // digits into a single digit and normalizing again.
                if (nativeBase == 1 && _value.Count > 0 && _value.Last() < 0)
                {
                    int summ = _value.Sum();
                    _value.Clear();
                    _value.Add(summ);
                    Normalize();
                }
                TrimZeroes();

                while (_value.Count > 0 && _value[_value.Count - 1] == 0)
                    _value.RemoveAt(_value.Count - 1);

                // Positional zero keeps one 0 digit; bijective zero stays an empty list.
                if (_hasZero && _value.Count == 0)
                    _value.Add(0);

                _isNormalized = true;
            }
        }

        /// <summary>
        /// Validates both strings before reading them. Each symbol's value is its index in the
        /// sequence, plus one in bijective notation.
        /// </summary>
        public NumericValue(string stringValue, string baseSequence)
        {
            if (!StringMath.IsValidBase(baseSequence))
                throw new InvalidBaseSequenceException(baseSequence);

            if (!StringMath.IsValidValueAgainstBase(stringValue, baseSequence))
                throw new InvalidArgumentException(stringValue, baseSequence);

            _baseSequence = baseSequence;
            // A lone "0" symbol counts as bijective, so one-symbol sequences are always unary.
            _hasZero = _baseSequence[0] == '0' && _baseSequence.Length > 1;
            _notationBase = _baseSequence.Length + (_hasZero ? 0 : 1);
            _value = new List<int>(stringValue.Length);
            for (int i = stringValue.Length - 1; i >= 0; i--) {
                int digitValue = baseSequence.IndexOf(stringValue[i]) + (_hasZero ? 0 : 1);
                _value.Add(digitValue);
            }
            _isNormalized = false;
        }

        /// <summary>
        /// Copies the digit list so changes to the copy don't reach the original.
        /// </summary>
        public NumericValue(NumericValue originalValue) {
            _baseSequence = originalValue._baseSequence;
            _hasZero = originalValue._hasZero;
            _notationBase = originalValue._notationBase;
            _isNormalized = originalValue._isNormalized;
            _value = new List<int>(originalValue._value.ToArray());
        }

        /// <summary>
        /// Adds only to the lowest digit; the carry waits for the next Normalize.
        /// </summary>
        public void Add(int increment) {
            if (_value.Count == 0)
                _value.Add(increment);
            else
                _value[0] += increment;

            _isNormalized = false;
        }

        /// <summary>
        /// Adds position by position without converting, so both values must use the same base
        /// sequence; a longer operand extends this list with zeros.
        /// </summary>
        public void Add(NumericValue valueToAdd)
        {
            for(int i = 0; i < valueToAdd._value.Count; i++)
            {
                if (i >= _value.Count)
                    _value.Add(0);
                _value[i] += valueToAdd._value[i];
            }

            _isNormalized = false;
        }

        /// <summary>
        /// Works like Add but subtracts; digits may go negative until Normalize borrows.
        /// </summary>
        public void Substract(NumericValue valueToSubstract)
        {
            for (int i = 0; i < valueToSubstract._value.Count; i++)
            {
                if (i >= _value.Count)
                    _value.Add(0);
                _value[i] -= valueToSubstract._value[i];
            }

            _isNormalized = false;
        }

        /// <summary>
        /// Wraps the value into min..max inclusive by adding or subtracting the range width
        /// max-min+1, and returns how many wraps were needed. Example with A..Z: 28 (AB) exceeds Z,
        /// subtracting 26 gives B, and 1 is returned.
        /// </summary>
        public int TrimToRange(NumericValue minValue, NumericValue maxValue) {
            if (NumericValue.Compare(minValue, maxValue) > 0)
                throw new System.ArgumentException("MaxValue is less the start value", "maxValue");

            NumericValue correctIncrement = new NumericValue(maxValue);
            correctIncrement.Substract(minValue);
            correctIncrement.Add(1);

            int overflow = 0;

            while (NumericValue.Compare(this, minValue) < 0)
            {
                this.Add(correctIncrement);
                overflow++;
            }

            while (NumericValue.Compare(this, maxValue) > 0)
            {
                this.Substract(correctIncrement);
                overflow++;
            }

            return overflow;
        }

        /// <summary>
        /// Bijective zero (an empty list) and a negative head have no symbol, so both throw
        /// NegativeResultException.
        /// </summary>
        public string GetStringValue() {
            Normalize();

            if (!_hasZero && _value.Count == 0)
                throw new NegativeResultException();

            if (_value.Count > 0 && _value[_value.Count - 1] < 0)
                throw new NegativeResultException();

            StringBuilder stringValue = new StringBuilder();

            for (int i = _value.Count - 1; i >= 0; i--)
            {
                int symbolIndex = _value[i] - (_hasZero ? 0 : 1);
                stringValue.Append(_baseSequence[symbolIndex]);
            }

            return stringValue.ToString();
        }
    }
}
