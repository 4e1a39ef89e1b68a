using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ninject;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.ServiceLocation;
using TORVOVO.Shell;
using TORVOVO.Shell.Addins;
using TORVOVO.Shell.AppStore;
using TORVOVO.Shell.Host;
using TORVOVO.Shell.Licensing;
using FileChangedAppEventArgs = TORVOVO.ShellAppCommunication.HostView.FileChangedAppEventArgs;
using Xunit;

namespace Shell.Tests
{
    /// <summary>
    /// The locator the shell's classes read, bound as App binds it (settings from App.config). BWServiceLocator keeps
    /// the first locator it hands out, and other test classes set their own: Use() and Release() clear that cache.
    /// </summary>
    internal sealed class ShellLocator : IDisposable
    {
        /// <summary>
        /// If _current is renamed, GetField returns null and SetValue throws
        /// NullReferenceException.
        /// </summary>
        private static readonly FieldInfo CachedLocator = typeof(BWServiceLocator).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static);

        public readonly StandardKernel Kernel = new StandardKernel();

        public readonly ProductEnvironment Environment = new ProductEnvironment();

        public ShellLocator()
        {
            // Cleared before the provider is set, so the next lookup builds a locator over this
            // Kernel.
            CachedLocator.SetValue(null, null);
            BWServiceLocator.SetLocatorProvider(() => new VELMENIXNinjectServiceLocator(Kernel));
            // The settings are read at bind time, so binding comes after InitializeEnvironment.
            Environment.InitializeEnvironment();
            Kernel.Bind<ProductEnvironment>().ToConstant(Environment);
            Kernel.Bind<AppSettingsManager>().ToConstant(Environment.AppSettings);
            Kernel.Bind<UserSettingsManager>().ToConstant(Environment.UserSettings);
        }

        public void Dispose()
        {
            // Cleared again so no later test reaches a locator over the disposed kernel.
            CachedLocator.SetValue(null, null);
            BWServiceLocator.SetLocatorProvider(null);
            Kernel.Dispose();
        }
    }

    public class HostServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own locator and
        /// kernel.
        /// </summary>
        private readonly ShellLocator _locator = new ShellLocator();

        public void Dispose()
        {
            _locator.Dispose();
        }

        [Fact]
        public void ProductEnvironmentServiceHandsTheEnvironmentToTheApps()
        {
            var environment = _locator.Environment;

            var properties = new ProductEnvironmentService().GetProductEnvironmentProperies();

            // These paths come from App.config and are relative to the test's working folder.
            Assert.Equal(Path.GetFullPath("ShellTestData"), environment.AppDataPath);
            Assert.Equal(environment.AddinsDataPath, properties["AddinsDataPath"]);
            Assert.Equal(Path.GetFullPath("ShellTestData/Documents"), properties["DocumentsPath"]);
            Assert.Equal(Path.Combine(environment.AppDataPath, "Logs"), properties["LogsPath"]);
            Assert.Equal(environment.AddinsCommonDataPath, properties["AddinsCommonDataPath"]);
            Assert.Equal("Inch", properties["UnitOfMeasure"]);
            // Property values are strings, so False and 1 are text, not bool or int.
            Assert.Equal("False", properties["ShowAllPrinters"]);
            Assert.Equal("1", properties["Environment.FastApplicationPropertiesVersion"]);
            Assert.Equal("en-US", properties["CurrentCultureForHelp"]);
        }

        [Fact]
        public void HostFileServiceReportsEachRecentFileChange()
        {
            var service = new HostFileService();
            var changes = new List<FileChangedAppEventArgs>();
            service.FileChanged += (s, e) => changes.Add(e);

            service.AddRecentFile("TextLabels", @"C:\labels\a.l6f", "a.l6f");
            service.UpdateRecentFile("TextLabels", @"C:\labels\a.l6f", "a2.l6f");
            service.RemoveRecentFile("TextLabels", @"C:\labels\a.l6f");

            // One event is raised per call, in call order.
            Assert.Equal(new[] { "Added", "Updated", "Deleted" }, changes.ConvertAll(c => c.Action.ToString()));
            Assert.All(changes, c => Assert.Equal("TextLabels", c.ApplicationName));
            Assert.All(changes, c => Assert.Equal(@"C:\labels\a.l6f", c.FilePath));
            Assert.Equal("a2.l6f", changes[1].FileName);
            // A removal carries no file name.
            Assert.Null(changes[2].FileName);
        }

        /// <summary>
        /// Writes a manifest with version 2.1, title "&lt;id&gt; title", and the given type and
        /// services. It also writes a three-byte icon, which comes back as Icon.
        /// </summary>
        private static void InstallApp(string addinsFolder, string id, string type, string services)
        {
            var folder = Path.Combine(addinsFolder, id);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, ApplicationInfo.ApplicationManifestFileName),
                "<application manifestVersion='1' xmlns='http://schemas.syranex.com/markware/packaging/2013/07/appmanifest.xsd'>" +
                "<id>" + id + "</id><version>2.1</version><title><localization lang='en-US'>" + id + " title</localization></title>" +
                "<iconFile>icon.png</iconFile><type>" + type + "</type>" + services + "</application>");
            File.WriteAllBytes(Path.Combine(folder, "icon.png"), new byte[] { 1, 2, 3 });
        }

        [Fact]
        public void ApplicationManagementServiceListsTheDiscoveredAppsThatTheCallerAsksFor()
        {
            var environment = _locator.Environment;
            var addinsFolder = environment.AddinsBinariesPath;
            // Leftover folders would be discovered too. Deleting the folder leaves only the two
            // apps installed here.
            if (Directory.Exists(addinsFolder))
            {
                Directory.Delete(addinsFolder, true);
            }
            InstallApp(addinsFolder, "TextLabels", "Application", "<services><service>IApplicationFileService</service></services>");
            InstallApp(addinsFolder, "Sequence", "Extension", "");
            var appStoreManager = new AppStoreManager();
            // The license lookup returns null for every app.
            var licenseManager = new LicenseManager(appId => null);
            var addInManager = new AddInManager(environment.AppDataPath, addinsFolder, appStoreManager, licenseManager, "en-US");
            try
            {
                addInManager.DiscoverAddins();
            }
            catch (NullReferenceException)
            {
                // The apps are listed; the edition check that ends discovery reads App.Instance, and no App runs here.
            }
            var service = new ApplicationManagementService { AddInManager = addInManager, AppStoreManager = appStoreManager, LicenseManager = licenseManager };
            // Only apps offering IApplicationFileService are asked for, so Sequence, which has no
            // services, is left out.
            var request = new Dictionary<string, object>
            {
                [GetApplicationPropertiesOutOfBandArguments.DesiredServicesKey] = new[] { "IApplicationFileService" },
                [GetApplicationPropertiesOutOfBandArguments.DesiredDetailLevelKey] = GetApplicationPropertiesOutOfBandArguments.DefaultDetails
            };

            Dictionary<string, Dictionary<string, object>> properties;
            // The request holds only inside the using block. The call after it lists every app.
            using (new GetApplicationPropertiesOutOfBandArguments().StartUsing(request, 1))
            {
                properties = service.GetApplicationsProperties();
            }
            var all = service.GetApplicationsProperties();

            var textLabels = Assert.Single(properties).Value;
            Assert.Equal("Application", textLabels["Type"]);
            Assert.Equal("TextLabels title", textLabels["Name"]);
            Assert.Equal("2.1", textLabels["Version"]);
            Assert.Equal(true, textLabels["Installed"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, textLabels["Icon"]);
            // Each app's data folder is its id under AddinsDataPath.
            Assert.Equal(Path.Combine(environment.AddinsDataPath, "TextLabels"), textLabels["DataPath"]);
            Assert.Equal(new[] { "Sequence", "TextLabels" }, all.Keys.OrderBy(k => k));
            // Sequence's type is read from its manifest.
            Assert.Equal("Extension", all["Sequence"]["Type"]);
        }
    }
}
