/*
 * An editable combo box that holds a nullable double Value and filters typing so the text stays a
 * number from 0 to 10000 with at most one decimal digit, which must be 5. Key and text-input
 * previews reject characters before they reach the text. TextChanged parses accepted text into
 * Value. Value's coercion clamps it to MinValue/MaxValue, re-selects the matching item and
 * rewrites the text. While it does so, it detaches the TextChanged and SelectionChanged handlers
 * so that these updates do not feed back into Value. ValueChanged is raised from the
 * property-changed callback.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TORVOVO.Common.Components
{
    public class NumericComboBox : ComboBox
    {
        /// <summary>
        /// The only digit accepted after the decimal separator, both in IsValid's pattern and when
        /// appending to text that ends in the separator.
        /// </summary>
        private const string ALLOWED_DECIMAL_NUMBER = "5";
        public static readonly DependencyProperty ValueProperty;

        public static readonly DependencyProperty MinValueProperty;

        public static readonly DependencyProperty MaxValueProperty;

        /// <summary>
        /// Caret position captured in OnTextChanged so it can be restored after the text is
        /// reassigned.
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

        static NumericComboBox()
        {
            // The default is null, so an empty combo has no value until parseable text arrives;
            // every assignment goes through the coerce callback.
            var property = new FrameworkPropertyMetadata(null, OnValuePropertyChangedCallback, ValueCoerceValueCallback);

            ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(NumericComboBox), property);

            MinValueProperty = DependencyProperty.Register("MinValue", typeof(double?), typeof(NumericComboBox), new FrameworkPropertyMetadata());

            MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double?), typeof(NumericComboBox), new FrameworkPropertyMetadata());

            // Text search is off so that typing digits does not jump the selection to a matching
            // item, and editing is on by default so the text box exists to type into.
            var m = new FrameworkPropertyMetadata(false);
            IsTextSearchEnabledProperty.OverrideMetadata(typeof(NumericComboBox), m);

            var data = new FrameworkPropertyMetadata(true);
            IsEditableProperty.OverrideMetadata(typeof(NumericComboBox), data);
        }

        /// <summary>
        /// Returns the value that will actually be stored: null stays null, and 0 is returned
        /// unchanged without clamping or syncing the selection or text. Anything else is clamped.
        /// For example, with MinValue 1 and MaxValue 10, typed 15 becomes 10 and the text is
        /// rewritten to "10".
        /// </summary>
        private static object ValueCoerceValueCallback(DependencyObject d, object baseValue)
        {
            if (baseValue == null)
            {
                return null;
            }

            var value = (double)baseValue;
            var numericComboBox = (NumericComboBox)d;

            if (value.CompareTo(0D) == 0)
            {
                return value;
            }

            if (numericComboBox.MinValue != null && value < numericComboBox.MinValue)
            {
                value = (double)numericComboBox.MinValue;
            }

            if (numericComboBox.MaxValue != null && value > numericComboBox.MaxValue)
            {
                value = (double)numericComboBox.MaxValue;
            }

            SyncUIWithData(numericComboBox, value);

            // The handler is detached while Text is written so the write does not re-enter
            // OnTextChanged and set Value again. A new delegate for the same method and instance
            // compares equal, so this removes the one added in the constructor.
            numericComboBox.RemoveHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(numericComboBox.OnTextChanged));

            // Text that already parses to the coerced number is kept as typed. For example, "7.0"
            // is left alone when the value is 7, and is only replaced when it differs.
            if (!double.TryParse(numericComboBox.Text, out var shownValue) || shownValue != value)
            {
                numericComboBox.Text = value.ToString();
            }

            numericComboBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(numericComboBox.OnTextChanged));

            return value;
        }

        /// <summary>
        /// To avoid unexpected behavior we removed the SelectionChanged
        /// event handlers when we changes the value by code.
        /// </summary>
        /// <param name="numericComboBox">The ComboBox to update</param>
        /// <param name="value">New numeric value to assign at the Combo Box</param>
        private static void SyncUIWithData(NumericComboBox numericComboBox, double value)
        {
            // Every registered SelectionChanged handler is removed first and re-added afterwards,
            // so setting SelectedValue here does not run them.
            var handlers = GetRoutedEventHandlers(numericComboBox, Selector.SelectionChangedEvent);

            if (handlers != null)
            {
                foreach (var handler in handlers)
                {
                    numericComboBox.SelectionChanged -= (SelectionChangedEventHandler)handler.Handler;
                }
            }

            // An item is selected only when it equals the value and the text shows exactly that
            // value in the current UI culture. A value absent from the items is selected only if
            // it equals MinValue; otherwise the selection is cleared.
            if (numericComboBox.Items.Contains(value))
            {
                if (string.Equals(value.ToString(CultureInfo.CurrentUICulture), numericComboBox.Text))
                {
                    numericComboBox.SelectedValue = value;
                }
            }
            else
            {
                if (value == numericComboBox.MinValue)
                {
                    numericComboBox.SelectedValue = value;
                }
                else
                {
                    numericComboBox.SelectedValue = null;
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
        /// Gets a list of all of the registered handlers for the given event
        //  for this UIElement
        /// </summary>
        /// <param name="element">UI Element where are assigned the event handlers</param>
        /// <param name="routedEvent">Event name we want to remove or update</param>
        private static RoutedEventHandlerInfo[] GetRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
        {
            // Reaches the non-public handler store of UIElement through reflection, then invokes
            // the store's own GetRoutedEventHandlers method for the given event.
            object eventHandlersStore = typeof(UIElement).GetProperty("EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(element, null);

            var method = eventHandlersStore.GetType().GetMethod("GetRoutedEventHandlers", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            return (RoutedEventHandlerInfo[])method.Invoke(eventHandlersStore, new object[] { routedEvent });
        }

        /// <summary>
        /// Last text that parsed successfully in OnTextChanged. IsAddingSecondDecimal checks for an
        /// existing separator in this text rather than in the live text box.
        /// </summary>
        private string _currentText = string.Empty;

        public NumericComboBox()
        {
            // TextChanged bubbles up from the template's editable TextBox, so one handler on the
            // combo box catches every edit.
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        private static void OnValuePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (NumericComboBox)d;
            // The callback runs only when the stored value actually changes, so re-entering the
            // same number raises nothing.
            if (upDown.ValueChanged != null)
            {
                upDown.ValueChanged(upDown, new PropertyChangedEventArgs("Value"));
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            var textBox = e.OriginalSource as TextBox;

            // Space is always swallowed. For any other key, when the current text is non-empty and
            // fails IsValid, everything except Back and Delete is blocked, so the user can only
            // delete back toward valid text.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            if (textBox == null || string.IsNullOrWhiteSpace(textBox.Text))
            {
                return;
            }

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

            // A separator is rejected on empty text or at caret 0, so no number can start with it.
            if (string.IsNullOrWhiteSpace(textBox.Text) && e.Text.Equals(DecimalSeparator))
            {
                e.Handled = true;
                return;
            }

            if (textBox.CaretIndex == 0 && e.Text.Equals(DecimalSeparator))
            {
                e.Handled = true;
                return;
            }

            if (IsAddingSecondDecimal(textBox, e))
            {
                e.Handled = true;
                return;
            }

            // A lone separator is let through here because IsValid would reject it: "." on its own
            // does not parse.
            if (e.Text.Equals(DecimalSeparator))
            {
                return;
            }

            // Other input must itself be valid, which in practice means a digit. A letter fails
            // the parse, and "-1" is below 0.
            if (!IsValid(e.Text))
            {
                e.Handled = true;
                return;
            }

            if (IsAppendingInvalidDecimals(textBox, e))
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// True when a separator is typed after position 0, the last parsed text already contains
        /// one, and the caret is not at that separator's index.
        /// </summary>
        private bool IsAddingSecondDecimal(TextBox textBox, TextCompositionEventArgs e)
        {
            if (textBox.CaretIndex > 0 && _currentText.Contains(DecimalSeparator) && _currentText.IndexOf(DecimalSeparator) != textBox.CaretIndex && e.Text.Equals(DecimalSeparator))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When the text ends with the separator and the caret is at its end, only "5" may follow.
        /// For example, "12." plus "3" is rejected and "12." plus "5" gives "12.5".
        /// </summary>
        private bool IsAppendingInvalidDecimals(TextBox textBox, TextCompositionEventArgs e)
        {
            if (textBox.Text.EndsWith(DecimalSeparator))
            {
                if (textBox.CaretIndex == textBox.Text?.Length && !e.Text.Equals(DecimalSeparator))
                {
                    return !e.Text.Equals(ALLOWED_DECIMAL_NUMBER);
                }
            }

            return false;
        }

        /// <summary>
        /// Separator checks follow the current culture, as the parsing does, so a culture that uses
        /// "," expects "," to be typed.
        /// </summary>
        private string DecimalSeparator => CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank or unparseable text leaves Value as it was, for example while the text is
            // "12.".
            var textBox = (TextBox)e.OriginalSource;

            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                return;
            }

            if (double.TryParse(textBox.Text, out var numericValue))
            {
                // Assigning Value runs the coercion, which may already have rewritten the text
                // box. The reads below therefore see the clamped text.
                Value = numericValue;
            }
            else
            {
                return;
            }
            _currentText = textBox.Text;
            _currentCaretIndex = textBox.CaretIndex;

            if ((double.TryParse(_currentText, out numericValue)) && numericValue == Value)
            {
                // A caret at 0 is moved to the end, so the user keeps typing after the number
                // instead of before it.
                textBox.CaretIndex = _currentCaretIndex == 0 ? textBox.Text.Length : _currentCaretIndex;
                textBox.Text = _currentText;

                return;
            }
            // Reached when the shown text no longer matches the coerced Value, so the text is
            // replaced with Value's own formatting.
            _currentText = Value.ToString();
            textBox.Text = Value.ToString();
        }

        /// <summary>
        /// Accepts non-empty text that parses, matches digits followed by an optional separator and
        /// an optional 5, and lies within 0 to 10000 inclusive. For example, "10000" passes, while
        /// "3.25" fails the pattern and "10000.5" fails the range.
        /// </summary>
        private bool IsValid(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            if (!double.TryParse(value, out var number))
            {
                return false;
            }

            var pattern = "^\\d*\\" + DecimalSeparator + "?" + ALLOWED_DECIMAL_NUMBER + "?$";
            var groups = Regex.Match(value, pattern).Captures;

            // A failed match has no captures and a successful one has exactly one, so a count
            // other than 1 means no match.
            if (groups.Count != 1)
            {
                return false;
            }

            return number >= 0 && number <= 10000;
        }
    }
}
