using System.Windows.Controls;
using System.Windows;

namespace PrintEngine.UI.Common
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown),
                new UIPropertyMetadata(0));
        /// <summary>
        /// Bounds for the wrap-around stepping; setting them does not clamp the current Value.
        /// </summary>
        private int m_MinValue = 0;
        private int m_MaxValue = 100;

        public NumericUpDown()
        {
            InitializeComponent();
            Value = 0;
        }

        public int MinValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; }
        }

        public int MaxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; }
        }

        /// <summary>
        /// Setting Value raises ValueChanged once from this setter, even when the value is
        /// unchanged.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
                RaiseValueChangedEvent(Value);
            }
        }
        public delegate void ValueChangedEventHandler(
            object sender, int val);

        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// Steps up and wraps to MinValue at MaxValue, e.g. with 0..100, 100 becomes 0.
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (Value < m_MaxValue)
            {
                Value = Value + 1;
            }
            else
            {
                Value = m_MinValue;
            }
            // The Value setter already raised ValueChanged, so each click notifies listeners
            // twice.
            RaiseValueChangedEvent(Value);
        }

        /// <summary>
        /// Steps down and wraps to MaxValue at MinValue, e.g. with 0..100, 0 becomes 100.
        /// </summary>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (Value > m_MinValue)
            {
                Value = Value - 1;
            }
            else
            {
                Value = m_MaxValue; 
            }
            RaiseValueChangedEvent(Value);
        }

        /// <summary>
        /// Sub classes should call this method of their  parent 
        /// class when they wish to raise the ValueChanged event. 
        /// </summary>
        protected virtual void
            RaiseValueChangedEvent(int val)
        {
            // Raise the ValueChanged event. The first param
            // is a this reference of type Object and the other is
            // the current value
            if (ValueChanged != null)
                ValueChanged(this, val);
        }
    }
}
