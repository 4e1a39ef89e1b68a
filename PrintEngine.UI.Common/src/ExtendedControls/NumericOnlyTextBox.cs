/*
 * Keeps a WPF TextBox holding a number by taking over its editing paths. Typed characters are
 * screened by IsSymbolAcceptable in OnPreviewTextInput, and Back and Delete are caught in
 * OnPreviewKeyDown; both copy Text and the caret into a StringBuilder and a ref caret position,
 * run them through HandleInsertAction or HandleRemoveAction, then write both back and mark the
 * event handled. Those helpers lift any leading negative sign off first, edit the digits, strip
 * leading zeros, fall back to "0" when the result no longer parses, and put the sign back last.
 * Paste, Cut and Copy are rebound to whole-text handlers, and a coercion on Text turns empty text
 * into "0" unless AllowEmptyValues is set.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrintEngine.UI.Common.ExtendedControls
{
    public class NumericOnlyTextBox : TextBox
    {
        /// <summary>
        /// Fallback text used wherever the box may not be empty or the rebuilt text fails to parse.
        /// </summary>
        private const String ZeroDigit = "0";

        /// <summary>
        /// Read by both IsSymbolAcceptable (whether the culture's negative sign may be typed) and
        /// ValidateValue (whether pasted negatives are kept).
        /// </summary>
        public static readonly DependencyProperty AllowNegativeValuesProperty =
            DependencyProperty.Register(
                "AllowNegativeValues",
                typeof(Boolean),
                typeof(NumericOnlyTextBox),
                new PropertyMetadata(false));

        /// <summary>
        /// When false, the decimal separator cannot be typed and pasted text must parse as Int64
        /// rather than Double.
        /// </summary>
        public static readonly DependencyProperty AllowFloatingValuesProperty =
            DependencyProperty.Register(
                "AllowFloatingValues",
                typeof(Boolean),
                typeof(NumericOnlyTextBox),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Checked by CoerceText, CutCommand_Executed and HandleRemoveAction to decide between an
        /// empty box and "0".
        /// </summary>
        public static readonly DependencyProperty AllowEmptyValuesProperty =
            DependencyProperty.Register(
                "AllowEmptyValues",
                typeof(Boolean),
                typeof(NumericOnlyTextBox),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty EnterKeyUpdatesBindingProperty =
            DependencyProperty.Register(
                "EnterKeyUpdatesBinding",
                typeof(Boolean),
                typeof(NumericOnlyTextBox),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Raised from OnPreviewKeyDown for Up and Down; the key event is not marked handled, so
        /// the base TextBox still receives it.
        /// </summary>
        public event UpOrDownKeyPressedHandler UpOrDownKeyPressed;

        /// <summary>
        /// Text's metadata is taken from the base type, cloned, given CoerceText as its coercion
        /// callback and registered for this type only; the clone is needed because metadata already
        /// in use by the base type cannot be changed in place.
        /// </summary>
        static NumericOnlyTextBox()
        {
            DependencyObjectType dType = DependencyObjectType.FromSystemType(typeof(NumericOnlyTextBox));
            FrameworkPropertyMetadata textPropertyMetaData = (FrameworkPropertyMetadata)TextProperty.GetMetadata(dType.BaseType);

            PropertyMetadata newTextPropertyMetaData = ClonePropertyMetadata(textPropertyMetaData);
            newTextPropertyMetaData.CoerceValueCallback = CoerceText;

            TextProperty.OverrideMetadata(typeof(NumericOnlyTextBox), newTextPropertyMetaData);
        }

        /// <summary>
        /// Copies each setting onto a fresh FrameworkPropertyMetadata so the override keeps
        /// TextBox's defaults, such as two-way binding and the update trigger; the copied coercion
        /// callback is replaced afterwards by the static constructor.
        /// </summary>
        private static PropertyMetadata ClonePropertyMetadata(FrameworkPropertyMetadata source)
        {
            FrameworkPropertyMetadata metaData = new FrameworkPropertyMetadata();
            metaData.AffectsMeasure = source.AffectsMeasure;
            metaData.AffectsParentArrange = source.AffectsParentArrange;
            metaData.AffectsParentMeasure = source.AffectsParentMeasure;
            metaData.AffectsRender = source.AffectsRender;
            metaData.BindsTwoWayByDefault = source.BindsTwoWayByDefault;
            metaData.CoerceValueCallback = source.CoerceValueCallback;
            metaData.DefaultUpdateSourceTrigger = source.DefaultUpdateSourceTrigger;
            metaData.DefaultValue = source.DefaultValue;
            metaData.Inherits = source.Inherits;
            metaData.IsAnimationProhibited = source.IsAnimationProhibited;
            metaData.IsNotDataBindable = source.IsNotDataBindable;
            metaData.Journal = source.Journal;
            metaData.OverridesInheritanceBehavior = source.OverridesInheritanceBehavior;
            metaData.PropertyChangedCallback = source.PropertyChangedCallback;
            metaData.SubPropertiesDoNotAffectRender = source.SubPropertiesDoNotAffectRender;
            return metaData;
        }

        /// <summary>
        /// Binding the three clipboard commands on the control routes them to the handlers below
        /// instead of the TextBox's own clipboard editing.
        /// </summary>
        public NumericOnlyTextBox()
        {
            CommandBinding pasteCommand = new CommandBinding(ApplicationCommands.Paste);
            pasteCommand.Executed += new ExecutedRoutedEventHandler(this.PasteCommand_Executed);
            this.CommandBindings.Add(pasteCommand);

            CommandBinding cutCommand = new CommandBinding(ApplicationCommands.Cut);
            cutCommand.Executed += new ExecutedRoutedEventHandler(this.CutCommand_Executed);
            this.CommandBindings.Add(cutCommand);

            CommandBinding copyCommand = new CommandBinding(ApplicationCommands.Copy);
            copyCommand.Executed += new ExecutedRoutedEventHandler(this.CopyCommand_Executed);
            this.CommandBindings.Add(copyCommand);
        }

        public Boolean AllowNegativeValues
        {
            get
            {
                return (Boolean)this.GetValue(AllowNegativeValuesProperty);
            }

            set
            {
                this.SetValue(AllowNegativeValuesProperty, value);
            }
        }

        public Boolean AllowFloatingValues
        {
            get
            {
                return (Boolean)this.GetValue(AllowFloatingValuesProperty);
            }

            set
            {
                this.SetValue(AllowFloatingValuesProperty, value);
            }
        }

        public Boolean AllowEmptyValues
        {
            get
            {
                return (Boolean)this.GetValue(AllowEmptyValuesProperty);
            }

            set
            {
                this.SetValue(AllowEmptyValuesProperty, value);
            }
        }

        public Boolean EnterKeyUpdatesBinding
        {
            get
            {
                return (Boolean)this.GetValue(EnterKeyUpdatesBindingProperty);
            }

            set
            {
                this.SetValue(EnterKeyUpdatesBindingProperty, value);
            }
        }

        /// <summary>
        /// Runs on every assignment of Text, including binding updates and the writes made by this
        /// class. Null or "" becomes "0" unless AllowEmptyValues is true; any other string is
        /// returned unchanged, with no numeric check here.
        /// </summary>
        private static Object CoerceText(DependencyObject d, Object value)
        {
            NumericOnlyTextBox textBox = (NumericOnlyTextBox)d;
            String newText = (String)value;

            if (String.IsNullOrEmpty(newText) && !textBox.AllowEmptyValues)
            {
                return ZeroDigit;
            }

            return value;
        }

        /// <summary>
        /// The validated clipboard text replaces the whole Text rather than being inserted at the
        /// caret. With AllowFloatingValues false, "12.5" fails Int64 parsing, comes back empty, and
        /// the box is left unchanged; " 42 " is trimmed and pasted as "42".
        /// </summary>
        private void PasteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            String textToPaste = Clipboard.GetText();
            textToPaste = this.ValidateValue(textToPaste);
            if (!String.IsNullOrEmpty(textToPaste))
            {
                this.Text = textToPaste;
                this.CaretIndex = this.Text.Length;
            }
        }

        /// <summary>
        /// Copies the whole Text, whatever the selection, then leaves "0" with the caret after it,
        /// or an empty box when empties are allowed.
        /// </summary>
        private void CutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Clipboard.SetData(DataFormats.Text, this.Text);
            if (!this.AllowEmptyValues)
            {
                this.Text = ZeroDigit;
                this.CaretIndex = 1;
            }
            else
            {
                this.Text = String.Empty;
                this.CaretIndex = 0;
            }
        }

        /// <summary>
        /// Copies the whole Text, not only the selected part.
        /// </summary>
        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Clipboard.SetData(DataFormats.Text, this.Text);
        }

        protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            SelectAll();
        }

        /// <summary>
        /// Returns the trimmed input as typed, not a reformatted number, or "" when it is empty,
        /// unparsable or a disallowed negative. Parsing uses the current culture because no format
        /// provider is passed. Example: "-3" with AllowNegativeValues false parses to -3, Math.Sign
        /// gives -1, so "" is returned; "-0" has sign 0 and is kept.
        /// </summary>
        private String ValidateValue(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return String.Empty;
            }

            value = value.Trim();
            Double val = 0;

            if (!this.AllowFloatingValues)
            {
                Int64 longval;
                if (Int64.TryParse(value, out longval))
                {
                    val = longval;
                }
                else
                {
                    return String.Empty;
                }
            }
            else
            {
                Double doubleval;
                // NaN is rejected here because Math.Sign below throws ArithmeticException for NaN.
                if (Double.TryParse(value, out doubleval) && !Double.IsNaN(doubleval))
                {
                    val = doubleval;
                }
                else
                {
                    return String.Empty;
                }
            }

            if (!this.AllowNegativeValues && Math.Sign(val) < 0)
            {
                return String.Empty;
            }

            return value;
        }

        /// <summary>
        /// The negative sign and decimal separator must equal the whole input string, while any
        /// other input is judged by its first character being a digit.
        /// </summary>
        private Boolean IsSymbolAcceptable(String symbol)
        {
            if (String.IsNullOrEmpty(symbol))
            {
                return false;
            }

            if (symbol == NumberFormatInfo.CurrentInfo.NegativeSign && this.AllowNegativeValues)
            {
                return true;
            }

            if (symbol == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator && AllowFloatingValues)
            {
                return true;
            }

            if (!Char.IsDigit(symbol[0]))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A single char is compared with the culture string, so a culture whose sign or separator
        /// has more than one character never matches in these three helpers.
        /// </summary>
        private static Boolean IsNegativeSign(Char ch)
        {
            return ch.ToString() == NumberFormatInfo.CurrentInfo.NegativeSign;
        }

        private static Boolean IsNumberDecimalSeparator(Char ch)
        {
            return ch.ToString() == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
        }

        private static Boolean IsZeroDigit(Char ch)
        {
            return ch.ToString() == ZeroDigit;
        }

        /// <summary>
        /// Runs on the unsigned text; anything Double.TryParse rejects, including an empty builder,
        /// is replaced by "0" with the caret after it.
        /// </summary>
        private static void ValidateValueString(StringBuilder text, ref Int32 caretPos)
        {
            Double val = 0;
            if (!Double.TryParse(text.ToString(), out val))
            {
                text.Remove(0, text.Length);
                text.Append(ZeroDigit);
                caretPos = 1;
            }
        }

        /// <summary>
        /// Callers strip the sign so the digit edits, zero stripping and parse check see only the
        /// magnitude, then re-insert it at index 0 and move the caret right.
        /// </summary>
        private static Boolean RetractNegativeSign(StringBuilder text, ref Int32 caretPos)
        {
            Boolean negativeSignRetracted = false;
            if (text.Length > 0 && IsNegativeSign(text[0]))
            {
                negativeSignRetracted = true;
                text.Remove(0, 1);
                if (caretPos > 0)
                {
                    caretPos--;
                }
            }
            return negativeSignRetracted;
        }

        /// <summary>
        /// Drops leading zeros unless the next character is the decimal separator, and never
        /// empties the text: "007" becomes "7" while "0.5" and "0" stay as they are.
        /// </summary>
        private static void RemoveSuperfluousZeroSymbols(StringBuilder text, ref Int32 caretPos)
        {
            while (text.Length > 1 && IsZeroDigit(text[0]) && !IsNumberDecimalSeparator(text[1]))
            {
                text = text.Remove(0, 1);
                if (caretPos > 0)
                {
                    caretPos--;
                }
            }
        }

        /// <summary>
        /// All existing separators are removed first, so the text ends up with exactly one, at the
        /// caret. Example: "12.34" with caret 1 loses the separator at index 2 (caret unchanged),
        /// giving "1234", then becomes "1.234". On empty text, "0" is added before and after,
        /// giving "0.0" with caret 2 and selectionLength 1, so the trailing zero is selected and
        /// the next digit replaces it.
        /// </summary>
        private static void InsertDecimalSeparator(StringBuilder text, ref Int32 caretPos, ref Int32 selectionLength)
        {
            Int32 index = 0;
            while (index < text.Length)
            {
                if (IsNumberDecimalSeparator(text[index]))
                {
                    text.Remove(index, 1);
                    if (caretPos > index)
                    {
                        caretPos -= 1;
                    }
                }
                else
                {
                    index++;
                }
            }

            if (caretPos == 0)
            {
                text.Insert(0, ZeroDigit);
                caretPos++;
            }

            if (caretPos == text.Length)
            {
                selectionLength = 1;
                text.Append(ZeroDigit);
            }

            text.Insert(caretPos, NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            caretPos++;
        }

        /// <summary>
        /// Indexes the builder with the control's live SelectionStart and SelectionLength, so it
        /// must run before anything changes the builder.
        /// </summary>
        private void RemoveSelectedArea(StringBuilder text, ref Int32 caretPos)
        {
            if (this.SelectionLength > 0)
            {
                text.Remove(this.SelectionStart, this.SelectionLength);
                caretPos = this.SelectionStart;
            }
        }

        /// <summary>
        /// The order matters: the selection is removed while the builder still matches Text, the
        /// sign is lifted before edits, and it is restored only after the parse check so it cannot
        /// make the text fail. Typing the negative sign toggles it wherever the caret is: "5"
        /// becomes "-5" and "-5" becomes "5".
        /// </summary>
        private void HandleInsertAction(String value, StringBuilder text, ref Int32 caretPos, ref Int32 selectionLength)
        {
            this.RemoveSelectedArea(text, ref caretPos);

            Boolean negativeSignRetracted = RetractNegativeSign(text, ref caretPos);

            if (value == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                InsertDecimalSeparator(text, ref caretPos, ref selectionLength);
            }
            else if (value == NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                // Invert NegativeSignRetracted flag when user has typed '-'
                negativeSignRetracted = !negativeSignRetracted;
            }
            else
            {
                text.Insert(caretPos, value);
                caretPos++;
            }

            RemoveSuperfluousZeroSymbols(text, ref caretPos);

            ValidateValueString(text, ref caretPos);

            if (negativeSignRetracted)
            {
                text.Insert(0, NumberFormatInfo.CurrentInfo.NegativeSign);
                caretPos++;
            }

            // Keeps the caret within the rebuilt text before it is written back to CaretIndex.
            if (caretPos > text.Length)
            {
                caretPos = text.Length;
            }
        }

        /// <summary>
        /// With a selection, only the selection is removed; otherwise Back removes the character
        /// before the caret and Delete the one after it, each doing nothing at its end of the text.
        /// When the result is empty and empties are allowed, it returns before the parse check and
        /// the sign is not restored. Otherwise backspacing the only digit of "5" leaves "", which
        /// ValidateValueString turns into "0".
        /// </summary>
        private void HandleRemoveAction(Key key, StringBuilder text, ref Int32 caretPos)
        {
            if (SelectionLength > 0)
            {
                this.RemoveSelectedArea(text, ref caretPos);
            }
            else
            {
                if (key == Key.Back)
                {
                    if (caretPos != 0)
                    {
                        caretPos--;
                        text.Remove(caretPos, 1);
                    }
                }

                if (key == Key.Delete)
                {
                    if (!(caretPos == text.Length))
                    {
                        text.Remove(caretPos, 1);
                    }
                }
            }

            Boolean negativeSignRetracted = RetractNegativeSign(text, ref caretPos);

            RemoveSuperfluousZeroSymbols(text, ref caretPos);

            if (text.Length == 0 && AllowEmptyValues)
            {
                return;
            }

            ValidateValueString(text, ref caretPos);

            if (negativeSignRetracted)
            {
                text.Insert(0, NumberFormatInfo.CurrentInfo.NegativeSign);
                caretPos++;
            }
        }

        /// <summary>
        /// Rejected symbols are marked handled so they never reach the text. Past MaxLength, the
        /// event is left unhandled and passes on to the base TextBox, which applies its own
        /// MaxLength limit.
        /// </summary>
        protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            Boolean isAcceptable = this.IsSymbolAcceptable(e.Text);
            e.Handled = !isAcceptable;
            if (!isAcceptable)
            {
                return;
            }

            if (MaxLength != 0 && Text.Length + e.Text.Length > MaxLength)
            {
                return;
            }

            StringBuilder textBuilder = new StringBuilder(this.Text);
            Int32 caretPos = this.CaretIndex;
            Int32 selectionLength = 0;

            if (caretPos > textBuilder.Length)
            {
                caretPos = textBuilder.Length;
            }

            this.HandleInsertAction(e.Text, textBuilder, ref caretPos, ref selectionLength);

            // Writing Text goes through CoerceText; selectionLength is non-zero only when
            // InsertDecimalSeparator appended a trailing zero to select.
            this.Text = textBuilder.ToString();
            this.CaretIndex = caretPos;
            this.SelectionStart = caretPos;
            this.SelectionLength = selectionLength;

            // Marked handled so the base TextBox does not insert the typed character a second
            // time.
            e.Handled = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Space is swallowed at key-down level and reaches neither the text nor the other
            // branches' handling.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }

            // Back and Delete are applied entirely by HandleRemoveAction and then marked handled,
            // so the TextBox's own deletion never runs.
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                StringBuilder textBuilder = new StringBuilder(this.Text);
                Int32 caretPos = this.CaretIndex;

                if (caretPos > textBuilder.Length)
                {
                    caretPos = textBuilder.Length;
                }

                this.HandleRemoveAction(e.Key, textBuilder, ref caretPos);

                this.Text = textBuilder.ToString();
                this.CaretIndex = caretPos;
                this.SelectionStart = caretPos;

                e.Handled = true;
            }

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (UpOrDownKeyPressed != null)
                {
                    UpOrDownKeyPressed(this, e);
                }
            }
        }
    }
}
