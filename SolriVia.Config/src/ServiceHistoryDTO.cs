/*
 * Holds two service counters, completed print jobs and errors, with a member-by-member Clone that
 * copies both.
 */
using System;

namespace SolriVia.Config
{
    public class ServiceHistoryDto : ICloneable
    {
        public uint PrintJobsCompletedCount { get; set; }

        public uint ErrorsCount { get; set; }

        public ServiceHistoryDto Clone()
        {
            return (ServiceHistoryDto)this.MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
