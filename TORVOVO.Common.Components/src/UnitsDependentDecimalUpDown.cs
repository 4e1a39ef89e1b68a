namespace TORVOVO.Common.Components
{
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.LabelEditor;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Input;
    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// Derived from Xceed DecimalUpDown to implement unit dependent text conversion.
    /// </summary>
    public class UnitsDependentDecimalUpDown : DecimalUpDown, INotifyPropertyChanged
    {
        /// <summary>
        /// The Dependency Property for the DecimalPlaces CLR property.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty
          = DependencyProperty.Register("DecimalPlaces", typeof(int?), typeof(UnitsDependentDecimalUpDown), new PropertyMetadata(null));

        /// <summary>
        /// Null leaves out-of-range millimetre values alone. Only an explicit false makes
        /// ConvertValueToText reset Value to Minimum or Maximum.
        /// </summary>
        public static readonly DependencyProperty AllowValueOutsideBoundsProperty
            = DependencyProperty.Register("AllowValueOutsideBounds", typeof(bool?), typeof(UnitsDependentDecimalUpDown),
        new PropertyMetadata(null));

        /// <summary>
        /// Dependency property for <see cref="UnitOfMeasure"/> property
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(UnitsDependentDecimalUpDown),
            new FrameworkPropertyMetadata(UnitPropertyChangedCallback));

        /// <summary>
        /// Gets or sets the number of decimal places.
        /// </summary>
        public int? DecimalPlaces
        {
            get { return (int?)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag that indicates the value change bounds.
        /// </summary>
        public bool? AllowValueOutsideBounds
        {
            get { return (bool?)GetValue(AllowValueOutsideBoundsProperty); }
            set { SetValue(AllowValueOutsideBoundsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the unit of measure to use
        /// </summary>
        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        /// <summary>
        /// Overrides the ConvertTextToValue(Text) method to create a Decimal object from the specified text,
        /// assumed to be in current units. Null is returned if the text doesn't represent a valid decimal
        /// number. Internal base.Value result is converted to inches
        /// </summary>
        /// <param name="text">The text to convert</param>
        /// <returns>Returns a Decimal object if successful, otherwise a null value</returns>
        protected override decimal? ConvertTextToValue(string text)
        {
            // Empty text maps to a null Value, not to zero.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Parsed with the current culture. NumberStyles.Number accepts group separators, a
            // leading or trailing sign and surrounding white space, but not currency symbols or
            // exponents. The parsed number is in the displayed unit.
            if (!decimal.TryParse(
              text,
              System.Globalization.NumberStyles.Number,
              System.Globalization.CultureInfo.CurrentCulture.NumberFormat,
              out decimal decimalResult))
            {
                return null;
            }
            else
            {
                // Value is always held in inches, so millimetre input is converted here.
                return ConvertToInternalUnits(decimalResult);
            }
        }

        private static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Note the sender is this class, not RulerGraduations
            var control = (UnitsDependentDecimalUpDown)d;
            // A unit switch leaves Value unchanged and only rebuilds the text. For example, a
            // stored 1 inch shows as 25.4 in millimetres.
            control.Text = control.ConvertValueToText();
        }

        ///<summary>
        /// Constructor
        ///</summary>
        public UnitsDependentDecimalUpDown()
        {
            // Text-input filtering is attached only while the control is visible.
            IsVisibleChanged += UnitsDependentDecimalUpDown_IsVisibleChanged;
        }

        /// <summary>
        /// Overrides the ConvertValueToText() method to convert the current value (in inches) to a
        /// String in current units.
        /// </summary>
        /// <returns></returns>
        protected override string ConvertValueToText()
        {
            if (UnitOfMeasure == RulerUnit.mm)
            {
                // This constant equals decimal.MinValue. When Minimum holds it, the lower clamp is
                // skipped.
                if (Minimum != new decimal(-1, -1, -1, true, 0))
                {
                    if (Value != null)
                    {
                        double minMMs = ((double)Minimum.Value).InchesToMM();
                        double curmm = ((double)Value.Value).InchesToMM();

                        var roundMinmm = minMMs.Round(DecimalPlaces ?? 2);
                        // The comparison is at the shown precision. With Minimum 0.1 in (2.54
                        // mm), a Value of 0.09 in (2.29 mm) is reset to 0.1 in when
                        // AllowValueOutsideBounds is false, and 0.11 in (2.79 mm) is kept.
                        // Value is reassigned while the text is being built.
                        if (curmm.Round(DecimalPlaces ?? 2) < roundMinmm)
                        {
                            if (AllowValueOutsideBounds.HasValue)
                            {
                                if (!AllowValueOutsideBounds.Value)
                                {
                                    Value = Minimum;
                                }
                            }
                        }
                    }
                }
                // This constant equals decimal.MaxValue, the counterpart of the check above.
                if (Maximum != new decimal(-1, -1, -1, false, 0))
                {
                    if (Value != null)
                    {
                        double maxMMs = ((double)Maximum.Value).InchesToMM();
                        double curmm = ((double)Value.Value).InchesToMM();

                        var roundMaxmm = maxMMs.Round(DecimalPlaces ?? 2);
                        if (curmm.Round(DecimalPlaces ?? 2) > roundMaxmm)
                        {
                            if (AllowValueOutsideBounds.HasValue)
                            {
                                if (!AllowValueOutsideBounds.Value)
                                {
                                    Value = Maximum;
                                }
                            }
                        }
                    }
                }
            }

            if (Value != null)
            {
                var x = ConvertToCurrentUnits(Value.Value);
                return x.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
            return string.Empty;
        }
        private decimal ConvertToInternalUnits(decimal value)
        {
            if (UnitOfMeasure == RulerUnit.mm)
            {
                // The number is rounded in millimetres (default 2 places) before conversion, and
                // the inch result is not rounded again. For example, 12.3456 mm becomes 12.35 mm,
                // then about 0.48622 in.
                return (decimal)(Math.Round((double)value, DecimalPlaces ?? 2)).MMToInches();
            }
            
            // Inches default to 3 places. Decimal Math.Round sends midpoints to even, so 1.2345
            // becomes 1.234.
            return Math.Round(value, DecimalPlaces ?? 3);
        }
        private decimal ConvertToCurrentUnits(decimal value)
        {
            if (UnitOfMeasure == RulerUnit.mm)
            {
                // This is the inverse of ConvertToInternalUnits: about 0.48622 in shows as 12.35
                // mm again.
                return Math.Round((decimal)((double)value).InchesToMM(), DecimalPlaces ?? 2);
            }

            return Math.Round(value, DecimalPlaces ?? 3);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever
        /// application code or internal processes (such as a rebuilding layout
        /// pass)
        /// call System.Windows.Controls.Control.ApplyTemplate(). In simplest terms,
        /// this
        /// means the method is called just before a UI element displays in an
        /// application.
        /// For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private void UnitsDependentDecimalUpDown_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Removing first keeps the handler attached only once, however often the control
                // becomes visible.
                PreviewTextInput -= UnitsDependentDecimalUpDown_PreviewTextInput;
                PreviewTextInput += UnitsDependentDecimalUpDown_PreviewTextInput;
            }
            else
            {
                PreviewTextInput -= UnitsDependentDecimalUpDown_PreviewTextInput;
            }
        }
        private void UnitsDependentDecimalUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = TextBox;
            var text = textBox.Text;
            var selectionStart = textBox.SelectionStart;
            int selectionLength = textBox.SelectionLength;

            // The check runs on the text as it would read after the keystroke replaces the
            // selection.
            var str = text.Remove(selectionStart, selectionLength).Insert(selectionStart, e.Text);

            var indexDecSeparator = str.IndexOf(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            if (indexDecSeparator >= 0)
            {
                // Every character after the separator is counted. With DecimalPlaces 2, typing 5
                // into "1.23" gives "1.235" and is rejected. Without DecimalPlaces there is no
                // limit.
                int decimalDigits = str.Length - indexDecSeparator - 1;

                if (DecimalPlaces.HasValue)
                {
                    if (decimalDigits > DecimalPlaces.Value)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            // A lone separator would fail the parse below, so it is let through here.
            if (e.Text == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
            {
                e.Handled = false;
                return;
            }
            // Each typed chunk must parse as a number by itself. Letters are blocked, and so is a
            // minus sign typed alone.
            if (!decimal.TryParse(e.Text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture.NumberFormat, out _))
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
        }

        public void SetTextAsDisable(bool isDisable)
        {
            // TextBox is a template part and is null until the template is applied. The call does
            // nothing until then.
            if (TextBox == null)
            {
                return;
            }

            TextBox.IsEnabled = !isDisable;
        }

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MeasureUnitsDependentControls.DecimalUpDownAutomationPeer(this);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            System.Windows.UIElement uiElem = this;

            AutomationPeer peer = UIElementAutomationPeer.FromElement(uiElem);
        }
    }
}
