/*
 * Drives a carousel of notification elements. On construction it loads the viewable list from
 * NotificationService and shows the first element. When there are two or more, it also builds one
 * 15-pixel dot per element, with the first filled white, and makes navigation visible.
 * CurrentNotificationIndex moves the index and the shown element together, and each element shown
 * sends a view event with its Uid to analytics. HandleIndicatorDotsSelectionChanged relies on
 * _previousNotificationIndex having been recorded first, by the index setter or the navigation
 * handler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using Prism.Mvvm;

namespace TORVOVO.Shell.NotificationCenter
{
    public class NotificationCenterWindowViewModel : BindableBase
    {
        #region Fields
        private NotificationService _notificationService;
        private IAnalyticsService _analyticService;

        private UIElement _currentNotification;
        /// <summary>
        /// Defaults to 0, matching the first element shown by SetupNotifications.
        /// </summary>
        private int _currentNotificationIndex;
        /// <summary>
        /// Index of the dot to clear on the next repaint.
        /// </summary>
        private int _previousNotificationIndex;
        private List<UIElement> _viewableNotifications;
        private string _emailAddress;
        private Visibility _navigationVisibility = Visibility.Collapsed;
        private List<Shape> _carouselIndicatorDots;
        #endregion

        #region Properties

        public UIElement CurrentNotification
        {
            get => _currentNotification;
            set
            {
                SetProperty(ref _currentNotification, value);
                // Every non-null assignment tracks a view event using the element's Uid.
                if (_currentNotification != null)
                {
                    _analyticService.TrackEvent("Notification_Viewed", _currentNotification.Uid);
                }
            }
        }

        public int CurrentNotificationIndex
        {
            get => _currentNotificationIndex;
            set
            {
                // Unchanged or out-of-range values are ignored. Stepping left from 0 (to -1) or
                // right from the last index leaves both the index and the element as they were,
                // and with an empty list no value is ever accepted.
                if (_currentNotificationIndex != value &&
                    value > -1 &&
                    value < ViewableNotifications.Count)
                {
                    // Captured before the update so the dot repaint can clear the old position.
                    _previousNotificationIndex = _currentNotificationIndex;
                    SetProperty(ref _currentNotificationIndex, value);
                    // Assigning the element goes through its setter and so records a view event.
                    CurrentNotification = ViewableNotifications[_currentNotificationIndex];
                }
            }
        }

        public List<UIElement> ViewableNotifications
        {
            get => _viewableNotifications;
            set
            {
                SetProperty(ref _viewableNotifications, value);
            }
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                SetProperty(ref _emailAddress, value);
            }
        }

        public List<Shape> CarouselIndicatorDots
        {
            get => _carouselIndicatorDots;
            set
            {
                SetProperty(ref _carouselIndicatorDots, value);
            }
        }

        public Visibility NavigationVisibility
        {
            get => _navigationVisibility;
            set
            {
                SetProperty(ref _navigationVisibility, value);
            }
        }
        #endregion

        public NotificationCenterWindowViewModel()
        {
            _notificationService = BWServiceLocator.Current.GetInstance<NotificationService>();
            _analyticService = BWServiceLocator.Current.GetAnalyticsService();
            _viewableNotifications = new List<UIElement>();
            _carouselIndicatorDots = new List<Shape>();

            // Runs inside the constructor, so NotificationService and the analytics service must
            // already be registered with the locator.
            SetupNotifications();
        }

        #region Public Methods

        public void HandleIndicatorDotsSelectionChanged()
        {
            // Moving from index 0 to 1 paints dot 0 transparent and then dot 1 white. When
            // previous equals current, the same dot is cleared and then refilled, ending white.
            CarouselIndicatorDots[_previousNotificationIndex].Fill = new SolidColorBrush(Colors.Transparent);
            CarouselIndicatorDots[CurrentNotificationIndex].Fill = new SolidColorBrush(Colors.White);
        }

        public void HandleNavigationEvent(bool IsNavLeft)
        {
            if (CurrentNotificationIndex > -1 && CurrentNotificationIndex < ViewableNotifications.Count)
            {
                // Recorded here as well, so when the step is rejected at either end the repaint
                // targets the current dot only.
                _previousNotificationIndex = CurrentNotificationIndex;

                if (IsNavLeft)
                {
                    CurrentNotificationIndex--;
                }
                else
                {
                    CurrentNotificationIndex++;
                }

                HandleIndicatorDotsSelectionChanged();

                CurrentNotification = ViewableNotifications[CurrentNotificationIndex];
            }
        }
        #endregion

        #region Private Methods

        private void SetupNotifications()
        {
            ViewableNotifications = _notificationService.GetViewableNotifications();
            // FirstOrDefault yields null for an empty list, and the setter records no view event
            // for null.
            CurrentNotification = ViewableNotifications.FirstOrDefault();

            SetupCarouselIndicatorDots();
        }

        private void SetupCarouselIndicatorDots()
        {
            // A single notification gets no dots and navigation stays collapsed. Three
            // notifications give dots filled white, transparent and transparent.
            if (ViewableNotifications != null && ViewableNotifications.Count > 1)
            {
                bool isFirst = true;
                foreach (UIElement notification in ViewableNotifications)
                {
                    // Added to the backing list directly, so no change notification is raised for
                    // CarouselIndicatorDots.
                    _carouselIndicatorDots.Add(CreateIndicastorDot(isFirst));
                    isFirst = false;
                }

                NavigationVisibility = Visibility.Visible;
            }
        }

        private Shape CreateIndicastorDot(bool isFirst)
        {
            // Only the first dot starts filled; every dot gets the same white outline.
            SolidColorBrush fillBrush = isFirst ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Transparent);

            return new Ellipse()
            {
                Fill = fillBrush,
                Stroke = new SolidColorBrush(Colors.White),
                Height = 15,
                Width = 15,
            };
        }

        #endregion
    }
}
