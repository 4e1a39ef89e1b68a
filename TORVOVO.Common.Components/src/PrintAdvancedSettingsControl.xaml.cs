/*
 * Dialog content for editing advanced print adjustments: horizontal and vertical offsets, label
 * saver row and column, and quality mode. The caller seeds the values with SetPrintOptions, and
 * the XAML binds to AdvancedPrintOptions because the control is its own DataContext. Save and
 * Cancel each store an AdvancedPrintSettings in PrintSettings and raise Closed, and IsCompleted
 * tells the host which button ran. Changing UnitOfMeasure resets the Increment step.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PrintEngine.LabelEditor;
using PrintEngine.Printing;
using PrintEngine.Common.Framework.Extensions;
using System;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintAdvancedSettingsControl.xaml
    /// </summary>
    public partial class PrintAdvancedSettingsControl : UserControl, INotifyPropertyChanged, ICloseableDialogContent
    {
        /// <summary>
        /// Holds 0.1 until UnitPropertyChangedCallback first sets it.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment", typeof (double), typeof (PrintAdvancedSettingsControl),
                new PropertyMetadata(0.1));

        /// <summary>
        /// Shares UnitsDependentControl's unit property with this type and adds a change callback.
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty.AddOwner(
            typeof(PrintAdvancedSettingsControl),
            new FrameworkPropertyMetadata(UnitPropertyChangedCallback));

        /// <summary>
        /// One millimetre converted with MMToInches; used as the step for every unit other than
        /// inches.
        /// </summary>
        private static readonly double DefaultIncrementMillimeters = 1.0.MMToInches();

        private const double DefaultIncrementInches = 0.01;

        private PrintOptions _printOptions;

        public PrintAdvancedSettingsControl()
        {
            // Bindings in the XAML resolve against this control.
            DataContext = this;

            // Set before InitializeComponent, so the bindings find an options object.
            AdvancedPrintOptions = new PrintOptions();
            InitializeComponent();
        }

        public double Increment
        {
            get { return (double) GetValue(IncrementProperty); }
            set {SetValue(IncrementProperty, value) ; }
        }

        public PrintOptions AdvancedPrintOptions
        {
            get { return _printOptions; }
            set
            {
                _printOptions = value; 
                NotifyPropertyChanged("AdvancedPrintOptions");
            }
        }

        public AdvancedPrintSettings PrintSettings { get; set; }

        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit)GetValue(UnitOfMeasureProperty);}
            set { SetValue(UnitOfMeasureProperty, value);}
        }

        private static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PrintAdvancedSettingsControl)d;

            // Inches give 0.01; any other unit gets the one-millimetre value.
            control.Increment = control.UnitOfMeasure == RulerUnit.Inches ? DefaultIncrementInches : DefaultIncrementMillimeters;
        }

        /// <summary>
        /// Copies only these five values into the object already held. The notification is raised
        /// by hand because the reference itself does not change.
        /// </summary>
        public void SetPrintOptions(PrintOptions printOptions)
        {
            AdvancedPrintOptions.PrintAdjustmentHorizontal = printOptions.PrintAdjustmentHorizontal;
            AdvancedPrintOptions.PrintAdjustmentVertical = printOptions.PrintAdjustmentVertical;
            AdvancedPrintOptions.LabelSaverRow = printOptions.LabelSaverRow;
            AdvancedPrintOptions.LabelSaverCol = printOptions.LabelSaverCol;
            AdvancedPrintOptions.SetQualityMode = printOptions.SetQualityMode;
            
            NotifyPropertyChanged("AdvancedPrintOptions");
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled result leaves PrintOptions null.
            PrintSettings = new AdvancedPrintSettings() { Cancel = true };

            //Lets subscribers know that the content has been closed
            Closed?.Invoke(this, new CloseableDialogContentEventArgs(){IsCompleted = false});
        }

        private void saveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The result refers to the same PrintOptions instance the dialog edited, not a copy.
            var advancedSettingsWindow = new AdvancedPrintSettings() { PrintOptions = AdvancedPrintOptions };
            PrintSettings = advancedSettingsWindow;

            //Lets subscribers know that the content has been completed
            Closed?.Invoke(this, new CloseableDialogContentEventArgs() {IsCompleted = true});
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public event EventHandler<CloseableDialogContentEventArgs> Closed;
    }

    public class AdvancedPrintSettings
    {
        public bool Cancel;
        public PrintOptions PrintOptions;

        public AdvancedPrintSettings()
        {
            Cancel = false;
        }
    }
}
