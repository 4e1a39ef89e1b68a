/*
 * A WPF numeric spin box: a nullable double Value edited through the numeric text box tbValue,
 * up/down buttons, the arrow keys and the mouse wheel. Typed text is parsed into Value, and
 * changes to Value are formatted back into the text; the flags _blockUpdateText and
 * _blockUpdateValue stop each direction from triggering the other. Stepping adds or subtracts Step
 * from Value, or from DefaultValue when Value is null, then clamps to MinValue..MaxValue or wraps
 * when AllowValueLooping is set. CoerceValue makes Value hold DefaultValue instead of null unless
 * AllowNullValues is true, and each pass through ValueChangedHandler raises ValueChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;

namespace PrintEngine.UI.Common.ExtendedControls
{
    public partial class Spin
    {
        /// <summary>
        /// Defaults to 0.0; CoerceValue runs before each value is stored, and ValueChangedHandler
        /// runs after it changes.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                typeof(double?),
                typeof(Spin),
                new UIPropertyMetadata((double?)0.0, ValueChangedHandler, CoerceValue));

        /// <summary>
        /// Lower bound for CoerceValueByRange; with the defaults the range is 1 to 10000.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue",
                typeof(double),
                typeof(Spin),
                new FrameworkPropertyMetadata(1.0));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue",
                typeof(double),
                typeof(Spin),
                new FrameworkPropertyMetadata((double)10000));

        /// <summary>
        /// Amount added or subtracted per button click, arrow key or wheel notch.
        /// </summary>
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step",
                typeof(double),
                typeof(Spin),
                new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// Stands in for a null Value unless nulls are allowed, for text that does not parse, and
        /// as the starting point for a step from null.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty =
            DependencyProperty.Register("DefaultValue",
                typeof(double),
                typeof(Spin),
                new FrameworkPropertyMetadata(1.0));

        public static readonly DependencyProperty AllowNullValuesProperty =
            DependencyProperty.Register("AllowNullValues",
                typeof(bool),
                typeof(Spin),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Wrapping applies only to stepping; typed input and displayed values are clamped, never
        /// wrapped.
        /// </summary>
        public static readonly DependencyProperty AllowValueLoopingProperty =
            DependencyProperty.Register("AllowValueLooping",
                typeof(bool),
                typeof(Spin),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// When true, typed values are clamped and written back, and displayed values are clamped;
        /// a Value set from code keeps its number and is only clamped on screen.
        /// </summary>
        public static readonly DependencyProperty ValidateDirectInputProperty =
            DependencyProperty.Register("ValidateDirectInput",
                typeof(bool),
                typeof(Spin),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Direct routing: only handlers attached to this Spin receive it.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged",
                RoutingStrategy.Direct,
                typeof(RoutedEventHandler),
                typeof(Spin));

        /// <summary>
        /// Values closer to zero than this are shown as "0", hiding floating-point residue left by
        /// repeated fractional steps.
        /// </summary>
        private const double Epsilon = 1e-09;

        /// <summary>
        /// Set while Value is assigned from typed text, so ValueChangedHandler leaves the text
        /// being typed alone.
        /// </summary>
        private bool _blockUpdateText;
        /// <summary>
        /// Set while ValueChangedHandler writes the text box, so tbValue_TextChanged does not parse
        /// that text back into Value.
        /// </summary>
        private bool _blockUpdateValue;

        public Spin()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it subscribes to tbValue.
            SpinLoaded();
        }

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

        public double MinValue
        {
            get
            {
                return (double)GetValue(MinValueProperty);
            }

            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        public double MaxValue
        {
            get
            {
                return (double)GetValue(MaxValueProperty);
            }

            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        public double Step
        {
            get
            {
                return (double)GetValue(StepProperty);
            }

            set
            {
                SetValue(StepProperty, value);
            }
        }

        public double DefaultValue
        {
            get
            {
                return (double)GetValue(DefaultValueProperty);
            }

            set
            {
                SetValue(DefaultValueProperty, value);
            }
        }

        public bool AllowNullValues
        {
            get
            {
                return (bool)GetValue(AllowNullValuesProperty);
            }

            set
            {
                SetValue(AllowNullValuesProperty, value);
            }
        }

        public bool AllowValueLooping
        {
            get
            {
                return (bool)GetValue(AllowValueLoopingProperty);
            }

            set
            {
                SetValue(AllowValueLoopingProperty, value);
            }
        }

        public bool ValidateDirectInput
        {
            get
            {
                return (bool)GetValue(ValidateDirectInputProperty);
            }

            set
            {
                SetValue(ValidateDirectInputProperty, value);
            }
        }

        public event RoutedEventHandler ValueChanged
        {
            add
            {
                AddHandler(ValueChangedEvent, value);
            }

            remove
            {
                RemoveHandler(ValueChangedEvent, value);
            }
        }

        // expose properties from NumericOnlyTextBox to this user control
        [Description("Max Length")]
        [Category("Text Box")]
        public int MaxLength
        {
            get { return tbValue.MaxLength; }
            set { tbValue.MaxLength = value; }
        }

        [Description("Width")]
        [Category("Text Box")]
        public double TextWidth
        {
            get { return tbValue.Width; }
            set { tbValue.Width = value; }
        }

        [Description("AllowFloatingValues")]
        [Category("Text Box")]
        public bool AllowFloatingValues
        {
            get { return tbValue.AllowFloatingValues; }
            set { tbValue.AllowFloatingValues = value; }
        }

        [Description("AllowNegativeValues")]
        [Category("Text Box")]
        public bool AllowNegativeValues
        {
            get { return tbValue.AllowNegativeValues; }
            set { tbValue.AllowNegativeValues = value; }
        }


        private void SpinLoaded()
        {
            // Loaded removes before adding, so whether the Spin is loaded right after construction
            // or reloaded after Unloaded, there is one Text subscription at a time.
            var tbValueTextPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(TextBox.TextProperty, typeof(NumericOnlyTextBox));
            tbValueTextPropertyDescriptor.AddValueChanged(tbValue, tbValue_TextChanged);
            Loaded += (s, e) =>
            {
                tbValueTextPropertyDescriptor.RemoveValueChanged(tbValue, tbValue_TextChanged);
                tbValueTextPropertyDescriptor.AddValueChanged(tbValue, tbValue_TextChanged);
            };
            Unloaded += (s, e) => tbValueTextPropertyDescriptor.RemoveValueChanged(tbValue, tbValue_TextChanged);
            tbValue.UpOrDownKeyPressed += tbValue_UpOrDownKeyPressed;
            tbValue.MouseWheel += tbValue_MouseWheel;

            // A null Value is replaced by DefaultValue, which runs the change handler; otherwise
            // the handler is called directly, because a value that never changed would not trigger
            // it. Its event args are unused. Either path fills the text box and raises
            // ValueChanged.
            if (!Value.HasValue && !AllowNullValues)
                Value = DefaultValue;
            else
                ValueChangedHandler(this, new DependencyPropertyChangedEventArgs());
        }

        private void tbValue_UpOrDownKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
                IncreaseValue();
            else if (e.Key == Key.Down)
                DecreaseValue();
        }

        private void tbValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var tb = (TextBox)sender;

            // Stepping happens only while the text box has focus, so scrolling over an unfocused
            // Spin leaves it alone; each event steps once whatever the size of Delta.
            if (!tb.IsFocused)
                return;

            if (e.Delta > 0)
                IncreaseValue();
            else if (e.Delta < 0)
                DecreaseValue();
        }

        /// <summary>
        /// Empty text gives null, which CoerceValue turns into DefaultValue unless AllowNullValues
        /// is true; text that does not parse also gives DefaultValue. Because _blockUpdateText is
        /// set during the assignment, the text is not reformatted, so a cleared box can stay empty
        /// while Value holds DefaultValue.
        /// </summary>
        private void tbValue_TextChanged(object sender, EventArgs e)
        {
            if (_blockUpdateValue)
                return;

            string txtValue = tbValue.Text;

            double? doubleValue = null;
            if (!string.IsNullOrEmpty(txtValue))
            {
                double result;
                if (double.TryParse(txtValue, out result))
                    doubleValue = result;
                else
                    doubleValue = DefaultValue;

                // Example with MaxValue 10000: typing "12000" clamps to 10000 and rewrites the
                // text. That write raises this handler again, which parses "10000" and finds it in
                // range.
                if (ValidateDirectInput)
                {
                    var fixedValue = CoerceValueByRange(doubleValue.Value, false);

                    if (fixedValue != doubleValue.Value)
                    {
                        doubleValue = fixedValue;
                        tbValue.Text = doubleValue.ToString();
                    }
                }
            }

            _blockUpdateText = true;
            Value = doubleValue;
            _blockUpdateText = false;
        }

        /// <summary>
        /// Formats Value into the text box unless the change came from typing. The Epsilon snap and
        /// the range clamp change only the displayed text, not Value. The flag is cleared
        /// afterwards and ValueChanged is raised for each change, typed ones included.
        /// </summary>
        private static void ValueChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (Spin)d;

            if (!s._blockUpdateText)
            {
                string displayValue = string.Empty;
                double? value = s.Value;

                if (value.HasValue)
                {
                    if (Math.Abs(value.Value) < Epsilon)
                        value = 0;

                    if (s.ValidateDirectInput)
                        value = s.CoerceValueByRange(value.Value, false);

                    displayValue = value.Value.ToString();
                }

                s._blockUpdateValue = true;
                s.tbValue.Text = displayValue;
                s._blockUpdateValue = false;
            }

            s._blockUpdateText = false;
            s.RaiseEvent(new RoutedEventArgs(ValueChangedEvent, s));
        }

        /// <summary>
        /// Clamps, or with looping wraps once around the range. Example with MinValue 1 and
        /// MaxValue 10: 11 gives 1, 12 gives 2, 0 gives 10, and -1 gives 9, so with a step of 1 the
        /// two ends sit next to each other. The wrapped result is not checked again, so 25 gives
        /// 15.
        /// </summary>
        private double CoerceValueByRange(double value, bool enableLooping)
        {
            double v = value;

            if (v > MaxValue)
            {
                if (!enableLooping)
                    v = MaxValue;
                else
                    v = MinValue + (v - MaxValue) - 1;
            }
            else if (v < MinValue)
            {
                if (!enableLooping)
                    v = MinValue;
                else
                    v = MaxValue - (MinValue - v) + 1;
            }

            return v;
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            IncreaseValue();
        }

        private void IncreaseValue()
        {
            // Starting from DefaultValue when null: with DefaultValue 1 and Step 1 the first click
            // gives 2. Assigning Value updates the text through ValueChangedHandler.
            double v = Value.HasValue ? Value.Value : DefaultValue;
            v += Step;
            v = CoerceValueByRange(v, AllowValueLooping);
            Value = v;
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            DecreaseValue();
        }

        private void DecreaseValue()
        {
            // With looping and the range 1 to 10 at Step 1, stepping down from 1 gives 10.
            double v = Value.HasValue ? Value.Value : DefaultValue;
            v -= Step;
            v = CoerceValueByRange(v, AllowValueLooping);
            Value = v;
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            // Only null is replaced; out-of-range numbers are stored as they are.
            var val = (double?)value;
            var spin = (Spin)d;

            if (!val.HasValue)
            {
                if (!spin.AllowNullValues)
                    return spin.DefaultValue;
                else
                    return value;
            }
            else
                return value;
        }

        public void SetFocus()
        {
            this.tbValue.Focus();
        }

        private void tbValue_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything on focus lets typing replace the whole number.
            this.tbValue.SelectAll();
        }
    }
}
