using System.IO;
using TORVOVO.Bootstrapper.UI;
using Xunit;

namespace Bootstrapper.Tests
{
    public class BootstrapperApplicationModelTests
    {
        [Fact]
        public void CommandLineSetsBitnessFolderLanguageAndAutorun()
        {
            var engine = new FakeBootstrapperApplication();
            // Switch names ignore case ("/bit" and "/BIT"), and the single quotes around the DIR
            // value are stripped.
            var model = new BootstrapperApplicationModel(engine, new FakeEnvironment(),
                new[] { "/bit:x86", @"/DIR:'D:\Apps\Workstation'", "/LOC:de-DE", "/AUTORUN" });

            Assert.Equal("false", engine["IS64BIT"]);
            Assert.Equal(@"D:\Apps\Workstation", engine["INSTALLDIR"]);
            Assert.Equal("de-DE", engine["LOCALIZATION"]);
            // de-DE differs from the engine's DefaultLanguage (en-US), so it counts as a
            // localization.
            Assert.Equal("true", engine["ISLOCALIZED"]);
            Assert.True(model.Autorun);
        }

        [Fact]
        public void DefaultLanguageOnTheCommandLineIsNotALocalization()
        {
            var engine = new FakeBootstrapperApplication();
            // en-US is the fake engine's DefaultLanguage, so it is not a localization and no
            // transform is chosen.
            var model = new BootstrapperApplicationModel(engine, new FakeEnvironment(), new[] { "/LOC:en-US" });

            Assert.Equal("false", engine["ISLOCALIZED"]);
            Assert.Equal(string.Empty, model.FormatTransformation(model.Is64Bit, model.Localization));
        }

        [Fact]
        public void SixtyFourBitDefaultFolderOnA64BitSystem()
        {
            var engine = new FakeBootstrapperApplication();
            // The fake's ProgramFilesPath is the x86 folder. The 64-bit default folder is built
            // from ManufacturerInstallDir and WixBundleName under the real Program Files.
            var model = new BootstrapperApplicationModel(engine, new FakeEnvironment(), new[] { "/BIT:x64" });

            // A 32-bit installer sees "Program Files (x86)" as its Program Files.
            Assert.Equal("true", engine["IS64BIT"]);
            Assert.Equal(Path.Combine(@"C:\Program Files", "Syranex Corp", "Syranex Workstation"), engine["INSTALLDIR"]);
            Assert.Equal(Path.Combine(@"C:\Program Files (x86)", "Syranex Corp", "Syranex Workstation"), model.Default32BitInstallDir);
        }

        [Fact]
        public void DefaultFolderFollowsTheProcessBitness()
        {
            // A 64-bit process sees the real Program Files as ProgramFilesPath, while
            // ProgramFilesX86Path keeps the fake's x86 default.
            var environment = new FakeEnvironment { Is64BitProcess = true, ProgramFilesPath = @"C:\Program Files" };
            var model = new BootstrapperApplicationModel(new FakeBootstrapperApplication(), environment);

            Assert.Equal(Path.Combine(@"C:\Program Files", "M", "P"), model.GetDefaultInstallDirFromBit(true, "M", "P"));
            Assert.Equal(Path.Combine(@"C:\Program Files (x86)", "M", "P"), model.GetDefaultInstallDirFromBit(false, "M", "P"));
        }

        [Fact]
        public void TransformationNamesBitnessAndLanguage()
        {
            var model = new BootstrapperApplicationModel(new FakeBootstrapperApplication(), new FakeEnvironment());

            // The format is ":" + bitness + "-" + culture + ".mst". The default language and null
            // both give an empty string.
            Assert.Equal(":64-de-DE.mst", model.FormatTransformation(true, "de-DE"));
            Assert.Equal(":32-fr-FR.mst", model.FormatTransformation(false, "fr-FR"));
            Assert.Equal(string.Empty, model.FormatTransformation(true, "en-US"));
            Assert.Equal(string.Empty, model.FormatTransformation(true, null));
        }
    }
}
