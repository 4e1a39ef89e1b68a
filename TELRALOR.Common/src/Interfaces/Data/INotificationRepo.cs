using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.Data
{
   /// <summary>
   /// Storage for printer notifications, each scoped to a printer ID.
   /// </summary>
   public interface INotificationRepo
   {
      /// <summary>
      /// Adds New Notification
      /// </summary>
      /// <param name="audit">new notification</param>
      Task<bool> AddNotificationAuditAsync(INotification audit);

      /// <summary>
      /// Gets all the notifications
      /// </summary>
      /// <param name="printerId">Id of the printer</param>
      /// <returns>List of Notification</returns>
      Task<IEnumerable<INotification>> EnumerateNotificationsAsync(string printerId);

      /// <summary>
      /// Clears all the Notifications
      /// </summary>
      Task ClearAllNotificationsAsync(string PrinterId);

      /// <summary>
      /// Update existing notification based on the date received
      /// </summary>
      /// <param name="notification"> notification</param>
      /// <returns>True if updated </returns>
      Task<bool> UpdateExistingNotificationAsync(INotification notification);

      /// <summary>
      /// Dismisses notification
      /// </summary>
      /// <param name="notification">notification to be dismissed</param>
      Task DismissNotificationAsync(INotification notification);

      /// <summary>
      /// Deletes the Notification
      /// </summary>
      /// <param name="notification">notification to be deleted</param>
      Task DeletePassingNotificationAsync(INotification notification);
   }
}
