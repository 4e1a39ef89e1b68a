/*
 * On click, unless IsDisabled is set, shows a modal yes/no dialog for the enclosing UserControl's
 * IYesNoDataContext view model and passes the answer to OnYesNoResponse. A follow-up message box,
 * bound to the button's own DataContext as an IMessageContext, is shown only when the answer was
 * yes and the outcome matches ShowsDialogOnSuccess or ShowDialogOnFail.
 */
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.UI;
using TELRALOR.Common.UI.Views.Dialogs;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace TELRALOR.Common.UI.Behaviors;

public class YesNoDialogBehavior : Behavior<Button>
{
    public static readonly DependencyProperty IsDisabledProperty =
        DependencyProperty.Register("IsDisabled",
            typeof(bool),
            typeof(YesNoDialogBehavior),
            new PropertyMetadata(false));

    public bool IsDisabled
    {
        get => (bool)GetValue(IsDisabledProperty);
        set => SetValue(IsDisabledProperty, value);
    }

    public bool ShowsDialogOnSuccess
    {
        get;
        set;
    }


    public bool ShowDialogOnFail
    {
        get;
        set;
    }

    private UserControl ParentUserControl
    {
        get;
        set;
    }

    protected override void OnAttached()
    {
        base.OnAttached();

        // The logical ancestor is tried first and the visual one second; if neither is found yet,
        // the lookup is repeated on click.
        ParentUserControl = AssociatedObject.FindAncestor<UserControl>() ?? AssociatedObject.FindVisualAncestor<UserControl>();

        AssociatedObject.Click += OnClick;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.Click -= OnClick;
    }

    private async void OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        ParentUserControl ??= AssociatedObject.FindAncestor<UserControl>() ?? AssociatedObject.FindVisualAncestor<UserControl>();
        if(!IsDisabled && ParentUserControl?.DataContext is IYesNoDataContext viewModel)
        {
            CustomYesNoDialog dialog = new()
            {
                DataContext = viewModel
            };

            dialog.StartupInCenterOf(ParentUserControl);

            // Closing the dialog without an answer counts as no; OnYesNoResponse is called for
            // either answer.
            bool result = dialog.ShowDialog() ?? false;

            bool isSuccessful = await viewModel.OnYesNoResponse(result);

            // Example: a failed response with ShowDialogOnFail true and ShowsDialogOnSuccess false
            // gives true.
            bool showDialog = (isSuccessful && ShowsDialogOnSuccess) || (!isSuccessful && ShowDialogOnFail);

            if(result && showDialog && AssociatedObject.DataContext is IMessageContext messageContext)
            {
                CustomMessageBox messageDialog = new()
                {
                    DataContext = messageContext
                };

                messageDialog.StartupInCenterOf(ParentUserControl);

                messageDialog.ShowDialog();
            }
        }
    }
}
