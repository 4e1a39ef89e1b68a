using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace TELRALOR.Common.UI.Behaviors;

public class RestartBehavior : Behavior<Button>
{
    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.Click += OnClick;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.Click -= OnClick;
    }

    private void OnClick(object sender, RoutedEventArgs e)
    {
        // The new instance is started from the current process's executable before this one
        // shuts down.
        System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule!.FileName);
        Application.Current.Shutdown();
    }
}
