/*
 * Pairs one recorded version of a label's metadata with the action that produced it; LabelAction
 * lists the kinds of change a history entry reports.
 */
using System;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    [PublicAPI, Serializable]
    public class LabelHistoryItem
    {
        public long Version { get; set; }
        public LabelAction Action { get; set; }
        public LabelMetadata Metadata { get; set; }
    }
    [PublicAPI, Serializable]
    public enum LabelAction
    {
        NoOp,
        Insert,
        Update,
        Delete,
        Recover,
        Print,
        SoftDelete,
        HardDelete,

    }
}
