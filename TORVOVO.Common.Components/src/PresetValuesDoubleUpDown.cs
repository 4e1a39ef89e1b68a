/*
 * A WPF up/down control for nullable doubles that keeps Value in inches and shows it as inches or
 * millimetres depending on UnitOfMeasure. Without ValidValues, spinning moves by 0.1 and is
 * clamped to Minimum and Maximum. With ValidValues, spinning steps through that array, and any
 * typed or assigned value not in it is replaced by the value that
 * DensityCalculatorHelper.GetNearestValidValue picks. ConvertTextToValue, ConvertValueToText,
 * SyncTextAndValueProperties and OnValueChanged keep Text, Value, the template TextBox and the
 * spinner's allowed directions in step. Typed text is committed when the inner TextBox loses
 * keyboard focus, and keystrokes are filtered only while the control is visible.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using PrintEngine.BarcodeLibrary;
using PrintEngine.BarcodeLibrary.Renderer;
using Link360.Common;
using PrintEngine.LabelEditor;
using Xceed.Wpf.Toolkit;
using PrintEngine.Common.ExtensionMethods;
using System.ComponentModel;

namespace TORVOVO.Common.Components
{
    public class PresetValuesDoubleUpDown : PresetValuesUpDownBase<double?>, INotifyPropertyChanged
    {
        public static readonly DependencyProperty AllowValueOutsideBoundsProperty;
        public static readonly DependencyProperty DecimalPlacesProperty;
        public static readonly DependencyProperty UnitOfMeasureProperty;
        public static readonly DependencyProperty ValidValuesProperty;

        public bool? AllowValueOutsideBounds
        {
            get { return (bool?)GetValue(AllowValueOutsideBoundsProperty); }
            set { SetValue(AllowValueOutsideBoundsProperty, value); }
        }

        public int? DecimalPlaces
        {
            get { return (int?)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        private static void DecimalPlacesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PresetValuesDoubleUpDown upDown == false)
            {
                return;
            }
            upDown.NotifyPropertyChanged("DecimalPlaces");
        }

        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        private static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PresetValuesDoubleUpDown)d).OnUnitPropertyChanged();
        }

        /// <summary>
        /// Value stays in inches and only the displayed text is rebuilt in the new unit, so
        /// switching to Metric turns a Value of 1.0 into about 25.4 on screen without changing
        /// Value.
        /// </summary>
        private void OnUnitPropertyChanged()
        {
            Text = ConvertValueToText();

            if (TextBox != null)
            {
                TextBox.Text = Text;
            }
            NotifyPropertyChanged("UnitOfMeasure");
        }

        public double[] ValidValues
        {
            get { return (double[])GetValue(ValidValuesProperty); }
            set { SetValue(ValidValuesProperty, value); }
        }

        private static void ValidValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PresetValuesDoubleUpDown upDown == false)
            {
                return;
            }
            // Passing the current Value as both old and new re-runs the valid-value check against
            // the new list, so a value missing from it is snapped; otherwise text and spin
            // directions are refreshed and ValueChanged is raised.
            upDown.OnValueChanged(upDown.Value, upDown.Value);

            upDown.NotifyPropertyChanged("ValidValues");
        }

        public PresetValuesDoubleUpDown()
        {
            // The text filter is attached through visibility changes rather than directly, so it
            // is only active while the control is shown.
            IsVisibleChanged += UpDown_IsVisibleChanged;
        }

        static PresetValuesDoubleUpDown()
        {
            AllowValueOutsideBoundsProperty = DependencyProperty.Register(
                "AllowValueOutsideBounds", typeof(bool?), typeof(PresetValuesDoubleUpDown),
                new PropertyMetadata(null));
            DecimalPlacesProperty = DependencyProperty.Register(
                "DecimalPlaces", typeof(int?), typeof(PresetValuesDoubleUpDown),
                new PropertyMetadata(null, DecimalPlacesChanged));
            // AddOwner reuses UnitsDependentControl's property identifier instead of registering a
            // new one, with a callback here that redraws the text when the unit changes.
            UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty.AddOwner(
                typeof(PresetValuesDoubleUpDown),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(UnitPropertyChangedCallback)));
            ValidValuesProperty = DependencyProperty.Register(
                "ValidValues", typeof(double[]), typeof(PresetValuesDoubleUpDown),
                new PropertyMetadata(null, ValidValuesChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PresetValuesDoubleUpDown),
                new FrameworkPropertyMetadata(typeof(PresetValuesDoubleUpDown)));
        }

        ~PresetValuesDoubleUpDown()
        {
            IsVisibleChanged -= UpDown_IsVisibleChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Leaving the inner TextBox is what commits typed text, because the focus handler
            // calls CommitInput.
            TextBox.IsKeyboardFocusedChanged += TextBox_IsKeyboardFocusedChanged;
        }

        private void UpDown_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //  Hook up to our preview text input
            if (IsVisible)
            {
                // Removing before adding keeps a single subscription when the control becomes
                // visible several times.
                PreviewTextInput -= UpDown_PreviewTextInput;
                PreviewTextInput += UpDown_PreviewTextInput;
            }
            else
            {
                PreviewTextInput -= UpDown_PreviewTextInput;
            }
        }

        private void UpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each piece of typed text passes only if it is the current culture's decimal
            // separator or parses as a number on its own, so "5" passes and "a" is marked handled
            // and blocked.
            if (e.Text == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator ||
                double.TryParse(e.Text, NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out _))
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
        }

        private void TextBox_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                CommitInput();
            }
        }

        protected override double? ConvertTextToValue(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Unparseable text gives null, the same as empty text, which makes
            // SyncTextAndValueProperties report failure and leave Value alone.
            if (double.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out double result) == false)
            {
                return null;
            }

            // Millimetre input is turned into inches here so Value is in inches whichever unit is
            // shown.
            return UnitOfMeasure == RulerUnit.Metric ? result.MMToInches() : result;
        }

        protected override string ConvertValueToText()
        {
            if (Value.HasValue)
            {
                double interValue = UnitOfMeasure == RulerUnit.Metric ? Value.Value.InchesToMM() : Value.Value;

                int decimalPlaces = 0;
                if (DecimalPlaces.HasValue)
                {
                    decimalPlaces = DecimalPlaces.Value;
                }
                else
                {
                    // With no DecimalPlaces set, millimetres show 2 places and inches 3, so
                    // 1.23456 inches is formatted to 3 places.
                    decimalPlaces = UnitOfMeasure == RulerUnit.Metric ? 2 : 3;
                }

                // truncate digits after decimal
                double valueToBeConverted = interValue.TruncateDigitsAfterDecimal(decimalPlaces);

                return valueToBeConverted.ToString(CultureInfo.CurrentCulture);
            }

            return string.Empty;
        }

        /// <summary>
        /// An exact match moves to the next array element, and the last element stays where it is;
        /// for example with {1, 2, 4}, 2 becomes 4 and 4 stays 4. A value not in the list asks
        /// GetNearestValidValue for a result in direction 1 and keeps the value when it reports
        /// index -1.
        /// </summary>
        protected double IncrementValue(double value)
        {
            if (ValidValues != null && ValidValues.Any())
            {
                int index = ValidValues.IndexOf(value);

                if (index < 0)
                {
                    double valueToReturn = DensityCalculatorHelper.GetNearestValidValue(ValidValues, value, 1, out index);

                    value = index != -1 ? valueToReturn : value;
                }
                else if (index >= 0)
                {
                    if (ValidValues.Length > index + 1)
                    {
                        value = ValidValues[index + 1];
                    }
                }
            }
            else
            {
                value += 0.1;
            }

            return value;
        }

        /// <summary>
        /// Mirrors IncrementValue with direction -1, so with {1, 2, 4}, 2 becomes 1 and 1 stays 1.
        /// Unlike IncrementValue it also assigns Value before returning, so OnDecrement's clamped
        /// assignment comes after an unclamped one.
        /// </summary>
        protected double DecrementValue(double value)
        {
            if (ValidValues != null && ValidValues.Any())
            {
                int index = ValidValues.IndexOf(value);

                if (index < 0)
                {
                    double valueToReturn = DensityCalculatorHelper.GetNearestValidValue(ValidValues, value, -1, out index);

                    value = index != -1 ? valueToReturn : value;
                }
                else
                {
                    if (index > 0)
                    {
                        value = ValidValues[index - 1];
                    }
                }
            }
            else
            {
                value -= 0.1;
            }

            Value = value;
            return value;
        }

        protected override void OnDecrement()
        {
            // The first spin on an empty control only fills in a default, so Value.Value below is
            // read only when a value exists.
            if (!HandleNullSpin())
            {
                double localValue = DecrementValue(Value.Value);
                Value = CoerceValueMinMax(localValue);
            }
        }

        protected override void OnIncrement()
        {
            if (!HandleNullSpin())
            {
                double localValue = IncrementValue(Value.Value);
                Value = CoerceValueMinMax(localValue);
            }
        }

        private bool HandleNullSpin()
        {
            if (!Value.HasValue)
            {
                // Falls back to 0 when no DefaultValue is set, then clamps it, so with Minimum 5
                // an empty control spins to 5.
                double defaultVal = DefaultValue.HasValue ? DefaultValue.Value : 0;
                Value = CoerceValueMinMax(defaultVal);
                return true;
            }

            return false;
        }

        private double CoerceValueMinMax(double value)
        {
            // Comparisons with a null Minimum or Maximum are false, so an unset bound never
            // clamps. Past a bound, the first or last ValidValues element is used instead of the
            // bound: with Minimum 0 and ValidValues {0.5, 1}, -1 becomes 0.5.
            if (value < Minimum)
            {
                return ValidValues?.Length > 0 ? ValidValues.First() : Minimum.Value;
            }
            if (value > Maximum)
            {
                return ValidValues?.Length > 0 ? ValidValues.Last() : Maximum.Value;
            }

            return value;
        }

        protected override void SetValidSpinDirection()
        {
            ValidSpinDirections localDirection = ValidSpinDirections.None;
            // An infinite value disables both spin directions and returns before the usual checks.
            if (Value != null && double.IsInfinity(Value.Value) && Spinner != null)
            {
                 Spinner.ValidSpinDirection = ValidSpinDirections.None;
                 return;
            }

            // Increase is allowed below Maximum, and also whenever Value or Maximum is null, since
            // there is then nothing to compare.
            if ((Value < Maximum && Value != null && Maximum != null) || Value == null || Maximum == null)
            {
                localDirection |= ValidSpinDirections.Increase;
            }

            // The lower limit is the first valid value when a list exists, otherwise Minimum; with
            // ValidValues {0.5, 1} and Value 0.5, Decrease is turned off.
            double? minimum = ValidValues?.Length > 0 ? ValidValues[0] : Minimum;
            if ((Value > minimum && Value != null && minimum != null) || Value == null || minimum == null)
            {
                localDirection |= ValidSpinDirections.Decrease;
            }

            if (Spinner != null)
            {
                Spinner.ValidSpinDirection = localDirection;
            }
        }

        protected override void OnValueChanged(double? oldValue, double? newValue)
        {
            // A value outside the list is replaced by the nearest lower-direction valid value, and
            // the method returns without updating text, spin directions or raising ValueChanged
            // for the rejected value.
            if (newValue != null && ValidValues?.Length > 0 && !ValidValues.Contains(newValue.Value))
            {
                double val = DensityCalculatorHelper.GetNearestValidValue(ValidValues, newValue.Value, -1, out _);
                Value = val;
                return;
            }

            Text = ConvertValueToText();
            SetValidSpinDirection();

            if (TextBox != null)
            {
                TextBox.Text = Text;
            }
            RaiseValueChangedEvent(oldValue, Value);
        }

        protected override bool SyncTextAndValueProperties(bool setValueFromText, string textInput)
        {
            if (setValueFromText)
            {
                // Text that still shows the current value keeps Value as it is.
                if (Value.HasValue && textInput == ConvertValueToText())
                {
                    return true;
                }

                // Returning false leaves Value unchanged when the text cannot be read as a number.
                double? localValue = ConvertTextToValue(textInput);

                if (!localValue.HasValue)
                {
                    return false;
                }

                //  Always allow the min or max values
                double valueToSave = CoerceValueMinMax(localValue.Value);

                if (ValidValues == null || ValidValues.Length == 0 || ValidValues.Contains(valueToSave))
                {
                    //  Set the value (clamped to min and max) and update the text
                    Value = valueToSave;
                    return true;
                }

                // A typed value that is clamped but still not in the list is snapped in direction
                // -1. The text is then rebuilt here because the TextBox still holds what was
                // typed, for example "3" becoming the shown valid value.
                valueToSave = DensityCalculatorHelper.GetNearestValidValue(ValidValues, valueToSave, -1, out _);
                Value = valueToSave;

                Text = ConvertValueToText();
                SetValidSpinDirection();

                if (TextBox != null)
                {
                    TextBox.Text = Text;
                }
                return true;
            }
            else
            {
                //  Or set the text to be the value and update the text
                Text = ConvertValueToText();

                if (TextBox != null)
                {
                    TextBox.Text = Text;
                }
                return true;
            }
        }

        private static void OnIncrementChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is PresetValuesDoubleUpDown NumericUpDown)
            {
                NumericUpDown.OnIncrementChanged((double?)e.OldValue, (double?)e.NewValue);
            }
        }

        protected void OnIncrementChanged(double? oldValue, double? newValue)
        {
            // update the new spin direction
            SetValidSpinDirection();
        }

        private static object OnCoerceIncrement(DependencyObject d, object baseValue)
        {
            if (d is PresetValuesDoubleUpDown upDown)
            {
                return upDown.OnCoerceIncrement((double?)baseValue);
            }

            return baseValue;
        }

        public double? OnCoerceIncrement(double? baseValue)
        {
            // I don't want to limit how high/low the increment rate can go...
            return baseValue;
        }

        /// <summary>
        /// UI automation gets a peer of this control's own type, which supplies the name reported
        /// for it.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new PresetValuesDoubleUpDownAutomationPeer(this);
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name only when none is passed; the property
        /// callbacks pass names explicitly because they run outside the property getters and
        /// setters.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName]string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        #endregion
    }
}
