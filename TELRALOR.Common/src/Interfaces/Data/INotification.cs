/*
 * Contract for a printer notification: its severity, date text, details, printer ID, dismissed
 * flag and property key.
 */
using TELRALOR.Common.Objects.Enums;

namespace TELRALOR.Common.Interfaces.Data
{
   public interface INotification
   {
      NotificationSeverity Severity { get; set; }
      string Date { get; set; }
      string NotificationDetails { get; set; }
      string PrinterId { get; set; }
      bool HasBeenDismissed { get; set; }
      string NotificationPropertyKey { get; set; }
   }
}
