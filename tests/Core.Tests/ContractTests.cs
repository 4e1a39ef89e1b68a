using System;
using System.Collections.Generic;
using TORVOVO.Core.Application;
using TORVOVO.ShellAppCommunication.AddInView.V4.Notification;
using Xunit;

namespace Core.Tests
{
    public class ContractTests
    {
        /// <summary>Stands for the shell's side: reads the arguments in another AppDomain.</summary>
        public class ShellSide : MarshalByRefObject
        {
            public string[] ReadIds()
            {
                // Static call, so the arguments must cross into whichever AppDomain calls it.
                GetApplicationPropertiesOutOfBandArguments.Retrieve(out var ids, out _, out _, out _);
                return ids;
            }
        }

        [Fact]
        public void OutOfBandArgumentsReachTheShellOnlyWhileInUse()
        {
            var request = new Dictionary<string, object>
            {
                ["DesiredDetailLevel"] = "AllDetails",
                ["DesiredIds"] = new[] { "TextLabels" },
                ["DesiredServices"] = new[] { "IApplicationFileService" }
            };

            // While the returned object is undisposed, the arguments are visible to Retrieve. The
            // second argument 1 lets them be sent.
            using (new GetApplicationPropertiesOutOfBandArguments().StartUsing(request, 1))
            {
                GetApplicationPropertiesOutOfBandArguments.Retrieve(out var ids, out var types, out var services, out var selector);
                Assert.Equal(new[] { "TextLabels" }, ids);
                // No types were requested, so that output stays null.
                Assert.Null(types);
                Assert.Equal(new[] { "IApplicationFileService" }, services);
                Assert.True(GetApplicationPropertiesOutOfBandArguments.IsAllDetailsOrBetter(selector));
            }

            // Once disposed, Retrieve gives nothing. The selector then counts as the default
            // level: default or better, but not all details.
            GetApplicationPropertiesOutOfBandArguments.Retrieve(out var after, out _, out _, out var noSelector);
            Assert.Null(after);
            Assert.True(GetApplicationPropertiesOutOfBandArguments.IsDefaultDetailsOrBetter(noSelector));
            Assert.False(GetApplicationPropertiesOutOfBandArguments.IsAllDetailsOrBetter(noSelector));
        }

        [Fact]
        public void OutOfBandArgumentsAreNotSentToAShellWithoutTheFastProtocol()
        {
            // A null second argument stands for a shell without the fast protocol, so nothing is
            // visible even while in use.
            using (new GetApplicationPropertiesOutOfBandArguments().StartUsing(new Dictionary<string, object> { ["DesiredIds"] = new[] { "X" } }, null))
            {
                GetApplicationPropertiesOutOfBandArguments.Retrieve(out var ids, out _, out _, out _);
                Assert.Null(ids);
            }
        }

        [Fact]
        public void OutOfBandArgumentsCrossIntoTheShellsAppDomain()
        {
            // Same setup as this domain, so the new domain can load the test assembly.
            var domain = AppDomain.CreateDomain("Shell", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // ShellSide derives from MarshalByRefObject, so ReadIds runs inside the other
                // domain through a proxy.
                var shell = (ShellSide)domain.CreateInstanceAndUnwrap(typeof(ShellSide).Assembly.FullName, typeof(ShellSide).FullName);
                using (new GetApplicationPropertiesOutOfBandArguments().StartUsing(new Dictionary<string, object> { ["DesiredIds"] = new[] { "BatchPrint" } }, 1))
                {
                    Assert.Equal(new[] { "BatchPrint" }, shell.ReadIds());
                }
            }
            finally
            {
                // Unloaded in finally, so a failed assert does not leave the domain loaded.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ExpressionHelperNamesTheProperty()
        {
            var text = "x";
            // Gives the name of the last member accessed in the expression.
            Assert.Equal("Length", ExpressionHelper.Name(() => text.Length));
        }
    }
}
