/*
 * An immutable record of one saved configuration: short id, display name and last write time in
 * UTC, all fixed by the constructor.
 */
using System;

namespace TORVOVO.DataPipeline.App.Configuration
{
    public class SavedConfigEntry
    {
        public string ShortId { get; }
        public string DisplayName { get; }
        public DateTime LastWriteTimeUtc { get; }

        public SavedConfigEntry(string shortId, string displayName, DateTime lastWriteTimeUtc)
        {
            ShortId = shortId;
            DisplayName = displayName;
            LastWriteTimeUtc = lastWriteTimeUtc;
        }
    }
}
