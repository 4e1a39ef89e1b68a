using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Ionic.Zip;
using TORVOVO.Core.Layouts;
using TORVOVO.InstallAction;
using TORVOVO.Shell;
using TORVOVO.Shell.Packs;
using Xunit;

namespace Shell.Tests
{
    /// <summary>Writes, in the domain it runs in, that domain's name into the component's data folder.</summary>
    public class RecordingInstallAction : InstallActionBase
    {
        public override Dictionary<string, object> Execute(Dictionary<string, object> environment)
        {
            File.WriteAllText(Path.Combine((string)environment["dataFolder"], "ran.txt"),
                AppDomain.CurrentDomain.FriendlyName + "|" + environment["applicationId"]);
            return new Dictionary<string, object>();
        }

        public override void Dispose()
        {
        }
    }

    /// <summary>A component item whose installer reports the given result.</summary>
    public class ReportingPackItem : ComponentPackItem, IInstaller
    {
        private readonly InstallationResult _result;

        public ReportingPackItem(string name, InstallationResult result)
        {
            Type = PackItemsFactory.ComponentType;
            Name = name;
            Version = new Version(1, 0);
            _result = result;
        }

        public override IInstaller GetInstaller(ProductEnvironment environment) => this;

        public InstallationResult Install(PackBase pack, string name, string entry, InstallationType installationType) => _result;
    }

    public class PacksTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "shell-packs-" + Guid.NewGuid().ToString("N"));

        public PacksTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        internal static ZipPack CreatePack(Action<ZipFile> addEntries)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipFile())
            {
                addEntries(zip);
                zip.Save(stream);
            }
            return new ZipPack(stream);
        }

        [Fact]
        public void ZipPackReadsTheItemsOfPackXml()
        {
            const string packXml =
                "<Pack>" +
                "<Item Type='Application' Name='Custom' Entry='CustomApp' Version='2.1.0.0' AlwaysInstall='true'>" +
                "<Dependency Type='Component' Name='Fonts' Version='1.0' /></Item>" +
                "<Item Type='Component' Name='Fonts' Entry='Fonts' Version='1.0' />" +
                "<Item Type='Extension' Name='Unknown' Entry='Unknown' Version='1.0' />" +
                "</Pack>";
            using (var pack = CreatePack(zip => zip.AddEntry("Pack.XML", Encoding.UTF8.GetBytes(packXml))))
            {
                var items = pack.GetPackMetadata().Items;

                // The Extension type has no pack item class, so it is not listed.
                Assert.Equal(2, items.Count);
                var app = Assert.IsType<ApplicationPackItem>(items[0]);
                Assert.Equal("CustomApp", app.Entry);
                Assert.Equal(new Version(2, 1, 0, 0), app.Version);
                Assert.True(app.AlwaysInstall);
                Assert.Equal(new[] { "Custom" }, app.GetAffectedAppIds());
                Assert.Equal("Fonts", app.Dependencies.Single().Name);
                Assert.IsType<ComponentPackItem>(items[1]);
            }
        }

        [Fact]
        public void ComponentInstallerRunsTheInstallActionOfMetadataXmlInItsOwnDomain()
        {
            var testAssembly = typeof(RecordingInstallAction).Assembly;
            var metadata = "<action><actionTypeName>" + typeof(RecordingInstallAction).FullName + "</actionTypeName>" +
                           "<mainAssemblyName>" + testAssembly.GetName().Name + "</mainAssemblyName></action>";
            using (var pack = CreatePack(zip =>
            {
                zip.AddEntry("Labels/metadata.xml", Encoding.UTF8.GetBytes(metadata));
                zip.AddEntry("Labels/" + Path.GetFileName(testAssembly.Location), File.ReadAllBytes(testAssembly.Location));
                var contract = typeof(IInstallAction).Assembly.Location;
                zip.AddEntry("Labels/" + Path.GetFileName(contract), File.ReadAllBytes(contract));
            }))
            {
                var result = new ComponentInstaller(_root).Install(pack, "Labels", "Labels", InstallationType.New);

                Assert.Equal(InstallationResult.Succeeded, result);
                Assert.Equal("ActionDomain|Labels", File.ReadAllText(Path.Combine(_root, "Labels", "ran.txt")));
            }
        }

        [Fact]
        public void AFailedItemIsNotSavedAsInstalledWhenAnotherItemSucceeds()
        {
            using (var locator = new ShellLocator())
            {
                var metadataFile = Path.Combine(locator.Environment.AppDataPath, "InstalledPacksMetadata.xml");
                File.Delete(metadataFile);
                try
                {
                    var manager = new PackManager(locator.Environment);
                    Assert.Equal(InstallationResult.Failed, InstallPackItem(manager, new ReportingPackItem("Fonts", InstallationResult.Failed)));
                    Assert.Equal(InstallationResult.Succeeded, InstallPackItem(manager, new ReportingPackItem("Labels", InstallationResult.Succeeded)));

                    // The next run reads the saved metadata: only the item that succeeded counts as installed.
                    var nextRun = new PackManager(locator.Environment);
                    Assert.Equal(InstallationResult.Succeeded, InstallPackItem(nextRun, new ReportingPackItem("Fonts", InstallationResult.Succeeded)));
                    Assert.Equal(InstallationResult.NotRequired, InstallPackItem(nextRun, new ReportingPackItem("Labels", InstallationResult.Succeeded)));
                }
                finally
                {
                    File.Delete(metadataFile);
                }
            }
        }

        private static InstallationResult InstallPackItem(PackManager manager, PackItem item)
        {
            var installPackItem = typeof(PackManager).GetMethod("InstallPackItem", BindingFlags.NonPublic | BindingFlags.Instance);
            return (InstallationResult)installPackItem.Invoke(manager, new object[] { null, item });
        }

        [Fact]
        public void LayoutPackUpdateMergesItsLibraryIntoTheInstalledOne()
        {
            var libraryFolder = Path.Combine(_root, "LayoutLibrary");
            Directory.CreateDirectory(libraryFolder);
            File.WriteAllText(Path.Combine(libraryFolder, "LayoutLibrary.xml"),
                "<LayoutsLibrary><Layouts><Layout ID='L1' FileName='one.velmenix'><AssociatedLayoutPack ID='Basic'/></Layout></Layouts>" +
                "<LayoutCategories/><SearchTerms/></LayoutsLibrary>");
            const string packLibrary =
                "<LayoutsLibrary><Layouts><Layout ID='L2' FileName='two.velmenix'><AssociatedLayoutPack ID='Signs'/></Layout></Layouts>" +
                "<LayoutCategories/><SearchTerms/></LayoutsLibrary>";
            using (var pack = CreatePack(zip =>
            {
                zip.AddEntry("Signs/LayoutLibrary.xml", Encoding.UTF8.GetBytes(packLibrary));
                zip.AddEntry("Signs/two.velmenix", Encoding.UTF8.GetBytes("layout"));
                zip.AddEntry("Signs/readme.txt", Encoding.UTF8.GetBytes("not a layout"));
            }))
            {
                var result = new LayoutPackInstaller(_root).Install(pack, "Signs", "Signs", InstallationType.Update);

                Assert.Equal(InstallationResult.Succeeded, result);
                var library = new LayoutLibrary();
                Assert.True(library.LoadLibrary(Path.Combine(libraryFolder, "LayoutLibrary.xml")));
                Assert.Equal(new[] { "L1", "L2" }, library.AllLayouts.Select(l => l.Id).OrderBy(id => id));
                Assert.Equal("layout", File.ReadAllText(Path.Combine(libraryFolder, "two.velmenix")));
                Assert.False(File.Exists(Path.Combine(libraryFolder, "readme.txt")));
            }
        }
    }
}
