using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Follow steps 1a or 1b and then 2 to use this custom control in a XAML file.
    ///
    /// Step 1a) Using this custom control in a XAML file that exists in the current project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:TORVOVO.BatchPrint.App"
    ///
    ///
    /// Step 1b) Using this custom control in a XAML file that exists in a different project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:TORVOVO.BatchPrint.App;assembly=TORVOVO.BatchPrint.App"
    ///
    /// You will also need to add a project reference from the project where the XAML file lives
    /// to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Browse to and select this project]
    ///
    ///
    /// Step 2)
    /// Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:SupplySaverSwitcher/>
    ///
    /// </summary>
    [TemplatePart(Name = "PART_EnableSupplySaverMenuItem", Type = typeof(MenuItem))]
    [TemplatePart(Name = "PART_DisableSupplySaverMenuItem", Type = typeof(MenuItem))]
    public class SupplySaverSwitcher : Control
    {
        /// <summary>
        /// Registered with empty metadata, so the default is false until a binding or setter
        /// supplies a value.
        /// </summary>
        public static readonly DependencyProperty IsSupplySaverEnabledProperty =
            DependencyProperty.Register("IsSupplySaverEnabled", typeof(bool), typeof(SupplySaverSwitcher),
            new PropertyMetadata());

        /// <summary>
        /// Defaults to false until bound; the shown code never reads this value itself, so it only
        /// matters to the control template.
        /// </summary>
        public static readonly DependencyProperty CanEnableSupplySaverProperty =
            DependencyProperty.Register("CanEnableSupplySaver", typeof(bool), typeof(SupplySaverSwitcher),
            new PropertyMetadata());

        /// <summary>
        /// Invoked from the enable menu item click; a null command makes that click do nothing
        /// except take focus.
        /// </summary>
        public static readonly DependencyProperty EnableSupplySaverCommandProperty =
            DependencyProperty.Register("EnableSupplySaverCommand", typeof(ICommand), typeof(SupplySaverSwitcher),
            new PropertyMetadata());

        public static readonly DependencyProperty DisableSupplySaverCommandProperty =
            DependencyProperty.Register("DisableSupplySaverCommand", typeof(ICommand), typeof(SupplySaverSwitcher),
            new PropertyMetadata());




        /// <summary>
        /// The getter casts straight to bool, which holds because the property is registered as
        /// bool with a false default.
        /// </summary>
        public bool IsSupplySaverEnabled
        {
            get => (bool)GetValue(IsSupplySaverEnabledProperty);


            set => SetValue(IsSupplySaverEnabledProperty, value);
        }

        public bool CanEnableSupplySaver
        {
            get => (bool)GetValue(CanEnableSupplySaverProperty);

            set => SetValue(CanEnableSupplySaverProperty, value);
        }

        public ICommand EnableSupplySaverCommand
        {
            get => (ICommand)GetValue(EnableSupplySaverCommandProperty);

            set => SetValue(EnableSupplySaverCommandProperty, value);
        }

        public ICommand DisableSupplySaverCommand
        {
            get => (ICommand)GetValue(DisableSupplySaverCommandProperty);


            set => SetValue(DisableSupplySaverCommandProperty, value);
        }



        /// <summary>
        /// Points the default style key at this type so WPF looks up the control template under the
        /// SupplySaverSwitcher key.
        /// </summary>
        static SupplySaverSwitcher()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SupplySaverSwitcher), new FrameworkPropertyMetadata(typeof(SupplySaverSwitcher)));
        }

        /// <summary>
        /// Both template parts are optional; a template missing either name simply leaves that
        /// action without a click handler.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template part with this name that is not a MenuItem throws an InvalidCastException
            // here rather than being skipped.
            var enableSupplySaverMenuItem = (MenuItem)GetTemplateChild("PART_EnableSupplySaverMenuItem");
            if(enableSupplySaverMenuItem != null)
            {
                enableSupplySaverMenuItem.Click += OnEnableSupplySaverClick;
            }

            var disableSupplySaverMenuItem = (MenuItem)GetTemplateChild("PART_DisableSupplySaverMenuItem");
            if(disableSupplySaverMenuItem != null)
            {
                disableSupplySaverMenuItem.Click += OnDisableSupplySaverClick;
            }
        }

        private void OnEnableSupplySaverClick(object sender, RoutedEventArgs e)
        {
            // Takes focus before running the command so that focus moves away from the menu item
            // before the command executes.
            Focus();


            // The command runs only when it is set and CanExecute(null) is true; it always
            // receives a null parameter.
            if (EnableSupplySaverCommand != null &&
                EnableSupplySaverCommand.CanExecute(null))
            {
                EnableSupplySaverCommand.Execute(null);
            }
        }

        private void OnDisableSupplySaverClick(object sender, RoutedEventArgs e)
        {
            Focus();

            if (DisableSupplySaverCommand != null &&
                DisableSupplySaverCommand.CanExecute(null))
            {
                DisableSupplySaverCommand.Execute(null);
            }
        }
    }
}
