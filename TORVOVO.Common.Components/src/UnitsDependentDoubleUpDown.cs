namespace TORVOVO.Common.Components
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using Xceed.Wpf.Toolkit;
    using Xceed.Wpf.Toolkit.Primitives;

    /// <summary>
    /// Derived from Xceed DoubleUpDown to round the value to the configured number of decimal places.
    /// </summary>
    public class UnitsDependentDoubleUpDown : DoubleUpDown, INotifyPropertyChanged
    {
        private bool _isUnitDependent = true;

        /// <summary>
        /// Gets or sets a value indicating whether [is unit dependent]. Use this value only when decimal underneayth and selected measure are mutual dependent
        /// </summary>
        /// <value><c>true</c> if [is unit dependent]; otherwise, <c>false</c>.</value>
        public bool IsUnitDependent
        {
            get { return _isUnitDependent; }
            set { _isUnitDependent = value; }
        }

        /// <summary>
        /// The Dependency Property for the DecimalPlaces CLR property.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty
          = DependencyProperty.Register("DecimalPlaces", typeof(int?), typeof(UnitsDependentDoubleUpDown), new PropertyMetadata(null, DecimalPlacesChanged));

        public int? DecimalPlaces
        {
            get { return (int?)GetValue(DecimalPlacesProperty); }
            set { base.SetValue(DecimalPlacesProperty, value); }
        }
              
        private static void DecimalPlacesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as UnitsDependentDoubleUpDown;
            if (control == null)
            {
                return;
            }
            control.DecimalPlacesChanged();
        }

        private void DecimalPlacesChanged()
        {
            // Raised by hand, since a dependency property change alone does not raise
            // INotifyPropertyChanged.
            NotifyPropertyChanged("DecimalPlaces");
            // Re-coercing rounds the current Value to the new place count at once. For example,
            // 1.2345 becomes 1.23 when DecimalPlaces changes from 4 to 2.
            this.CoerceValue(UpDownBase<double?>.ValueProperty);
        }

        /// <summary>
        /// Dependency property for <see cref="UnitOfMeasure"/> property
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(UnitsDependentDoubleUpDown));

        /// <summary>
        /// Gets or sets the unit of measure to use
        /// </summary>
        public PrintEngine.LabelEditor.RulerUnit UnitOfMeasure
        {
            // The unit has no change callback on this control and takes no part in rounding.
            get { return (PrintEngine.LabelEditor.RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        protected override object OnCoerceValue(object newValue)
        {
            var newDoubleValue = newValue as double?;
            if (!newDoubleValue.HasValue)
            {
                return base.OnCoerceValue(newValue);
            }
            // Every non-null value is rounded, to 2 places by default. Double Math.Round sends
            // midpoints to even, so 0.125 becomes 0.12. Null goes to the base coercion unchanged.
            return Math.Round(newDoubleValue.Value, DecimalPlaces ?? 2);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MeasureUnitsDependentControls.DoubleUpDownAutomationPeer(this);
        }

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
