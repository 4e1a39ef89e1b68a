/*
 * Panel that holds print options and the selected printer as dependency properties and derives
 * whether ribbon text should be shown. When SelectedPrinter changes, the static callback checks
 * the new printer's driver name and hides the ribbon text for Syranex inkjet printers.
 * RibbonTextIsVisible is a plain field exposed through INotifyPropertyChanged rather than a
 * dependency property. Only a change to SelectedPrinter updates it.
 */
namespace TORVOVO.Common.Components
{
    using TORVOVO.Presentation;

    using PrintEngine.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for SupplySaverPanelControl.xaml
    /// </summary>
    public partial class SupplySaverPanelControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts false, so ribbon text stays hidden until SelectedPrinter is first assigned a
        /// value that differs from its null default.
        /// </summary>
        private bool _ribbonTextIsVisible;

        public static readonly DependencyProperty PrintOptionsProperty = DependencyProperty.Register("PrintOptions", typeof(PrintOptions), typeof(SupplySaverPanelControl), new PropertyMetadata());
        /// <summary>
        /// The metadata supplies only a change callback, so the default is null and the callback
        /// runs only on real value changes.
        /// </summary>
        public static readonly DependencyProperty SelectedPrinterProperty = DependencyProperty.Register("SelectedPrinter", typeof(PrinterComboBoxModel), typeof(SupplySaverPanelControl), new PropertyMetadata(OnSelectedPrinterChanged));

        public SupplySaverPanelControl()
        {
            this.InitializeComponent();
        }

        #region properties

        public PrintOptions PrintOptions
        {
            get => (PrintOptions)GetValue(PrintOptionsProperty);
            set => SetValue(PrintOptionsProperty, value);
        }

        public PrinterComboBoxModel SelectedPrinter
        {
            get => (PrinterComboBoxModel)GetValue(SelectedPrinterProperty);
            set => SetValue(SelectedPrinterProperty, value);
        }

        public bool RibbonTextIsVisible
        {
            get => this._ribbonTextIsVisible;
            set
            {
                // Skips equal values, so PropertyChanged and the redraw happen only on an actual
                // change.
                if (value != this._ribbonTextIsVisible)
                {
                    this._ribbonTextIsVisible = value;
                    this.NotifyPropertyChanged(nameof(this.RibbonTextIsVisible));
                }
            }
        }
        #endregion

        private static void OnSelectedPrinterChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is SupplySaverPanelControl ctrl)
            {
                // If the printer is cleared, the driver name passed to the check is null.
                ctrl.RibbonTextIsVisible = !PrintEngine.Printing.Common.IsSyranexInkjetPrinter(ctrl.SelectedPrinter?.DriverName);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners of a property going through change
        /// </summary>
        /// <param name="propName">The name of the property that is going through change</param>
        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }

            // Runs even with no subscribers, so every notification also schedules a redraw.
            this.InvalidateVisual();
        }
    }
}
