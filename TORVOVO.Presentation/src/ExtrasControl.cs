using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System;
using System.Windows.Media.Effects;

namespace TORVOVO.Presentation
{
    /// <summary>
    /// Follow steps 1a or 1b and then 2 to use this custom control in a XAML file.
    ///
    /// Step 1a) Using this custom control in a XAML file that exists in the current project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:TORVOVO.Presentation"
    ///
    ///
    /// Step 1b) Using this custom control in a XAML file that exists in a different project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:TORVOVO.Presentation;assembly=TORVOVO.Presentation"
    ///
    /// You will also need to add a project reference from the project where the XAML file lives
    /// to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Select this project]
    ///
    ///
    /// Step 2)
    /// Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:ExtrasControl />
    ///
    /// </summary>
    public class ExtrasControl : HeaderedItemsControl
    {
        public static readonly RoutedCommand NavigateTo = new RoutedCommand();

        static ExtrasControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ExtrasControl), 
                new FrameworkPropertyMetadata(typeof(ExtrasControl)));
        }

        public ExtrasControl()
        {
            IsVisibleChanged += ExtrasControl_IsVisibleChanged;
        }

        /// <summary>
        /// When the control is hidden, a ToggleButton at the root of its template is unchecked, so
        /// it is not still checked when shown again. Any other root is left alone.
        /// </summary>
        private void ExtrasControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible == false)
            {
                // GetChild throws if there is no visual child, so this relies on the template
                // having been applied by then.
                if (VisualTreeHelper.GetChild(this, 0) is ToggleButton childToggleButton)
                {
                    childToggleButton.IsChecked = false;
                }
            }
        }
    }

    /// <summary>
    /// Greys out an element with a compiled pixel shader loaded from the assembly's resources.
    /// </summary>
    public class GrayOutEffect : ShaderEffect
    {
        public GrayOutEffect()
        {
            PixelShader = new PixelShader { UriSource = new Uri("pack://application:,,,/TORVOVO.Presentation;component/Controls/ExtrasControl/BlackAndWhite.ps", UriKind.Absolute) };

            // Pushes the defaults into the shader now; otherwise Gradient's 1.0 would not reach it
            // until the property is set.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(GradientProperty);
        }

        /// <summary>
        /// Sampler register 0 receives the rendered element the effect is applied to.
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(GrayOutEffect), 0);
        /// <summary>
        /// A float in shader constant register c0, with a default of 1.0.
        /// </summary>
        public static readonly DependencyProperty GradientProperty = DependencyProperty.Register("Gradient", typeof(float), typeof(GrayOutEffect), new UIPropertyMetadata(1.0f, PixelShaderConstantCallback(0)));
    }
}
