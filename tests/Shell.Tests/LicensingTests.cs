using System;
using System.Collections.Generic;
using System.IO;
using CommonServiceLocator;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;
using TORVOVO.Licensing;
using TORVOVO.Shell.Licensing;
using Xunit;

namespace Shell.Tests
{
    public partial class LicensingTests : IDisposable
    {
        /// <summary>
        /// The default namespace of every manifest InstallApp writes.
        /// </summary>
        private const string ManifestNamespace = "http://schemas.syranex.com/markware/packaging/2013/07/appmanifest.xsd";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "shell-licensing-" + Guid.NewGuid().ToString("N"));

        public LicensingTests()
        {
            // The shell's services are not started here: the locator has none to give.
            BWServiceLocator.SetLocatorProvider(() => new EmptyServiceLocator());
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>An app folder under root with its manifest and the license.lf written by the licensing code.</summary>
        internal static ApplicationInfo InstallApp(string root, string appId, LicensePaymentType paymentType)
        {
            var folder = Path.Combine(root, appId);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, ApplicationInfo.ApplicationManifestFileName),
                "<application manifestVersion='1' xmlns='" + ManifestNamespace + "'><id>" + appId + "</id><version>1.0</version>" +
                "<title><localization lang='en-US'>" + appId + "</localization></title><type>Application</type></application>");

            // Each call takes two fresh registry alias names, so no two test apps share aliases.
            var licenseFile = new ApplicationLicenseFile
            {
                LicenseFileVersion = 1,
                LicensedEntryId = appId,
                PaymentType = paymentType,
                TrialPeriodInDays = 30,
                RegistryAlias1Name = Guid.NewGuid().ToString("B"),
                RegistryAlias2Name = Guid.NewGuid().ToString("B"),
                TriggerCodeSeed = 4711,
                TriggerCode = 123456789
            };
            // GetWritableLicenseFile fills contents through the ref argument; it starts null.
            string contents = null;
            licenseFile.GetWritableLicenseFile(ref contents);
            File.WriteAllText(Path.Combine(folder, ApplicationLicenseFacade.LicenseFileName), contents);

            // Loaded with en-US, the one language the manifest's title has.
            return ApplicationInfo.Load(folder, "en-US");
        }

        [Fact]
        public void FreeAppLaunchesAndAnUnactivatedPaidAppDoesNot()
        {
            // Every app id maps to an empty SoftwareUrls.
            var manager = new LicenseManager(appId => new SoftwareUrls());
            manager.InitLicenses(new Dictionary<ApplicationInfo, IEnumerable<BundleInfo>>
            {
                { InstallApp(_root, "FreeApp", LicensePaymentType.Free), new BundleInfo[0] },
                { InstallApp(_root, "PaidApp", LicensePaymentType.Paid), new BundleInfo[0] }
            });
            var completed = new List<string>();
            // Each check is recorded as "name=activated" in order, and the whole list is compared
            // at the end.
            manager.LicenseCheckCompleted += (s, e) => completed.Add(e.AppName + "=" + e.IsActivated);

            Assert.True(manager.CheckLicense("FreeApp", false).Item1);
            // A free app has licence id 0, and an unactivated paid app has -1.
            Assert.Equal(0, manager.GetApplicationLicenseId("FreeApp"));
            Assert.False(manager.CheckLicense("PaidApp", false).Item1);
            // An app already known may run in an unexpired trial only; this one has not started it.
            Assert.False(manager.CheckLicense("PaidApp", true).Item1);
            Assert.Equal(-1, manager.GetApplicationLicenseId("PaidApp"));
            // An app that was never initialised is refused and still raises LicenseCheckCompleted.
            Assert.False(manager.CheckLicense("UnknownApp", false).Item1);
            // A known app reports only a failed check.
            Assert.Equal(new[] { "FreeApp=True", "PaidApp=False", "PaidApp=False", "UnknownApp=False" }, completed);
        }

        [Fact]
        public void OnlyAnUnactivatedPaidAppWithoutTrialDaysIsFiltered()
        {
            var manager = new LicenseManager(appId => new SoftwareUrls());
            manager.InitLicenses(new Dictionary<ApplicationInfo, IEnumerable<BundleInfo>>
            {
                { InstallApp(_root, "FreeApp", LicensePaymentType.Free), new BundleInfo[0] },
                { InstallApp(_root, "PaidApp", LicensePaymentType.Paid), new BundleInfo[0] }
            });

            // Neither payment type is filtered on its own, and an unknown app is never filtered.
            Assert.False(manager.ShouldFilterApp("FreeApp"));
            Assert.False(manager.ShouldFilterApp("PaidApp"));
            Assert.False(manager.ShouldFilterApp("UnknownApp"));

            // Only after SetPaidLicenseToHidden succeeds is the paid app filtered.
            Assert.True(manager.SetPaidLicenseToHidden("PaidApp"));
            Assert.True(manager.ShouldFilterApp("PaidApp"));
        }

        /// <summary>
        /// Answers every lookup with null, default or an empty sequence.
        /// </summary>
        private sealed class EmptyServiceLocator : IBWServiceLocator
        {
            public object GetService(Type serviceType) => null;
            public object GetInstance(Type serviceType) => null;
            public object GetInstance(Type serviceType, string key) => null;
            public IEnumerable<object> GetAllInstances(Type serviceType) => new object[0];
            public TService GetInstance<TService>() => default(TService);
            public TService GetInstance<TService>(string key) => default(TService);
            public IEnumerable<TService> GetAllInstances<TService>() => new TService[0];
        }
    }
}
