namespace TORVOVO.Common.Components
{
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.LabelEditor;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using Label = System.Windows.Controls.Label;
    using System.Windows.Data;
    using System.Windows.Media;

        
    /// <summary>
    /// A label that uses the user Unit of Measure to convert and display its content.
    /// Since the content is an object of type double, it calculates the rounded
    /// convesion depending on the setot user units of measure. Assumes that actual value
    /// stored in the Content is a double in inches.
    /// </summary>
    public class UnitsDependentNumericLabel : System.Windows.Controls.Label, INotifyPropertyChanged
    {
        /// <summary>
        /// Indicate a number of digits after decimal separator.
        /// </summary>
        private const int RoundFractional = 6;

        /// <summary>
        /// The Dependency Property for the DecimalPlaces CLR property.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty =
        DependencyProperty.Register("DecimalPlaces", typeof(int?), typeof(UnitsDependentNumericLabel),
        new PropertyMetadata(null));

        public static readonly DependencyProperty UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(UnitsDependentNumericLabel),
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
        /// Gets or sets the unit of measure to use
        /// </summary>
        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        /// <summary>
        /// Label's own Content change callback is kept, and unit conversion is added as coercion.
        /// The default is an empty string, and binding is two-way by default.
        /// </summary>
        static UnitsDependentNumericLabel()
        {
            PropertyMetadata unitConversionMetadata = ContentProperty.GetMetadata(typeof(Label));
            ContentProperty.OverrideMetadata(
                typeof(UnitsDependentNumericLabel),
                new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
                FrameworkPropertyMetadataOptions.Journal,
                unitConversionMetadata.PropertyChangedCallback,
                new CoerceValueCallback(ContentCoerceValueCallback), true, UpdateSourceTrigger.PropertyChanged));
        }

        /// <summary>
        /// Content is taken as inches and replaced by the number in the current unit. WPF coercion
        /// always starts from the base value, so coercing again converts the original inches, not
        /// the displayed result.
        /// </summary>
        private static object ContentCoerceValueCallback(DependencyObject d, object value)
        {
            if (value == null)
            {
                return null;
            }

            var label = (UnitsDependentNumericLabel)d;

            // The split drops spaces and colons.
            String[] words = value.ToString().Split(' ', ':');
            string result = "";
            // Text containing X in either case is treated as dimensions such as "2 x 3". Each
            // number is converted, and each other word comes back with a space on each side. In
            // millimetres that gives "50.8 x 76.2".
            if (value.ToString().ToUpper().Contains("X"))
            {
                foreach (var word in words)
                {
                    if (double.TryParse(word, out _))
                    {
                        // A comma is read as the decimal point, so "2,5" means 2.5 in every
                        // culture.
                        if (double.TryParse(
                                word.Replace(',', '.').ToString(),
                                System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                                out var valueRet))
            {
                            // Rounding to six places trims parse noise before conversion.
                            valueRet = Math.Round(valueRet, RoundFractional);
                        }

                        if (double.TryParse(valueRet.ToString(CultureInfo.CurrentUICulture),
                                System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.CurrentUICulture.NumberFormat,
                                out var valueNet))
                        {
                            var valueInCurrentUnits = label.ConvertToCurrentUnits(valueNet);
                            result += valueInCurrentUnits.ToString(CultureInfo.CurrentUICulture);
                        }
                        else
                        {
                            result += label.Content.ToString();
                        }
                    }
                    else
                    {
                        result += " " + word + " ";
                    }
                }
                return result;
            }
            else
            {
                if (double.TryParse(
                        value.ToString().Replace(',', '.').ToString(),
                        System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out var valueRet))
            {
                    valueRet = Math.Round(valueRet, RoundFractional);
                }
                else
                {
                    return value;
                }

                if (double.TryParse(
                        valueRet.ToString(CultureInfo.CurrentUICulture),
                        System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.CurrentUICulture.NumberFormat, out var valueNet))
            {
                    var valueInCurrentUnits = label.ConvertToCurrentUnits(valueNet);
                    return valueInCurrentUnits.ToString(CultureInfo.CurrentUICulture);
                }
                else
                {
                    return label.Content;
                }
            }
        }

        private static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var senderObject = (UnitsDependentNumericLabel)d;
            // Rebuilds the displayed number for the new unit from the stored inches.
            senderObject.CoerceValue(UnitsDependentNumericLabel.ContentProperty);
        }

        /// <summary>
        /// Overrides the default render implemented by System.Windows Label object
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // DecimalPlaces has no change callback. A new value shows once the label next renders
            // or the unit changes.
            this.CoerceValue(UnitsDependentNumericLabel.ContentProperty);
        }

        /// <summary>
        /// Converts the specified value in inches to the current units of measure
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The converted value in current units of measure</returns>
        private double ConvertToCurrentUnits(double value)
        {
            // Millimetres default to 2 places and inches to 3. For example, 0.12345 in shows as
            // 3.14 mm or as 0.123 in.
            if (UnitOfMeasure == RulerUnit.mm)
            {
                return Math.Round(value.InchesToMM(), DecimalPlaces ?? 2);
            }
            return Math.Round(value, DecimalPlaces ?? 3);
        }

        /// <summary>
        /// The event to raise when a property changes for MVVM compliance
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged event for the specified property and object
        /// so that any UI bound to it will update
        /// </summary>
        /// <param name="propertyName">The property that has changed</param>
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }        
    }
}
