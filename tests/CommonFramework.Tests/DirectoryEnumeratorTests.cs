using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using PrintEngine.Common.Framework;
using Xunit;

namespace CommonFramework.Tests
{
    public class DirectoryEnumeratorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DirectoryEnumeratorTests_" + Guid.NewGuid().ToString("N"));

        public DirectoryEnumeratorTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ListsTheMatchingFilesOfTheFolder()
        {
            File.WriteAllText(Path.Combine(_folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(_folder, "skip.log"), "b");

            using (var enumerator = new DirectoryEnumerator(_folder, "*.txt"))
            {
                // Only the bare file name is listed, and the filter leaves out the .log file.
                Assert.Equal(new[] { "a.txt" }, enumerator.Files.ToArray());
            }
        }

        [NotOnMonoFact]
        public void FollowsAnAddedFile()
        {
            using (var enumerator = new DirectoryEnumerator(_folder, "*.txt"))
            {
                File.WriteAllText(Path.Combine(_folder, "b.txt"), "b");

                // Watcher events are handed to this thread's dispatcher: pump it until the file shows.
                var watch = Stopwatch.StartNew();
                // The 20-second cap turns a lost watcher event into a failed assertion instead of
                // a hang.
                while (!enumerator.Files.Contains("b.txt") && watch.Elapsed < TimeSpan.FromSeconds(20))
                {
                    var frame = new DispatcherFrame();
                    // The frame ends only when a Background-priority item runs. Watcher callbacks
                    // already queued at higher priority run first.
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                    Dispatcher.PushFrame(frame);
                    // Gives the watcher thread time to post its event before the next pump.
                    Thread.Sleep(50);
                }

                // The folder was empty when the enumerator was built, so exactly the added file
                // must show.
                Assert.Equal(new[] { "b.txt" }, enumerator.Files.ToArray());
            }
        }

        [Fact]
        public void RefusesAMissingFolderOrAnEmptyFilter()
        {
            var missing = Path.Combine(_folder, "missing");
            var ex = Assert.Throws<ArgumentException>(() => new DirectoryEnumerator(missing, "*.txt"));
            // The message must name the folder that was not found.
            Assert.Contains(missing, ex.Message);

            Assert.Throws<ArgumentException>(() => new DirectoryEnumerator(_folder, ""));
        }
    }

    /// <summary>
    /// Mono's WindowsBase leaves Dispatcher.BeginInvoke(Delegate, DispatcherPriority, object[]) unimplemented
    /// (NotImplementedException), so the watcher events never reach the list there; the test runs on .NET Framework.
    /// </summary>
    public sealed class NotOnMonoFactAttribute : FactAttribute
    {
        public NotOnMonoFactAttribute()
        {
            // The Mono.Runtime type exists only when running on Mono.
            if (Type.GetType("Mono.Runtime") != null)
            {
                Skip = "Mono's WindowsBase does not implement Dispatcher.BeginInvoke(Delegate, DispatcherPriority, object[]).";
            }
        }
    }
}
