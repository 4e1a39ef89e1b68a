// Written for the build: the rest of PrinterListLoadingBehavior (the wait and the handler that
// its change handlers call), which is not in the code.
using System;

namespace TELRALOR.Common.UI.Behaviors;

public partial class PrinterListLoadingBehavior
{
    private TimeSpan WaitTime() => TimeSpan.FromMilliseconds(_viewModel.WaitTimeInMilliseconds);

    /// <summary>
    /// Once the list holds a printer: stops watching, closes the waiting dialog (which also stops
    /// the no-printers dialog from showing) and marks printers as available.
    /// </summary>
    private void OnChangeAndLoad()
    {
        if(_isClosed || _viewModel.PrinterInfoModelButtonCollection.Count == 0)
        {
            return;
        }

        _viewModel.PropertyChanged -= OnPropertyChanged;
        _viewModel.PrinterInfoModelButtonCollection.CollectionChanged -= OnCollectionChanged;

        _dialog.Dispatcher.Invoke(() =>
        {
            _isClosed = true;
            if(!_dialog.IsClosing)
            {
                _dialog.Close();
            }
            _viewModel.ArePrintersAvailable = true;
        });
    }
}
