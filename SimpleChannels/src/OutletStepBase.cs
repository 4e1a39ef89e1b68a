namespace SimpleChannels
{
    /// <summary>
    ///     Outlet (Output only) Channel Step Base class
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Provides all the infrastructure needed to launch an Outlet-only
    ///         Channel's Step properly
    ///     </para>
    /// </remarks>
    public abstract class OutletStepBase : ChannelStepBase
    {
        /// <summary>
        /// An outlet step is the end of the pipeline. Whatever it puts to its Outlet is discarded.
        /// </summary>
        protected OutletStepBase(string name, string reportName, IWorkQueue inlet)
            : base(name, reportName, inlet, new WorkQueueBitBucket())
        {
        }
    }
}
