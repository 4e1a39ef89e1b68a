using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Data;

namespace TELRALOR.Common.Data
{
    /// <summary>
    /// Stores printer notifications: at most one live notification per printer and property key,
    /// and one soft-deleted (passed) one.
    /// </summary>
    public class NotificationRepo : RepositoryBase, INotificationRepo
    {
        /// <summary>
        /// Adds the notification, or updates the live one with the same printer and key. False when
        /// an equal notification is already stored.
        /// </summary>
        public async Task<bool> AddNotificationAuditAsync(INotification audit)
        {
            // Each call has its own context, so no tracked entity outlives it.
            using (var db = new AuroraDataContext(DbPath))
            {
                Notification existing = await FindLiveAsync(db, audit).ConfigureAwait(false);
                // When PropertyCheck holds, nothing is written and the caller gets false.
                if (existing != null && existing.PropertyCheck(audit))
                {
                    return false;
                }

                if (existing == null)
                {
                    // A new row starts live, because IsDeleted defaults to false.
                    existing = new Notification { PrinterId = audit.PrinterId, NotificationPropertyKey = audit.NotificationPropertyKey };
                    await db.Notifications.AddAsync(existing).ConfigureAwait(false);
                }

                // Also copies HasBeenDismissed, so an update can clear a stored dismissal.
                CopyValues(audit, existing);
                await db.SaveChangesAsync().ConfigureAwait(false);
                this.GetLogger().Info($"Stored {existing}.");
                return true;
            }
        }

        /// <summary>
        /// Live rows only, in insertion order.
        /// </summary>
        public async Task<IEnumerable<INotification>> EnumerateNotificationsAsync(string printerId)
        {
            using (var db = new AuroraDataContext(DbPath))
            {
                return await db.Notifications
                    .Where(n => n.PrinterId == printerId && !n.IsDeleted)
                    .OrderBy(n => n.ID)
                    .ToArrayAsync()
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removes live and deleted rows alike.
        /// </summary>
        public async Task ClearAllNotificationsAsync(string PrinterId)
        {
            using (var db = new AuroraDataContext(DbPath))
            {
                db.Notifications.RemoveRange(await db.Notifications
                    .Where(n => n.PrinterId == PrinterId)
                    .ToArrayAsync()
                    .ConfigureAwait(false));
                await db.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Never inserts; false when no live row matches.
        /// </summary>
        public async Task<bool> UpdateExistingNotificationAsync(INotification notification)
        {
            using (var db = new AuroraDataContext(DbPath))
            {
                Notification existing = await FindLiveAsync(db, notification).ConfigureAwait(false);
                if (existing == null)
                {
                    return false;
                }

                CopyValues(notification, existing);
                await db.SaveChangesAsync().ConfigureAwait(false);
                return true;
            }
        }

        public async Task DismissNotificationAsync(INotification notification)
        {
            using (var db = new AuroraDataContext(DbPath))
            {
                Notification existing = await FindLiveAsync(db, notification).ConfigureAwait(false);
                if (existing != null)
                {
                    existing.HasBeenDismissed = true;
                    await db.SaveChangesAsync().ConfigureAwait(false);
                }
                // The passed object is marked dismissed even when no stored row matched.
                notification.HasBeenDismissed = true;
            }
        }

        /// <summary>
        /// Marks the live notification deleted; an older deleted one for the same key is removed.
        /// </summary>
        public async Task DeletePassingNotificationAsync(INotification notification)
        {
            // The caller may reuse the notification for another key while this runs.
            string printerId = notification.PrinterId;
            string key = notification.NotificationPropertyKey;
            using (var db = new AuroraDataContext(DbPath))
            {
                Notification existing = await db.Notifications
                    .FirstOrDefaultAsync(n => n.PrinterId == printerId && n.NotificationPropertyKey == key && !n.IsDeleted)
                    .ConfigureAwait(false);
                // Without a live row, any deleted row for the key is left as it is.
                if (existing == null)
                {
                    return;
                }

                // The older deleted row must be gone before this one is marked deleted, or the
                // unique index on printer, key and IsDeleted rejects the save. The two saves keep
                // that order. They are not one transaction: if the second fails, the older row is
                // already gone.
                db.Notifications.RemoveRange(await db.Notifications
                    .Where(n => n.PrinterId == printerId
                                && n.NotificationPropertyKey == key
                                && n.IsDeleted)
                    .ToArrayAsync()
                    .ConfigureAwait(false));
                await db.SaveChangesAsync().ConfigureAwait(false);

                existing.IsDeleted = true;
                await db.SaveChangesAsync().ConfigureAwait(false);
                this.GetLogger().Info($"Deleted passing {existing}.");
            }
        }

        private static Task<Notification> FindLiveAsync(AuroraDataContext db, INotification notification) =>
            db.Notifications.FirstOrDefaultAsync(n => n.PrinterId == notification.PrinterId
                                                      && n.NotificationPropertyKey == notification.NotificationPropertyKey
                                                      && !n.IsDeleted);

        /// <summary>
        /// Printer, key and IsDeleted identify the row and are not overwritten.
        /// </summary>
        private static void CopyValues(INotification source, Notification target)
        {
            target.Severity = source.Severity;
            target.Date = source.Date;
            target.NotificationDetails = source.NotificationDetails;
            target.HasBeenDismissed = source.HasBeenDismissed;
        }
    }
}
