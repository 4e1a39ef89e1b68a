using System.Threading;

namespace SimpleChannels
{
    /// <summary>
    ///     Inlet (Input only) Channel Step Base class
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Provides all the infrastructure needed to launch an Inlet-only
    ///         Channel's Step properly
    ///     </para>
    /// </remarks>
    public abstract class InletStepBase : ChannelStepBase
    {
        /// <summary>
        /// An inlet step has nothing upstream. Its Inlet is a bit bucket that always returns null,
        /// so its work has to come from ProcessInternalWorkItems.
        /// </summary>
        protected InletStepBase(string name, string reportName, IWorkQueue outlet)
            : base(name, reportName, new WorkQueueBitBucket(), outlet)
        {
        }

        protected override WorkItem InletGet(CancellationToken? ct, int? numberOfChecks = null)
        {
            if (numberOfChecks != null)
            {
                // Instead of polling, this waits numberOfChecks × 250 ms, for example 4 × 250 =
                // 1000 ms, and stops early on cancellation or Done. It ends by returning null.
                for (var i = 0; i < numberOfChecks; i++)
                {
                    Thread.Sleep(250);

                    if (ct != null && ct.Value.IsCancellationRequested)
                    {
                        break;
                    }

                    if (Done)
                    {
                        break;
                    }
                }
            }

            return Inlet.Get();
        }
    }
}
