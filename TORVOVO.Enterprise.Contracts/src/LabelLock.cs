using System;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// A lock is active only when LockedBy is not blank; see IsLocked.
    /// </summary>
    [PublicAPI, Serializable]
    public class LabelLock
    {
        /// <summary>
        /// The label's unique ID
        /// </summary>
        public string LabelId { get; set; }

        /// <summary>
        /// The device that will execute the write operation(s).
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// The person who owns the lock
        /// </summary>
        public string LockedBy { get; set; }

        /// <summary>
        /// The diagnostic date the lock was issued.
        /// </summary>
        public DateTime LockedTimeUtc { get; set; }	
    }
}
