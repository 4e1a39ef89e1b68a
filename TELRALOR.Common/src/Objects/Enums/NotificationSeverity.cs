/*
 * Severity values for INotification.Severity, including a software update kind and Unknown.
 */
namespace TELRALOR.Common.Objects.Enums
{
   public enum NotificationSeverity
   {
      SoftwareUpdate,
      None,
      Question,
      Warning,
      Critical,
      Unknown
   }
}
