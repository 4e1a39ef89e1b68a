using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SimpleChannels
{
    /// <summary>
    ///     Channel Base class
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Provides all the infrastructure needed to launch a Channel properly
    ///     </para>
    /// </remarks>
    public abstract class ChannelBase
    {
        /// <summary>
        /// The seed starts at 1000 and grows by one per call, so the first three ids are 1000, 1001
        /// and 1002.
        /// </summary>
        private static uint _seedId = 1000;

        private static uint GetId()
        {
            // The post-increment hands out the current value and then advances the seed. It is not
            // atomic, so two threads calling at once may both receive the same id.
            return _seedId++;
        }

        #region Properties

        /// <summary>
        ///     Get or set the Name property.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Name is passed through from the config for convenience.
        ///     </para>
        /// </remarks>
        public string Name
        {
            // Name, Id and the state flags all read from ChannelConfig. Any of them throws if read
            // before Init has assigned a config.
            get => ChannelConfig.ChannelName;
            protected set => ChannelConfig.ChannelName = value;
        }

        /// <summary>
        ///     Get or set the Id property.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Id is passed through from the config for convenience.
        ///     </para>
        /// </remarks>
        public uint Id
        {
            get => ChannelConfig.ChannelId;
            protected set => ChannelConfig.ChannelId = value;
        }

        /// <summary>
        ///     IsEnabled is delegated to the ChannelConfig.
        /// </summary>
        public bool IsEnabled
        {
            get => ChannelConfig.IsEnabled;
            set => ChannelConfig.IsEnabled = value;
        }

        /// <summary>
        ///     IsActive is delegated to the ChannelConfig.
        /// </summary>
        public bool IsActive
        {
            get => ChannelConfig.IsActive;
            protected set => ChannelConfig.IsActive = value;
        }

        /// <summary>
        ///     HasEverStarted is delegated to the ChannelConfig.
        /// </summary>
        public bool HasEverStarted
        {
            get => ChannelConfig.HasEverStarted;
            protected set => ChannelConfig.HasEverStarted = value;
        }

        /// <summary>
        ///     Get or set the Cancellation Token.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Token is used to Cancel the Pause command.
        ///     </para>
        /// </remarks>
        public CancellationToken CancelToken { get; protected set; }

        /// <summary>
        ///     Get or set the Cancellation Token Source.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Source is used to Cancel the Pause command.
        ///     </para>
        /// </remarks>
        public CancellationTokenSource CancelTokenSource { get; protected set; }

        /// <summary>
        ///     Get or set the Config instance.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Config holds the starting configuration for the Channel.
        ///     </para>
        /// </remarks>
        public ChannelConfigBase ChannelConfig { get; protected set; }

        /// <summary>
        ///     Get or set the task that runs the Channel
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Task holds the instance.
        ///     </para>
        /// </remarks>
        protected Task ChannelTask { get; set; }

        /// <summary>
        ///     Get or set the list of <see cref="ChannelStepBase" />s for the Channel
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The List contains the set of Steps to be performed in order.
        ///     </para>
        /// </remarks>
        protected List<ChannelStepBase> Steps { get; private set; }

        /// <summary>
        ///     Get or set the list of queues used by the Channel
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The List contains the set of Work Queues to connect the Steps.
        ///     </para>
        /// </remarks>
        protected List<IWorkQueue> Queues { get; private set; }

        /// <summary>
        ///     Get or set the list of <see cref="ChannelStepBase" />.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Dictionary associates the Steps with their Tasks.
        ///     </para>
        /// </remarks>
        protected Dictionary<ChannelStepBase, Task> StepTasks { get; private set; }

        /// <summary>
        ///     Indicate that all of the Steps should be shut down.
        /// </summary>
        protected bool StepsDone { get; set; }

        /// <summary>
        ///     The Delegate to use to handle step errors
        /// </summary>
        protected StepErrorHandlerDelegate StepErrorHandler { get; set; }

        #endregion Properties

        /// <summary>
        ///     Support a collective summary of work remaining for current ChannelStep's
        /// </summary>
        public int WorkWaiting
        {
            // This sums the Inlet counts of all Steps. A Step whose Inlet is a WorkQueueBitBucket
            // always adds 0, so an empty Steps list gives 0.
            get { return Steps.Sum(step => step.WorkItemsWaiting); }
        }

        #region Constructors

        /// <summary>
        ///     Initialize a Channel instance.
        /// </summary>
        protected ChannelBase()
        {
            Steps = new List<ChannelStepBase>();

            Queues = new List<IWorkQueue>();

            StepErrorHandler = null;

            StepsDone = false;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        ///     Initialize the Channel with <see cref="ChannelConfigBase" />.
        /// </summary>
        /// <param name="config">The <see cref="ChannelConfigBase" /> instance.</param>
        public virtual void Init(ChannelConfigBase config)
        {
            // The config object itself is kept rather than a copy. Flags the channel sets later,
            // such as IsActive and HasEverStarted, are therefore visible to anyone else holding
            // that config.
            ChannelConfig = config;

            IsActive = false;

            // This writes the config's own ChannelId back into itself through the Id property, so
            // the id the Registrar keys on is always the one in the config.
            Id = config.ChannelId;
        }

        /// <summary>
        ///     Mark all the Channel Steps as Done.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This should mark the Channel as ready to be Shut Down.
        ///     </para>
        /// </remarks>
        public void Done()
        {
            // Setting Done makes each step's RunTillDone loop exit after its current pass.
            // StepsDone is what tells the supervising loop in StartStepTasks to stop restarting
            // steps and to log the stop.
            foreach (var step in Steps)
            {
                step.Done = true;
            }

            StepsDone = true;
        }

        /// <summary>
        ///     Start the Channel as a Task in the background.
        /// </summary>
        /// <returns>
        ///     <para>
        ///         The Return Value provides the Channel Task
        ///     </para>
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This should start the Channel for processing.
        ///     </para>
        ///     <para>
        ///         This should start the Channel appropriately and return control.
        ///     </para>
        /// </remarks>
        public Task RunAsync()
        {
            try
            {
                //
                // Allow the Task to control some features before it runs
                // effectively.
                //
                foreach (var step in Steps)
                {
                    // PrepareBeforeRun is called on every step before any step task exists. A step
                    // can therefore rely on all its siblings being prepared when it first runs.
                    step.PrepareBeforeRun();
                }

                // A fresh source is made on every run, because a source that has been cancelled
                // stays cancelled. Without this, a channel that was paused could not be started
                // again.
                CancelTokenSource = new CancellationTokenSource();

                CancelToken = CancelTokenSource.Token;

                // The token is passed here as well as to each step. If cancellation is requested
                // before this task starts, the task never runs StartStepTasks at all.
                ChannelTask = Task.Factory.StartNew(
                    StartStepTasks,
                    CancelToken,
                    TaskCreationOptions.AttachedToParent,
                    TaskScheduler.Current);

                // IsActive is set right after scheduling, so callers see the channel as active
                // even before StartStepTasks has actually begun.
                IsActive = true;

                HasEverStarted = true;

                return ChannelTask;
            }
            catch (Exception ex)
            {
                // Any failure while preparing or starting is wrapped with the channel name. The
                // original exception is kept as the inner exception.
                throw new
                    InvalidOperationException(
                        string.Format(Properties.Resources.ChannelFailedFormat, Name), ex);
            }
        }

        /// <summary>
        /// This is the supervisor loop. It waits for any step task to end, restarts steps that
        /// faulted, and exits once the channel is paused (cancelled) or marked done.
        /// </summary>
        private void StartStepTasks()
        {
            bool done = false;

            IsActive = true;

            // Start the steps
            StepTasks = Steps.ToDictionary(
                step => step,
                step => step.RunAsync(CancelToken));

            // Task.WaitAny throws if the array is empty, so a channel with no steps faults here.
            do
            {
                // Wait for the first Task to finish
                Task.WaitAny(StepTasks.Values.ToArray());

                // A step that ends normally, or is cancelled, while neither flag is set is not
                // restarted. WaitAny will then return at once on every pass for that finished
                // task, so the loop keeps spinning.
                if (!StepsDone && !CancelToken.IsCancellationRequested)
                {
                    // Find the collection of Steps where the Tasks are done
                    var workerFaults = StepTasks.Where(pair => pair.Value.IsFaulted)
                        .Select(pair => pair.Key).ToList();

                    foreach (var worker in workerFaults)
                    {
                        var msg = new StringBuilder();
                        // Every faulted step gets its own message, but each message lists all the
                        // faulted steps, not just this one.
                        msg.AppendLine(
                            string.Format(
                                Properties.Resources.ChannelStepFailedFormat,
                                Name,
                                string.Join(", ", workerFaults)));

                        msg.AppendLine();
                        
                        Task task;

                        // The TryGetValue result is ignored; a missing entry leaves task null,
                        // which the following check skips.
                        StepTasks.TryGetValue(worker, out task);

                        if (task != null &&
                            task.Status == TaskStatus.Faulted &&
                            task.Exception != null)
                        {
                            foreach (var ex in task.Exception.InnerExceptions)
                            {
                                msg.AppendLine($"{ex.Message}{Environment.NewLine}");
                            }

                            if (StepErrorHandler != null)
                            {
                                // The handler's returned lines are enumerated directly. If the
                                // handler returns null, the foreach throws and the supervisor task
                                // itself faults.
                                IEnumerable<string> resp = StepErrorHandler.Invoke(
                                    worker,
                                    task.Exception);

                                foreach (var message in resp)
                                {
                                    msg.AppendLine(message);
                                }
                            }

                            // Every faulted step is logged under event id 2020.
                            ChannelRegistrar
                                .GetInstance()
                                .Log
                                .Error(2020, msg);

                            // Remove the current Faulted Task
                            StepTasks.Remove(worker);

                            // ... and restart the faulted Step!
                            StepTasks.Add(worker, worker.RunAsync(CancelToken));
                        }
                    }
                }
                else
                {
                    if (CancelToken.IsCancellationRequested)
                    {
                        // On a pause, every step is marked Done, all step tasks are allowed to
                        // finish, and then every step is cleaned up.
                        foreach (var step in Steps)
                        {
                            step.Done = true;
                        }

                        try
                        {
                            Task.WaitAll(StepTasks.Values.ToArray());
                        }
                        catch (AggregateException)
                        {
                            // Faulted or cancelled step tasks still count as finished here.
                        }

                        foreach (var step in Steps)
                        {
                            step.CleanupAfterRun();
                        }

                        ChannelRegistrar.GetInstance().Log.InfoFormat(
                            0,
                            Properties.Resources.ChannelPausedFormat, Name);
                    }

                    // Both branches can run on the same pass if Done() and a pause happen
                    // together.
                    if (StepsDone)
                    {
                        foreach (var step in Steps)
                        {
                            step.CleanupBeforeShutDown();
                        }

                        ChannelRegistrar.GetInstance().Log.InfoFormat(
                            0,
                            Properties.Resources.ChannelStoppedFormat, Name);
                    }

                    done = true;
                }
            } while (!done);

            // IsActive is cleared only when the supervisor leaves the loop normally. If WaitAny or
            // a handler throws, IsActive stays true.
            IsActive = false;
        }

        #endregion Methods
    }
}
