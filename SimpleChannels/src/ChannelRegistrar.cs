using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SimpleChannels.Utilities;

namespace SimpleChannels
{
    /// <summary>
    ///     Channel manager class
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Provides all the infrastructure needed to create and run collections of Channels.
    ///     </para>
    /// </remarks>
    public class ChannelRegistrar
    {
        /// <summary>
        /// This one instance is shared by every channel. Channels call GetInstance for logging, so
        /// they always log through this instance.
        /// </summary>
        private static ChannelRegistrar _instance;
        private ILog _log;

        /// <summary>
        ///     The Default Max Channel Count supported.
        /// </summary>
        public const int DefaultMaxChannelCount = 5;

        /// <summary>
        ///     Maps the Channel Ids to their Channels.
        /// </summary>
        protected Dictionary<uint, ChannelBase> ChannelIdMap;

        /// <summary>
        ///     Maps the Channel Ids to their running Tasks.
        /// </summary>
        protected Dictionary<uint, Task> ChannelTaskMap;

        #region Properties

        /// <summary>
        ///     Get or set the Channel Registrar type.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Channel Registrar Type allows the factory to create non-detault Registrars.
        ///     </para>
        /// </remarks>
        protected static Type RegistrarType { get; set; }

        /// <summary>
        ///     Get or set the Log property.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Log property holds the Channel's internal log reference.
        ///     </para>
        /// </remarks>
        public ILog Log
        { 
            // With no log set, each read returns a new NoOpLog. Calls then succeed and produce no
            // output, and null is never returned.
            get => _log ?? new NoOpLog();
            set => _log = value;
        }


        #endregion Properties

        #region Constructors

        /// <summary>
        ///     Construct an instance of the Channel Registrar.
        /// </summary>
        public ChannelRegistrar()
        {
            ChannelIdMap = new Dictionary<uint, ChannelBase>();

            ChannelTaskMap = new Dictionary<uint, Task>();

            CreateChannelHandler = null;

            // This caps how many channels CreateChannelIdList will register, 5 unless a subclass
            // changes it. Registering a channel directly through RegisterChannel bypasses the cap.
            MaxAllowedChannelCount = DefaultMaxChannelCount;

            EnableTemplateOverrideByRow = true;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        ///     Get or set the Max Channel Count property.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Max Channel Count allows clients to limit needlessly consuming system resources.
        ///     </para>
        /// </remarks>
        public int MaxAllowedChannelCount { get; protected set; }


        /// <summary>
        ///     Get or set the Enable Channel Override By Row property.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         The Enable Channel Override By Row allows clients to set the Enable
        ///         flag in the database to override the existing Enabled flag in the
        ///         Channel Config.
        ///     </para>
        /// </remarks>
        public bool EnableTemplateOverrideByRow { get; protected set; }

        /// <summary>
        ///     Get the list of currently-configured Channels.
        /// </summary>
        /// <remarks>
        ///         This collection holds all the currently-configured Channels.
        /// </remarks>
        public ICollection<ChannelBase> Channels => ChannelIdMap.Values;
        #endregion Properties

        /// <summary>
        /// Returns null, rather than throwing, when the id is not registered.
        /// </summary>
        public ChannelBase GetChannelById(uint id)
        {
            ChannelBase channel;

            if (!ChannelIdMap.TryGetValue(id, out channel))
            {
                return null;
            }

            return channel;
        }

        /// <summary>
        /// An unknown id is ignored. A channel that is still active is left in place without any
        /// report, so pause it first to get it removed.
        /// </summary>
        public void RemoveChannelById(uint id)
        {
            ChannelBase channel;

            if (
                !ChannelIdMap.TryGetValue(
                    id,
                    out channel))
            {
                return;
            }

            if (!channel.IsActive)
            {
                TearDownChannel(id);
            }
        }

        public ChannelConfigBase GetConfigById(uint id)
        {
            ChannelConfigBase config = null;

            var ch = GetChannelById(id);

            if (ch != null)
            {
                config = ch.ChannelConfig;
            }

            return config;
        }

        #region Methods

        /// <summary>
        ///     Get an instance of the Channel Registrar.
        /// </summary>
        /// <returns>
        ///     <para>
        ///         The Return Value provides the current Channel Registrar instance
        ///     </para>
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This implements the Factory pattern.
        ///     </para>
        ///     <para>
        ///         This instance is expected to be a singleton.
        ///     </para>
        /// </remarks>
        public static ChannelRegistrar GetInstance()
        {
            // The check and the assignment are not atomic. Two threads calling at the same moment
            // may each create an instance, and the last one written wins.
            var reg = _instance;

            if (reg == null)
            {
                // A subclass can set RegistrarType before the first call to get its own registrar.
                // That type needs a public parameterless constructor, or Activator throws.
                reg = CreateInstance(RegistrarType ?? typeof(ChannelRegistrar));

                _instance = reg;
            }

            return reg;
        }

        private static ChannelRegistrar CreateInstance(Type type)
        {
            return (ChannelRegistrar)Activator.CreateInstance(type);
        }

        /// <summary>
        ///     Register the <see cref="ChannelBase" /> with the Registrar.
        /// </summary>
        /// <param name="ch">The <see cref="ChannelBase" /> instance.</param>
        /// <remarks>
        ///     <para>
        ///         This allows the client to build a dictionary to find the
        ///         Channel by its Name or Id.
        ///     </para>
        /// </remarks>
        public static void RegisterChannel(ChannelBase ch)
        {
            GetInstance().AddChannel(ch);
        }

        /// <summary>
        ///     Clear all the currently managed Channels.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This allows the client to chuck the existing set of Channels,
        ///         Ids, and Steps.
        ///     </para>
        /// </remarks>
        public virtual void ClearChannels()
        {
            foreach (var channel in ChannelIdMap.Values)
            {
                channel.Done();
            }

            ChannelIdMap.Clear();

            ChannelTaskMap.Clear();
        }

        /// <summary>
        ///     Add a <see cref="ChannelBase" /> with the Registrar.
        /// </summary>
        /// <param name="ch">The <see cref="ChannelBase" /> instance.</param>
        /// <remarks>
        ///     <para>
        ///         This actually adds the Channel to the Id Map.
        ///     </para>
        /// </remarks>
        protected void AddChannel(ChannelBase ch)
        {
            // Dictionary.Add throws ArgumentException when the id is already registered.
            ChannelIdMap.Add(ch.Id, ch);
        }

        /// <summary>
        ///     Create a Channel and install in the Registrar. Use this only if the Create delegate has been set.
        /// </summary>
        /// <param name="configBase">The <see cref="ChannelConfigBase" /> prototype instance.</param>
        /// <returns>
        ///     <para>
        ///         The ChannelBase <see cref="ChannelBase" />.
        ///     </para>
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This should create a Channel based on the passed prototype and install the Channel into the Registrar.
        ///     </para>
        ///     <para>
        ///         This is useful for the client to grab a prototype Config and use it to create new but related Channels.
        ///     </para>
        /// </remarks>
        public virtual ChannelBase CreateChannel(ChannelConfigBase configBase)
        {
            // LogAndThrow always throws, so nothing below runs without a handler.
            if (CreateChannelHandler == null)
            {
                LogAndThrow(new InvalidOperationException(Properties.Resources.CreateChannelHandlerMissing));
            }

            // This check sits outside the try, so a null config reaches the caller as an exception
            // instead of being logged here.
            ThrowIf.Argument.IsNull(configBase, nameof(configBase));

            ChannelBase channel = null;

            try
            {
                // A null result from the handler, or a duplicate id, is logged below and thrown
                // on, so no null or unregistered channel is returned.
                channel = CreateChannelHandler(configBase);

                if (channel == null)
                {
                    throw new InvalidOperationException(string.Format(Properties.Resources.ChannelCreateFormat, configBase.ChannelName));
                }

                // This registers on this instance, whether or not it is the singleton from
                // GetInstance.
                AddChannel(channel);
            }
            catch (Exception ex)
            {
                Log.Error(
                    0,
                    Properties.Resources.ExceptionHeader,
                    ex);
                throw;
            }

            return channel;
        }

        /// <summary>
        ///     Log a message and then throw an exception.
        /// </summary>
        /// <param name="ex">The Exception to log and throw.</param>
        /// <remarks>
        ///     <para>
        ///         This is the standard way to generally log and throw Channel related exceptions.
        ///     </para>
        /// </remarks>
        public void LogAndThrow(Exception ex)
        {
            Log.Error(
                0,
                Properties.Resources.ExceptionHeader,
                ex);

            // The stack trace is reset to this line because of `throw ex`. The logged exception
            // still carries its original trace.
            throw ex;
        }

        /// <summary>
        ///     Start the Channel defined by a resolved Channel Id.
        /// </summary>
        /// <param name="channelId">The Channel Id.</param>
        /// <remarks>
        ///     <para>
        ///         Start the Channel asynchronously using its Id.
        ///     </para>
        /// </remarks>
        public void StartChannel(uint channelId)
        {
            StartChannel(channelId, false);
        }

        /// <summary>
        ///     Start the Channel defined by a resolved Channel Id.
        /// </summary>
        /// <param name="channelId">The Channel Id.</param>
        /// <param name="suppressMessage">[default = false] indicates whether to suppress single message</param>
        /// <remarks>
        ///     <para>
        ///         Start the Channel asynchronously using its Id.
        ///         The Registrar will manage the Channel and its related Tasks.
        ///     </para>
        /// </remarks>
        protected void StartChannel(uint channelId, bool suppressMessage)
        {
            ChannelBase channel;

            // Starting an unknown id throws, while starting a disabled channel only logs.
            if (!ChannelIdMap.TryGetValue(channelId, out channel))
            {
                throw
                    new
                        InvalidOperationException(string.Format(Properties.Resources.ChannelStartFailedFormat, channelId));
            }

            string msg;

            if (channel.IsEnabled)
            {
                // Dictionary.Add throws if the channel is already in the task map, so starting the
                // same channel twice fails. Pause it first, which removes the entry.
                ChannelTaskMap.Add(channelId, channel.RunAsync());

                msg = string.Format(
                    Properties.Resources.ChannelStartedSingleFormat, channel.Name);

                msg += $" ({channel.ChannelConfig.ChannelGuid.ToString()})";
            }
            else
            {
                msg = string.Format(
                    Properties.Resources.ChannelStartDisabledFormat,
                    channel.Name);
            }

            if (!suppressMessage)
            {
                Log.Info(0, msg);
            }
        }

        /// <summary>
        ///     Start the Channels defined by resolved Channel Ids.
        /// </summary>
        /// <param name="channelIds">The List of Channel Ids.</param>
        /// <remarks>
        ///     <para>
        ///         Start the Channel asynchronously using its Id.
        ///         The Registrar will manage the Channel and its related Tasks.
        ///     </para>
        /// </remarks>
        public void StartChannels(List<uint> channelIds)
        {
            var startedChannels = new StringBuilder();

            var numberOfChannelsStarted = 0;

            var errorExceptions = new List<Exception>();

            var isFirst = true;

            foreach (var channelId in channelIds)
            {
                try
                {
                    // The indexer throws KeyNotFoundException for an unknown id, and the exception
                    // is collected below. The name is added to the list before StartChannel runs,
                    // so a channel whose start fails is still listed as started.
                    if (ChannelIdMap[channelId].IsEnabled)
                    {
                        startedChannels.AppendFormat(
                            "{0}{1}",
                            isFirst ? " " : ",",
                            ChannelIdMap[channelId].Name);

                        numberOfChannelsStarted++;

                        // When more than one id is given, per-channel messages are suppressed in
                        // favour of the single summary below.
                        StartChannel(channelId, channelIds.Count > 1);
                    }

                    // isFirst turns false even for a disabled channel, so the list may begin with
                    // "," instead of a space.
                    isFirst = false;
                }
                catch (Exception ex)
                {
                    // Collect the Exception and continue
                    errorExceptions.Add(ex);
                }
            }

            // The summary is logged only for a batch where at least one id did not throw. A
            // disabled id does not throw, so it counts as a success here.
            if (channelIds.Count > 1 &&
                channelIds.Count != errorExceptions.Count)
            {
                Log.InfoFormat(
                    0,
                    Properties.Resources.ChannelStartedSeveralFormat,
                    numberOfChannelsStarted,
                    startedChannels);
            }

            if (errorExceptions.Count == 0)
            {
                return;
            }

            // Collected errors are rethrown as one exception once the whole list has been tried.
            // Earlier ids stay started.
            HurlInvalidChannelIds(errorExceptions, Properties.Resources.ChannelStartErrorsFormat);
        }

        /// <summary>
        ///     Pause the Channel defined by a resolved Channel Id.
        /// </summary>
        /// <param name="channelId">The Channel Id</param>
        /// <remarks>
        ///     <para>
        ///         Pause the Channel asynchronously using its Id.
        ///     </para>
        /// </remarks>
        public void PauseChannel(uint channelId)
        {
            PauseChannel(channelId, false);
        }

        /// <summary>
        ///     Pause the Channel defined by a resolved Channel Id.
        /// </summary>
        /// <param name="channelId">The Channel Id.</param>
        /// <param name="suppressMessage">[default = false]  indicates whether to suppress single message</param>
        /// <remarks>
        ///     <para>
        ///         Pause the Channel asynchronously using its Id.
        ///         The Registrar will manage the Channel and its related Tasks.
        ///     </para>
        /// </remarks>
        protected void PauseChannel(uint channelId, bool suppressMessage)
        {
            ChannelBase channel;

            if (!ChannelIdMap.TryGetValue(channelId, out channel))
            {
                throw new InvalidOperationException(
                    string.Format(
                        Properties.Resources.ChannelPauseFailedFormat,
                        channelId));
            }

            // A channel with no task entry was never started, or is already paused, so pausing it
            // throws.
            if (!ChannelTaskMap.ContainsKey(channelId))
            {
                throw new InvalidOperationException(
                    string.Format(Properties.Resources.ChannelRunBeforePauseFormat, channel.Name, channel.Id));
            }

            try
            {
                // Cancelling stops the supervisor and the steps. Wait then blocks until
                // StartStepTasks has run its pause cleanup.
                channel.CancelTokenSource.Cancel();

                ChannelTaskMap[channelId].Wait();
            }
            catch (AggregateException ex)
            {
                // The && makes the rethrow conditional on two things: there is not exactly one
                // inner exception, and the first one is not a TaskCanceledException. A single
                // inner exception of any type is swallowed.
                if (ex.InnerExceptions.Count != 1 &&
                    ex.InnerExceptions[0].GetType() != typeof(TaskCanceledException))
                {
                    throw;
                }
            }

            // Removing the entry lets StartChannel Add the id again later. The channel's Steps and
            // config stay registered.
            ChannelTaskMap.Remove(channelId);

            // This is written directly because IsActive has a protected setter on ChannelBase.
            // Without it, a task that faulted would leave the flag true.
            channel.ChannelConfig.IsActive = false;

            if (!suppressMessage)
            {
                Log.InfoFormat(
                    0,
                    Properties.Resources.ChannelPausedSingleFormat,
                    channel.Name);
            }
        }

        /// <summary>
        ///     Pause the Channels defined by resolved Channel Id.
        /// </summary>
        /// <param name="channelIds">The List of Channel Ids.</param>
        /// <remarks>
        ///     <para>
        ///         Pause the Channel asynchronously using its Id.
        ///         The Registrar will manage the Channels and their related Tasks.
        ///     </para>
        /// </remarks>
        public void PauseChannels(List<uint> channelIds)
        {
            var pausedChannels = new StringBuilder();

            var errorExceptions = new List<Exception>();

            var isFirst = true;

            foreach (var channelId in channelIds)
            {
                try
                {
                    // The name is appended before PauseChannel runs, so a channel whose pause
                    // fails still appears in the list. The summary count below is
                    // channelIds.Count, which includes the failures.
                    pausedChannels.AppendFormat(
                        "{0}{1}",
                        isFirst ? " " : ",",
                        ChannelIdMap[channelId].Name);

                    PauseChannel(channelId, channelIds.Count > 1);

                    isFirst = false;
                }
                catch (Exception ex)
                {
                    // Collect the Exception and continue
                    errorExceptions.Add(ex);
                }
            }

            if (channelIds.Count > 1 &&
                channelIds.Count != errorExceptions.Count)
            {
                Log.InfoFormat(
                    0,
                    Properties.Resources.ChannelPausedSeveralFormat,
                    channelIds.Count,
                    pausedChannels);
            }

            if (errorExceptions.Count == 0)
            {
                return;
            }

            HurlInvalidChannelIds(errorExceptions, Properties.Resources.ChannelPauseErrorsFormat);
        }

        /// <summary>
        ///     Stop (Tear Down) the Channel defined by a resolved Channel Id.
        /// </summary>
        /// <param name="channelId">The Channel Id.</param>
        /// <remarks>
        ///     <para>
        ///         Stop (Tear Down) the Channel asynchronously using its Id.
        ///         The Registrar will manage the Channel and its related Tasks.
        ///     </para>
        /// </remarks>
        public void TearDownChannel(uint channelId)
        {
            TearDownChannel(channelId, false);
        }

        /// <summary>
        ///     Stop (Tear Down) the Channel defined by a resolved Channel Id.
        /// </summary>
        /// <param name="channelId">The Channel Id.</param>
        /// <param name="suppressMessage">[default = false] indicates whether to suppress single message</param>
        /// <remarks>
        ///     <para>
        ///         Stop (Tear Down) the Channel asynchronously using its Id and remove the Channel and Task associations.
        ///         The Registrar will manage the Channel and its related Tasks.
        ///     </para>
        /// </remarks>
        protected void TearDownChannel(uint channelId, bool suppressMessage)
        {
            ChannelBase channel;

            if (!ChannelIdMap.TryGetValue(channelId, out channel))
            {
                throw
                    new
                        InvalidOperationException(string.Format(Properties.Resources.ChannelStopFailFormat, channelId));
            }

            // Done only sets flags and does not wait. The running task goes on until its steps see
            // Done, and the registrar drops its reference to that task.
            channel.Done();

            // After this removal the id is free to be registered again, even while the old task
            // may still be finishing.
            ChannelIdMap.Remove(channelId);

            if (ChannelTaskMap.ContainsKey(channelId))
            {
                ChannelTaskMap.Remove(channelId);
            }

            if (!suppressMessage)
            {
                Log.InfoFormat(
                    0,
                    Properties.Resources.ChannelStoppedSingleFormat,
                    channel.Name);
            }
        }

        /// <summary>
        ///     Stop (Tear Down) the Channels defined by resolved Channel Ids.
        /// </summary>
        /// <param name="channelIds">The List of Channel Ids.</param>
        /// <remarks>
        ///     <para>
        ///         Stop (Tear Down) the Channels asynchronously using their Ids and remove the Channel
        ///         and Task associations.
        ///         The Registrar will manage the Channels and their related Tasks.
        ///     </para>
        /// </remarks>
        public void TearDownChannels(List<uint> channelIds)
        {
            var pausedChannels = new StringBuilder();

            var errorExceptions = new List<Exception>();

            var isFirst = true;

            foreach (var channelId in channelIds)
            {
                try
                {
                    pausedChannels.AppendFormat(
                        "{0}{1}",
                        isFirst ? " " : ",",
                        ChannelIdMap[channelId].Name);

                    TearDownChannel(channelId, channelIds.Count > 1);

                    isFirst = false;
                }
                catch (Exception ex)
                {
                    // Collect the Exception and continue
                    errorExceptions.Add(ex);
                }
            }

            if (channelIds.Count > 1 &&
                channelIds.Count != errorExceptions.Count)
            {
                Log.InfoFormat(
                    0,
                    Properties.Resources.ChannelStoppedSeveralFormat,
                    channelIds.Count,
                    pausedChannels);
            }

            if (errorExceptions.Count == 0)
            {
                return;
            }

            HurlInvalidChannelIds(errorExceptions, Properties.Resources.ChannelStopErrorsFormat);
        }

        /// <summary>
        /// All messages are joined with ", " into a single InvalidOperationException. The inner
        /// exceptions and their types are not preserved.
        /// </summary>
        private static void HurlInvalidChannelIds(IEnumerable<Exception> errorExceptions, string formatMsg)
        {
            var badChannelIdMessages = new StringBuilder();

            var sep = string.Empty;

            foreach (var ex in errorExceptions)
            {
                badChannelIdMessages.AppendFormat("{0}{1}", sep, ex.Message);

                sep = ", ";
            }

            throw
                new
                    InvalidOperationException(string.Format(formatMsg, badChannelIdMessages));
        }

        /// <summary>
        /// Events are read one by one to count them, so the cost grows with the number of matches.
        /// Any failure, such as a missing log or a bad query, is logged as Info and returns the
        /// count reached so far, often 0.
        /// </summary>
        protected static uint CountEventLogRecords(string logName, string queryString)
        {
            uint result = 0;

            try
            {
                var eventsQuery = new EventLogQuery(logName, PathType.LogName,
                    queryString);

                var logReader = new EventLogReader(eventsQuery);

                var eventInstance = logReader.ReadEvent();

                while (eventInstance != null)
                {
                    result++;

                    eventInstance = logReader.ReadEvent();
                }
            }
            catch (Exception ex)
            {
                GetInstance().Log.Info(0,
                    ex.Message);
            }

            return result;
        }

        /// <summary>
        ///     Create a List of ChannelIds based on a list of <see cref="ChannelConfigBase" />.
        /// </summary>
        /// <param name="configs">The List of <see cref="ChannelConfigBase" /> instances.</param>
        /// <returns>
        ///     <para>
        ///         The Return Value provides the currently registered ChannelIds with the added ones.
        ///     </para>
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This should create one or more Channels based on the passed prototypes and install the
        ///         Channels into the Registrar.
        ///     </para>
        ///     <para>
        ///         This is useful for the client to grab a prototype Config and use it to create new but
        ///         related Channels.
        ///     </para>
        /// </remarks>
        public List<uint> CreateChannelIdList(IEnumerable<ChannelConfigBase> configs)
        {
            var channelIds = new List<uint>();

            var configList = configs.ToList();

            var skipCount = 0;

            // Enforce the Max Channel Count

            if (ChannelIdMap.Count >= MaxAllowedChannelCount)
            {
                throw new
                    InvalidOperationException(string.Format(Properties.Resources.MaxChannelCountExceededFormat,
                    configList.Count, MaxAllowedChannelCount));
            }

            foreach (var config in configList)
            {
                try
                {
                    // Enforce the Max Channel Count
                    if (ChannelIdMap.Count < MaxAllowedChannelCount)
                    {
                        var channel = CreateChannel(config);

                        // A channel that CreateChannel cannot create or register throws, and
                        // LogAndThrow below then stops the loop, leaving the channels created so
                        // far registered.
                        channelIds.Add(channel.Id);
                    }
                    else
                    {
                        // The count check rereads ChannelIdMap, which only grows if CreateChannel
                        // registers into this same instance.
                        skipCount++;
                    }
                }
                catch (Exception ex)
                {
                    LogAndThrow(ex);
                }
            }

            if (skipCount > 0)
            {
                Log.InfoFormat(
                    0,
                    Properties.Resources.MaxChannelCountExceededFormat,
                    skipCount, MaxAllowedChannelCount);
            }

            return channelIds;
        }

        #endregion Methods

        #region Delegates

        /// <summary>
        ///     Defines the Create Channel Backend Delegate.
        /// </summary>
        /// <param name="configBase">The <see cref="ChannelConfigBase" /> parameter.</param>
        public delegate ChannelBase CreateChannelDelegate(ChannelConfigBase configBase);

        /// <summary>
        ///     The Create Channel Handler assignment variable
        ///     <value>Defaults to null.</value>
        /// </summary>
        public CreateChannelDelegate CreateChannelHandler;

        #endregion Delegates
    }
}
