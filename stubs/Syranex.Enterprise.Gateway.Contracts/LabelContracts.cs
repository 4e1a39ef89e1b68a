// Stand-in for Syranex.Enterprise.Gateway.Contracts (the enterprise gateway's label contracts, not
// available): plain data types with the members the enterprise client maps, as JSON travels them.
using System;
using System.Collections.Generic;

namespace Syranex.Enterprise.Gateway.Contracts
{
    /// <summary>Same names and values as the client's LabelAction, which maps to it by number.</summary>
    public enum LabelAction
    {
        NoOp,
        Insert,
        Update,
        Delete,
        Recover,
        Print,
        SoftDelete,
        HardDelete
    }

    public class LabelData
    {
        public string Id { get; set; }
        public string InternalLabelId { get; set; }
        public string InternalThumbnailId { get; set; }
        public string FullName { get; set; }
        public long LabelFileLengthInBytes { get; set; }
        public string ThumbnailUrl { get; set; }
        public string AppName { get; set; }
        public string Category { get; set; }
        public string Classification { get; set; }
        public string Keywords { get; set; }
        public string Site { get; set; }
        public string Area { get; set; }
        public string Equipment { get; set; }
        public string Author { get; set; }
        public string UserId { get; set; }
        public string PartId { get; set; }
        public string PrinterName { get; set; }
        public string PrinterDriverName { get; set; }
        public long ParentTreeNodeId { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime ModifiedUtc { get; set; }
    }

    public class LabelDataHistoryRecord
    {
        public long Version { get; set; }
        public LabelAction Action { get; set; }
        public LabelData LabelData { get; set; }
    }

    public class LabelLock
    {
        public string LabelId { get; set; }
        public string DeviceId { get; set; }
        public string LockedBy { get; set; }
        public DateTime LockedTimeUtc { get; set; }
    }

    public class SearchResult<T>
    {
        public int TotalCount { get; set; }
        public string ContinuationToken { get; set; }
        public IList<T> Result { get; set; }
    }
}
