/*
 * Notification operations: fetch the notifications for a printer, take in new ones, and clear,
 * dismiss, delete, update and reload them.
 */
using TELRALOR.Common.Interfaces.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.Services
{
   public interface INotificationService
   {
      Task<IEnumerable<INotification>> GetAllNotificationsForPrinter();
      Task NewNotificationReceived(INotification notification);
      Task ClearAllNotifications(string printerId);
      Task DismissNotification(INotification notification);
      Task DeletePassingNotification(INotification notification);
      Task UpdateNotifications();
      Task<List<INotification>> ReloadNotifications();
   }
}
