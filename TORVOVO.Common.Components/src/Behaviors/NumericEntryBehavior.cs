/*
 * Restricts what a TextBox accepts to a numeric entry. Each keystroke and each paste is checked by
 * building the text the box would hold once the input replaces the current selection. That text is
 * matched against a regular expression built from the sign, decimal and decimal-limit settings.
 * When AllowMinMaxValues is on, it is also parsed as a double and checked against a bound. The
 * pattern is cached in _pattern and rebuilt whenever any of the six dependency properties changes;
 * rejected typing is marked handled and rejected pastes are cancelled, so the box's text is left
 * as it was.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using System.Text.RegularExpressions;

namespace TORVOVO.Common.Components.Behaviors
{
    public class NumericEntryBehavior : Behavior<TextBox>
    {
        public const int DECIMALPLACESFORMEASUREVALUES = 2;

        private const string _negativeSign = "-";
        private const string _positiveSign = "+";
        /// <summary>
        /// Cached regex text; empty means it is built on next use. It captures DecimalSeparator at
        /// build time, so a change in the current UI culture shows up only after one of the
        /// properties changes and clears the cache.
        /// </summary>
        private string _pattern = String.Empty;

        public static readonly DependencyProperty DecimalLimitProperty =
            DependencyProperty.Register("DecimalLimit",
                                        typeof(int),
                                        typeof(NumericEntryBehavior),
                                        new PropertyMetadata(0, OnDecimalLimitChanged));

        /// <summary>
        /// The registered default is false, but the constructor sets it to true, so a behavior
        /// declared without AllowDecimal accepts a decimal separator.
        /// </summary>
        public static readonly DependencyProperty AllowDecimalProperty =
            DependencyProperty.Register("AllowDecimal",
                                        typeof(Boolean),
                                        typeof(NumericEntryBehavior),
                                        new PropertyMetadata(false, OnAllowDecimalChanged));


        public static readonly DependencyProperty AllowNegativesProperty =
            DependencyProperty.Register("AllowNegatives",
                                        typeof(Boolean),
                                        typeof(NumericEntryBehavior),
                                        new PropertyMetadata(false, OnAllowNegativesChanged));

        public static readonly DependencyProperty AllowMinMaxValuesProperty =
            DependencyProperty.Register("AllowMinMaxValues",
                                        typeof(Boolean),
                                        typeof(NumericEntryBehavior),
                                        new PropertyMetadata(false, OnAllowMinMaxValuesChanged));

        /// <summary>
        /// MinValue is consulted only for text starting with the minus sign and MaxValue only for
        /// the rest; see Validate.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue",
                                        typeof(double),
                                        typeof(NumericEntryBehavior),
                                        new PropertyMetadata((double)0, OnMinValueChanged));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue",
                                        typeof(double),
                                        typeof(NumericEntryBehavior),
                                        new PropertyMetadata((double)0, OnMaxValueChanged));
        /// <summary>
        /// DecimalLimit and AllowMinMaxValues are set to their registered defaults, which raises no
        /// change callback; only the AllowDecimal assignment clears and rebuilds the pattern here.
        /// </summary>
        public NumericEntryBehavior()
        {
            AllowDecimal = true;
            DecimalLimit = 0;
            AllowMinMaxValues = false;
        }

        /// <summary>
        /// Read from the current UI culture on every call; the same culture is used to parse values
        /// in Validate.
        /// </summary>
        public string DecimalSeparator
        {
            get { return CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator; }
        }

        public Int32 DecimalLimit
        {
            get => (Int32)GetValue(DecimalLimitProperty);
            set => SetValue(DecimalLimitProperty, value);
        }

        public Boolean AllowDecimal
        {
            get => (Boolean)GetValue(AllowDecimalProperty);
            set => SetValue(AllowDecimalProperty, value);
        }

        public Boolean AllowNegatives
        {
            get => (Boolean)GetValue(AllowNegativesProperty);
            set => SetValue(AllowNegativesProperty, value);
        }

        public Boolean AllowMinMaxValues
        {
            get => (Boolean)GetValue(AllowMinMaxValuesProperty);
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

        /// <summary>
        /// Hooks both input paths: typed text through PreviewTextInput, which fires before the text
        /// is inserted, and clipboard pastes through the DataObject pasting event. OnDetaching
        /// removes the same two handlers.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
            DataObject.AddPastingHandler(AssociatedObject, OnClipboardPaste);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
            DataObject.RemovePastingHandler(AssociatedObject, OnClipboardPaste);
        }
        
        /// <summary>
        /// Clears the cache and rebuilds it at once from the current property values.
        /// </summary>
        private void SetText()
        {
            _pattern = String.Empty;

            GetRegularExpressionText();
        }
        
        /// <summary>
        /// Pasted data is turned into text with ToString on whatever the format to apply yields.
        /// Blank or whitespace-only pastes go through unchecked; anything else is validated like
        /// typed text and the paste command is cancelled if it fails.
        /// </summary>
        private void OnClipboardPaste(object sender, DataObjectPastingEventArgs dopea)
        {
            var pastedText = dopea.SourceDataObject.GetData(dopea.FormatToApply).ToString();

            if (!string.IsNullOrWhiteSpace(pastedText) && !Validate(pastedText))
            {
                dopea.CancelCommand();
            }
        }
        
        /// <summary>
        /// Marking the event handled keeps the typed characters out of the TextBox.
        /// </summary>
        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Validate(e.Text);
        }

        /// <summary>
        /// Returns whether the box may hold its text after value replaces the selection. Example:
        /// Text is "12.5", SelectionStart 1 and SelectionLength 2, so oldText is "1", nextText is
        /// "5", and typing "7" gives "175" to check.
        /// </summary>
        protected Boolean Validate(string value)
        {
            TextBox tb = AssociatedObject;

            String oldText = String.Empty;

            String nextText = String.Empty;

            if (!String.IsNullOrWhiteSpace(tb.Text))
            {
                var selectionStart = tb.SelectionStart;

                // A start past the end is pulled back by one so Substring stays in range.
                if (selectionStart > tb.Text.Length)
                {
                    selectionStart = selectionStart - 1;
                }

                oldText = tb.Text.Substring(0, selectionStart);

                nextText = tb.Text.Substring(selectionStart + tb.SelectionLength, tb.Text.Length - (selectionStart + tb.SelectionLength));
            }
            else
            {
                //Nothing has been typed so we need to update oldText and nextText with what will be typed
                oldText = tb.Text.Substring(0, tb.CaretIndex);
                nextText = tb.Text.Substring(tb.CaretIndex, tb.Text.Length - tb.CaretIndex);
            }

            // This candidate includes the text around the selection, so a single character can be
            // rejected because of what is already in the box.
            var newText = String.Concat(oldText, value, nextText);

            // A new Regex is constructed on every call from the cached pattern text. Every built
            // pattern makes all parts after the digits optional, so partial entries such as digits
            // followed by the separator pass when decimals are allowed.
            Boolean isValid = new Regex(GetRegularExpressionText()).IsMatch(newText);

            // A lone sign or separator is the start of a number and cannot be parsed yet, so it
            // skips the range check.
            if (isValid && AllowMinMaxValues && !(newText.Equals(_negativeSign) || newText.Equals(DecimalSeparator) || newText.Equals(_positiveSign)))
            {
                double newValue;
                // Parsing uses the current UI culture, matching the separator in the pattern. Text
                // the regex accepts but that is not a number, such as a sign followed by the
                // separator, fails here and is rejected.
                if (!double.TryParse(newText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentUICulture, out newValue))
                {
                    isValid = false;
                }
                else
                {
                    // Both bounds are inclusive. More digits only move a value away from zero, so
                    // only the bound that further typing cannot come back from is checked. With the
                    // default MinValue and MaxValue of 0, only zero passes once AllowMinMaxValues is on.
                    bool isNegative = newText.StartsWith(_negativeSign, StringComparison.Ordinal);
                    // Example with MinValue -10 and MaxValue 50: "-12" fails because -10 > -12 and
                    // "60" fails because 50 < 60. "3" still passes with MinValue 5, since positive
                    // text is checked against MaxValue only.
                    if (isNegative ? MinValue > newValue : MaxValue < newValue)
                    {
                        isValid = false;
                    }
                }
            }

            return isValid;
        }
        
        /// <summary>
        /// Returns the cached pattern, building and storing it first when the cache is empty. Built
        /// patterns are never blank, so after the first call the cache is reused until SetText
        /// clears it.
        /// </summary>
        private string GetRegularExpressionText()
        {
            if (!String.IsNullOrWhiteSpace(_pattern))
            {
                return _pattern;
            }
            _pattern = GetPatternText();
            return _pattern;
        }
        
        private string GetPatternText()
        {
            // The {0} slot takes the minus sign or nothing, so the class becomes "[-+]" or "[+]";
            // either way a leading plus is accepted.
            string negativeSignAllowedText = "[{0}+]";

            if (AllowNegatives)
            {
                negativeSignAllowedText = String.Format(negativeSignAllowedText, _negativeSign);
            }
            else
            {
                negativeSignAllowedText = String.Format(negativeSignAllowedText, string.Empty);
            }

            // Without decimals the separator is never accepted, whatever DecimalLimit says.
            if (!AllowDecimal)
            {
                return String.Format(@"^({0}?)(\d*)$", negativeSignAllowedText);
            }

            // The doubled braces survive String.Format as literal braces, so with DecimalLimit 2
            // the last group becomes \d{0,2}. With a period separator, "1.25" matches and "1.255"
            // does not.
            if (DecimalLimit > 0)
            {
                return String.Format(@"^({2}?)(\d*)([{0}]?)(\d{{0,{1}}})$", DecimalSeparator, DecimalLimit, negativeSignAllowedText);
            }

            if (AllowNegatives)
            {
                return String.Format(@"^({1}?)(\d*)([{0}]?)(\d*)$", DecimalSeparator, negativeSignAllowedText);
            }

            // Reached only when decimals are allowed, there is no limit and negatives are off.
            // This shape has no sign group, so a leading plus is rejected here even though the
            // other shapes accept it.
            return string.Format(@"^(\d*)([{0}]?)(\d*)$", DecimalSeparator);

        }

        /// <summary>
        /// Each of the six property callbacks follows this shape: ignore any other owner type, then
        /// call the instance handler, which clears and rebuilds the pattern through SetText.
        /// </summary>
        private static void OnDecimalLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is NumericEntryBehavior behavior))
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
            if (!(d is NumericEntryBehavior behavior))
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
            if (!(d is NumericEntryBehavior behavior))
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
            if (!(d is NumericEntryBehavior behavior))
            {
                return;
            }

            behavior.OnAllowMinMaxValuesChanged();
        }

        private void OnAllowMinMaxValuesChanged()
        {
            SetText();
        }

        /// <summary>
        /// MinValue and MaxValue are not part of the pattern, but changing them still rebuilds it;
        /// the bounds themselves are read fresh in Validate.
        /// </summary>
        private static void OnMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is NumericEntryBehavior behavior))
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
            if (!(d is NumericEntryBehavior behavior))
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
