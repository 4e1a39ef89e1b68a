using System;
using System.Collections.Generic;
using TORVOVO.InstallAction;
using Xunit;

namespace Foundation.Tests.InstallAction
{
    /// <summary>Test helper: an install action as a component pack would ship it.</summary>
    public class RecordingInstallAction : InstallActionBase
    {
        public override Dictionary<string, object> Execute(Dictionary<string, object> environment)
        {
            // Writing the friendly name of the current domain lets the test see which domain ran
            // the action.
            environment["ranIn"] = AppDomain.CurrentDomain.FriendlyName;
            return environment;
        }

        public override void Dispose()
        {
        }
    }

    public class InstallActionTests
    {
        [Fact]
        public void Action_RunsInItsOwnDomain_WithAnEndlessLease()
        {
            // ApplicationBase is the test's own folder so the new domain can load this test
            // assembly.
            var setup = new AppDomainSetup { ApplicationName = "ActionDomain", ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
            var domain = AppDomain.CreateDomain(setup.ApplicationName, null, setup);
            try
            {
                // The action is created in the other domain and used through the returned
                // reference, so Execute runs there.
                var action = (IInstallAction)domain.CreateInstanceAndUnwrap(typeof(RecordingInstallAction).Assembly.FullName, typeof(RecordingInstallAction).FullName);

                var result = action.Execute(new Dictionary<string, object> { { "dataFolder", "/tmp/pack" }, { "applicationId", "app-1" } });
                action.Dispose();

                Assert.Equal("ActionDomain", result["ranIn"]);
                Assert.Equal("app-1", result["applicationId"]);
            }
            finally
            {
                // Unloading in finally keeps a failed assert from leaving the domain loaded.
                AppDomain.Unload(domain);
            }

            // A null lifetime service means the remote reference never expires.
            Assert.Null(new RecordingInstallAction().InitializeLifetimeService());
        }
    }
}
