using System.Threading;
using System.Threading.Tasks;

namespace SimpleChannels
{
    /// <summary>
    ///     Channel Step Base class
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Provides all the infrastructure needed to launch a Channel properly
    ///     </para>
    /// </remarks>
    public abstract class ChannelStepBase
    {
        /// <summary>
        /// Each pass of RunTillDone sleeps 250 ms even after work was done, so one step handles at
        /// most about 4 items per second.
        /// </summary>
        private const int RunIdlePeriod = 250;

        /// <summary>
        /// Returning null drops the item: nothing is put to the Outlet, and WorkItemsProcessed is
        /// not incremented.
        /// </summary>
        protected abstract WorkItem ProcessWorkItem(WorkItem w);

        #region Properties

        /// <summary>
        ///     Get or set the Inlet property.
        /// </summary>
        protected IWorkQueue Inlet { get; private set; }

        /// <summary>
        ///     Get or set the Outlet property.
        /// </summary>
        protected IWorkQueue Outlet { get; private set; }

        protected ChannelStepBase(string name, string reportName, IWorkQueue wqIn, IWorkQueue wqOut)
        {
            DisplayName = name;

            DisplayNameForReporting = reportName;

            Inlet = wqIn;

            Outlet = wqOut;

            Done = false;

            WorkItemsProcessed = 0;
        }

        /// <summary>
        ///     When set, Indicates that the <see cref="ChannelStepBase" /> is complete
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         Processing ceases when Done is set.
        ///     </para>
        /// </remarks>
        public bool Done { get; set; }

        /// <summary>
        ///     The Name for this <see cref="ChannelStepBase" />
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        ///     The reporting name for this <see cref="ChannelStepBase" />
        /// </summary>
        public string DisplayNameForReporting { get; set; }

        /// <summary>
        ///     Provide the count of work in the Inlet that this <see cref="ChannelStepBase" /> must process
        /// </summary>
        public int WorkItemsWaiting => Inlet.Count;

        /// <summary>
        ///     Indicate how many work items this Step has completed
        /// </summary>
        public int WorkItemsProcessed { get; protected set; }

        /// <summary>
        ///     Indicate which work item the Step is currently processing
        /// </summary>
        public WorkItem CurrentWorkItem { get; protected set; }

        #endregion Properties

        #region Methods

        protected virtual WorkItem InletGet(
            CancellationToken? ct,
            int? numberOfChecks = null)
        {
            var result = false;

            WorkItem wi = null;

            var count = numberOfChecks.HasValue ? numberOfChecks.Value : -1;

            // A null token makes this loop never run, so null is returned without the Inlet ever
            // being read.
            while (ct != null &&
                   !ct.Value.IsCancellationRequested &&
                   !Done &&
                   !result)
            {
                // With a WorkQueue, each attempt blocks for up to its 250 ms timeout, so
                // cancellation and Done are rechecked at least that often.
                wi = Inlet.Get();

                result = wi != null;

                // A count of -1 means unlimited attempts. With numberOfChecks of 3, at most 3 Gets
                // are tried. A value of 0 or 1 still tries exactly once.
                if (count > -1)
                {
                    count--;

                    if (count < 1)
                    {
                        break;
                    }
                }
            }

            return wi;
        }


        protected virtual void OutletPut(WorkItem w)
        {
            Outlet.Put(w);
        }

        protected void RunOnce(CancellationToken? ct)
        {
            // Internally produced work takes priority over the Inlet, which is read only when
            // there is none.
            var work = ProcessInternalWorkItems();

            if (work == null)
            {
                work = InletGet(ct, NumberOfWorkQueueChecks);
            }

            CurrentWorkItem = work;

            if (work == null)
            {
                // CurrentWorkItem is already null on this path, so an idle pass reports no current
                // item.
                return;
            }

            work = ProcessWorkItem(work);

            if (work != null)
            {
                WorkItemsProcessed++;

                OutletPut(work);
            }

            // This is skipped if ProcessWorkItem throws. The faulted step then still shows the
            // item it failed on.
            CurrentWorkItem = null;
        }


        /// <summary>
        ///     Set the number of checks to perform on the Inlet queue in a run.
        ///     If null, then keep checking until work arrives.
        /// </summary>
        protected virtual int? NumberOfWorkQueueChecks => null;

        /// <summary>
        ///     Provide a method to process work items consumed by steps
        ///     that create and process Work Items without the use of a
        ///     Queue.
        /// </summary>
        /// <returns>
        ///     <para>
        ///         The Return Value provides the Channel Step work item
        ///         or 'null' if no work was completed.
        ///     </para>
        /// </returns>
        protected virtual WorkItem ProcessInternalWorkItems()
        {
            return null;
        }

        /// <summary>
        ///     Initialize the Channel Step with <see cref="ChannelConfigBase" />.
        /// </summary>
        /// <param name="config">The <see cref="ChannelConfigBase" /> instance.</param>
        public abstract void Init(ChannelConfigBase config);

        /// <summary>
        ///     Provide a method to allow Steps to prepare before running.
        /// </summary>
        public virtual void PrepareBeforeRun()
        {
        }

        /// <summary>
        ///     Provide a method to allow Steps to clean up after running.
        /// </summary>
        public virtual void CleanupAfterRun()
        {
        }

        /// <summary>
        ///     Provide a method to allow Steps to clean up before shutting down all steps.
        /// </summary>
        public virtual void CleanupBeforeShutDown()
        {
        }

        /// <summary>
        ///     Start the Channel Step to processing its pipeline till done.
        /// </summary>
        /// <param name="ct">The Cancellation Token</param>
        /// <remarks>
        ///     <para>
        ///         This should start the Channel Step for processing its pipeline.  The method
        ///         should exist only when the work is done.
        ///     </para>
        /// </remarks>
        public void RunTillDone(CancellationToken ct)
        {
            while (!Done && !ct.IsCancellationRequested)
            {
                RunOnce(ct);

                Thread.Sleep(RunIdlePeriod);
            }
        }

        /// <summary>
        ///     Start the Channel Step to processing its pipeline as a Task.
        /// </summary>
        /// <param name="ct">The Cancellation Token</param>
        /// <returns>
        ///     <para>
        ///         The Return Value provides the Step Task
        ///     </para>
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This should start the Channel Step for processing its pipeline in a Task.
        ///         The Registrar should manage the Channel Step and its related Task.
        ///     </para>
        /// </remarks>
        public Task RunAsync(CancellationToken ct)
        {
            // Done is reset on every start, so a step that was stopped or that faulted can be
            // started again. Done() on the channel has to come after this to take effect.
            Done = false;

            // The loop is synchronous and sleeps. It occupies one thread-pool thread for as long
            // as the step runs.
            return Task.Factory.StartNew(
                () => RunTillDone(ct),
                ct,
                TaskCreationOptions.AttachedToParent,
                TaskScheduler.Current);
        }

        #endregion Methods
    }
}
