/*
 * Whatever is put in Content is replaced by a coerce callback with text naming the current unit.
 * Millimetres give a millimetre resource string. Inches give OverrideInchesText when it is set, or
 * otherwise an inch resource string. ExcludeDecimal picks the variant without the trailing period.
 * Content is coerced again when UnitOfMeasure changes and after every render, so the shown text
 * follows the latest property values.
 */
namespace TORVOVO.Common.Components
{
    using TORVOVO.Common.Components.Properties;
    using PrintEngine.LabelEditor;
    using System.Windows;
    using System.Windows.Controls;
    using Label = System.Windows.Controls.Label;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// This units of measure dependent control indicates the current unit of measure
    /// </summary>
    public class UnitsIndicationLabel : Label
    {
        /// <summary>
        /// Dependency property for <see cref="ExcludeDecimal"/> property
        /// </summary>
        public static readonly DependencyProperty ExcludeDecimalProperty = DependencyProperty.Register(
                                                                                "ExcludeDecimal",
                                                                                typeof(bool),
                                                                                typeof(UnitsDependentNumericLabel),
                                                                                new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for <see cref="OverrideInchesText"/> property
        /// </summary>
        public static readonly DependencyProperty OverrideInchesTextProperty = DependencyProperty.Register(
                                                                                "OverrideInchesText",
                                                                                typeof(string),
                                                                                typeof(UnitsDependentNumericLabel));

        /// <summary>
        /// Dependency property for <see cref="UnitOfMeasure"/> property
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(UnitsIndicationLabel),
            new FrameworkPropertyMetadata(UnitPropertyChangedCallback));

        /// <summary>
        /// Exclude period punctuation at the end of text
        /// </summary>
        public bool ExcludeDecimal
        {
            get { return (bool)GetValue(ExcludeDecimalProperty); }
            set { SetValue(ExcludeDecimalProperty, value); }
        }

        /// <summary>
        /// Overrides text when inches used
        /// </summary>
        public string OverrideInchesText
        {
            get { return (string)GetValue(OverrideInchesTextProperty); }
            set { SetValue(OverrideInchesTextProperty, value); }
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
        /// Label's own ContentProperty changed callback is carried over, so Label's handling of
        /// content changes still runs. This type adds the coerce callback, two-way binding by
        /// default and the PropertyChanged update trigger.
        /// </summary>
        static UnitsIndicationLabel()
        {
            // This metadata must be read from the Label type before the override is registered, so
            // that the callback taken is the base one.
            PropertyMetadata unitConversionMetadata =
            ContentProperty.GetMetadata(typeof(Label));
            ContentProperty.OverrideMetadata(
                typeof(UnitsIndicationLabel),
                new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
                FrameworkPropertyMetadataOptions.Journal,
                unitConversionMetadata.PropertyChangedCallback,
                new CoerceValueCallback(ContentCoerceValueCallback), true, UpdateSourceTrigger.PropertyChanged));
        }

        /// <summary>
        /// The incoming value is never used, and the result depends only on this label's
        /// properties. For example, with UnitOfMeasure mm and ExcludeDecimal true, any assigned
        /// content becomes the no-period millimetre string.
        /// </summary>
        private static object ContentCoerceValueCallback(DependencyObject d, object value)
        {
            var label = (UnitsIndicationLabel)d;

            // Millimetres are checked first, so OverrideInchesText has no effect while the unit is
            // mm.
            if (label.UnitOfMeasure.Equals(RulerUnit.mm))
            {
                if (label.ExcludeDecimal)
                {
                    return Properties.Resources.UnitsIndicationLabel_MillimetersShortFormNoPeriod;
                }
                return Properties.Resources.UnitsIndicationLabel_MillimetersShortForm;
            }

            // Only null falls through to the resource strings, so an empty OverrideInchesText
            // shows empty text for inches.
            if (label.OverrideInchesText != null)
            {
                return label.OverrideInchesText;
            }

            if (label.ExcludeDecimal)
            {
                return Properties.Resources.UnitsIndicationLabel_InchesShortFormNoPeriod;
            }
            return Properties.Resources.UnitsIndicationLabel_InchesShortForm;
        }

        /// <summary>
        /// Only a change of UnitOfMeasure triggers coercion directly. ExcludeDecimal and
        /// OverrideInchesText have no change callbacks.
        /// </summary>
        private static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var senderObject = (UnitsIndicationLabel)d;
            senderObject.CoerceValue(ContentProperty);
        }

        /// <summary>
        /// Overrides the default rendering method.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Coercing here picks up changes to ExcludeDecimal or OverrideInchesText, which would
            // otherwise not reach Content until the unit changed.
            this.CoerceValue(ContentProperty);
        }

    }
}
