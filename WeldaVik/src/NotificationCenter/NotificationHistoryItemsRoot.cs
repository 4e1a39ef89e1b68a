/*
 * XML-serializable history of notifications. Each entry keeps one notification's Guid and name,
 * and the root's list starts empty and non-null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TORVOVO.Shell.NotificationCenter
{
    [XmlRoot]
    public class NotificationHistoryItemsRoot
    {
        [XmlArray]
        public List<NotificationHistoryItem> HistoryItems { get; set; }

        public NotificationHistoryItemsRoot()
        {
            HistoryItems = new List<NotificationHistoryItem>();
        }
    }

    /// <summary>
    /// One history entry, holding the Guid and name of a single notification.
    /// </summary>
    public class NotificationHistoryItem
    {
        public Guid NotificationId { get; set; }

        public string NotificationName { get; set; }
    }
}
