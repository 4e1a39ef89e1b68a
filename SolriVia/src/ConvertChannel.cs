/*
 * Builds a two-step channel in which a folder watcher and a CommandStep share one work queue.
 * Files the watcher puts on that queue are taken by the command step, which runs the configured
 * converter on each of them.
 */
using SimpleChannels;

namespace SolriVia
{
    public class ConvertChannel : ChannelBase
    {
        public override void Init(ChannelConfigBase configBase)
        {
            ChannelConfig config = (ChannelConfig)configBase;

            base.Init(config);

            WorkQueue inputOutput = new WorkQueue();
            base.Queues.Add(inputOutput);

            FolderWatcherStep step = new FolderWatcherStep("FolderWatcher", inputOutput);
            step.Init(config);
            Steps.Add(step);

            CommandStep stepCommand = new CommandStep("CommandStep", inputOutput);
            stepCommand.Init(config);
            Steps.Add(stepCommand);

            IsEnabled = true;
        }
    }
}
