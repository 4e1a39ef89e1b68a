using System.Collections.Concurrent;

namespace SimpleChannels
{
    /// <summary>
    ///     Channel Work Queue class
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Provides the object that Channel Steps use to communicate
    ///     </para>
    ///     <para>
    ///         By supporting a Put then a Lock/Get pair, Writers can be in the queue
    ///         while Readers create pipelined events.
    ///     </para>
    /// </remarks>
    public sealed class WorkQueue : IWorkQueue
    {
        private const int GetTimeout = 250;

        private readonly BlockingCollection<WorkItem> _items;

        /// <summary>
        ///     Construct a usable <see cref="WorkQueue" /> Work Queue.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This should create a Work Queue that can then Queue and return control.
        ///     </para>
        /// </remarks>
        public WorkQueue()
        {
            // Backed by a ConcurrentQueue, so items come out in first-in, first-out order. The
            // collection has no capacity bound, so Put never blocks.
            _items = new BlockingCollection<WorkItem>(new ConcurrentQueue<WorkItem>());
        }

        /// <summary>
        ///     Queue a ChannelWorkItem to the Channel Work Queue.
        /// </summary>
        /// <param name="w">The <see cref="WorkItem" /> instance.</param>
        /// <remarks>
        ///     <para>
        ///         This should queue the work item and exist.
        ///     </para>
        /// </remarks>
        public void Put(WorkItem w)
        {
            // Add throws once the collection has been marked complete. Nothing shown here marks it
            // complete.
            _items.Add(w);
        }

        /// <summary>
        ///     Get a ChannelWorkItem from the Channel Work Queue.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This should wait until a Work Item is available and return that.
        ///     </para>
        /// </remarks>
        /// <returns>
        ///     <para>
        ///         The Return Value provides the Work Item from the Queue
        ///     </para>
        /// </returns>
        public WorkItem Get()
        {
            WorkItem w;

            // Get waits at most 250 ms and returns null on timeout, which lets callers recheck
            // cancellation in between. Callers cannot tell a timeout from a stored null.
            return _items.TryTake(out w, GetTimeout) ? w : null;
        }

        /// <summary>
        ///     Provide the count of the Items in the Queue.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This provides the count of the Work Items in the Queue.
        ///     </para>
        /// </remarks>
        public int Count
        {
            get
            {
                return _items.Count;
            }
        }
    }
}
