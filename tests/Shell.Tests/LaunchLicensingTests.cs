using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;
using TORVOVO.Licensing;
using TORVOVO.Shell.Licensing;
using Xunit;

namespace Shell.Tests
{
    public partial class LicensingTests
    {
        /// <summary>
        /// MainWindow.LaunchApp on a paid app: the licence check refuses it, the activation wizard
        /// starts its trial on the licence the manager hands it, and the check made again as for a
        /// known app lets it launch.
        /// </summary>
        [Fact]
        public void ARefusedPaidAppLaunchesOnceTheWizardStartsItsTrial()
        {
            var manager = new LicenseManager(appId => new SoftwareUrls());
            manager.InitLicenses(new Dictionary<ApplicationInfo, IEnumerable<BundleInfo>>
            {
                { InstallApp(_root, "TrialApp", LicensePaymentType.Paid), new BundleInfo[0] }
            });

            var refused = manager.CheckLicense("TrialApp", false);
            Assert.False(refused.Item1);
            try
            {
                refused.Item2.StartTrialPeriod();

                Assert.True(manager.CheckLicense("TrialApp", true).Item1);
                // A trial started today counts down from its full length.
                Assert.Equal(30, manager.GetAppLicenseInfo("TrialApp", null, null, "TrialApp").DaysTrialRemaining);
                // A new app is still refused until it is activated.
                Assert.False(manager.CheckLicense("TrialApp", false).Item1);
            }
            finally
            {
                var file = new ApplicationLicenseFile();
                file.LoadFile(Path.Combine(_root, "TrialApp", ApplicationLicenseFacade.LicenseFileName));
                using (var hkcr = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
                {
                    hkcr.DeleteSubKeyTree($@"CLSID\{LicensingConstants.Alias1RootKeyName}\{file.RegistryAlias1Name}", false);
                    hkcr.DeleteSubKeyTree($@"CLSID\{LicensingConstants.Alias2RootKeyName}\{file.RegistryAlias2Name}", false);
                }
            }
        }
    }
}
