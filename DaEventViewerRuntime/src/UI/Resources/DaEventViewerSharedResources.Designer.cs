// Strongly typed access to DaEventViewerSharedResources.resx (the event viewer's shared strings).
using System.Globalization;
using System.Resources;

namespace DaEventViewerRuntime.UI.Resources
{
    public class DaEventViewerSharedResources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("DaEventViewerRuntime.UI.Resources.DaEventViewerSharedResources", typeof(DaEventViewerSharedResources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string ApplicationTitle => ResourceManager.GetString("ApplicationTitle", Culture);

        public static string ChannelDropdown_AllChannels => ResourceManager.GetString("ChannelDropdown_AllChannels", Culture);

        public static string ChannelStateErrorText => ResourceManager.GetString("ChannelStateErrorText", Culture);

        public static string ChannelStateNotConfiguredText => ResourceManager.GetString("ChannelStateNotConfiguredText", Culture);

        public static string ChannelStatePartiallyConfiguredText => ResourceManager.GetString("ChannelStatePartiallyConfiguredText", Culture);

        public static string ChannelStateRunningText => ResourceManager.GetString("ChannelStateRunningText", Culture);

        public static string ChannelStateStoppedText => ResourceManager.GetString("ChannelStateStoppedText", Culture);

        public static string CloseWindowBehaviorExit => ResourceManager.GetString("CloseWindowBehaviorExit", Culture);

        public static string CloseWindowBehaviorMinimize => ResourceManager.GetString("CloseWindowBehaviorMinimize", Culture);

        public static string CopiedToClipboardText => ResourceManager.GetString("CopiedToClipboardText", Culture);

        public static string CopyDetails_Text => ResourceManager.GetString("CopyDetails_Text", Culture);

        public static string DaEventViewer_Cannot_Start_Service => ResourceManager.GetString("DaEventViewer_Cannot_Start_Service", Culture);

        public static string DaEventViewer_Invalid_HostName => ResourceManager.GetString("DaEventViewer_Invalid_HostName", Culture);

        public static string DaEventViewer_Invalid_HostName_With_Format => ResourceManager.GetString("DaEventViewer_Invalid_HostName_With_Format", Culture);

        public static string DaEventViewer_Service_Not_Running => ResourceManager.GetString("DaEventViewer_Service_Not_Running", Culture);

        public static string MinimizeBehaviorTaskbar => ResourceManager.GetString("MinimizeBehaviorTaskbar", Culture);

        public static string MinimizeBehaviorTray => ResourceManager.GetString("MinimizeBehaviorTray", Culture);

        public static string NotificationBehaviorConfirm => ResourceManager.GetString("NotificationBehaviorConfirm", Culture);

        public static string NotificationBehaviorNoConfirm => ResourceManager.GetString("NotificationBehaviorNoConfirm", Culture);

        public static string NotificationNavigationTextFormat => ResourceManager.GetString("NotificationNavigationTextFormat", Culture);

        public static string NotificationTriggerChannelStatus => ResourceManager.GetString("NotificationTriggerChannelStatus", Culture);

        public static string NotificationTriggerNotificationError => ResourceManager.GetString("NotificationTriggerNotificationError", Culture);

        public static string NotificationTriggerNotificationStatus => ResourceManager.GetString("NotificationTriggerNotificationStatus", Culture);

        public static string NotificationTriggerNotificationWarning => ResourceManager.GetString("NotificationTriggerNotificationWarning", Culture);

        public static string NotificationTriggerPrintJobErrorRecord => ResourceManager.GetString("NotificationTriggerPrintJobErrorRecord", Culture);

        public static string NotificationTriggerPrintJobStatusRecord => ResourceManager.GetString("NotificationTriggerPrintJobStatusRecord", Culture);

        public static string NotificationTriggerPrintJobWarning => ResourceManager.GetString("NotificationTriggerPrintJobWarning", Culture);

        public static string NotificationTriggerServiceError => ResourceManager.GetString("NotificationTriggerServiceError", Culture);

        public static string NotificationTriggerServiceStatus => ResourceManager.GetString("NotificationTriggerServiceStatus", Culture);

        public static string NotificationTriggerServiceWarning => ResourceManager.GetString("NotificationTriggerServiceWarning", Culture);

        public static string NotificationTriggerThrownException => ResourceManager.GetString("NotificationTriggerThrownException", Culture);

        public static string ReprintRequestFailure => ResourceManager.GetString("ReprintRequestFailure", Culture);

        public static string ReprintRequestSuccess => ResourceManager.GetString("ReprintRequestSuccess", Culture);

        public static string StartupBehaviorAutomatic => ResourceManager.GetString("StartupBehaviorAutomatic", Culture);

        public static string StartupBehaviorManual => ResourceManager.GetString("StartupBehaviorManual", Culture);

        public static string TestServerConnectionFailureText => ResourceManager.GetString("TestServerConnectionFailureText", Culture);

        public static string TestServerConnectionSuccessText => ResourceManager.GetString("TestServerConnectionSuccessText", Culture);
    }
}
