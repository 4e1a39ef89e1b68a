/*
 * When the UserControl loads with an IPrinterList DataContext that has no printers yet, shows a
 * waiting dialog, listens to the view model's property and collection changes, then waits. If
 * _isClosed is still false after the wait, the waiting dialog is closed and a no-printers prompt
 * is shown, and choosing Retry asks the view model to reload its printers.
 */
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.UI;
using TELRALOR.Common.UI.Views.Dialogs;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TELRALOR.Common.UI.Behaviors;

public partial class PrinterListLoadingBehavior : Behavior<UserControl>
{
    private IPrinterList _viewModel;
    private WaitingDialog _dialog;
    /// <summary>
    /// When true at the end of the wait, the no-printers prompt is skipped.
    /// </summary>
    private bool _isClosed;

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.Loaded += OnLoaded;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.Loaded -= OnLoaded;

    }

    private async void OnLoaded(object sender, EventArgs e)
    {
        object viewModel = AssociatedObject.DataContext;

        if(viewModel is IPrinterList printerListViewModel)
        {
            _viewModel = printerListViewModel;

            _dialog = new WaitingDialog
            {
                DataContext = _viewModel,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
                SizeToContent = SizeToContent.WidthAndHeight
            };

            if(!_viewModel.ArePrintersAvailable)
            {
                _viewModel.PropertyChanged += OnPropertyChanged;
                _viewModel.PrinterInfoModelButtonCollection.CollectionChanged += OnCollectionChanged;

                _dialog.Show();

                // A wait time of 0 is replaced on the view model by 250 milliseconds before the
                // delay is taken.
                if(_viewModel.WaitTimeInMilliseconds == 0)
                {
                    _viewModel.WaitTimeInMilliseconds = 250;
                }

                await Task.Delay(WaitTime());

                if(!_isClosed)
                {
                    NoPrintersDialog noPrinters = new NoPrintersDialog
                    {
                        Owner = AssociatedObject.FindVisualAncestor<Window>(),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    // The waiting dialog is closed only if it is not already closing, and
                    // _isClosed is set to match.
                    if(!_dialog.IsClosing)
                    {
                        _dialog.Close();
                        _isClosed = true;
                    }

                    NoPrintersResult result = noPrinters.ShowCenteredInWindow();

                    // Only Retry acts here; Cancel, SwitchToManual and any other result leave
                    // things as they are.
                    switch(result)
                    {
                        case NoPrintersResult.Cancel:
                            break;
                        case NoPrintersResult.Retry:
                            _viewModel.ReloadPrinters();
                            break;
                        case NoPrintersResult.SwitchToManual:
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if(!_viewModel.ArePrintersAvailable)
        {
            OnChangeAndLoad();
        }
    }

    /// <summary>
    /// Calls OnChangeAndLoad as soon as the printer collection holds at least one entry.
    /// </summary>
    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if(_viewModel.PrinterInfoModelButtonCollection.Count > 0)
        {
            OnChangeAndLoad();
        }
    }
}
