using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ionic.Zip;
using TORVOVO.Common.CommandLine;
using TORVOVO.Core.Layouts;
using TORVOVO.Shell;
using TORVOVO.Shell.AppStore;
using TORVOVO.Shell.CommandLine;
using Xunit;

namespace Shell.Tests
{
    /// <summary>
    /// "-download &lt;appId&gt;" as MainWindow.RunCommandLine carries it out, and the layout packs as the store
    /// page asks them, against the stand-in app store (stubs/AppStore.StandIn) serving a folder with an app
    /// pack and a layout pack.
    /// </summary>
    public class CommandLineDownloadTests : IDisposable
    {
        /// <summary>
        /// Created before the constructor runs, so the store address written there lands in this
        /// locator's environment.
        /// </summary>
        private readonly ShellLocator _locator = new ShellLocator();
        private readonly string _packs = Path.Combine(Path.GetTempPath(), "shell-store-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The command line provider is static. Dispose puts this one back.
        /// </summary>
        private readonly Func<string[]> _programCommandLine = ArgumentsFactory.CommandLine;
        private readonly Process _store;

        public CommandLineDownloadTests()
        {
            Directory.CreateDirectory(_packs);
            using (var zip = new ZipFile())
            {
                zip.AddEntry("pack.xml", "<Pack><Item Type='Application' Name='TextLabels' Entry='TextLabels' Version='2.0' /></Pack>");
                zip.Save(Path.Combine(_packs, "textlabels.zip"));
            }
            using (var zip = new ZipFile())
            {
                zip.AddEntry("pack.xml", "<Pack><Item Type='Layout' Name='Signs' Entry='Signs' Version='1.0' /></Pack>");
                zip.Save(Path.Combine(_packs, "signs.zip"));
            }

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppStore.StandIn.exe");
            var onMono = Type.GetType("Mono.Runtime") != null;
            // Shell execute is off because .NET requires that for redirected standard output.
            _store = Process.Start(new ProcessStartInfo(onMono ? "mono" : standIn, (onMono ? "\"" + standIn + "\" " : "") + "\"" + _packs + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stand-in names its address once it listens.
            _store.StandardOutput.ReadLine();
            _locator.Environment.AppSettings.AppStoreServerUrl = "http://127.0.0.1:" + port + "/";

            // App's start, which does not run here, sets the instance whose culture the store requests carry.
            var app = new App();
            typeof(App).GetProperty(nameof(App.Instance)).SetValue(null, app);
            typeof(App).GetProperty(nameof(App.CurrentCulture)).SetValue(app, new CultureInfo("en-US"));
        }

        public void Dispose()
        {
            // App.Instance is static, so it is cleared here to keep later test classes from seeing
            // this App.
            typeof(App).GetProperty(nameof(App.Instance)).SetValue(null, null);
            ArgumentsFactory.CommandLine = _programCommandLine;
            // The store process is stopped before the pack folder it serves is deleted.
            _store.Kill();
            _store.Dispose();
            _locator.Dispose();
            Directory.Delete(_packs, true);
        }

        [Fact]
        public void TheStoreListsTheAppToDownloadByItsId()
        {
            // -download 1 supplies the id the product is matched by.
            ArgumentsFactory.CommandLine = () => new[] { "WeldaVik.exe", "-download", "1" };
            var options = CommandLineOptions.Load();
            var appStoreManager = new AppStoreManager();

            // The store list is filled before it is read.
            appStoreManager.SetAllAppInfos(true);
            // FirstOrDefault gives null if the store lists no product with that id.
            var product = appStoreManager.GetAllAppsFromAppStore().FirstOrDefault(p => p.Id == options.AppIdToDownloadAndInstall);

            Assert.NotNull(product);
            Assert.Equal("TextLabels", product.ProductId);
            Assert.Equal("2.0", product.Version);
            Assert.EndsWith("/packages/textlabels.zip", product.PackageDataUrl);
        }

        [Fact]
        public void TheStoreOffersItsLayoutPackToInstall()
        {
            var appStoreManager = new AppStoreManager();

            // As AppStorePage.InitControl asks, with no layout pack installed.
            appStoreManager.GetLayoutInformation(new List<InstalledLayoutPack>());

            // With nothing installed, the store's one layout pack is also the one offered for
            // download.
            var layoutPack = Assert.Single(appStoreManager.GetAllLayoutsFromAppStore());
            Assert.Equal("Signs", layoutPack.PackageId);
            Assert.Equal("1.0", layoutPack.Version);
            Assert.EndsWith("/packages/signs.zip", layoutPack.PackageDataUrl);
            Assert.Equal("Signs", Assert.Single(appStoreManager.GetLayoutsAvailableForDownload()).PackageId);
        }
    }
}
