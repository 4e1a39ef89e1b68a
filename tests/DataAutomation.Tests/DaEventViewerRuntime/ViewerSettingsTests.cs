using System;
using System.IO;
using DaEventViewerRuntime;
using DaEventViewerRuntime.UI;
using Xunit;

namespace DataAutomation.Tests.DaEventViewerRuntime
{
    /// <summary>
    /// Each test gets its own folder, and Dispose removes it.
    /// </summary>
    public class ViewerSettingsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "DaEventViewerSettings-" + Guid.NewGuid().ToString("N"));

        public ViewerSettingsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void BadFileGivesDefaultsAndSaveReplacesIt()
        {
            var path = Path.Combine(_dir, "settings.json");
            File.WriteAllText(path, "{ not json");

            // Unreadable JSON does not throw. Load reports Exception status but still returns a
            // settings object holding defaults.
            var loaded = DaEventViewerSettings.Load(path);

            Assert.Equal(EventViewerStatus.Exception, loaded.EventViewerStatus);
            var settings = loaded.Result;
            Assert.Equal("Syranex JS Data Automation", settings.EventLogName);
            // The default triggers are error plus warning.
            Assert.Equal(NotificationTrigger.PrintJobError | NotificationTrigger.PrintJobWarning, settings.DesiredNotificationTriggers);

            settings.ServerHostNameOrIpAddress = "127.0.0.1";
            settings.DesiredCloseWindowBehavior = CloseWindowBehavior.Minimize;
            // Save writes to the path the settings were loaded from and replaces the bad file.
            // Only one file remains afterwards, so no side file is left behind.
            Assert.Equal(EventViewerStatus.Success, settings.Save().EventViewerStatus);

            var reloaded = DaEventViewerSettings.Load(path);
            Assert.Equal(EventViewerStatus.Success, reloaded.EventViewerStatus);
            Assert.Equal("127.0.0.1", reloaded.Result.ServerHostNameOrIpAddress);
            Assert.Equal(CloseWindowBehavior.Minimize, reloaded.Result.DesiredCloseWindowBehavior);
            Assert.Single(Directory.GetFiles(_dir));
        }

        [Fact]
        public void MissingFileGivesDefaultsAndFirstSaveCreatesIt()
        {
            var path = Path.Combine(_dir, "new.json");

            var loaded = DaEventViewerSettings.Load(path);

            // A missing file is also reported as Exception and falls back to the same defaults,
            // e.g. 250 historic records.
            Assert.Equal(EventViewerStatus.Exception, loaded.EventViewerStatus);
            Assert.Equal(250, loaded.Result.NumberOfHistoricEventRecordsToRead);
            // The first Save creates the file.
            Assert.True(loaded.Result.Save().Result);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void KeysMissingFromAnOlderFileKeepTheirDefaults()
        {
            var path = Path.Combine(_dir, "old.json");
            // Keys absent from the file keep their defaults instead of becoming null.
            File.WriteAllText(path, "{ \"ServerHostNameOrIpAddress\": \"host1\" }");

            var settings = DaEventViewerSettings.Load(path).Result;

            Assert.Equal("host1", settings.ServerHostNameOrIpAddress);
            Assert.Equal("Syranex.JobStatus.DataAutomation", settings.EventLogSourceName);
        }
    }
}
