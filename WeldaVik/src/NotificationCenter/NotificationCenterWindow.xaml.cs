/*
 * Code-behind for the notification center window. Indicator-dot selection and chevron clicks are
 * forwarded to the view model found in DataContext, and closing is wired through the system close
 * command. Each handler marks its event handled, so if DataContext is not that view model the
 * event is absorbed without action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVOVO.Shell.NotificationCenter
{
    public partial class NotificationCenterWindow : Window
    {
        public NotificationCenterWindow()
        {
            InitializeComponent();
            // Ctrl+Tab focus cycles within ncwMainGrid, wrapping from the last element back to the
            // first.
            KeyboardNavigation.SetControlTabNavigation(ncwMainGrid, KeyboardNavigationMode.Cycle);

            this.CommandBindings.Add(
                new CommandBinding(SystemCommands.CloseWindowCommand, OnClick_CloseWindowBtn));
        }

        private void OnClick_CloseWindowBtn(object sender, ExecutedRoutedEventArgs e)
        {
            // GetWindow(this) resolves to this window itself.
            SystemCommands.CloseWindow(GetWindow(this));
        }

        private void OnSelectionChanged_IndicatorDots(object sender, SelectionChangedEventArgs e)
        {
            // Both the previous and the current dots are repainted from indices the view model
            // already holds.
            if (this.DataContext is NotificationCenterWindowViewModel ncwModel)
            {
                ncwModel.HandleIndicatorDotsSelectionChanged();
            }

            e.Handled = true;
        }

        private void OnClick_NavLeftChevron(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is NotificationCenterWindowViewModel ncwModel)
            {
                // True means a step left, to the lower index.
                ncwModel.HandleNavigationEvent(true);
            }

            e.Handled = true;
        }

        private void OnClick_NavRightChevron(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is NotificationCenterWindowViewModel ncwModel)
            {
                ncwModel.HandleNavigationEvent(false);
            }

            e.Handled = true;
        }
    }

}
