/*
 * Record of one notification: level, level display name, description, details, timestamp text and
 * a bookmark object. All are set only by the constructor, through private setters.
 */
namespace DaEventViewerRuntime.UI
{
    public class NotificationItem
    {
        public NotificationItem(int? errorLevel, string errorLevelDisplayName, string description, string details, string timestamp, object bookmark)
        {
            ErrorLevel = errorLevel;
            ErrorLevelDisplayName = errorLevelDisplayName;
            Description = description;
            Details = details;
            BookMark = bookmark;
            TimeStamp = timestamp;
        }

        public int? ErrorLevel { get; private set; }
        public string ErrorLevelDisplayName { get; private set; }
        public string Description { get; private set; }
        public string Details { get; private set; }
        public string TimeStamp { get; private set; }
        /// <summary>
        /// Typed as object, and never read or interpreted in this class.
        /// </summary>
        public object BookMark { get; private set; }        
    }
}
