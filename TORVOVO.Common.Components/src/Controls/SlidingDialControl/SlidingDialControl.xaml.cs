/*
 * Keeps a numeric value and its text in step for a slider-and-text-box dial. A host writes or
 * binds SliderTextValue; its change callback hands the text to SliderTextBoxValue, which stores
 * the raw text and parses it into SliderNumberValue when it is not a partial entry. Setting
 * SliderNumberValue goes the other way, formatting the number and writing it to both text
 * properties. The two plain properties raise PropertyChanged for the XAML bindings. When focus
 * leaves, blank text or text with whitespace is replaced by the last number.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Threading;
using TORVOVO.Common.Components.Properties;


namespace TORVOVO.Common.Components.Controls.SlidingDialControl
{

    /// <summary>
    /// Interaction logic for SlidingDialControl.xaml
    /// </summary>
    public partial class SlidingDialControl : UserControl, INotifyPropertyChanged
    {

        private double _sliderNumberValue = 0;
        private string _sliderTextBoxValue;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Dependency Properties

        //sliderTextValue is the actual text inside the NumericTextBox bound in both ways (when bound in.xaml)
        public static readonly DependencyProperty SliderTextValueProperty = DependencyProperty.Register("SliderTextValue", typeof(string), typeof(SlidingDialControl), 
            new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnSliderDialChanged)));

        public static readonly DependencyProperty SliderMaxValueProperty = DependencyProperty.Register("SliderMaxValue", typeof(double), typeof(SlidingDialControl), 
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnMaxNumTextChanged)));

        public static readonly DependencyProperty SliderMinValueProperty = DependencyProperty.Register("SliderMinValue", typeof(double), typeof(SlidingDialControl), 
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnMinNumTextChanged)));

        #endregion

        #region Public Properties

        public double SliderNumberValue
        {
            get { return _sliderNumberValue; }
            set
            {
                if (value != _sliderNumberValue)
                {
                    _sliderNumberValue = value;
                    // Formatting uses the current culture, the same one that ValidateTextBoxInput
                    // and double.TryParse read, so 2.5 shows as "2,5" where the separator is a
                    // comma and parses back to 2.5.
                    _sliderTextBoxValue = _sliderNumberValue.ToString();
                    // This runs OnSliderDialChanged, which sets SliderTextBoxValue to the text
                    // already stored above, so that setter does nothing.
                    SliderTextValue = _sliderTextBoxValue;
                    NotifyPropertyChanged("SliderNumberValue");
                    NotifyPropertyChanged("SliderTextBoxValue");
                    NotifyPropertyChanged("SliderTextValue");
                }
            }
        }

        public string SliderTextBoxValue
        {
            get { return _sliderTextBoxValue; }
            set
            {
                if (value != _sliderTextBoxValue)
                {
                    // Null becomes "0" and the number 0; that "0" then passes validation below and
                    // is parsed to the same values.
                    if (value == null)
                    {
                        value = "0";
                        _sliderNumberValue = 0;
                        SliderTextValue = value;
                        NotifyPropertyChanged("SliderNumberValue");
                        NotifyPropertyChanged("SliderTextValue");
                    }
                    // Partial entries and the empty string skip this block, so the number and
                    // SliderTextValue keep their last values and only the raw text is stored. Text
                    // that passes but does not parse, such as "abc", sets the number to 0, because
                    // TryParse leaves its output at 0.
                    if (ValidateTextBoxInput(value))
                    {
                        double.TryParse(value, out double numValue);
                        _sliderNumberValue = numValue;
                        // This re-enters the setter through OnSliderDialChanged before
                        // _sliderTextBoxValue is updated. The nested call finds SliderTextValue
                        // already equal, so WPF raises no further callback and the recursion stops
                        // after one level.
                        SliderTextValue = value;
                        NotifyPropertyChanged("SliderNumberValue");
                        NotifyPropertyChanged("SliderTextValue");
                    }
                    _sliderTextBoxValue = value;
                    NotifyPropertyChanged("SliderTextBoxValue");
                }
            }
        }


        public string SliderTextValue
        {
            get { return (string)GetValue(SliderTextValueProperty); }
            set { SetValue(SliderTextValueProperty, value); }
        }

        public double SliderMaxValue
        {
            get { return (double)GetValue(SliderMaxValueProperty); }
            set { SetValue(SliderMaxValueProperty, value); }
        }

        public double SliderMinValue
        {
            get { return (double)GetValue(SliderMinValueProperty); }
            set { SetValue(SliderMinValueProperty, value); }
        }

        #endregion

        public SlidingDialControl() // 至关重要的初始化方法，它确保所有在 XAML 中定义的 UI 元素都被正确地创建和初始化，
        {                    // 并允许在代码中操作这些元素。没有这个方法，自定义组件或窗口将无法正确渲染。
            InitializeComponent();
            // The XAML bindings name no source, so they resolve against this control. A binding
            // that a host puts on this control's own properties still resolves against the host's
            // context, since only the content's context is set here.
            if (Content is FrameworkElement root)
                root.DataContext = this;
        }

        #region Private Methods

        /// <summary>
        /// Rejects "-", "-0", "0." and "-0." (with the culture's separator in place of the dot) and
        /// the empty string. With "." as the separator, "0." is rejected and "0.5" is accepted.
        /// </summary>
        private bool ValidateTextBoxInput(string sliderTextBoxValue)
        {
            string seperator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            if (sliderTextBoxValue.Equals("0" + seperator) ||
                sliderTextBoxValue.Equals("-") ||
                sliderTextBoxValue.Equals("-0") ||
                sliderTextBoxValue.Equals("-0" + seperator) ||
                sliderTextBoxValue.Equals(""))
                return false;

            return true;
        }

        #endregion

        #region Event Handlers

        private static void OnSliderDialChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is SlidingDialControl slidingDial))
                return;
            if (e.NewValue == e.OldValue)
                return;

            // Reset Slider Text value
            slidingDial.SliderTextValue = (string)e.NewValue;
            // Sends the new text into SliderTextBoxValue so the number is parsed again; a null
            // value becomes "0" there.
            slidingDial.SliderTextBoxValue = e.NewValue?.ToString();
        }

        private static void OnMaxNumTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is SlidingDialControl slidingDial))
                return;
            if (e.NewValue == e.OldValue)
                return;

            //Reset Slider Max value
            slidingDial.SliderMaxValue = (double)e.NewValue;
        }

        private static void OnMinNumTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is SlidingDialControl slidingDial))
                return;
            if (e.NewValue == e.OldValue)
                return;

            //Reset Slider Min value
            slidingDial.SliderMinValue = (double)e.NewValue;
        }

        /// <summary>
        /// With the number at 7.5, clearing the box keeps 7.5 because "" fails validation, and
        /// leaving the box shows "7.5" again. "12 " parses to 12 and is reset to "12".
        /// </summary>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(SliderTextBoxValue) || SliderTextBoxValue.Any(x => char.IsWhiteSpace(x)))
            {
                SliderTextBoxValue = SliderNumberValue.ToString();
                SliderTextValue = SliderTextBoxValue;
            }
        }

        #endregion

        #region Private Methods

        //Notify for value change
        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion
    }
}
