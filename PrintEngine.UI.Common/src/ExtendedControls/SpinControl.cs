using LabelMark.Common.Controls;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace PrintEngine.UI.Common.ExtendedControls
{
    /// <summary>
    /// A spinner whose Value moves by Step between MinValue and MaxValue, shown as a TextBlock that
    /// is swapped for a TextBox while editing. Value is nullable; null means the field was emptied.
    /// </summary>
    public class SpinControl : Control
    {
        private double m_textWidth;
        private int m_maxLength;

        #region Events

        public event RoutedEventHandler ValueChanged;

        #endregion

        #region Dependency Properties

        /// <summary>
        ///     DependencyProperty for MaxValue property
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int), typeof(SpinControl), new UIPropertyMetadata(1000));

        /// <summary>
        ///     DependencyProperty for MinValue property
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int), typeof(SpinControl), new UIPropertyMetadata(1));

        /// <summary>
        ///     DependencyProperty for Step Property
        /// </summary>
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(int), typeof(SpinControl), new UIPropertyMetadata(1));

        /// <summary>
        ///     DependencyProperty for Value property
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int?), typeof(SpinControl), new UIPropertyMetadata(1));

        /// <summary>
        ///     Gets or sets MaxValue Property value
        /// </summary>
        public int MaxValue
        {
            get => (int)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        /// <summary>
        ///     Gets or sets MinValue Property value
        /// </summary>
        public int MinValue
        {
            get => (int)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        /// <summary>
        ///     Gets or sets Step Property value
        /// </summary>
        public int Step
        {
            get => (int)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }

        /// <summary>
        ///     Gets or sets Value Property value
        /// </summary>
        public int? Value
        {
            get => (int?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        #endregion

        /// <summary>
        /// Points the control at its theme style, which must supply PART_Panel, PART_UpButton,
        /// PART_DownButton and PART_NumericTextHolder for the handlers below to attach.
        /// </summary>
        static SpinControl() => DefaultStyleKeyProperty.OverrideMetadata(typeof(SpinControl),
            new FrameworkPropertyMetadata(typeof(SpinControl)));

        /// <summary>
        /// Gets a value indicating wheter the spin control is in edit mode
        /// </summary>
        public bool IsInEditMode { get; private set; }

        private TextBlock TextBlock { get; set; }

        private Border TextBorder { get; set; }

        private Style SpinTextBoxStyle { get; set; }

        /// <summary>
        /// Gets the associated TextBox
        /// </summary>
        public TextBox TextBox { get; private set; }

        /// <summary>
        /// Gets or sets whether to loop values when the End or Start of the control is reached.
        /// </summary>
        /// <remarks>
        /// If True the spin control will wrap around when values are incremented passed the end or start.
        /// </remarks>
        public bool IsLoopValues { get; set; }

        public int MaxLength
        {
            get => m_maxLength;
            set
            {
                m_maxLength = value;

                if (TextBox != null)
                {
                    TextBox.MaxLength = value;
                }
            }
        }

        public double TextWidth
        {
            get { return m_textWidth; }
            set
            {
                m_textWidth = value;

                if (TextBox != null)
                {
                    TextBox.Width = value;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var panel = GetTemplateChild("PART_Panel") as StackPanel;
            if (panel != null)
            {
                // FindResource throws when the key is absent, so any template with PART_Panel must
                // make SpinTextBoxStyle reachable from that panel.
                SpinTextBoxStyle = (Style)panel.FindResource("SpinTextBoxStyle");
                panel.PreviewMouseLeftButtonDown += StackPanel_PreviewMouseLeftButtonDown;
            }

            // check if it is UpButton use UpButton_Click event
            var upButton = GetTemplateChild("PART_UpButton") as System.Windows.Controls.Primitives.RepeatButton;
            if (upButton != null)
            {
                upButton.Click += UpButton_Click;
            }

            // check if it is DownButton use Down_button_Click event
            var downButton = GetTemplateChild("PART_DownButton") as System.Windows.Controls.Primitives.RepeatButton;
            if (downButton != null)
            {
                downButton.Click += DownButton_Click;
            }

            TextBorder = GetTemplateChild("PART_NumericTextHolder") as Border;

            if (TextBorder != null)
            {
                TextBorder.Width = TextWidth;
                // The border's TextBlock is kept so StopEditMode can put it back after the TextBox
                // has replaced it.
                TextBlock = TextBorder.Child as TextBlock;
            }
        }

        #region Events

        /// <summary>
        /// called when UpButton is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpButton_Click(object sender, RoutedEventArgs e) => IncreaseValue();

        /// <summary>
        /// called when Down Button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownButton_Click(object sender, RoutedEventArgs e) => DecreaseValue();

        private void tbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            var oldValue = Value;

            var currTextBox = sender as TextBox;
            // Clearing the box yields a null Value rather than MinValue, and ValueChanged fires
            // even when Value was already null.
            if (string.IsNullOrEmpty(currTextBox.Text))
            {
                Value = null;
                OnValueChanged(new RoutedPropertyChangedEventArgs<int?>(oldValue, Value));
                return;
            }

            var newVal = 0u;

            // Parsing as uint rejects a minus sign and any non-digit text; on failure the previous
            // value is written back, which raises TextChanged again with valid text.
            if (!uint.TryParse(currTextBox.Text, out newVal))
            {
                currTextBox.Text = oldValue.ToString();
            }
            else
            {
                // Typed numbers are clamped, not rejected: with MinValue 1 and MaxValue 1000,
                // typing 5000 gives 1000. A value past int.MaxValue but within uint casts to int
                // as negative, so the clamp has to come before the cast. A value below MinValue
                // may be the first digits of a valid one (5 on the way to 50 with MinValue 10), so
                // it is kept while editing and raised to MinValue by StopEditMode.
                if (newVal > MaxValue)
                    Value = MaxValue;
                else
                    Value = (int)newVal;

                // Writing the clamped text back re-enters this handler once; the second pass finds
                // the same value and settles.
                currTextBox.Text = Value.ToString();
                OnValueChanged(new RoutedPropertyChangedEventArgs<int?>(oldValue, Value));
            }
        }

        private void HandleKeyInput(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Return || args.Key == Key.Escape)
                StopEditMode();
        }

        private void HandleLostFocus(object sender, EventArgs args) => StopEditMode();

        private void StackPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks that land on the TextBlock toggle edit mode, so clicks on the spin
            // buttons inside the panel leave the mode alone.
            var textBlock = e.Source as TextBlock;
            if (textBlock == null)
                return;

            if (!IsInEditMode)
                StartEditMode();
            else
                StopEditMode();
        }

        #endregion

        /// <summary>
        /// increases current Value by Step
        /// </summary>
        private void IncreaseValue()
        {
            var prevVal = Value;

            // Value is clamped after adding Step, so with MaxValue 10, Step 3 and Value 9 the
            // result is 10. A null Value fails the comparison and goes to the wrap branch, so the
            // first click on an empty spinner sets it to MinValue.
            if (Value < MaxValue)
                Value = Math.Min((int)Value + Step, MaxValue);
            else if (IsLoopValues ||
                     Value == null)
                Value = MinValue;

            // ValueChanged fires only when the value really moved, so clicking at the limit with
            // looping off raises nothing.
            if (Value != prevVal)
                OnValueChanged(new RoutedPropertyChangedEventArgs<int?>(prevVal, Value));
        }

        /// <summary>
        /// decreases current Value by Step
        /// </summary>
        private void DecreaseValue()
        {
            var prevVal = Value;

            // Mirrors IncreaseValue: it stops at MinValue rather than stepping below it, and a null
            // Value starts at MaxValue.
            if (Value > MinValue)
                Value = Math.Max((int)Value - Step, MinValue);
            else if (IsLoopValues || Value == null)
                Value = MaxValue;

            if (Value != prevVal)
                OnValueChanged(new RoutedPropertyChangedEventArgs<int?>(prevVal, Value));
        }

        private void OnValueChanged(RoutedEventArgs args)
        {
            if (ValueChanged != null)
                ValueChanged(this, args);
        }

        private void StartEditMode()
        {
            if (IsInEditMode)
                return;

            if (TextBox == null)
            {
                // The TextBox is made once and reused, so MaxLength, TextWidth and the bindings
                // carry over between edit sessions.
                TextBox = new TextBox();
                TextBox.Style = SpinTextBoxStyle;

                TextBox.MaxLength = MaxLength;
                TextBox.Width = TextWidth;

                Binding valBinding = new Binding("Value");
                valBinding.Source = this;
                TextBox.SetBinding(TextBox.TextProperty, valBinding);

                Binding widthBinding = new Binding("Width");
                widthBinding.Source = this;
                // Binding Width to the control's own Width overrides the TextWidth set just above
                // once the binding resolves.
                TextBox.SetBinding(TextBox.WidthProperty, widthBinding);
            }

            TextBorder.Child = TextBox;
            TextBox.Focus();
            TextBox.SelectAll();
            TextBox.InvalidateVisual();

            // Handlers are attached on every entry and detached in StopEditMode, so the two must
            // stay paired or each edit session would add another subscription.
            this.TextBox.LostFocus += HandleLostFocus;
            this.TextBox.KeyDown += HandleKeyInput;
            this.TextBox.TextChanged += tbValue_TextChanged;

            IsInEditMode = true;
        }

        /// <summary>
        /// Forces the spin into edit mode
        /// </summary>
        public void OpenForEditing()
        {
            if (!IsInEditMode)
                StartEditMode();
            TextBox.Focus();
        }

        /// <summary>
        /// Ends the editing of the spin control restoring the spin control to normal mode
        /// </summary>
        public void StopEditMode()
        {
            if (!IsInEditMode)
                return;

            if (Value < MinValue)
                Value = MinValue;

            // The TextBlock goes back before focus is moved, so the swap takes effect even when
            // the box did not have focus.
            TextBorder.Child = TextBlock;

            this.TextBox.LostFocus -= HandleLostFocus;
            this.TextBox.KeyDown -= HandleKeyInput;
            this.TextBox.TextChanged -= tbValue_TextChanged;

            // Focus is handed to the nearest focusable ancestor so it does not stay on a TextBox
            // that is no longer in the visual tree.
            if (TextBox.IsFocused)
            {
                bool keyboardFocussed = false;
                var parent = VisualTreeHelper.GetParent(this);
                while (parent != null && !keyboardFocussed)
                {
                    var focussableParent = parent as IInputElement;
                    if (focussableParent.Focusable)
                    {
                        Keyboard.Focus(focussableParent);
                        keyboardFocussed = true;
                    }

                    parent = VisualTreeHelper.GetParent(parent);
                }
            }

            // Set last so that re-entrant LostFocus calls during the focus change still pass the
            // IsInEditMode guard.
            IsInEditMode = false;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SpinControlAutomationPeer(this);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // The automation peer exists only once a client has asked for it, so a null peer means
            // no one is listening.
            var peer = UIElementAutomationPeer.FromElement(this) as SpinControlAutomationPeer;
            if (peer != null)
            {
                if (e.Property == ValueProperty)
                    peer.RaiseValuePropertyChangedEvent(Convert.ToString(e.OldValue), Convert.ToString(e.NewValue));
            }
        }
    }
}
