/*
 * On click, a view model implementing IUpdater either starts its update and shows a modal progress
 * dialog bound to it, or, when HasUpdates is not true, checks for updates.
 */
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.UI;
using TELRALOR.Common.UI.Views.Dialogs;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;

namespace TELRALOR.Common.UI.Behaviors;

public class UpdateBehavior : Behavior<Button>
{
    private UserControl ParentUserControl
    {
        get;
        set;
    }

    protected override void OnAttached()
    {
        base.OnAttached();

        // Looked up once at attach; the progress dialog is centred on this control.
        ParentUserControl = AssociatedObject.FindAncestor<UserControl>();

        AssociatedObject.Click += OnClick;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.Click -= OnClick;
    }

    private async void OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        object viewModel = AssociatedObject.DataContext;

        if(viewModel is IUpdater updater)
        {
            if(updater.HasUpdates == true)
            {
                // The returned task is not awaited, so the progress dialog opens right after the
                // call returns.
                updater.UpdateAsync();

                ProgressDialog progress = new ProgressDialog
                {
                    DataContext = updater
                };

                progress.StartupInCenterOf(ParentUserControl);
                progress.ShowDialog();
            }
            else
            {
                await updater.CheckForUpdatesAsync();
            }
        }
    }
}
