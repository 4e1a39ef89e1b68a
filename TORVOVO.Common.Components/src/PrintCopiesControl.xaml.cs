/*
 * Copies user control exposing two bindable dependency properties: a maximum copy count defaulting
 * to 10000 and a switch for the quantity spinner, enabled by default.
 */
using TORVOVO.Presentation;
using PrintEngine.LabelProperties;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintCopiesControl.xaml
    /// </summary>
    public partial class PrintCopiesControl : UserControl
    {
        /// <summary>
        /// No validation or coerce callback is registered, so any int, including zero or negative,
        /// is accepted.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(PrintCopiesControl), new PropertyMetadata(10000));

        public static DependencyProperty IsQuantitySpinnerEnabledProperty = DependencyProperty.Register("IsQuantitySpinnerEnabled", typeof(bool), typeof(PrintCopiesControl), new PropertyMetadata(true));

        public int MaxValue
        {
            // Bindings and styles set the value through the dependency property directly,
            // bypassing these wrapper accessors.
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public bool IsQuantitySpinnerEnabled
        {
            get { return (bool)GetValue(IsQuantitySpinnerEnabledProperty); }
            set { SetValue(IsQuantitySpinnerEnabledProperty, value); }
        }

        public PrintCopiesControl()
        {
            InitializeComponent();
        }
    }
}
