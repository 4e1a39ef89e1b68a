/*
 * A WPF control that edits a print position offset. It splits the signed horizontal and vertical
 * adjustments in the bound PrintOptions into direction flags and positive amounts for its
 * bindings. It writes them back as signed values when the options are replaced by null or when its
 * visibility handler runs while it is hidden. Increment and NumberOfDecimalPlaces are inherited
 * attached properties that descendant elements can read. UnitOfMeasure shares the same property as
 * UnitsDependentControl.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using PrintEngine.LabelEditor;
using PrintEngine.Printing;

namespace TORVOVO.Common.Components
{
    public partial class PrinterPositionAdjustmentControl : UserControl, INotifyPropertyChanged
    {
        public const double StandardMMDecimalPrecision = 1;
        public const double J1000MMDecimalPrecision = 0.1;
        public const double StandardInchDecimalPrecision = 0.1;
        /// <summary>
        /// Inherits is true, so every element below this control in the tree gets this value unless
        /// it sets its own; the default 0.0 applies when no ancestor sets it.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.RegisterAttached("Increment", typeof(double), typeof(PrinterPositionAdjustmentControl), new FrameworkPropertyMetadata { Inherits = true, DefaultValue = 0.0 });

        /// <summary>
        /// Null by default, with the same inheritance to descendants as Increment.
        /// </summary>
        public static readonly DependencyProperty NumberOfDecimalPlacesProperty = DependencyProperty.RegisterAttached("NumberOfDecimalPlaces", typeof(int?), typeof(PrinterPositionAdjustmentControl),
                                                                      new FrameworkPropertyMetadata { Inherits = true, DefaultValue = null });

        public static readonly DependencyProperty PrintOptionsProperty =
          DependencyProperty.Register("PrintOptions", typeof(PrintOptions), typeof(PrinterPositionAdjustmentControl), new PropertyMetadata(PrintOptionsChanged));

        /// <summary>
        /// AddOwner reuses the property already registered by UnitsDependentControl rather than
        /// creating a new one; this control's metadata only adds the change callback.
        /// </summary>
        public static readonly DependencyProperty
            UnitOfMeasureProperty = UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(PrinterPositionAdjustmentControl),
                                                                                         new FrameworkPropertyMetadata(UnitPropertyChangedCallback));
        /// <summary>
        /// These flags and amounts are plain fields that raise PropertyChanged, so the XAML
        /// bindings see them, rather than dependency properties.
        /// </summary>
        private bool _isDownShift;
        private bool _isUpShift;
        private bool _isRightShift;
        private bool _isLeftShift;
        private double _horizontalShift;
        private double _verticalShift;

        public PrinterPositionAdjustmentControl()
        {
            InitializeComponent();
        }

        public bool IsDownShift
        {
            get => _isDownShift;
            set
            {
                _isDownShift = value;
                OnPropertyChanged();
            }
        }

        public bool IsUpShift
        {
            get => _isUpShift;
            set
            {
                _isUpShift = value;
                OnPropertyChanged();
            }
        }

        public bool IsRightShift
        {
            get => _isRightShift;
            set
            {
                _isRightShift = value;
                OnPropertyChanged();
            }
        }

        public bool IsLeftShift
        {
            get => _isLeftShift;
            set
            {
                _isLeftShift = value;
                OnPropertyChanged();
            }
        }

        public double HorizontalShift
        {
            get => _horizontalShift;
            set
            {
                _horizontalShift = value;
                OnPropertyChanged();
            }
        }

        public double VerticalShift
        {
            get => _verticalShift;
            set
            {
                _verticalShift = value;
                OnPropertyChanged();
            }
        }


        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public int? NumberOfDecimalPlaces
        {
            get { return GetValue(NumberOfDecimalPlacesProperty) as int?; }
            set { SetValue(NumberOfDecimalPlacesProperty, value); }
        }

        public PrintOptions PrintOptions
        {
            get => GetValue(PrintOptionsProperty) as PrintOptions;
            set => SetValue(PrintOptionsProperty, value);
        }

        private static void PrintOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A non-null new value loads that object into the controls; a change to null saves the
            // edits into the old object. When one non-null object replaces another, the old one is
            // not written back.
            if (d is PrinterPositionAdjustmentControl control)
            {
                if (e.NewValue != null)
                {
                    control.SetDataToControls((PrintOptions)e.NewValue);
                }

                if (e.NewValue == null && e.OldValue != null)
                {
                    control.SetDataToSource((PrintOptions)e.OldValue);
                }
            }
        }

        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        /// <summary>
        /// Writes the value back through the property, making it this control's local value; WPF
        /// raises no second change when the effective value is equal, so this does not call itself
        /// again.
        /// </summary>
        private static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PrinterPositionAdjustmentControl)d).UnitOfMeasure = (RulerUnit)e.NewValue;
        }

        private void SetDataToControls(PrintOptions printOptions)
        {
            // Right and Down are set true on every load; only Left and Up come from the sign, and
            // SetDataToSource reads only those two.
            IsRightShift = true;
            IsDownShift = true;
            // For example, a horizontal adjustment of -2.5 gives IsLeftShift true and
            // HorizontalShift 2.5, while 0 or 3 gives IsLeftShift false.
            IsLeftShift = printOptions.PrintAdjustmentHorizontal < 0;
            IsUpShift = printOptions.PrintAdjustmentVertical < 0;

            HorizontalShift = Math.Abs(printOptions.PrintAdjustmentHorizontal);
            VerticalShift = Math.Abs(printOptions.PrintAdjustmentVertical);
        }

        private void SetDataToSource(PrintOptions printOptions)
        {
            // Rebuilds the sign from the Left and Up flags: IsLeftShift true with HorizontalShift
            // 2.5 stores -2.5, and false stores 2.5.
            printOptions.PrintAdjustmentHorizontal = IsLeftShift
                ? -1 * HorizontalShift
                : HorizontalShift;
            printOptions.PrintAdjustmentVertical = IsUpShift
                ? -1 * VerticalShift
                : VerticalShift;
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control saves the current edits into the bound options even if the
            // options are never replaced.
            if (!IsVisible &&
                PrintOptions != null)
            {
                SetDataToSource(PrintOptions);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property setter, so the setters above
        /// pass no argument; they raise the event even when the value has not changed.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
