using System.Windows;

namespace TORVOVO.Licensing.Presentation.Views
{
    /// <summary>
    /// Lets a licensing window close itself when its view model asks: with ClosesOnAction set, the
    /// window gives each IDialogActions view model it shows a CloseAction that closes it.
    /// </summary>
    public static class DialogWindow
    {
        public static readonly DependencyProperty ClosesOnActionProperty = DependencyProperty.RegisterAttached(
            "ClosesOnAction", typeof(bool), typeof(DialogWindow), new PropertyMetadata(false, OnClosesOnActionChanged));

        public static bool GetClosesOnAction(Window window) => (bool)window.GetValue(ClosesOnActionProperty);

        public static void SetClosesOnAction(Window window, bool value) => window.SetValue(ClosesOnActionProperty, value);

        private static void OnClosesOnActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Window window) || !(bool)e.NewValue) return;

            SetCloseAction(window, window.DataContext);
            window.DataContextChanged += (sender, args) => SetCloseAction(window, args.NewValue);
        }

        private static void SetCloseAction(Window window, object dataContext)
        {
            if (dataContext is IDialogActions actions)
                actions.CloseAction = (sender, args) => window.Close();
        }
    }
}
