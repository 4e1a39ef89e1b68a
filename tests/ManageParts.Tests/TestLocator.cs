using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Ninject;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.ServiceLocation;

namespace ManageParts.Tests
{
    /// <summary>
    /// The locator the app's classes read, bound as ManagePartsApp.Initialize binds it. BWServiceLocator keeps the first
    /// locator it hands out: the cache is cleared on creation and disposal.
    /// </summary>
    internal sealed class TestLocator : IDisposable
    {
        /// <summary>
        /// A private static field read by reflection. If it is renamed, GetField returns null and
        /// every test's constructor throws.
        /// </summary>
        private static readonly FieldInfo CachedLocator = typeof(BWServiceLocator).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static);

        public readonly StandardKernel Kernel = new StandardKernel();

        public readonly RecordingAnalytics Analytics = new RecordingAnalytics();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ManagePartsTests_" + Guid.NewGuid().ToString("N"));

        public TestLocator()
        {
            Directory.CreateDirectory(Folder);
            // Cleared before the provider is set. Otherwise a locator cached by an earlier test,
            // over its disposed kernel, would be handed out again.
            CachedLocator.SetValue(null, null);
            BWServiceLocator.SetLocatorProvider(() => new VELMENIXNinjectServiceLocator(Kernel));
            Kernel.Bind<IAnalyticsService>().ToConstant(Analytics);
        }

        public void Dispose()
        {
            // The cache and the provider are dropped before the kernel is disposed, so no later
            // lookup returns a locator over a disposed kernel.
            CachedLocator.SetValue(null, null);
            BWServiceLocator.SetLocatorProvider(null);
            Kernel.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    internal sealed class RecordingAnalytics : IAnalyticsService
    {
        public readonly List<string> Events = new List<string>();

        public bool IsAnalyticsEnabled { get; set; }

        /// <summary>
        /// Events are stored as "action: value" and exceptions by their bare description, so a test
        /// can tell the two apart.
        /// </summary>
        public void TrackEvent(string action, string value = null, Dictionary<string, string> parameters = null) => Events.Add(action + ": " + value);

        public void TrackException(string description, bool fatal) => Events.Add(description);

        public void TrackExceptionWithInfo(string description, Exception ex, Dictionary<string, string> parameters = null, bool fatal = false) => Events.Add(description);

        public string GetClientId() => "test";

        /// <summary>
        /// Returning null works for callers that wrap the result in using, because C# skips Dispose
        /// on a null resource.
        /// </summary>
        public IDisposable StartSuperEvent(string superEventName) => null;
    }
}
