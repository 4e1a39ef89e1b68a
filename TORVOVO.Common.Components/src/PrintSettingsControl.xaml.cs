/*
 * A settings control that picks a measuring unit when it is built and writes slider input into a
 * bound PrintOptions object. The constructor reads the application-wide environment to set both
 * the unit and the speed slider's tick spacing. When the user finishes dragging the slider, its
 * value is stored in PrintOptions.PostPrintSpeedValue. PrintOptions and UnitOfMeasure are both
 * dependency properties, so a parent can bind them.
 */
using System.Windows;
using System.Windows.Controls;
using PrintEngine.LabelEditor;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintSettingsControl.xaml
    /// </summary>
    public partial class PrintSettingsControl : UserControl
    {
        /// <summary>
        /// AddOwner reuses the property declared on UnitsDependentControl and gives this type its
        /// own metadata with a change callback.
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty
             .AddOwner(typeof(PrintSettingsControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(UnitPropertyChangedCallback)));

        public PrintSettingsControl()
        {
            InitializeComponent();
            // Only the exact, case-sensitive string "Millimeter" selects millimetres, and a null
            // environment or any other value falls back to inches.
            if (ApplicationBase.EnvironmentForSingleton != null && ApplicationBase.EnvironmentForSingleton.UnitOfMeasure == "Millimeter")
            {
                // 25.4 is the length of one inch in millimetres, so ticks stay one inch apart, as
                // they do in the inch branch.
                this.SpeedSlider.TickFrequency = 25.4;
                this.UnitOfMeasure = RulerUnit.Millimeter;
            }
            else
            {
                this.SpeedSlider.TickFrequency = 1;
                this.UnitOfMeasure = RulerUnit.Inch;
            }
        }

        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit)this.GetValue(UnitOfMeasureProperty); }
            set { this.SetValue(UnitOfMeasureProperty, value); }
        }

        private static void UnitPropertyChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            PrintSettingsControl control = d as PrintSettingsControl;
            control.UnitOfMeasure = (RulerUnit)e.NewValue;
        }

        public PrintEngine.Printing.PrintOptions PrintOptions
        {
            get { return (PrintEngine.Printing.PrintOptions)this.GetValue(PrintOptionsProperty); }
            set { this.SetValue(PrintOptionsProperty, value); }
        }

        public static readonly DependencyProperty PrintOptionsProperty =
            DependencyProperty.Register("PrintOptions", typeof(PrintEngine.Printing.PrintOptions), typeof(PrintSettingsControl),
                new PropertyMetadata(PrintOptionsChanged));

        /// <summary>
        /// Wraps up the PrintOptions's config change event into something the UI can understand.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void PrintOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d is PrintSettingsControl) && (e.NewValue != null))
            {
                PrintEngine.Printing.PrintOptions options = (PrintEngine.Printing.PrintOptions)e.NewValue;
            }
        }

        private void OnSpeedSliderDragComplete(object sender, RoutedEventArgs e)
        {
			// The cast truncates toward zero, so a slider value of 25.9 stores 25.
			this.PrintOptions.PostPrintSpeedValue =  (int)this.SpeedSlider.Value;
		}
    }
}
