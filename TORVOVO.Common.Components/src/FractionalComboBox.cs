using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using PrintEngine.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PrintEngine.LabelEditor;
using TORVOVO.Core;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// ComboBox to be used for editable combobox for Length, Width and Height of Shapesettings.
    /// </summary>
    public class FractionalComboBox : ComboBox
    {
        /// <summary>
        /// Handlers are attached through AddHandler so they catch routed events coming from the
        /// inner TextBox of the editable template. The coerce callback later removes and re-adds
        /// the OnTextChanged delegate by equality, so it must stay bound to this method.
        /// </summary>
        public FractionalComboBox()
        {
            this.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(this.OnTextChanged));
            this.AddHandler(FrameworkElement.LostFocusEvent, new RoutedEventHandler(this.OnLostFocus));
        }

        /// <summary>
        /// Gets or sets a value indicating whether combobox has fraction value
        /// </summary>
        private bool IsFraction { get; set; }

        /// <summary>
        /// Gets current user interface culture
        /// </summary>
        private string DecimalSeparator
        {
            get
            {
                // Read from the UI culture on every call, so the input checks and the decimal
                // regex follow it; a culture using "," makes "," the only accepted separator.
                return CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
            }
        }


        /// <summary>
        /// Fraction separator
        /// </summary>
        private const string FRACTION_SEPARATOR = "/";

        /// <summary>
        /// Value property of fractional combo box
        /// </summary>
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        /// Minimum value
        /// </summary>
        public static readonly DependencyProperty MinValueProperty;

        /// <summary>
        /// Maximum value
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty;

        /// <summary>
        /// Decimal length for numeric value
        /// </summary>
        public static readonly DependencyProperty DecimalLimitProperty;

        /// <summary>
        /// Maximum length for combolist
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty;

        /// <summary>
        /// Gets or sets value of fractional combo box
        /// </summary>
        public Fraction Value
        {
            get
            {
                return (Fraction)this.GetValue(ValueProperty);
            }

            set
            {
                this.SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets minimum value accepted by this combobox
        /// </summary>
        public double? MinValue
        {
            get
            {
                return (double?)this.GetValue(MinValueProperty);
            }

            set
            {
                this.SetValue(MinValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets maximum value accepted by the combobox
        /// </summary>
        public double? MaxValue
        {
            get
            {
                return (double?)this.GetValue(MaxValueProperty);
            }

            set
            {
                this.SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets decimal value accepted by the combobox
        /// </summary>
        public int DecimalLimit
        {
            get
            {
                return (int)this.GetValue(DecimalLimitProperty);
            }

            set
            {
                this.SetValue(DecimalLimitProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets maximum length accepted by the combobox
        /// </summary>
        public int MaxLength
        {
            get
            {
                return (int)this.GetValue(MaxLengthProperty);
            }

            set
            {
                this.SetValue(MaxLengthProperty, value);
            }
        }


        /// <summary>
        /// Value has changed event
        /// </summary>
        public event PropertyChangedEventHandler ValueChanged;

        /// <summary>
        /// Value has changed callback creator
        /// </summary>
        /// <param name="d">dependency object</param>
        /// <param name="e">Event arguments</param>
        private static void OnValuePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (FractionalComboBox)d;

            // Fires after coercion for every effective change, including a change to null.
            if (comboBox.ValueChanged != null)
            {
                // Raise the PropertyChanged event so the UI can be notified.
                comboBox.ValueChanged(comboBox, new PropertyChangedEventArgs("Value"));
            }
        }

        /// <summary>
        /// Static constructor for fractional combo box
        /// </summary>
        static FractionalComboBox()
        {
            // The default is null, and every assigned value passes through
            // ValueCoerceValueCallback before it is stored.
            FrameworkPropertyMetadata valueMetaData = new FrameworkPropertyMetadata(
                null,
                new PropertyChangedCallback(OnValuePropertyChangedCallback),
                new CoerceValueCallback(ValueCoerceValueCallback));

            ValueProperty = DependencyProperty.Register("Value", typeof(Fraction), typeof(FractionalComboBox), valueMetaData);
            MinValueProperty = DependencyProperty.Register("MinValue", typeof(double?), typeof(FractionalComboBox), new FrameworkPropertyMetadata());
            MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double?), typeof(FractionalComboBox), new FrameworkPropertyMetadata());
            DecimalLimitProperty = DependencyProperty.Register("DecimalLimit", typeof(int), typeof(FractionalComboBox), new FrameworkPropertyMetadata());
            MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(FractionalComboBox), new FrameworkPropertyMetadata());

            // Text search is turned off so that typed digits are not auto-completed into a
            // matching list item.
            var isTextSearchEnabled = new FrameworkPropertyMetadata(false);
            ComboBox.IsTextSearchEnabledProperty.OverrideMetadata(typeof(FractionalComboBox), isTextSearchEnabled);

            // Editable by default, so the inner TextBox exists for the text input, TextChanged and
            // LostFocus handling below.
            var isEditable = new FrameworkPropertyMetadata(true);
            ComboBox.IsEditableProperty.OverrideMetadata(typeof(FractionalComboBox), isEditable);
        }
        /// <summary>
        /// Current text
        /// </summary>
        private string _currentText = string.Empty;

        /// <summary>
        /// Value coerce callback
        /// </summary>
        /// <param name="d">Dependency object</param>
        /// <param name="baseValue">Base value</param>
        /// <returns>returns object value</returns>
        private static object ValueCoerceValueCallback(DependencyObject d, object baseValue)
        {            
            // Null passes through unchanged.
            if (baseValue == null)
            {
                return null;
            }

            Fraction value = (Fraction)baseValue;
            FractionalComboBox fractionalComboBox = (FractionalComboBox)d;

            // Zero is returned before clamping, so 0 is accepted even when it lies below MinValue.
            // With MinValue 0.5, 0 stays 0 while 0.25 becomes 0.5.
            if (value.Value.CompareTo(0.0) == 0)
            {
                return value;
            }

            if (fractionalComboBox.MinValue != null)
            {
                if (value.Value < fractionalComboBox.MinValue)
                {
                    // Fraction is a reference type, so clamping changes the instance the caller
                    // assigned, not a copy.
                    value.Value = (double)fractionalComboBox.MinValue;
                }
            }
            
            if (fractionalComboBox.MaxValue != null)
            {
                if (value.Value > fractionalComboBox.MaxValue)
                {
                    value.Value = (double)fractionalComboBox.MaxValue;
                }
            }

            // sync UI with data again
            SyncUIWithData(fractionalComboBox, value);

            // remove text changed handler before updating text
            fractionalComboBox.RemoveHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(fractionalComboBox.OnTextChanged));
            if (value.Display.ToString(CultureInfo.CurrentUICulture).Equals(fractionalComboBox.Text ?? string.Empty))
            {
                fractionalComboBox.Text = value.Display.ToString();
            }

            // add text changed handler again
            fractionalComboBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(fractionalComboBox.OnTextChanged));
            return value;
        }

        /// <summary>
        /// Sync UI with data
        /// </summary>
        /// <param name="fractionalComboBox">fractional combo box</param>
        /// <param name="value">value to be synced</param>
        private static void SyncUIWithData(FractionalComboBox fractionalComboBox, Fraction value)
        {
            // SelectionChanged handlers are taken off while coercion sets SelectedValue and Text,
            // and are put back afterwards in the same order. Outside listeners therefore never see
            // selection changes made here.
            RoutedEventHandlerInfo[] routedEventHandlers = GetRoutedEventHandlers(fractionalComboBox, Selector.SelectionChangedEvent);

            // remove all selection changed handlers if exists
            if (routedEventHandlers != null)
            {
                foreach (var eventHandlerInfo in routedEventHandlers)
                {
                    fractionalComboBox.SelectionChanged -= (SelectionChangedEventHandler)eventHandlerInfo.Handler;
                }
            }

            // sync selection with selected value
            if (fractionalComboBox.SelectedValue != null && !object.Equals(value.Value.ToString(CultureInfo.CurrentUICulture), (fractionalComboBox.SelectedValue as Fraction).Value))
            {
                fractionalComboBox.SelectedValue = value;
                fractionalComboBox.Text = value.Display.ToString();
            }
            else
            {
                // When the text already shows the value, the selection is reset only if the value
                // sits exactly at MinValue, as after a too-small entry was clamped upward.
                if (string.Equals(value.Display.ToString(CultureInfo.CurrentUICulture), fractionalComboBox.Text))
                {
                    if (value.Value == fractionalComboBox.MinValue)
                    {
                        fractionalComboBox.SelectedValue = value;
                    }
                }
                else
                {
                    fractionalComboBox.SelectedValue = value;
                    fractionalComboBox.Text = value.Display.ToString();
                }
            }

            // restore selection changed event handers back again if exists
            if (routedEventHandlers != null)
            {
                foreach (var eventHandlerInfo in routedEventHandlers)
                {
                    fractionalComboBox.SelectionChanged += (SelectionChangedEventHandler)eventHandlerInfo.Handler;
                }
            }
        }

        /// <summary>
        /// Get routed event handlers
        /// </summary>
        /// <param name="element">element to find event handler</param>
        /// <param name="routedEvent">routed event</param>
        /// <returns>returns routed event handler</returns>
        private static RoutedEventHandlerInfo[] GetRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
        {
            // get event handlers store from UIElement
            var eventHandlersStoreProperty = typeof(UIElement).GetProperty("EventHandlersStore", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            var eventHandlersStore = eventHandlersStoreProperty.GetValue(element, null);

            // get the handlers installed for the routed event
            var getRoutedEventHandlers = eventHandlersStore.GetType().GetMethod("GetRoutedEventHandlers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return (RoutedEventHandlerInfo[])getRoutedEventHandlers.Invoke(eventHandlersStore, new object[] { routedEvent });
        }

        /// <summary>
        /// Checks if appending text is invalid decimals
        /// </summary>
        /// <param name="textBox">text box</param>
        /// <param name="e">event arguments</param>
        /// <returns>returns true when invalid decimal</returns>
        private bool IsAppendingInvalidDecimals(TextBox textBox, TextCompositionEventArgs e)
        {
            string oldSelectedText = string.Empty;

            TextBox sourceTextBox = e.OriginalSource as TextBox;

            if (sourceTextBox != null)
            {
                oldSelectedText = sourceTextBox.SelectedText;
            }

            // Builds the text as it would read once the typed input replaces the current
            // selection. With "1.25", the caret at the end, "6" typed and DecimalLimit 2, the
            // result is "1.256" with the decimals "256".
            string fullDisplay = ReplaceAt(textBox.Text, sourceTextBox.SelectionStart, sourceTextBox.SelectionLength, e.Text);

            string decimalText = GetDecimals(fullDisplay);

            // limit exceeded by appended text but selected length of decimals removed.
            if (decimalText.Length == this.DecimalLimit && e.Text.Length < this.DecimalLimit)
            {
                return false;
            }

            // The text is trimmed first so that a trailing space cannot hide a trailing separator.
            string trimedDisplay = fullDisplay.Trim();

            string decimals = GetDecimals(trimedDisplay);

            // '.' ending passes for typing but not when no decimal is defined.
            return (trimedDisplay.EndsWith(this.DecimalSeparator) && this.DecimalLimit == 0) || decimals.Length > this.DecimalLimit;
        }

        /// <summary>
        /// Evaluates is a fractional value
        /// </summary>
        /// <param name="textBox">text box</param>
        /// <param name="e">event arguments</param>
        /// <returns>returns true if a fractional value</returns>
        private bool IsFractionalValue(TextBox textBox, TextCompositionEventArgs e)
        {
            string oldSelectedText = String.Empty;

            TextBox sourceTextBox = e.OriginalSource as TextBox;

            if (sourceTextBox != null)
            {
                oldSelectedText = sourceTextBox.SelectedText;
            }

            string value = ReplaceAt(textBox.Text, sourceTextBox.SelectionStart, sourceTextBox.SelectionLength, e.Text);

            return this.IsFractionalValue(value);
        }

        /// <summary>
        /// Evaluates if value is fractional
        /// </summary>
        /// <param name="text">text to be evaluated</param>
        /// <returns>returns true if a fractional value</returns>
        private bool IsFractionalValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return text.Contains(FRACTION_SEPARATOR);
        }

        /// <summary>
        /// Replace string at specific index by specific value
        /// </summary>
        /// <param name="str">Actual string</param>
        /// <param name="index">Index of string where to replace</param>
        /// <param name="length">Length of string to replace</param>
        /// <param name="replace">Replace string</param>
        /// <returns>Returns replaced string</returns>
        private string ReplaceAt(string str, int index, int length, string replace)
        {
            // The removed length is capped at the characters left, so a selection running past the
            // end cannot throw. With "12.5", index 2 and length 5, only ".5" is removed.
            return str.Remove(index, Math.Min(length, str.Length - index)).Insert(index, replace);
        }

        /// <summary>
        /// Gets number of decimals
        /// </summary>
        /// <param name="text">Decimal text</param>
        /// <returns>Returns decimal digits</returns>
        private string GetDecimals(string text)
        {
            string decimalDigits = string.Empty;

            // Returns everything after the first separator, including any later separator: "1.2.3"
            // gives "2.3". Text without a separator gives an empty string.
            if (text.Contains(DecimalSeparator))
            {
                int decimalIndex = text.IndexOf(DecimalSeparator);
                decimalDigits = text.Substring(decimalIndex + 1);
            }

            return decimalDigits;
        }

        /// <summary>
        /// Check is decimal adding valid
        /// </summary>
        /// <param name="value">Value to be appended to decimal TexBox (Keyboard input)</param>
        /// <returns>Returns true if valid</returns>
        private bool IsValidDecimal(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // A lone separator is allowed only when decimals are permitted at all.
            if (value == this.DecimalSeparator && this.DecimalLimit > 0)
            {
                return true;
            }

            double parsedValue;

            // Checks only the typed fragment, not the whole text. The separator is escaped with a
            // backslash so the regex treats it literally.
            string pattern = "^\\d*\\" + DecimalSeparator + "*\\d*?$";

            System.Text.RegularExpressions.Match result = System.Text.RegularExpressions.Regex.Match(value, pattern);

            if (!result.Success)
            {
                return false;
            }

            if (!double.TryParse(value, out parsedValue))
            {
                return false;
            }

            // The fragment must parse to a number from 0 through 10000 inclusive.
            return result.Captures.Count == 1 && parsedValue >= 0 && parsedValue <= 10000;
        }

        /// <summary>
        /// Evaluate if string is a valid fraction
        /// </summary>
        /// <param name="value">Input value</param>
        /// <returns>Returns true if valid</returns>
        private bool IsValidFraction(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // The numerator is 0 or has no leading zero; the optional denominator is nonzero with
            // no leading zero. "3/4" passes and "3/0" fails.
            string fractionalPattern = @"(?:[1-9][0-9]*|0)(?:\/[1-9][0-9]*)?";

            // is it pure fractional value
            System.Text.RegularExpressions.Match result = System.Text.RegularExpressions.Regex.Match(value.Trim(), fractionalPattern);

            // The match must cover the whole value. The length is compared against the untrimmed
            // text, so surrounding spaces fail it, and "03/4" fails because only "0" matches.
            return result.Success && result.Value.Length == value.Length;
        }

        /// <summary>
        /// Evaluate possible fractional value
        /// </summary>
        /// <param name="textBox">TextBox</param>
        /// <param name="e">event arguments</param>
        /// <returns>Returns true if valid</returns>
        private bool IsPossibleFraction(TextBox textBox, TextCompositionEventArgs e)
        {
            // Unlike IsValidFraction, this allows a "/" with nothing after it, so "3/" can be
            // typed on the way to "3/4".
            string possibleFractionalPattern = @"^(?:[1-9][0-9]*|0)(?:\/([1-9][0-9]*)*)?$";

            string oldSelectedText = string.Empty;

            TextBox sourceTextBox = e.OriginalSource as TextBox;

            if (sourceTextBox != null)
            {
                oldSelectedText = sourceTextBox.SelectedText;
            }

            string possibleNewValue = ReplaceAt(textBox.Text, sourceTextBox.SelectionStart, sourceTextBox.SelectionLength, e.Text);

            // is it pure fractional value
            return System.Text.RegularExpressions.Regex.IsMatch(possibleNewValue.Trim(), possibleFractionalPattern);
        }

        /// <summary>
        /// Check and fix incorrect fraction input
        /// </summary>
        /// <param name="value">Fractional value</param>
        /// <returns>Adjusted fractional value</returns>
        /// Incorrect fraction can cause exception. We are fixing it here.
        private string AdjustFraction(string value)
        {
            // "3/" becomes "3/1". Text with no slash or with more than one slash is returned
            // unchanged.
            var numbers = value.Split('/');
            if (numbers.Length == 2 && string.IsNullOrEmpty(numbers[1]))
            {
                value = value + "1";
            }
            return value;
        }

        /// <summary>
        /// When preview key down
        /// </summary>
        /// <param name="e">event arguments</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Spaces are rejected at key level, so the text checks never have to handle
            // whitespace.
            if (e.Key == Key.Space)
            {
                // ignore space
                e.Handled = true;
            }
        }

        /// <summary>
        /// When preview text input
        /// </summary>
        /// <param name="e">event arguments</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            TextBox textBox = e.OriginalSource as TextBox;

            if (textBox != null)
            {
                // The mode is chosen from the text as it would be after this input, so typing "/"
                // switches to fraction checks at once. Setting Handled rejects the input.
                this.IsFraction = this.IsFractionalValue(textBox, e);

                if (this.IsFraction)
                {
                    if (!IsPossibleFraction(textBox, e))
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    // if no text and just inputing decimal separator
                    if (string.IsNullOrWhiteSpace(textBox.Text) && e.Text.Equals(DecimalSeparator))
                    {
                        e.Handled = true;
                    }

                    // if caret at first position and inputing decimal separator
                    else if (textBox.CaretIndex == 0 && e.Text.Equals(DecimalSeparator))
                    {
                        e.Handled = true;
                    }

                    // if decimal separator when decimal value is 0
                    else if (e.Text.Equals(this.DecimalSeparator) && this.DecimalLimit == 0)
                    {
                        e.Handled = true;
                    }

                    // if decimal value is invalid
                    else if (!IsValidDecimal(e.Text))
                    {
                        e.Handled = true;
                    }

                    // invalid decimals being appended
                    else if (IsAppendingInvalidDecimals(textBox, e))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// While text being changed
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event arguments</param>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)e.OriginalSource;

            // Empty text, a lone separator and a lone "/" are left untouched, so half-typed
            // entries keep their caret.
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                return;
            }

            if (textBox.Text.Equals(this.DecimalSeparator))
            {
                return;
            }

            if (textBox.Text.Equals(FRACTION_SEPARATOR))
            {
                return;
            }

            // fix caret index issue when changing numeric values
            _currentText = textBox.Text;
            // Caret index 0 is treated as lost and moved to the end: "12.5" puts it at 4. Any
            // other position is kept.
            _currentCaretIndex = textBox.CaretIndex;

            // if caret index is 0 for numeric values, move caret to last
            textBox.CaretIndex = _currentCaretIndex == 0 ? textBox.Text.Length : _currentCaretIndex;
            textBox.Text = _currentText;
        }

        /// <summary>
        /// Current caret location for each text
        /// </summary>
        private int _currentCaretIndex = 0;

        /// <summary>
        /// While on lost focus
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">event arguments</param>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is TextBox)
            {
                TextBox textBox = (TextBox)e.OriginalSource;
                string text = textBox.Text;

                if (string.IsNullOrWhiteSpace(text))
                {
                    return;
                }

                // Text becomes Value only when focus leaves; typing alone never sets Value.
                this.IsFraction = IsFractionalValue(text);

                FractionalComboBox fractionalComboBox = sender as FractionalComboBox;

                ItemCollection itemCollection = null;

                if (fractionalComboBox != null)
                {
                     itemCollection = fractionalComboBox.Items;
                }
               
                if (this.IsFraction)
                {
                    // adjust value to add denominator in case of single digit value
                    text = AdjustFraction(text);
                    // Runs only for a valid fraction whose display differs from the current Value.
                    // All Items must be Fraction, or Cast throws.
                    if (IsValidFraction(text) && (Value == null || !Value.Display.Equals(text)) && fractionalComboBox != null && itemCollection != null)
                    {
                        // set value to existing value in combo box or create a new fractional value
                        this.Value = itemCollection.Cast<Fraction>().FirstOrDefault(i => i.Display.Equals(text));
                        if (this.Value == null)
                        {
                            this.Value = new Fraction(text);
                        }
                    }
                }
                else
                {
                    double decimalValue;
                    if (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentUICulture, out decimalValue))
                    {
                        return;
                    }

                    if (Value == null || !Value.Value.Equals(decimalValue))
                    {
                        if (fractionalComboBox != null && itemCollection != null)
                        {
                            // Matches list items by exact double equality; otherwise a new
                            // Fraction is created with the default RulerUnit.
                            this.Value = itemCollection.Cast<Fraction>().FirstOrDefault(i => i.Value.Equals(decimalValue));
                            if (this.Value == null)
                            {
                                this.Value = new Fraction(decimalValue, default(RulerUnit));
                            }
                        }
                    }
                }
            }
        }
    }
}
