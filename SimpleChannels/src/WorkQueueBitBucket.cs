namespace SimpleChannels
{
    /// <summary>
    ///     Work Queue class
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Provides the Bit Bucket behavior that acts like a Channel Work Queue.
    ///     </para>
    ///     <para>
    ///         This Queue never queues.  It just provides a NOP structure.
    ///     </para>
    /// </remarks>
    public class WorkQueueBitBucket : IWorkQueue
    {
        /// <summary>
        /// Always 0, so an inlet or outlet step that has this queue reports no waiting work.
        /// </summary>
        public int Count
        {
            get
            {
                return 0;
            }
        }

        public WorkItem Get()
        {
            return null;
        }

        /// <summary>
        /// Items put here are dropped.
        /// </summary>
        public void Put(WorkItem w)
        {
        }
    }
}
