using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.UI;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;

namespace TELRALOR.Common.UI.Behaviors;

public class PauseResumeBehavior : Behavior<Button>
{
    private UserControl _parentUserControl;

    protected override void OnAttached()
    {
        base.OnAttached();

        // The view model comes from the enclosing UserControl found at attach time (or at click time
        // if the button was not yet in the visual tree), not from the
        // button's own DataContext. Clicks do nothing when none was found.
        _parentUserControl = AssociatedObject.FindVisualAncestor<UserControl>();

        AssociatedObject.Click += OnClick;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.Click -= OnClick;
    }

    private async void OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        _parentUserControl ??= AssociatedObject.FindVisualAncestor<UserControl>();
        if(_parentUserControl?.DataContext is IPrintControl viewModel)
        {
            await viewModel.PauseResumeJobAsync();
        }
    }
}
