/*
 * Option items for the settings lists. Each pairs an enum value with a display name that cannot
 * change after construction. Each type compares by display name, so List.Sort puts the options in
 * alphabetical order of their text. The file also holds the carrier for the server name passed to
 * a connection test.
 */
using System;

namespace DaEventViewerRuntime.UI
{
    public class MinimizeWindowBehaviorViewModel : IComparable<MinimizeWindowBehaviorViewModel>
    {
        private readonly string _displayName;

        private readonly MinimizeWindowBehavior _minimizeWindowBehavior;

        public MinimizeWindowBehaviorViewModel(MinimizeWindowBehavior minimizeWindowBehavior, string displayName)
        {
            _displayName = displayName;

            _minimizeWindowBehavior = minimizeWindowBehavior;
        }

        public string DisplayName => _displayName;

        public MinimizeWindowBehavior MinimizeWindowBehavior => _minimizeWindowBehavior;

        /// <summary>
        /// Uses culture-sensitive string.Compare under the current culture, and a null display name
        /// sorts first. If the display names were "Tray" and "Taskbar", Compare would return a
        /// positive value and "Taskbar" would sort first. The other item must not be null, because
        /// its DisplayName is read directly.
        /// </summary>
        int IComparable<MinimizeWindowBehaviorViewModel>.CompareTo(MinimizeWindowBehaviorViewModel other)
        {
            return string.Compare(DisplayName, other.DisplayName);
        }
    }

    public class NotificationBehaviorViewModel : IComparable<NotificationBehaviorViewModel>
    {
        private readonly string _displayName;

        private readonly NotificationBehavior _notificationBehavior;

        public NotificationBehaviorViewModel(NotificationBehavior notificationBehavior, string displayName)
        {
            _displayName = displayName;

            _notificationBehavior = notificationBehavior;
        }

        public string DisplayName => _displayName;

        public NotificationBehavior NotificationBehavior => _notificationBehavior;

        /// <summary>
        /// Orders by display name in the same way as the minimize behavior items.
        /// </summary>
        int IComparable<NotificationBehaviorViewModel>.CompareTo(NotificationBehaviorViewModel other)
        {
            return string.Compare(DisplayName, other.DisplayName);
        }
    }

    public class NotificationTriggerViewModel : IComparable<NotificationTriggerViewModel>
    {
        private readonly string _displayName;

        private readonly NotificationTrigger _notificationTrigger;

        public NotificationTriggerViewModel(NotificationTrigger notificationTrigger, string displayName)
        {
            _displayName = displayName;

            _notificationTrigger = notificationTrigger;
        }

        public string DisplayName => _displayName;

        public NotificationTrigger NotificationTrigger => _notificationTrigger;

        /// <summary>
        /// Sorting by this ordering applies only where the caller calls Sort; the notification
        /// trigger list keeps its construction order.
        /// </summary>
        int IComparable<NotificationTriggerViewModel>.CompareTo(NotificationTriggerViewModel other)
        {
            return string.Compare(DisplayName, other.DisplayName);
        }
    }

    public class ApplicationStartupBehaviorViewModel : IComparable<ApplicationStartupBehaviorViewModel>
    {
        private readonly string _displayName;

        private readonly ApplicationStartupBehavior _applicationStartupBehavior;

        public ApplicationStartupBehaviorViewModel(ApplicationStartupBehavior applicationStartupBehavior, string displayName)
        {
            _displayName = displayName;

            _applicationStartupBehavior = applicationStartupBehavior;
        }

        public string DisplayName => _displayName;

        public ApplicationStartupBehavior ApplicationStartupBehavior => _applicationStartupBehavior;

        /// <summary>
        /// Same display-name ordering as the other option items.
        /// </summary>
        int IComparable<ApplicationStartupBehaviorViewModel>.CompareTo(ApplicationStartupBehaviorViewModel other)
        {
            return string.Compare(DisplayName, other.DisplayName);
        }
    }

    /// <summary>
    /// Carries the host name or IP address exactly as entered, without validation.
    /// </summary>
    public class TestServerConnectionEventArgs
    {
        private readonly string _serverHostNameOrIpAddress;

        public TestServerConnectionEventArgs(string serverHostNameOrIpAddress)
        {
            _serverHostNameOrIpAddress = serverHostNameOrIpAddress;
        }

        public string ServerHostNameOrIpAddres => _serverHostNameOrIpAddress;
    }
}
