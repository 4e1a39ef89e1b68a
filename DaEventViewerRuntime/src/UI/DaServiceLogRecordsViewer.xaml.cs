/*
 * Hosts a DataGrid of service log records and exposes the records, the selected record and a
 * reprint handler as dependency properties for binding. Handlers copy the selected record's
 * details to the clipboard. They also pass a row's record to IReprint.DoReprint, showing a status
 * indicator during the call and reporting the outcome in message boxes. Filtering follows
 * IApplyFilter: SetFilter stores a predicate that the grid's filter handler applies to each item,
 * and Refresh re-runs it on the grid's default collection view.
 */
namespace DaEventViewerRuntime.UI
{
  using System;
  using System.Collections.ObjectModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;

  using DaEventViewerRuntime.Logging;
  using DaEventViewerRuntime.UI.Resources;

  public partial class DaServiceLogRecordsViewer : IApplyFilter
  {
    /// <summary>
    /// Null means every record is shown. Setting it does not filter again by itself; Refresh must
    /// be called afterwards.
    /// </summary>
    private Func<DaServiceLogRecordViewModel, bool> _shouldShowRecord;

    public DaServiceLogRecordsViewer()
      : this(false)
    {
    }

    public DaServiceLogRecordsViewer(bool removeReprintButtons)
    {
      this.InitializeComponent();

      if (!removeReprintButtons)
      {
        return;
      }

      // remove the reprint column and ensure the remaining column fills the space
      ObservableCollection<DataGridColumn> columns = this.ServiceLogRecordsDataGrid.Columns;
      // Assumes the reprint column is the last one and that another column remains; with a single
      // column the next index would be -1 and throw.
      columns.Remove(columns[columns.Count - 1]);
      // A star width of 1 lets the new last column take all the leftover width.
      columns[(columns.Count - 1)].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
    }

    public ObservableCollection<DaServiceLogRecordViewModel> DaServiceLogRecords
    {
      get { return (ObservableCollection<DaServiceLogRecordViewModel>) this.GetValue(DaServiceLogRecordsProperty); }
      set { this.SetValue(DaServiceLogRecordsProperty, value); }
    }

    public DaServiceLogRecordViewModel SelectedDaServiceLogRecord
    {
      get { return (DaServiceLogRecordViewModel) this.GetValue(SelectedDaServiceLogRecordProperty); }
      set { this.SetValue(SelectedDaServiceLogRecordProperty, value); }
    }

    /// <summary>
    /// When null, the reprint click does nothing.
    /// </summary>
    public IReprint ReprintCommand
    {
      get { return (IReprint) this.GetValue(ReprintCommandProperty); }
      set { this.SetValue(ReprintCommandProperty, value); }
    }

    public static readonly DependencyProperty DaServiceLogRecordsProperty =
      DependencyProperty.Register("DaServiceLogRecords", typeof(ObservableCollection<DaServiceLogRecordViewModel>), typeof(DaServiceLogRecordsViewer), new PropertyMetadata(default(ObservableCollection<DaServiceLogRecordViewModel>)));

    public static readonly DependencyProperty SelectedDaServiceLogRecordProperty =
      DependencyProperty.Register("SelectedDaServiceLogRecord", typeof(DaServiceLogRecordViewModel), typeof(DaServiceLogRecordsViewer), new PropertyMetadata(default(DaServiceLogRecordViewModel)));

    public static readonly DependencyProperty ReprintCommandProperty =
      DependencyProperty.Register("ReprintCommand", typeof(IReprint), typeof(DaServiceLogRecordsViewer), new PropertyMetadata(null));

    private void DaServiceLogRecordsViewer_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        // Keeps the newly selected row visible; any failure is logged rather than raised from the
        // event.
        this.ServiceLogRecordsDataGrid.ScrollIntoView(this.ServiceLogRecordsDataGrid.SelectedItem);
      }
      catch (Exception exception)
      {
        DaLogger.Instance.Error(exception);
      }
    }

    private async void DaServiceLogRecordsViewerReprintClick(object sender, RoutedEventArgs e)
    {
      if (this.ReprintCommand != null)
      {
        try
        {
          // The clicked button's DataContext is taken as the row's record; if it is not a
          // DaServiceLogRecordViewModel, DoReprint receives null.
          Button reprintButton = e.OriginalSource as Button;
          this.ReprintStatusIndicator.Visibility = Visibility.Visible;
          // The indicator stays visible for the whole await; the result pairs a success flag with
          // an optional exception that describes a failure.
          Tuple<bool, Exception> reprintStatus = await this.ReprintCommand.DoReprint(reprintButton.DataContext as DaServiceLogRecordViewModel);
          this.ReprintStatusIndicator.Visibility = Visibility.Hidden;

          bool success = reprintStatus.Item1;
          if (success)
          {
            MessageBox.Show(null, DaEventViewerSharedResources.ReprintRequestSuccess, DaEventViewerSharedResources.ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return;
          }

          // The failure text is also placed in the status dialog's text block, which
          // DaServiceRecordsViewerReprintStatusClick hides.
          this.ReprintStatusDialogText.Text = DaEventViewerSharedResources.ReprintRequestFailure;
          Exception ex = reprintStatus.Item2;

          if (ex == null)
          {
            MessageBox.Show(null, DaEventViewerSharedResources.ReprintRequestFailure, DaEventViewerSharedResources.ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            return;
          }

          // When there is an exception, its message is appended after a blank line, and the
          // exception is passed along with a copy-details label.
          string messageBoxDisplay = DaEventViewerSharedResources.ReprintRequestFailure + "\n\n" + ex.Message;
          MessageBox.Show(null, messageBoxDisplay, DaEventViewerSharedResources.ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Hand, DaEventViewerSharedResources.CopyDetails_Text, ex);
        }
        catch
        {
          // Hides the indicator if DoReprint or a message box throws, then rethrows; in an async
          // void handler the exception surfaces on the UI thread's synchronization context.
          this.ReprintStatusIndicator.Visibility = Visibility.Hidden;
          throw;
        }
      }
    }

    private void DaServiceLogRecordsViewerCopyDetailsClick(object sender, RoutedEventArgs e)
    {
      // Works on the grid's current selection; with no selection nothing is copied or shown.
      DaServiceLogRecordViewModel selectedServiceLogRecord = this.ServiceLogRecordsDataGrid.SelectedItem as DaServiceLogRecordViewModel;
      if (selectedServiceLogRecord != null)
      {
        string content = selectedServiceLogRecord.Details;
        string exceptionDetails = string.Empty;
        if (selectedServiceLogRecord.ExceptionDetails != null)
        {
          exceptionDetails = selectedServiceLogRecord.ExceptionDetails;
        }

        // String concatenation turns a null Details into empty text, so SetText always gets a
        // non-null string: details, a blank line, then the exception details or nothing.
        Clipboard.SetText(content + Environment.NewLine + Environment.NewLine + exceptionDetails);
        MessageBox.Show(null, DaEventViewerSharedResources.CopiedToClipboardText, DaEventViewerSharedResources.ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

    private void DaServiceRecordsViewerReprintStatusClick(object sender, RoutedEventArgs e)
    {
      this.ReprintStatusDialog.Visibility = Visibility.Hidden;
    }

    public void SetFilter(Func<DaServiceLogRecordViewModel, bool> shouldShowRecord)
    {
      this._shouldShowRecord = shouldShowRecord;
    }

    public void Refresh()
    {
      if (this.ServiceLogRecordsDataGrid.ItemsSource != null)
      {
        // Refreshing the default view makes the filter run again for every item.
        CollectionViewSource.GetDefaultView(this.ServiceLogRecordsDataGrid.ItemsSource).Refresh();
      }
    }

    private void ServiceLogRecordsDataGridFilter(object sender, FilterEventArgs e)
    {
      DaServiceLogRecordViewModel serviceLogRecord = e.Item as DaServiceLogRecordViewModel;
      // Items that are not DaServiceLogRecordViewModel reach the predicate as null; with no
      // predicate every item is accepted.
      e.Accepted = this._shouldShowRecord == null || this._shouldShowRecord(serviceLogRecord);
    }
  }
}
