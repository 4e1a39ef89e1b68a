/*
 * A WPF user control that exposes two warning flags and the installed cartridge type as dependency
 * properties for its XAML to bind to. Each CLR setter writes the dependency property, then calls
 * NotifyPropertyChanged, which raises PropertyChanged and asks WPF to redraw the control. Bindings
 * and styles write the dependency property directly and skip these setters, so only assignments
 * made in code raise the event.
 */
using TORVOVO.Common.Components.Properties;
using PrintEngine.PrinterServices.Caltenor;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Common.Components.Helpers;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for InkCartridgeWarningControl.xaml
    /// </summary>
    public partial class InkCartridgeWarningControl : UserControl, INotifyPropertyChanged
    {
        public InkCartridgeWarningControl()
        {
            InitializeComponent();
        }

        #region DependencyProperties

        /// <summary>
        /// Both flags default to false, so no warning state is set until a caller assigns one.
        /// </summary>
        public static readonly DependencyProperty CartridgeBidiNotAvailableProperty = DependencyProperty.Register(
            "CartridgeBidiNotAvailable",
            typeof(bool),
            typeof(InkCartridgeWarningControl),
            new PropertyMetadata(false));
        public static readonly DependencyProperty ColorModeMismatchProperty = DependencyProperty.Register(
            "ColorModeMismatch",
            typeof(bool),
            typeof(InkCartridgeWarningControl),
            new PropertyMetadata(false));
        /// <summary>
        /// Until a caller assigns a value, the property holds the default of CartridgeType.
        /// </summary>
        public static readonly DependencyProperty InstalledCartridgeProperty = DependencyProperty.Register(
            "InstalledCartridge",
            typeof(CartridgeType),
            typeof(InkCartridgeWarningControl),
            new PropertyMetadata(default(CartridgeType)));

        public bool CartridgeBidiNotAvailable
        {
            get { return (bool)GetValue(CartridgeBidiNotAvailableProperty); }
            set { SetValue(CartridgeBidiNotAvailableProperty, value); NotifyPropertyChanged(nameof(CartridgeBidiNotAvailable)); }

        }

        public bool ColorModeMismatch
        {
            get { return (bool)GetValue(ColorModeMismatchProperty); }
            set { SetValue(ColorModeMismatchProperty, value); NotifyPropertyChanged(nameof(ColorModeMismatch)); }
        }

        public CartridgeType InstalledCartridge
        {
            get { return (CartridgeType)GetValue(InstalledCartridgeProperty); }
            set { SetValue(InstalledCartridgeProperty, value); NotifyPropertyChanged(nameof(InstalledCartridge)); }
        }

        #endregion DependencyProperties

        #region INPC Region

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers. It always calls
        /// InvalidateVisual, so the control is redrawn even when nobody is listening.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
            InvalidateVisual();
        }

        #endregion
    }
}
