using PrintEngine.LabelEditor;
using System;
using System.Text.RegularExpressions;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Holds a length in inches as a reduced fraction over at most 64ths. A zero or negative value
    /// gives 0/1.
    /// </summary>
    public class Fraction
    {
        private int _denominator = 1;       // Must never be 0
        /// <summary>
        /// Values are rounded to the nearest 64th, e.g. 0.3 * 64 = 19.2, which becomes 19/64.
        /// </summary>
        private const int DENOMINATOR_PRECISION = 64;          // change as needed

        private int _numerator;
        private double _value;      // the decimal value of the fraction using the denominator and numerator, i.e. 1/2=0.5
        private RulerUnit _unit;        // choice of inches or centimeters

        // Constructors
        public Fraction(double value, RulerUnit unitOfMeasure = RulerUnit.Inches)
        {
            _unit = unitOfMeasure;

            if (_unit.Equals(RulerUnit.Centimeters))
            {
                // The value is converted to inches before it is stored, while _unit keeps the unit
                // that was passed in.
                value = value.ToInches(unitOfMeasure);
            }

            _value = value;
            CalculateFractionValues();
        }

        public Fraction(string fraction)
        {
            _unit = RulerUnit.Inches;

            // Convert what we are given into inches for our internal Value
            double value = GetFractionValue(fraction);

            // Non-positive or unparsed input leaves the field defaults, which is 0/1.
            if (value > 0)
            {
                _value = value;
                CalculateFractionValues();
            }
        }

        // Properties
        public int Numerator
        {
            get
            {
                return _numerator;
            }
            set
            {
                if (_numerator.Equals(value))
                {
                    return;
                }

                _numerator = value;
            }
        }

        public int Denominator
        {
            get
            {
                return _denominator;
            }
            set
            {
                // Zero or negative becomes 1, so the denominator can never be 0.
                if (_denominator.Equals(ValidateDenominator(value)))
                {
                    return;
                }

                _denominator = ValidateDenominator(value);
            }
        }

        public double Value
        {
            get
            {
                return _value;
            }
            // Setting this will update the Numerator and Denominator properties automatically
            set
            {
                if (_value.Equals(value))
                {
                    return;
                }

                _value = value;
                CalculateFractionValues();
            }
        }

        public string Display
        {
            get
            {
                return Numerator.ToString() + "/" + Denominator.ToString();
            }
        }

        public RulerUnit Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                if (_unit.Equals(value))
                {
                    return;
                }

                _unit = value;
            }
        }

        // Validation Functions
        private int ValidateDenominator(int denominator)
        {
            // Check for divide by zero or negative, change to 1 if either condition met
            if (denominator.Equals(0) || denominator < 0)
            {
                return 1;
            }

            return denominator;
        }

        // Standard internal maths
        private void CalculateFractionValues()
        {
            if (_value > 0)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even. It
                // throws OverflowException once _value * 64 exceeds int.MaxValue.
                int numerator = Convert.ToInt32(_value * DENOMINATOR_PRECISION);
                int denominator = DENOMINATOR_PRECISION;
                Numerator = numerator;
                Denominator = denominator;

                ReduceFraction(this);

                return;
            }

            Numerator = 0;
            Denominator = 1;
        }

        private void ReduceFraction(Fraction frac)
        {
            // When the numerator is 0, we want to convert fraction to a whole number instead of a fraction.
            // Numerator 0 with denominator 2 returns 0/1 is the solution for readability
            if (frac.Numerator == 0)
            {
                frac.Denominator = 1;
                return;
            }

            // Example: 0.375 gives 24/64, whose GCD is 8, so the result is 3/8.
            long gcd = GCD(frac.Numerator, frac.Denominator);
            frac.Numerator /= (int)gcd;
            frac.Denominator /= (int)gcd;

            // if we are negative, we don't want to simplify as it won't simplify completely
            // need to multiply by a negative for the fraction to be correct
            if (frac.Denominator < 0)
            {
                frac.Numerator = -frac.Numerator;
                frac.Denominator = -frac.Denominator;
            }
        }

        private Int64 GCD(Int64 left, Int64 right)
        {
            // Solution for negative numbers
            if (left < 0)
            {
                left = -left;
            }

            if (right < 0)
            {
                right = -right;
            }

            // any value less than 2 doesn't need to be simplified
            if (left < 2 || right < 2)
            {
                return 1;
            }

            // More GCD Math
            do
            {
                // Swap if left is less than right
                if (left < right)
                {
                    Int64 swap = left;
                    left = right;
                    right = swap;
                }

                left = left % right;
            }
            while (left != 0);

            return right;
        }

        private double GetFractionValue(string fraction)
        {
            // Solution for any fraction positive numbers can have
            string patternSR = @"(?:[1-9][0-9]*|0)(?:\/[1-9][0-9]*)?";
            double fractionValueInInches = 0;
            if (!string.IsNullOrEmpty(fraction))
            {
                Match match = Regex.Match(fraction.Trim(), patternSR);
                // The entire input must be the match; anything extra, such as "3/4in", gives 0.
                if (match.Success && match.Value.Length == fraction.Trim().Length)
                {
                    var userInputs = fraction.Trim().Split('/');

                    // Only the n/d form produces a value. A bare whole number such as "2" leaves
                    // 0.
                    if (userInputs.Length > 1)
                    {
                        var numerator = Convert.ToDouble(userInputs[0]);
                        var denominator = Convert.ToDouble(userInputs[1]);
                        // Example: "3/4" gives 0.75.
                        fractionValueInInches = numerator / denominator; // convert from ratio into value
                    }
                }
            }
            return fractionValueInInches;
        }
    }
}
