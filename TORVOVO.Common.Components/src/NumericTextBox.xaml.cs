/*
 * A TextBox that registers numeric settings as dependency properties, with CLR wrappers and static
 * accessors for XAML and bindings. The only logic reading them here is the lost-focus step. When
 * that step is enabled and Text is data-bound, it pushes the text to the source when focus leaves.
 * Empty text is first replaced by the binding's fallback if that is a string; otherwise Text is
 * cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVOVO.Common.Components
{
    public partial class NumericTextBox : TextBox
    {
        /// <summary>
        /// Defaults: no decimal limit (0), decimals, negatives and min/max checks off, and both
        /// bounds 0.0.
        /// </summary>
        public static readonly DependencyProperty DecimalLimitProperty = DependencyProperty.Register("DecimalLimit", typeof(int), typeof(NumericTextBox), new PropertyMetadata(0));
        public static readonly DependencyProperty AllowDecimalProperty = DependencyProperty.Register("AllowDecimal", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowNegativesProperty = DependencyProperty.Register("AllowNegatives", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(false));
        public static readonly DependencyProperty HasLostFocusValidationsProperty = DependencyProperty.Register("HasLostFocusValidations", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowMinMaxValuesProperty = DependencyProperty.Register("AllowMinMaxValues", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(false));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(NumericTextBox), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(NumericTextBox), new PropertyMetadata(0.0));

        public NumericTextBox()
        {
            // Set as a local value before InitializeComponent, so lost-focus handling is on by
            // default even though the metadata default is false. The control's own XAML can still
            // change it afterwards.
            HasLostFocusValidations = true;
            InitializeComponent();
        }

        public int DecimalLimit
        {
            get
            {
                return (int)GetValue(DecimalLimitProperty);
            }
            set
            {
                SetValue(DecimalLimitProperty, value);
            }
        }

        /// <summary>
        /// These static accessors read or write the property on whichever element is passed, not
        /// only on a NumericTextBox.
        /// </summary>
        public static int GetDecimalLimit(UIElement element)
        {
            return (int)element.GetValue(DecimalLimitProperty);
        }

        public static void SetDecimalLimit(UIElement element, int value)
        {
            element.SetValue(DecimalLimitProperty, value);
        }

        public bool AllowDecimal
        {
            get
            {
                return (bool)GetValue(AllowDecimalProperty);
            }
            set
            {
                SetValue(AllowDecimalProperty, value);
            }
        }

        public bool AllowNegatives
        {
            get
            {
                return (bool)GetValue(AllowNegativesProperty);
            }
            set
            {
                SetValue(AllowNegativesProperty, value);
            }
        }

        public bool AllowMinMaxValues
        {
            get
            {
                return (bool)GetValue(AllowMinMaxValuesProperty);
            }
            set
            {
                SetValue(AllowMinMaxValuesProperty, value);
            }
        }

        public double MinValue
        {
            get
            {
                return (double)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        public static double GetMinValue(UIElement element)
        {
            return (double)element.GetValue(MinValueProperty);
        }

        public static void SetMinValue(UIElement element, double value)
        {
            element.SetValue(MinValueProperty, value);
        }

        public double MaxValue
        {
            get
            {
                return (double)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        public static double GetMaxValue(UIElement element)
        {
            return (double)element.GetValue(MaxValueProperty);
        }

        public static void SetMaxValue(UIElement element, double value)
        {
            element.SetValue(MaxValueProperty, value);
        }

        public bool HasLostFocusValidations
        {
            get
            {
                return (bool)GetValue(HasLostFocusValidationsProperty);
            }
            set
            {
                SetValue(HasLostFocusValidationsProperty, value);
            }
        }

        /// <summary>
        /// Only defers to TextBox; no key filtering happens here.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            if (!HasLostFocusValidations)
            {
                return;
            }

            // Without a binding on Text there is no source to update, so the method stops here.
            var bindingExpr = GetBindingExpression(TextBox.TextProperty);

            if (bindingExpr == null)
            {
                return;
            }

            if (bindingExpr.ParentBinding == null)
            {
                return;
            }

            // Non-empty text is pushed to the source as soon as focus leaves, whatever the
            // binding's UpdateSourceTrigger is.
            if (!string.IsNullOrEmpty(Text))
            {
                bindingExpr.UpdateSource();
                return;
            }

            // Binding.FallbackValue defaults to DependencyProperty.UnsetValue, which is not a
            // string. In that case empty text is set to null and nothing is pushed. A string
            // fallback, such as "0", is written into the box and then sent to the source.
            var fallbackValue = bindingExpr.ParentBinding.FallbackValue;

            if (!(fallbackValue is string))
            {
                Text = null;
                return;
            }

            Text = fallbackValue.ToString();
            bindingExpr.UpdateSource();
        }
    }
}
