using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using DaEventViewerRuntime;
using DaEventViewerRuntime.SharedState;
using DaEventViewerRuntime.UI;
using SimpleChannels;
using SolriVia;
using TORVOVO.DataPipeline.App.Channels;
using Xunit;

namespace DataPipeline.Tests
{
    // Job 8: the dashboard's reprint of a logged print job hands the request to the channel that printed it.
    public class ReprintRequestTests
    {
        [Fact]
        public async Task DashboardReprintIsTakenByTheRunningChannelsReprintWatcher()
        {
            const uint channelId = 3301;
            string root = Path.Combine(Path.GetTempPath(), "dp-reprint-" + Guid.NewGuid().ToString("N"));
            var config = new ChannelConfig("PrintChannel")
            {
                ChannelId = channelId,
                ChannelName = "Reprints",
                InternalWorkFolderPath = Path.Combine(root, "work"),
                ErrorFolderPath = Path.Combine(root, "error"),
            };
            // The print channel's first step, set up as PrintChannel sets it up.
            var outlet = new WorkQueue();
            var watcher = new ReprintsWatcherStep("ReprintsWatcher", outlet);
            watcher.Init(config);
            try
            {
                var printed = new DaServiceReprintRequestInfo(Guid.NewGuid(), 2, "R-7", channelId, Guid.NewGuid(), "P2", DateTime.Now);
                var record = new DaServiceLogRecordViewModel(new DaServiceLogRecord("printed", DateTime.Now, NotificationTrigger.DataAutomationLabelPrintSucceeded,
                    channelId, "Reprints", printed.ChannelGuid, "P2", "R-7", printed));
                // The dashboard's record list reads the Windows event log (Eventing.Reader, which Mono
                // lacks), so it is made without its constructor; DoReprint reads none of its fields.
                IReprint dashboard = (SystemDashboardViewModel)FormatterServices.GetUninitializedObject(typeof(SystemDashboardViewModel));

                // As the log viewer's Reprint button calls it.
                Tuple<bool, Exception> result = await dashboard.DoReprint(record);

                Assert.True(result.Item1);
                Assert.Null(result.Item2);
                // The channel's run takes the requests waiting in its folder, then watches it. (Mono's
                // file watcher sees no event under the ProgramData path that MONO_IOMAP maps.)
                watcher.PrepareBeforeRun();
                Assert.Equal(1, outlet.Count);
                WorkItem reprint = outlet.Get();
                Assert.True(reprint.GetField<bool>("IsReprint"));
                var request = DaServiceReprintRequestInfo.Deserialize(File.ReadAllText(reprint.GetField<string>("InputDataFilePath")));
                Assert.Equal(printed.ReprintGuid, request.ReprintGuid);
                Assert.Equal(2u, request.ReprintIndex);
                Assert.Equal("R-7", request.ReprintCode);
                Assert.Equal("P2", request.PrinterName);

                // A record that holds no reprint data is refused with its error.
                var unprintable = new DaServiceLogRecordViewModel(new DaServiceLogRecord("failed", DateTime.Now, NotificationTrigger.Pause,
                    channelId, "Reprints", printed.ChannelGuid, "P2", string.Empty));
                result = await dashboard.DoReprint(unprintable);
                Assert.False(result.Item1);
                Assert.IsType<NullReferenceException>(result.Item2);
            }
            finally
            {
                watcher.CleanupBeforeShutDown();
                Directory.Delete(Path.GetDirectoryName(ReprintsWatcherStep.ChannelReprintRequestsFolderPath(channelId)), true);
                Directory.Delete(root, true);
            }
        }
    }
}
