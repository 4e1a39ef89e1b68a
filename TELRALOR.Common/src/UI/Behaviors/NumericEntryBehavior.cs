/*
 * Filters typing into a TextBox so its text stays a number of the configured shape. On each
 * PreviewTextInput the text the keystroke would produce is rebuilt from the parts before and after
 * the selection. That text is checked against a regular expression built from AllowNegatives,
 * AllowDecimal, DecimalLimit and the current UI culture's decimal separator, and input that fails
 * is marked handled so it never reaches the box. The pattern is cached in a field, and every
 * property-changed callback clears that cache so the next check rebuilds it. With
 * AllowMinMaxValues set, matching text is also parsed and held against MinValue or MaxValue.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELRALOR.Common.UI.Behaviors
{
    public class NumericEntryBehavior : Behavior<TextBox>
    {
        private const string _negativeSign = "-";
        private const string _positiveSign = "+";
        /// <summary>
        /// Cached pattern; empty means it must be rebuilt from the current property values before
        /// the next check.
        /// </summary>
        private string _pattern = string.Empty;

        /// <summary>
        /// Maximum digits after the separator; 0 or less puts no cap on them.
        /// </summary>
        public static readonly DependencyProperty DecimalLimitProperty =
            DependencyProperty.Register("DecimalLimit",
                typeof(int),
                typeof(NumericEntryBehavior),
                new PropertyMetadata(0, OnDecimalLimitChanged));

        public static readonly DependencyProperty AllowDecimalProperty =
            DependencyProperty.Register("AllowDecimal",
                typeof(bool),
                typeof(NumericEntryBehavior),
                new PropertyMetadata(false, OnAllowDecimalChanged));

        public static readonly DependencyProperty AllowNegativesProperty =
            DependencyProperty.Register("AllowNegatives",
                typeof(bool),
                typeof(NumericEntryBehavior),
                new PropertyMetadata(false, OnAllowNegativesChanged));

        /// <summary>
        /// Turns on the range check against MinValue and MaxValue in Validate; the range properties
        /// have no effect while it is false.
        /// </summary>
        public static readonly DependencyProperty AllowMinMaxValuesProperty =
            DependencyProperty.Register("AllowMinMaxValues",
                typeof(bool),
                typeof(NumericEntryBehavior),
                new PropertyMetadata(false, OnAllowMinMaxValuesChanged));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue",
                typeof(double),
                typeof(NumericEntryBehavior),
                new PropertyMetadata(0.0, OnMinValueChanged));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue",
                typeof(double),
                typeof(NumericEntryBehavior),
                new PropertyMetadata(0.0, OnMaxValueChanged));

        public NumericEntryBehavior()
        {
            // This differs from the metadata default of false, so the change callback runs and
            // clears the cached pattern. DecimalLimit and AllowMinMaxValues are set to their
            // defaults, which raises no callback.
            AllowDecimal = true;
            DecimalLimit = 0;
            AllowMinMaxValues = false;
        }

        /// <summary>
        /// Read on each access, while the cached pattern keeps the separator that was current when
        /// it was built; the range check parses with the same culture.
        /// </summary>
        public string DecimalSeparator => System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;

        public int DecimalLimit
        {
            get => (int)GetValue(DecimalLimitProperty);
            set => SetValue(DecimalLimitProperty, value);
        }

        public bool AllowDecimal
        {
            get => (bool)GetValue(AllowDecimalProperty);
            set => SetValue(AllowDecimalProperty, value);
        }

        public bool AllowNegatives
        {
            get => (bool)GetValue(AllowNegativesProperty);
            set => SetValue(AllowNegativesProperty, value);
        }

        public bool AllowMinMaxValues
        {
            get => (bool)GetValue(AllowMinMaxValuesProperty);
            set => SetValue(AllowMinMaxValuesProperty, value);
        }

        public double MinValue
        {
            get => (double)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public double MaxValue
        {
            get => (double)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
        }

        private void SetText()
        {
            _pattern = string.Empty;

            GetRegularExpressionText();
        }

        /// <summary>
        /// Setting Handled to true drops the typed text, so the box only receives input that keeps
        /// it matching.
        /// </summary>
        private void AssociatedObject_PreviewTextInput(object? sender, TextCompositionEventArgs e)
        {
            e.Handled = !Validate(e.Text);
        }

        /// <summary>
        /// Returns whether the text after inserting value at the caret, replacing any selection, is
        /// acceptable. Example: text "12" with "2" selected (start 1, length 1) and "5" typed gives
        /// "1" + "5" + "" = "15".
        /// </summary>
        protected bool Validate(string value)
        {
            TextBox associatedObject = AssociatedObject;

            string preCaret;
            string postCaret;

            if(!string.IsNullOrWhiteSpace(associatedObject.Text))
            {
                int index = associatedObject.SelectionStart;

                // Keeps index within the text so Substring does not run past its end.
                if(index > associatedObject.Text.Length)
                    index--;

                preCaret = associatedObject.Text.Substring(0, index);
                postCaret = associatedObject.Text.Substring(index + associatedObject.SelectionLength, associatedObject.Text.Length - (index + associatedObject.SelectionLength));
            }
            else
            {
                // For empty or whitespace-only text the caret index splits the text and any
                // selection is ignored.
                preCaret = associatedObject.Text.Substring(0, associatedObject.CaretIndex);
                postCaret = associatedObject.Text.Substring(associatedObject.CaretIndex, associatedObject.Text.Length - associatedObject.CaretIndex);
            }

            string rawEntry = preCaret + value + postCaret;

            string regularExpression = GetRegularExpressionText();

            // A new Regex is made on each keystroke from the cached pattern string.
            Regex regex = new Regex(regularExpression);

            bool isValid = regex.IsMatch(rawEntry);

            // A lone "-", "+" or separator matches the pattern but is not a number. It is let
            // through so a signed or fractional value can be started. The range is inclusive: with
            // MinValue 0 and MaxValue 100, "100" passes and "101" is refused. More digits only move
            // a value away from zero, so only the bound that further typing cannot come back from
            // is checked: with MinValue 10, "1" passes on the way to "15".
            if(isValid && AllowMinMaxValues && !rawEntry.Equals(_negativeSign) && !rawEntry.Equals(DecimalSeparator) && !rawEntry.Equals(_positiveSign))
            {
                // Text the pattern accepts but double.TryParse cannot read is refused. It is read
                // with the culture whose separator the pattern uses.
                if(!double.TryParse(rawEntry, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentUICulture, out double result))
                    isValid = false;
                else
                {
                    // A leading minus picks MinValue as the bound to check; anything else picks
                    // MaxValue. Example: with MinValue -50, "-60" parses to -60, below -50, and is
                    // refused, while "60" is checked only against MaxValue.
                    bool isNegative = rawEntry.StartsWith(_negativeSign, StringComparison.Ordinal);
                    if(isNegative ? MinValue > result : MaxValue < result)
                        isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Returns the cached pattern, building and storing it first when the cache is empty.
        /// </summary>
        private string GetRegularExpressionText()
        {
            if(!string.IsNullOrWhiteSpace(_pattern))
            {
                return _pattern;
            }
            else
            {
                _pattern = GetPatternText();

                return _pattern;
            }
        }

        /// <summary>
        /// Builds an anchored pattern whose optional leading sign is a character class. Example:
        /// AllowNegatives on, DecimalLimit 2 and separator "." give ^([-+]?)(\d*)([.]?)(\d{0,2})$,
        /// which takes "-1.25" and refuses "1.257".
        /// </summary>
        private string GetPatternText()
        {
            string format;
            // The {0} slot gets "-" when negatives are allowed and nothing otherwise, giving [-+]
            // or [+].
            string sign = "[{0}" + _positiveSign + "]";

            if(AllowNegatives)
            {
                sign = string.Format(sign, _negativeSign);
            }
            else
            {
                sign = string.Format(sign, string.Empty);
            }

            // Without decimals only an optional sign and digits are allowed, so "+12" passes and
            // "1.5" does not.
            if(!AllowDecimal)
            {
                return string.Format(@"^({0}?)(\d*)$", sign);
            }
            else
            {
                if(DecimalLimit > 0)
                {
                    // The doubled braces leave a literal {0,n} quantifier after formatting,
                    // capping the digits after the separator at DecimalLimit.
                    format = string.Format(@"^({2}?)(\d*)([{0}]?)(\d{{0,{1}}})$",
                        DecimalSeparator, DecimalLimit, sign);

                    return format;
                }
                else
                {
                    // With no decimal limit and negatives off, the sign group is left out
                    // entirely, so here even "+" is refused.
                    if(AllowNegatives)
                        return string.Format(@"^({1}?)(\d*)([{0}]?)(\d*)$", DecimalSeparator, sign);
                    else
                        return string.Format(@"^(\d*)([{0}]?)(\d*)$", DecimalSeparator);
                }
            }
        }

        /// <summary>
        /// Each change callback below forwards to an instance method that clears the cached
        /// pattern; MinValue and MaxValue changes do this too, although they are not part of the
        /// pattern.
        /// </summary>
        private static void OnDecimalLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is not NumericEntryBehavior behavior)
            {
                return;
            }

            behavior.OnDecimalLimitChanged();
        }

        private void OnDecimalLimitChanged()
        {
            SetText();
        }

        private static void OnAllowDecimalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is not NumericEntryBehavior behavior)
            {
                return;
            }

            behavior.OnAllowDecimalChanged();
        }

        private void OnAllowDecimalChanged()
        {
            SetText();
        }


        private static void OnAllowNegativesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is not NumericEntryBehavior behavior)
            {
                return;
            }

            behavior.OnAllowNegativesChanged();
        }

        private void OnAllowNegativesChanged()
        {
            SetText();
        }

        private static void OnAllowMinMaxValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is not NumericEntryBehavior behavior)
            {
                return;
            }

            behavior.OnAllowMinMaxValuesChanged();
        }

        private void OnAllowMinMaxValuesChanged()
        {
            SetText();
        }

        private static void OnMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is not NumericEntryBehavior behavior)
            {
                return;
            }

            behavior.OnMinValueChanged();
        }

        private void OnMinValueChanged()
        {
            SetText();
        }

        private static void OnMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is not NumericEntryBehavior behavior)
            {
                return;
            }

            behavior.OnMaxValueChanged();
        }

        private void OnMaxValueChanged()
        {
            SetText();
        }
    }
}
