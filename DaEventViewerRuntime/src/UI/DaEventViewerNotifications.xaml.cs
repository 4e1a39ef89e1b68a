/*
 * Shows event-log notifications in a popup. The host passes batches of NotificationItem objects to
 * UpdateDisplayedNotifications, which stacks them newest-first in a linked list and opens the
 * popup. The Newer and Older buttons move the view model's current item one node toward the front
 * or back of that list. After each change, UpdateNavigationArrows works out again which buttons
 * are visible and what the "n of m" text says. The show button passes the current item to the
 * constructor's callback and then empties the list, and the control needs its Parent to be a
 * Popup.
 */
namespace DaEventViewerRuntime.UI
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics.Eventing.Reader;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Data;
  using System.Windows.Media;

  using DaEventViewerRuntime.Logging;
  using DaEventViewerRuntime.UI.Resources;

  /// <summary>
  /// Interaction logic for EventViewerNotification.xaml
  /// </summary>
  public partial class EventViewerNotification : UserControl
  {
    /// <summary>
    /// Callback that receives the item the user wants to open; when it is null the show action does
    /// nothing.
    /// </summary>
    private readonly Action<NotificationItem> _selectEventRecordRow;

    private readonly EventViewerNotificationViewModel _eventViewerNotificationViewModel;

    /// <summary>
    /// Items ordered newest first: the head is the newest and the tail the oldest, so a node's
    /// Previous is newer and its Next is older.
    /// </summary>
    private readonly LinkedList<NotificationItem> _notificationItems = new LinkedList<NotificationItem>();

    public EventViewerNotification(Action<NotificationItem> selectEventRecordRow)
    {
      this._selectEventRecordRow = selectEventRecordRow;

      this._eventViewerNotificationViewModel = new EventViewerNotificationViewModel();

      // The data context is set before InitializeComponent, so bindings created while the markup
      // loads already see the view model.
      this.DataContext = this.EventViewerNotificationViewModel;

      this.InitializeComponent();
    }

    private EventViewerNotificationViewModel EventViewerNotificationViewModel
    {
      get { return this._eventViewerNotificationViewModel; }
    }

    //Hides parent control
    private void CloseNotification(object sender, RoutedEventArgs e)
    {
      // Parent must be a Popup or the cast throws InvalidCastException; with no parent the cast
      // yields null and setting IsOpen throws instead.
      Popup popup = (Popup) Parent;
      popup.IsOpen = false;

      // Closing discards every pending item, so the next UpdateDisplayedNotifications starts from
      // its own batch alone.
      this._notificationItems.Clear();
      this.EventViewerNotificationViewModel.CurrentNotificationItem = null;
    }

    private void SelectEventRecordRow()
    {
      if (this._selectEventRecordRow != null)
      {
        try
        {
          // The callback receives the current item, which can be null. If the callback throws, the
          // list and current item stay as they were and the exception is only logged.
          this._selectEventRecordRow(this.EventViewerNotificationViewModel.CurrentNotificationItem);
          this._notificationItems.Clear();
          this.EventViewerNotificationViewModel.CurrentNotificationItem = null;
        }
        catch (Exception ex)
        {
          DaLogger.Instance.Error(ex);
        }
      }
    }

    public void UpdateDisplayedNotifications(List<NotificationItem> newNotificationItems)
    {
      // A null batch changes nothing: the popup is not opened and the current item is kept.
      if (newNotificationItems == null)
      {
        return;
      }

      if (newNotificationItems.Count > 0)
      {
        // Walking the batch from its last entry to its first and adding each at the head keeps the
        // batch's own order ahead of older items: existing [X] plus batch [A, B, C] adds C, then
        // B, then A, giving [A, B, C, X].
        int firstIndex = newNotificationItems.Count;
        for (int index = 0; index < newNotificationItems.Count; index++)
        {
          this._notificationItems.AddFirst(newNotificationItems[firstIndex - index - 1]);
        }
      }

      // The current item always jumps back to the head, so even an empty batch reopens the popup
      // on the newest item, or on null when the list is empty.
      this.EventViewerNotificationViewModel.CurrentNotificationItem = this._notificationItems.FirstOrDefault();
      // ErrorCount is the total number of held items, not the size of this batch.
      this.EventViewerNotificationViewModel.ErrorCount = this._notificationItems.Count;

      Popup popup = (Popup) Parent;
      popup.IsOpen = true;

      // Must run after CurrentNotificationItem is set, because button visibility and the position
      // text are derived from it.
      this.UpdateNavigationArrows();
    }

    public void DisableDisplayedNotifications()
    {
      Popup popup = (Popup) Parent;
      popup.IsOpen = false;

      this._notificationItems.Clear();
      this.EventViewerNotificationViewModel.CurrentNotificationItem = null;

      // Refreshing the arrows with an empty list hides both buttons and sets the text to position
      // 0 of 0.
      this.UpdateNavigationArrows();
    }

    public void ResetDisplayedNotifications()
    {
      Popup popup = (Popup) Parent;
      popup.IsOpen = false;

      this._notificationItems.Clear();
      this.EventViewerNotificationViewModel.CurrentNotificationItem = null;

      this.UpdateNavigationArrows();
    }

    private void UpdateNavigationArrows()
    {
      // With no current item the arrows only show whether the list has items; with one, each arrow
      // depends on whether its node has a newer or older neighbour.
      NotificationItem currentNotificationItem = this.EventViewerNotificationViewModel.CurrentNotificationItem;
      if (currentNotificationItem == null)
      {
        this.NewerRecordButton.Visibility = this._notificationItems.Count == 0 ? Visibility.Hidden : Visibility.Visible;
        this.OlderRecordButton.Visibility = this._notificationItems.Count == 0 ? Visibility.Hidden : Visibility.Visible;
      }
      else
      {
        // Find returns the first node whose value equals the item under the default equality
        // comparer, or null when the item is no longer in the list.
        LinkedListNode<NotificationItem> currentNode = this._notificationItems.Find(currentNotificationItem);
        if (currentNode != null)
        {
          this.NewerRecordButton.Visibility = currentNode.Previous == null ? Visibility.Hidden : Visibility.Visible;
          this.OlderRecordButton.Visibility = currentNode.Next == null ? Visibility.Hidden : Visibility.Visible;
        }
        else
        {
          this.NewerRecordButton.Visibility = this._notificationItems.Count == 0 ? Visibility.Hidden : Visibility.Visible;
          this.OlderRecordButton.Visibility = this._notificationItems.Count == 0 ? Visibility.Hidden : Visibility.Visible;
        }
      }

      // update text
      int currentIndex = -1;
      // currentIndex counts the nodes visited up to and including the match, so it ends
      // zero-based. If no node matches, for instance when the current item is null, it ends at
      // Count - 1 and the text shows the last position, e.g. 3 of 3.
      NotificationItem currentItem = this.EventViewerNotificationViewModel.CurrentNotificationItem;
      foreach (NotificationItem notificationItem in this._notificationItems)
      {
        currentIndex++;
        if (notificationItem == currentItem)
        {
          break;
        }
      }

      // The arguments are the one-based position and the total; the wording comes from the
      // NotificationNavigationTextFormat resource.
      this.RecordNavigation.Text = string.Format(DaEventViewerSharedResources.NotificationNavigationTextFormat, currentIndex + 1, this._notificationItems.Count);
    }

    private void NewerRecordButtonClick(object sender, RoutedEventArgs e)
    {
      NotificationItem currentItem = this.EventViewerNotificationViewModel.CurrentNotificationItem;
      if (this._notificationItems.Count > 0 && currentItem != null)
      {
        LinkedListNode<NotificationItem> currentNode = this._notificationItems.Find(currentItem);
        if (currentNode != null)
        {
          // Moving newer steps toward the head. If this runs at the head, Previous is null and the
          // current item becomes null.
          this.EventViewerNotificationViewModel.CurrentNotificationItem = currentNode.Previous != null ? currentNode.Previous.Value : null;
        }
        else
        {
          // If the current item has dropped out of the list, fall back to the newest item.
          this.EventViewerNotificationViewModel.CurrentNotificationItem = this._notificationItems.FirstOrDefault();
        }
      }
      else
      {
        // With no current item, start from the head; on an empty list the current item stays null.
        this.EventViewerNotificationViewModel.CurrentNotificationItem = this._notificationItems.FirstOrDefault();
      }

      this.UpdateNavigationArrows();
    }

    private void OlderRecordButtonClick(object sender, RoutedEventArgs e)
    {
      NotificationItem currentItem = this.EventViewerNotificationViewModel.CurrentNotificationItem;
      if (this._notificationItems.Count > 0 && currentItem != null)
      {
        LinkedListNode<NotificationItem> currentNode = this._notificationItems.Find(currentItem);
        if (currentNode != null)
        {
          // Moving older steps toward the tail; at the tail Next is null and the current item
          // becomes null.
          this.EventViewerNotificationViewModel.CurrentNotificationItem = currentNode.Next != null ? currentNode.Next.Value : null;
        }
        else
        {
          // An item no longer in the list falls back to the oldest item.
          this.EventViewerNotificationViewModel.CurrentNotificationItem = this._notificationItems.LastOrDefault();
        }
      }
      else
      {
        // With no current item, Older starts from the tail, the opposite end from Newer.
        this.EventViewerNotificationViewModel.CurrentNotificationItem = this._notificationItems.LastOrDefault();
      }

      this.UpdateNavigationArrows();
    }

    private void ShowInAlertAppsClick(object sender, RoutedEventArgs e)
    {
      this.SelectEventRecordRow();
    }
  }

  /// <summary>
  /// Bound state of the notification popup; it raises PropertyChanged so the markup updates when
  /// the control changes the current item or the count.
  /// </summary>
  public class EventViewerNotificationViewModel : INotifyPropertyChanged
  {
    private NotificationItem _currentNotificationItem;

    private int _errorCount;

    public NotificationItem CurrentNotificationItem
    {
      get { return this._currentNotificationItem; }
      // Raises PropertyChanged on every set, even when the same item is assigned again.
      set
      {
        this._currentNotificationItem = value;
        this.NotifyPropertyChanged(nameof(this.CurrentNotificationItem));
      }
    }

    public int ErrorCount
    {
      get { return this._errorCount; }

      set
      {
        // Skips the notification when the count is unchanged.
        if (this._errorCount == value)
        {
          return;
        }

        this._errorCount = value;
        this.NotifyPropertyChanged(nameof(this.ErrorCount));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string name)
    {
      // Copying the delegate to a local means a handler removed between the null check and the
      // call cannot cause a NullReferenceException.
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(name));
      }
    }
  }

  public class NotificationBehaviorVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The as-cast to a nullable enum yields null for a null value or for anything that is not a
      // boxed NotificationBehavior, and such values collapse the element.
      NotificationBehavior? notificationBehavior = value as NotificationBehavior?;
      if (!notificationBehavior.HasValue)
      {
        return Visibility.Collapsed;
      }

      // NotificationBehavior.Interface is the only member that shows the element; every other
      // member collapses it.
      return notificationBehavior.HasValue && notificationBehavior.Value == NotificationBehavior.Interface ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // UnsetValue tells the binding that no value flows back to the source.
      return DependencyProperty.UnsetValue;
    }
  }

  public class EventRecordLevelToTransparentBitmapSourceConverter : IValueConverter
  {
    /// <summary>
    /// Icons are created on first request and then cached per converter instance, so each level's
    /// image is loaded once.
    /// </summary>
    private ImageSource _errorIcon;
    private ImageSource _warningIcon;
    private ImageSource _infoIcon;

    object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Non-int values, including null, give UnsetValue so the binding uses its fallback or
      // default value.
      int? intValue = value as int?;
      if (!intValue.HasValue)
      {
        return DependencyProperty.UnsetValue;
      }

      //Value equals level attribute
      StandardEventLevel level = (StandardEventLevel) intValue.Value;

      // Only Informational, Warning and Error have icons; other levels such as Critical or Verbose
      // fall through to null and show no image.
      switch (level)
      {
        case StandardEventLevel.Informational:
          {
            if (this._infoIcon != null)
            {
              return this._infoIcon;
            }

            // The pack URI points to a PNG resource in the DaEventViewerRuntime assembly; the
            // assigned image is both cached and returned.
            return this._infoIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DaEventViewerRuntime;component/Images/InfoIcon.png"));
          }

        case StandardEventLevel.Warning:
          {
            if (this._warningIcon != null)
            {
              return this._warningIcon;
            }

            return this._warningIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DaEventViewerRuntime;component/Images/WarningIcon.png"));
          }

        case StandardEventLevel.Error:
          {
            if (this._errorIcon != null)
            {
              return this._errorIcon;
            }

            return this._errorIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DaEventViewerRuntime;component/Images/ErrorIcon.png"));
          }
      }
      return null;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Conversion is one-way only, so any attempt to convert back throws.
      throw new NotSupportedException();
    }
  }
}
