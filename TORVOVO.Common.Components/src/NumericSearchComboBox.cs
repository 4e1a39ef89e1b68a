/*
 * Keeps an editable combo box to numeric text with a limited number of decimals and mirrors that
 * text into a nullable double Value. The preview handlers judge each keystroke against the text it
 * would produce, and OnTextChanged then parses accepted text and assigns Value only when it
 * differs. Assigning Value runs coercion, which clamps to MinValue and MaxValue (zero excepted)
 * and realigns SelectedValue and Text while SelectionChanged handlers are detached through
 * reflection. The change callback then raises ValueChanged. TextChanged is unhooked around the
 * final Text write in coercion so that write does not feed back into Value.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Editable numeric combo box with a configurable number of decimals (DecimalLimit). Typed text
    /// drives Value, which is clamped to MinValue and MaxValue.
    /// </summary>
    public class NumericSearchComboBox : ComboBox
    {
        public static readonly DependencyProperty ValueProperty;

        public static readonly DependencyProperty MinValueProperty;

        public static readonly DependencyProperty MaxValueProperty;

        /// <summary>
        /// DecimalLimit defaults to 0, which rejects the decimal separator until a limit is set.
        /// </summary>
        public static readonly DependencyProperty DecimalLimitProperty;

        public static readonly DependencyProperty MaxLengthProperty;

        /// <summary>
        /// Caret position saved by OnTextChanged before the text is rewritten; zero there means the
        /// caret is moved to the end instead.
        /// </summary>
        private int _currentCaretIndex;

        public event PropertyChangedEventHandler ValueChanged;

        public double? Value
        {
            get
            {
                return (double?)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public double? MinValue
        {
            get
            {
                return (double?)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        public double? MaxValue
        {
            get
            {
                return (double?)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        public int DecimalLimit
        {
            get
            {
                return (int)GetValue(DecimalLimitProperty);
            }
            set
            {
                SetValue(DecimalLimitProperty, value);
            }
        }

        public int MaxLength
        {
            get
            {
                return (int)GetValue(MaxLengthProperty);
            }
            set
            {
                SetValue(MaxLengthProperty, value);
            }
        }

        static NumericSearchComboBox()
        {
            // Value starts as null, and every SetValue goes through ValueCoerceValueCallback
            // before OnValuePropertyChangedCallback, so ValueChanged reports the clamped number.
            var property = new FrameworkPropertyMetadata(null, OnValuePropertyChangedCallback, ValueCoerceValueCallback);

            ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(NumericSearchComboBox), property);

            MinValueProperty = DependencyProperty.Register("MinValue", typeof(double?), typeof(NumericSearchComboBox), new FrameworkPropertyMetadata());

            MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double?), typeof(NumericSearchComboBox), new FrameworkPropertyMetadata());

            DecimalLimitProperty = DependencyProperty.Register("DecimalLimit", typeof(int), typeof(NumericSearchComboBox), new FrameworkPropertyMetadata());

            MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(NumericSearchComboBox), new FrameworkPropertyMetadata());

            var m = new FrameworkPropertyMetadata(false);
            IsTextSearchEnabledProperty.OverrideMetadata(typeof(NumericSearchComboBox), m);

            var data = new FrameworkPropertyMetadata(true);
            IsEditableProperty.OverrideMetadata(typeof(NumericSearchComboBox), data);
        }

        /// <summary>
        /// Last accepted text, saved by OnTextChanged and written back to the box together with the
        /// saved caret.
        /// </summary>
        private string _currentText = string.Empty;

        public NumericSearchComboBox()
        {
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            var textBox = e.OriginalSource as TextBox;

            // Space is handled before the text is looked at, so it is refused even in an empty
            // box.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            if (textBox == null || string.IsNullOrWhiteSpace(textBox.Text))
            {
                return;
            }

            // Typed fragments are checked one at a time, so the whole text can still become
            // invalid: "9999" plus "9" gives "99999", above 10000, after which every key other
            // than Back and Delete is swallowed, arrows included.
            if (!IsValid(textBox.Text) && e.Key != Key.Back && e.Key != Key.Delete)
            {
                e.Handled = true;
                return;
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            var textBox = e.OriginalSource as TextBox;

            if (textBox == null)
            {
                return;
            }

            // With no decimals allowed, the separator is refused outright.
            if (e.Text.Equals(DecimalSeparator) && DecimalLimit == 0)
            {
                e.Handled = true;
                return;
            }

            // Checks the text as it would read after this input replaces the selection, so pasting
            // or overtyping is covered too.
            if (IsAppendingInvalidDecimalSeparator(textBox, e))
            {
                e.Handled = true;
                return;
            }

            // Runs on the typed fragment alone: a digit passes, a letter or minus sign fails the
            // pattern, and a separator passes through the lone-separator rule in IsValid.
            if (!IsValid(e.Text))
            {
                e.Handled = true;
                return;
            }

            // Last check, against the full resulting text, so a digit that would exceed
            // DecimalLimit is refused.
            if (IsAppendingInvalidDecimals(textBox, e))
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// A null base value skips clamping, syncing and the Text write.
        /// </summary>
        private static object ValueCoerceValueCallback(DependencyObject d, object baseValue)
        {
            if (baseValue == null)
            {
                return null;
            }

            var value = (double)baseValue;
            var numericComboBox = (NumericSearchComboBox)d;

            // Zero is returned before the bounds are read, so with MinValue 5 a value of 0 is
            // stored as 0.
            if (value.CompareTo(0D) == 0)
            {
                return value;
            }

            // Minimum first, then maximum: with MinValue 2 and MaxValue 8, 1 becomes 2 and 9
            // becomes 8. If MinValue exceeds MaxValue, the maximum wins because it is applied
            // last.
            if (numericComboBox.MinValue != null && value < numericComboBox.MinValue)
            {
                value = (double)numericComboBox.MinValue;
            }

            if (numericComboBox.MaxValue != null && value > numericComboBox.MaxValue)
            {
                value = (double)numericComboBox.MaxValue;
            }

            // Selection sync happens with SelectionChanged handlers detached, so coercion does not
            // trigger selection listeners.
            SyncUIWithData(numericComboBox, value);

            // Removing and re-adding the same handler keeps OnTextChanged registered exactly once
            // after coercion.
            numericComboBox.RemoveHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(numericComboBox.OnTextChanged));

            if (value.ToString(CultureInfo.CurrentUICulture).Equals(numericComboBox.Text ?? string.Empty))
            {
                numericComboBox.Text = value.ToString();
            }

            numericComboBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(numericComboBox.OnTextChanged));

            return value;
        }

        /// <summary>
        /// Aligns SelectedValue and Text with a value set from code, with SelectionChanged handlers
        /// detached for the duration.
        /// </summary>
        private static void SyncUIWithData(NumericSearchComboBox numericComboBox, double value)
        {
            // Each SelectionChanged handler is taken off and later put back, so the SelectedValue
            // writes below reach no listener.
            var handlers = GetRoutedEventHandlers(numericComboBox, Selector.SelectionChangedEvent);

            if (handlers != null)
            {
                foreach (var handler in handlers)
                {
                    numericComboBox.SelectionChanged -= (SelectionChangedEventHandler)handler.Handler;
                }
            }

            // Compares the value's text with SelectedValue as objects, so this branch runs
            // whenever SelectedValue does not hold that same string.
            if (!Equals(value.ToString(CultureInfo.CurrentUICulture), numericComboBox.SelectedValue))
            {
                numericComboBox.SelectedValue = value;
                numericComboBox.Text = value.ToString();
            }
            else if (!string.Equals(value.ToString(CultureInfo.CurrentUICulture), numericComboBox.Text))
            {
                // Reached when SelectedValue already holds the value's text but the shown Text
                // differs.
                numericComboBox.SelectedValue = value;
                numericComboBox.Text = value.ToString();
            }
            else
            {
                // Both already match the value's text; SelectedValue is set to the number only
                // when it equals MinValue.
                if (value == numericComboBox.MinValue)
                {
                    numericComboBox.SelectedValue = value;
                }
            }

            if (handlers != null)
            {
                foreach (var handler in handlers)
                {
                    numericComboBox.SelectionChanged += (SelectionChangedEventHandler)handler.Handler;
                }
            }
        }

        /// <summary>
        /// Routed handlers cannot be listed through public members, so this reads UIElement's
        /// non-public EventHandlersStore and invokes its GetRoutedEventHandlers method; callers
        /// treat a null result as no handlers.
        /// </summary>
        private static RoutedEventHandlerInfo[] GetRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
        {
            object eventHandlersStore = typeof(UIElement).GetProperty("EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(element, null);

            var method = eventHandlersStore.GetType().GetMethod("GetRoutedEventHandlers", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            return (RoutedEventHandlerInfo[])method.Invoke(eventHandlersStore, new object[] { routedEvent });
        }

        /// <summary>
        /// WPF calls this only when the coerced value actually changes, so assigning the same
        /// clamped number twice raises ValueChanged once.
        /// </summary>
        private static void OnValuePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (NumericSearchComboBox)d;
            if (upDown.ValueChanged != null)
            {
                upDown.ValueChanged(upDown, new PropertyChangedEventArgs("Value"));
            }
        }

        /// <summary>
        /// Judges the text as it would read after the input, not the current text.
        /// </summary>
        private bool IsAppendingInvalidDecimals(TextBox textBox, TextCompositionEventArgs e)
        {
            string updatedText = GetNewTextOnField(textBox, e);

            // Example with DecimalLimit 2: "1.2" plus a typed "3" gives "1.23", which has exactly
            // 2 decimals and is accepted.
            if (GetDecimals(updatedText).Length == DecimalLimit && e.Text.Length < DecimalLimit)
            {
                return false;
            }

            // Trailing spaces are trimmed so that a separator followed by spaces still counts as
            // trailing.
            string trimedText = updatedText.Trim();
            string decimalNumbers = GetDecimals(trimedText);

            // A trailing separator is rejected when no decimals are allowed, as is any text with
            // more decimals than the limit.
            return (trimedText.EndsWith(DecimalSeparator) && DecimalLimit == 0) || decimalNumbers.Length > DecimalLimit;
        }

        /// <summary>
        /// Example: "1.2" with the caret at the end plus "." gives "1.2.", two separators, so it is
        /// refused; with "." selected and retyped the result stays "1.2" and passes.
        /// </summary>
        private bool IsAppendingInvalidDecimalSeparator(TextBox textBox, TextCompositionEventArgs e)
        {
            string updatedText = GetNewTextOnField(textBox, e);
            // More than one separator in the resulting text is refused.
            int separatorCount = updatedText.Count(c => c.ToString() == DecimalSeparator);

            return separatorCount > 1;
        }

        /// <summary>
        /// The selection comes from the event source, which the callers also pass in as textBox.
        /// </summary>
        private string GetNewTextOnField(TextBox textBox, TextCompositionEventArgs e)
        {
            var textBoxResult = e.OriginalSource as TextBox;

            // The typed text replaces the current selection: "123" with selection start 1 and
            // length 1, plus "9", gives "193". With no selection it is a plain insert at the
            // caret.
            return ReplaceAt(textBox.Text, textBoxResult.SelectionStart, textBoxResult.SelectionLength, e.Text);
        }

        /// <summary>
        /// Example: "123" with index 2 and length 5 removes min(5, 1) = 1 character, giving "12",
        /// then inserts at index 2.
        /// </summary>
        private string ReplaceAt(string str, int index, int length, string replace)
        {
            // Math.Min stops the removal length from running past the end of the string.
            return str.Remove(index, Math.Min(length, str.Length - index)).Insert(index, replace);
        }

        /// <summary>
        /// Returns everything after the first separator, or an empty string when there is none.
        /// </summary>
        private string GetDecimals(string text)
        {
            string result = string.Empty;

            if (text.Contains(DecimalSeparator))
            {
                // Only the first separator is used, so "12.345" yields "345".
                int indexOf = text.IndexOf(DecimalSeparator);
                result = text.Substring(indexOf + 1);
            }

            return result;
        }

        private string DecimalSeparator => CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        /// <summary>
        /// Runs for each text change in the inner TextBox, including changes made by picking an
        /// item.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)e.OriginalSource;

            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                return;
            }

            // Invalid text, such as a number above 10000, leaves Value at its last accepted
            // number.
            if (!IsValid(textBox.Text))
            {
                return;
            }

            // A lone separator is valid input but not a number, so Value is left unchanged.
            if (textBox.Text.Equals(DecimalSeparator))
            {
                return;
            }

            _currentText = textBox.Text;
            _currentCaretIndex = textBox.CaretIndex;

            // A caret at 0 is moved to the end of the text, so text written from code is followed
            // by typing at the end.
            textBox.CaretIndex = _currentCaretIndex == 0 ? textBox.Text.Length : _currentCaretIndex;
            textBox.Text = _currentText;

            // IsValid has already confirmed that this text parses with the current culture, so the
            // conversion gets a parsable string.
            var valueCast = Convert.ToDouble(_currentText);

            // Value is only set when it is empty or differs from the parsed text, which avoids
            // raising ValueChanged for the same number.
            if (!Value.HasValue)
            {
                Value = Convert.ToDouble(_currentText);
            }

            // If coercion changed the number, this sets it again: with MaxValue 100 and Value
            // null, "150" is stored as 100, then set again as 150 and coerced back to 100, which
            // is no change and raises no second ValueChanged.
            if (!Value.Value.Equals(valueCast))
            {
                Value = Convert.ToDouble(_currentText);
            }
        }

        /// <summary>
        /// Used for single typed fragments as well as for the whole text.
        /// </summary>
        private bool IsValid(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // A lone separator counts as valid only when decimals are allowed, so it can be typed
            // first.
            if (value == DecimalSeparator && DecimalLimit > 0)
            {
                return true;
            }

            // With a "." separator this builds ^\d*\.*\d*?$. The separator count itself is limited
            // by IsAppendingInvalidDecimalSeparator.
            var pattern = "^\\d*\\" + DecimalSeparator + "*\\d*?$";
            // A successful match proves only that the text has digits and separators in that
            // order; parsing and the range check follow.
            var match = Regex.Match(value, pattern);

            if (!match.Success)
            {
                return false;
            }

            // Rejects strings the pattern lets through but that are not numbers, such as two
            // separators.
            if (!double.TryParse(value, out var number))
            {
                return false;
            }

            // Hard range of 0 to 10000, separate from MinValue and MaxValue.
            return match.Captures.Count == 1 && number >= 0 && number <= 10000;
        }
    }
}
