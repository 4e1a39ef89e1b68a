using System;
using System.IO;
using TORVOVO.Bootstrapper.UI;
using Xunit;

namespace Bootstrapper.Tests
{
    public class ExternalPacksManagerTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "bootstrapper-tests-" + Guid.NewGuid().ToString("N"));
        private readonly FakeBootstrapperApplication _engine = new FakeBootstrapperApplication();
        private readonly FakeEnvironment _environment = new FakeEnvironment();

        public ExternalPacksManagerTests()
        {
            Directory.CreateDirectory(_folder);
            // Only the folder of the original source matters: PackageSetup.xml is looked for
            // there, and setup.exe itself never exists here.
            _engine["WixBundleOriginalSource"] = Path.Combine(_folder, "setup.exe");
            // Left uncreated, so the test without a setup file can show that nothing creates it.
            _environment.PackagesCacheFolder = Path.Combine(_folder, "CommonData", "PackagesCache");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ListedPackagesAreCopiedIntoThePackagesCache()
        {
            var source = Path.Combine(_folder, "layouts.msi");
            File.WriteAllText(source, "msi");
            // A read-only source checks that the copy comes out writable.
            File.SetAttributes(source, FileAttributes.ReadOnly);
            // Source is relative to the setup folder.
            File.WriteAllText(Path.Combine(_folder, "PackageSetup.xml"), "<Packages><Package Source=\"layouts.msi\"/></Packages>");

            ExternalPacksManager.ApplyExternalPacks(_environment, _engine);
            // Cleared again so the recursive delete in Dispose can remove the file.
            File.SetAttributes(source, FileAttributes.Normal);

            var copied = Path.Combine(_environment.PackagesCacheFolder, "layouts.msi");
            Assert.Equal("msi", File.ReadAllText(copied));
            Assert.Equal(0, (int)(File.GetAttributes(copied) & FileAttributes.ReadOnly));
            Assert.Empty(_engine.ErrorLog);
        }

        [Fact]
        public void WithoutASetupFileNothingIsCopied()
        {
            ExternalPacksManager.ApplyExternalPacks(_environment, _engine);

            Assert.False(Directory.Exists(_environment.PackagesCacheFolder));
            Assert.Empty(_engine.ErrorLog);
        }

        [Fact]
        public void AMissingPackageIsLoggedNotThrown()
        {
            File.WriteAllText(Path.Combine(_folder, "PackageSetup.xml"), "<Packages><Package Source=\"missing.msi\"/></Packages>");

            ExternalPacksManager.ApplyExternalPacks(_environment, _engine);

            // A missing package is reported through the engine log at Error level, and
            // ApplyExternalPacks does not throw.
            Assert.Contains(_engine.ErrorLog, message => message.StartsWith("Can not copy external packs"));
        }
    }
}
