using System;
using System.Collections.Generic;
using System.IO;
using TORVOVO.Licensing;
using TORVOVO.Shell;
using TORVOVO.Shell.Addins;
using TORVOVO.Shell.AppStore;
using TORVOVO.Shell.Licensing;
using Xunit;

namespace Shell.Tests
{
    /// <summary>The add-in manager as the main window holds it: discovered once, with a free and a paid (unactivated) app.</summary>
    public class RunningAppsTests : IDisposable
    {
        private readonly ShellLocator _locator = new ShellLocator();
        private readonly LicenseManager _licenseManager = new LicenseManager(appId => new SoftwareUrls());
        private readonly AddInManager _addInManager;
        private readonly string _addins;

        public RunningAppsTests()
        {
            // The locator hands out this same LicenseManager, so the checks below act on the
            // instance the add-in manager uses.
            _locator.Kernel.Bind<LicenseManager>().ToConstant(_licenseManager);
            // App's start, which does not run here, sets the instance whose edition discovery reads.
            typeof(App).GetProperty(nameof(App.Instance)).SetValue(null, new App());
            _addins = _locator.Environment.AddinsBinariesPath;
            // Add-ins left by an earlier run are removed, so discovery sees only the apps
            // installed here.
            if (Directory.Exists(_addins))
            {
                Directory.Delete(_addins, true);
            }
            LicensingTests.InstallApp(_addins, "FreeApp", LicensePaymentType.Free);
            LicensingTests.InstallApp(_addins, "PaidApp", LicensePaymentType.Paid);
            _addInManager = new AddInManager(_locator.Environment.AppDataPath, _addins, new AppStoreManager(), _licenseManager, "en-US");
            _addInManager.DiscoverAddins();
        }

        public void Dispose()
        {
            // Clears App.Instance so it does not outlive this test.
            typeof(App).GetProperty(nameof(App.Instance)).SetValue(null, null);
            _locator.Dispose();
        }

        [Fact]
        public void AnAppThatTheLaunchCheckRefusesGivesNoService()
        {
            // With an empty dictionary, PaidApp fails its launch check and FreeApp passes.
            _addInManager.GateServicesByLicense(_licenseManager, new Dictionary<string, bool>());

            // Refused before its add-in is looked up (which System.AddIn, missing under Mono, would do).
            Assert.Null(_addInManager.Host.GetApplicationService("PaidApp", "IApplicationFileService"));
            Assert.True(_addInManager.CanGetProxyFromOtherAppFunc("FreeApp"));
        }

        [Fact]
        public void ARunningAppStaysAfterReturningHomeAndAfterAnInstall()
        {
            var group = _addInManager.GetApplicationGroupByExtensibility("FreeApp");
            // FreeApp is made to look running: a proxy on its group's main application and its id
            // marked active.
            var running = new ApplicationProxy("FreeApp", null, null);
            group.MainApplication.ApplicationProxy = running;
            group.ActiveAppId = "FreeApp";
            LicensingTests.InstallApp(_addins, "NewApp", LicensePaymentType.Free);

            // Filtering and rediscovery must keep the very proxy object, not only an app with the
            // same id.
            _addInManager.FilterAllAddins(_licenseManager);
            _addInManager.DiscoverAddinsAfterInstallation();

            Assert.Contains(_addInManager.AllAppInfos, a => a.Id == "NewApp");
            Assert.Same(running, _addInManager.LoadedApps["FreeApp"]);
            Assert.Equal("FreeApp", _addInManager.GetApplicationGroupByExtensibility("FreeApp").ActiveAppId);
        }
    }
}
