// Stand-in for the Extended WPF Toolkit's spin boxes (Xceed.Wpf.Toolkit; not served by NuGet here):
// only the members that the code calls. A value of T (nullable) is kept in step with the text,
// Up/Down (keys or the spinner) step it by Increment within Minimum..Maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    [Flags]
    public enum ValidSpinDirections
    {
        None = 0,
        Increase = 1,
        Decrease = 2
    }

    /// <summary>The two spin buttons; ValidSpinDirection says which are enabled.</summary>
    public class Spinner : Control
    {
        public ValidSpinDirections ValidSpinDirection { get; set; } = ValidSpinDirections.Increase | ValidSpinDirections.Decrease;
    }

    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            nameof(Watermark), typeof(object), typeof(WatermarkTextBox), new PropertyMetadata(null));

        /// <summary>
        /// The watermark is stored but never drawn here, whereas the toolkit's WatermarkTextBox
        /// shows it while the text is empty.
        /// </summary>
        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
    }

    public abstract class CommonNumericUpDown<T> : UpDownBase<T?> where T : struct, IFormattable, IComparable<T>
    {
        private readonly Func<string, NumberStyles, IFormatProvider, (bool ok, T value)> _parse;

        protected CommonNumericUpDown(Func<string, NumberStyles, IFormatProvider, (bool, T)> parse, T increment)
        {
            _parse = parse;
            Increment = increment;
        }

        public T? Increment { get; set; }

        public string FormatString { get; set; } = string.Empty;

        protected abstract T Add(T a, T b);

        protected abstract T Subtract(T a, T b);

        protected override T? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var parsed = _parse(text, NumberStyles.Any, CultureInfo.CurrentCulture);
            return parsed.ok ? CoerceValueMinMax(parsed.value) : (T?)null;
        }

        protected override string ConvertValueToText()
        {
            return Value?.ToString(FormatString, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        protected override void OnIncrement()
        {
            Value = Value.HasValue ? CoerceValueMinMax(Add(Value.Value, Increment ?? default(T))) : DefaultValue;
        }

        protected override void OnDecrement()
        {
            Value = Value.HasValue ? CoerceValueMinMax(Subtract(Value.Value, Increment ?? default(T))) : DefaultValue;
        }

        protected T CoerceValueMinMax(T value)
        {
            if (Minimum.HasValue && value.CompareTo(Minimum.Value) < 0)
            {
                return Minimum.Value;
            }

            if (Maximum.HasValue && value.CompareTo(Maximum.Value) > 0)
            {
                return Maximum.Value;
            }

            return value;
        }

        protected override void SetValidSpinDirection()
        {
            if (Spinner == null)
            {
                return;
            }

            var directions = ValidSpinDirections.None;
            if (!Value.HasValue || !Maximum.HasValue || Value.Value.CompareTo(Maximum.Value) < 0)
            {
                directions |= ValidSpinDirections.Increase;
            }

            if (!Value.HasValue || !Minimum.HasValue || Value.Value.CompareTo(Minimum.Value) > 0)
            {
                directions |= ValidSpinDirections.Decrease;
            }

            Spinner.ValidSpinDirection = directions;
        }
    }

    public class DoubleUpDown : CommonNumericUpDown<double>
    {
        public DoubleUpDown()
            : base((s, n, p) => (double.TryParse(s, n, p, out var v), v), 1d)
        {
        }

        protected override double Add(double a, double b) => a + b;

        protected override double Subtract(double a, double b) => a - b;
    }

    public class DecimalUpDown : CommonNumericUpDown<decimal>
    {
        public DecimalUpDown()
            : base((s, n, p) => (decimal.TryParse(s, n, p, out var v), v), 1m)
        {
        }

        protected override decimal Add(decimal a, decimal b) => a + b;

        protected override decimal Subtract(decimal a, decimal b) => a - b;
    }

    public class IntegerUpDown : CommonNumericUpDown<int>
    {
        public IntegerUpDown()
            : base((s, n, p) => (int.TryParse(s, NumberStyles.Integer, p, out var v), v), 1)
        {
        }

        protected override int Add(int a, int b) => a + b;

        protected override int Subtract(int a, int b) => a - b;
    }
}

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>A text box bound to a Value, with spin up/down.</summary>
    public abstract class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).OnValueChanged((T)e.OldValue, (T)e.NewValue),
                (d, v) => ((UpDownBase<T>)d).OnCoerceValue(v)));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).OnTextChanged((string)e.NewValue)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private bool _syncing;

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected UpDownBase()
        {
            TextBox = new TextBox();
            // The spinner is made but never added to the visual tree, so only the Up and Down keys
            // spin; the toolkit's template shows spin buttons beside the text.
            Spinner = new Spinner();
            TextBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(nameof(Text)) { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            TextBox.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Up) { OnIncrement(); e.Handled = true; }
                else if (e.Key == Key.Down) { OnDecrement(); e.Handled = true; }
            };
            AddVisualChild(TextBox);
        }

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// DefaultValue, Minimum, Maximum, Increment and FormatString are plain properties in this
        /// stub, so bindings to them fail; in the toolkit they are dependency properties.
        /// </summary>
        public T DefaultValue { get; set; }

        /// <summary>
        /// Minimum and Maximum start null here, so no bound applies; the toolkit's numeric controls
        /// start at their type's smallest and largest values. With no bound, an IntegerUpDown
        /// stepped up from int.MaxValue wraps to int.MinValue.
        /// </summary>
        public T Minimum { get; set; }

        public T Maximum { get; set; }

        protected TextBox TextBox { get; private set; }

        protected Spinner Spinner { get; private set; }

        protected override int VisualChildrenCount => 1;

        protected override System.Windows.Media.Visual GetVisualChild(int index) => TextBox;

        protected override Size MeasureOverride(Size constraint)
        {
            TextBox.Measure(constraint);
            return TextBox.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            TextBox.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected abstract T ConvertTextToValue(string text);

        protected abstract string ConvertValueToText();

        protected abstract void OnIncrement();

        protected abstract void OnDecrement();

        protected virtual void SetValidSpinDirection()
        {
        }

        protected virtual object OnCoerceValue(object newValue)
        {
            return newValue;
        }

        protected virtual void OnValueChanged(T oldValue, T newValue)
        {
            if (!_syncing)
            {
                _syncing = true;
                Text = ConvertValueToText();
                _syncing = false;
            }

            SetValidSpinDirection();
            RaiseValueChangedEvent(oldValue, newValue);
        }

        protected virtual void RaiseValueChangedEvent(T oldValue, T newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        /// <summary>Takes the text typed so far into Value.</summary>
        protected void CommitInput()
        {
            SyncTextAndValueProperties(true, Text);
        }

        /// <summary>Sets Value from the text (or the text from Value); false when the text is no value.</summary>
        protected virtual bool SyncTextAndValueProperties(bool updateValueFromText, string text)
        {
            if (_syncing)
            {
                return true;
            }

            _syncing = true;
            try
            {
                if (updateValueFromText)
                {
                    var value = ConvertTextToValue(text);
                    if (value == null && !string.IsNullOrEmpty(text))
                    {
                        return false;
                    }

                    Value = value;
                }
                else
                {
                    Text = ConvertValueToText();
                }

                return true;
            }
            finally
            {
                _syncing = false;
            }
        }

        private void OnTextChanged(string text)
        {
            SyncTextAndValueProperties(true, text);
        }
    }
}

namespace Xceed.Wpf.Toolkit.Core.Converters
{
    /// <summary>Inverts a bool (the toolkit's converters namespace, imported by the GS1 element control).</summary>
    public class InverseBoolConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>An editor of one property in the property grid (namespace imported by the GS1 date control).</summary>
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }

    public class PropertyItem : Control
    {
        public object Value { get; set; }
    }
}
