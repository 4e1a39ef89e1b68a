using System;
using System.IO;
using System.Linq;
using System.Text;
using TORVOVO.Core.Layouts;
using TORVOVO.Shell.Packs;
using Xunit;

namespace Shell.Tests
{
    /// <summary>
    /// Installs a pack as New into a library copied from the build output, with the shell locator
    /// alive for the whole test.
    /// </summary>
    public class LayoutPackFirstInstallTests : IDisposable
    {
        private readonly ShellLocator _locator = new ShellLocator();

        private readonly string _components = Path.Combine(Path.GetTempPath(), "shell-components-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _locator.Dispose();
            Directory.Delete(_components, true);
        }

        [Fact]
        public void TheFirstLayoutPackInstallsIntoTheShippedLibrary()
        {
            // The library as the build lays it out under the shell's shared components folder.
            var libraryFolder = Path.Combine(_components, "LayoutLibrary");
            Directory.CreateDirectory(libraryFolder);
            // The shipped LayoutLibrary.xml is read from the test's base directory, so the build
            // must copy it to AppData/Components/LayoutLibrary there.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppData", "Components", "LayoutLibrary", "LayoutLibrary.xml"),
                Path.Combine(libraryFolder, "LayoutLibrary.xml"));
            // One layout, L1, in category 5 and tied to pack Signs. After the install, Single
            // requires that the loaded library holds exactly this one layout.
            const string packLibrary =
                "<LayoutsLibrary><Layouts><Layout ID='L1' FileName='one.velmenix'><LayoutCategory ID='5'/><AssociatedLayoutPack ID='Signs'/></Layout></Layouts>" +
                "<LayoutCategories><LayoutCategory ID='5' AssociatedLayoutPackId='Signs'/></LayoutCategories><SearchTerms/></LayoutsLibrary>";
            using (var pack = PacksTests.CreatePack(zip =>
            {
                zip.AddEntry("Signs/LayoutLibrary.xml", Encoding.UTF8.GetBytes(packLibrary));
                zip.AddEntry("Signs/one.velmenix", Encoding.UTF8.GetBytes("layout"));
            }))
            {
                // The installer is given the components root and writes into its LayoutLibrary
                // subfolder.
                var result = new LayoutPackInstaller(_components).Install(pack, "Signs", "Signs", InstallationType.New);

                Assert.Equal(InstallationResult.Succeeded, result);
                var library = new LayoutLibrary();
                Assert.True(library.LoadLibrary(Path.Combine(libraryFolder, "LayoutLibrary.xml")));
                Assert.Equal("L1", library.AllLayouts.Single().Id);
                Assert.Equal("layout", File.ReadAllText(Path.Combine(libraryFolder, "one.velmenix")));
            }
        }
    }
}
