using System;
using System.IO;
using System.Linq;
using System.Text;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Covers manifest loading for bundles and applications and the save/load round trip of the
    /// XML-backed settings stores. Each test works in its own temporary folder.
    /// </summary>
    public class ManifestAndSettingsTests
    {
        private const string Ns = "http://schemas.syranex.com/markware/packaging/2013/07/appmanifest.xsd";

        /// <summary>
        /// The version argument becomes manifestVersion, so a test can build a manifest the loader
        /// refuses. The title has an en-US entry containing a newline and a de-DE entry.
        /// </summary>
        private static string BundleXml(string version = "1") =>
            "<bundle manifestVersion='" + version + "' xmlns='" + Ns + "'><id>Pipes</id><version>1.2</version>" +
            "<title><localization lang='en-US'>Pipe\nMarking</localization><localization lang='de-DE'>Rohre</localization></title>" +
            "<type>Bundle</type><applications><application>USPipeMarker</application><application>ClpPipeMarker</application></applications></bundle>";

        [Fact]
        public void BundleInfoLoadsTheManifestOfABundleFolder()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(Path.Combine(folder.Path, BundleInfo.BundleManifestFileName), BundleXml());

                // fr-FR has no localization, so the en-US title is used, and its newline is read
                // back as a space.
                var bundle = BundleInfo.Load(folder.Path, "fr-FR");

                Assert.Equal("Pipes", bundle.Id);
                Assert.Equal("Pipe Marking", bundle.Title);
                Assert.Equal("Bundle", bundle.BundleType);
                Assert.Equal(new[] { "USPipeMarker", "ClpPipeMarker" }, bundle.ApplicationsIds);
                Assert.Equal("Rohre", BundleInfo.Load(folder.Path, "de-DE").Title);
            }
        }

        [Fact]
        public void BundleInfoRejectsAMissingOrUnknownManifestAndReadsAStream()
        {
            using (var folder = new TempFolder())
            {
                // Both a missing manifest and manifestVersion 2 throw. Assert.Throws matches the
                // exact type, so the loader must throw plain Exception, not a subclass.
                Assert.Throws<Exception>(() => BundleInfo.Load(folder.Path, "en-US"));
                File.WriteAllText(Path.Combine(folder.Path, BundleInfo.BundleManifestFileName), BundleXml("2"));
                Assert.Throws<Exception>(() => BundleInfo.Load(folder.Path, "en-US"));
            }

            // A manifest read from a stream has no package folder.
            var fromStream = BundleInfo.Load(new MemoryStream(Encoding.UTF8.GetBytes(BundleXml())));
            Assert.Equal("Pipes", fromStream.Id);
            Assert.Null(fromStream.PackageFolder);
        }

        [Fact]
        public void ApplicationInfoReadsTheApplicationManifest()
        {
            using (var folder = new TempFolder())
            {
                // Unlike BundleInfo, a missing application manifest gives null instead of
                // throwing.
                Assert.Null(ApplicationInfo.Load(folder.Path, "en-US"));
                File.WriteAllText(Path.Combine(folder.Path, ApplicationInfo.ApplicationManifestFileName),
                    "<application manifestVersion='1' xmlns='" + Ns + "'><id>TextLabels</id><version>4.1</version>" +
                    "<title><localization lang='en-US'>Text Labels</localization></title><type>Application</type>" +
                    "<services><service>IApplicationFileService</service></services><relatedApp>CustomPro</relatedApp>" +
                    "<contractVersion>4.0.7</contractVersion><alwaysLoadApplication>true</alwaysLoadApplication></application>");

                // With the third argument true, a later Load with the same folder and culture
                // returns the same instance.
                var info = ApplicationInfo.Load(folder.Path, "en-US", true);

                Assert.Equal("TextLabels", info.Id);
                Assert.Equal("Application", info.ApplicationType);
                Assert.Equal(new[] { "IApplicationFileService" }, info.Services);
                // A manifest without an extensibility element yields an empty collection, not
                // null.
                Assert.Empty(info.Extensibility);
                Assert.Equal("CustomPro", info.RelatedApp);
                Assert.Equal("4.0.7", info.ContractVersion);
                Assert.True(info.AlwaysLoadApplication);
                Assert.Same(info, ApplicationInfo.Load(folder.Path, "en-US", true));
            }
        }

        [Fact]
        public void PrinterVersionSettingsSavesAndLoadsFirmwareRecords()
        {
            using (var folder = new TempFolder())
            {
                var settings = new PrinterVersionSettings(folder.Path);
                // The printer name is the lookup key. The record constructor is positional, so the
                // reloaded properties check that each argument landed in the right field.
                settings.SetValue("i7100 (Office)", new PrinterFirmwareInfo("SN1", "2.0", "2024-01-02", "1.9", "3.1", "2024-01-03",
                    "i7100 (Office)", "i7100 Driver", false, true, 600, true, "I7100"));
                settings.SaveToStorage();

                var loaded = new PrinterVersionSettings(folder.Path);
                loaded.LoadFromStorage();
                var info = loaded.GetPrinterFirmwareInfoByPrinterName("i7100 (Office)");

                Assert.Equal(1, loaded.GetPrinterQuantity());
                Assert.Equal("SN1", info.SerialNumber);
                Assert.Equal("1.9", info.FirmwareVersionNumberMinimumCanUpgrade);
                Assert.True(info.CanUpdateOnlyFirmware);
                Assert.Equal(600, info.PrinterDpi);
                Assert.Equal(true, info.EncodeRfidDataSupported);
                // An unknown printer name gives null rather than an exception.
                Assert.Null(loaded.GetPrinterFirmwareInfoByPrinterName("unknown"));
            }
        }

        [Fact]
        public void PrinterVersionSettingsDropsACorruptFile()
        {
            using (var folder = new TempFolder())
            {
                // This file name must match the one PrinterVersionSettings writes, or the corrupt
                // file would never be read.
                File.WriteAllText(Path.Combine(folder.Path, "PrinterVersionSettings.xml"), "<broken");
                var settings = new PrinterVersionSettings(folder.Path);

                // A file that fails to parse is not reported. Loading leaves no printers and
                // truncates the file to zero bytes.
                settings.LoadFromStorage();

                Assert.Equal(0, settings.GetPrinterQuantity());
                Assert.Equal(0, new FileInfo(Path.Combine(folder.Path, "PrinterVersionSettings.xml")).Length);
            }
        }

        /// <summary>
        /// Every property is stored under its own name, and the getters cast, so a stored value
        /// must come back with the property's type after reload. Names gets no constructor default.
        /// </summary>
        private class TestUserSettings : UserSettingsBase
        {
            public TestUserSettings(string path) : base("Shell", path)
            {
                // These defaults are set before LoadFromStorage runs, so the test shows that
                // stored values replace them.
                Option = ActivationHideOption.None;
                Flag = true;
            }

            public ActivationHideOption Option { get => (ActivationHideOption)GetByKey(nameof(Option)); set => SetByKey(nameof(Option), value); }

            public bool Flag { get => (bool)GetByKey(nameof(Flag)); set => SetByKey(nameof(Flag), value); }

            public string[] Names { get => (string[])GetByKey(nameof(Names)); set => SetByKey(nameof(Names), value); }
        }

        [Fact]
        public void UserSettingsKeepTypedValuesAndLetStoredValuesWinOverDefaults()
        {
            using (var folder = new TempFolder())
            {
                var settings = new TestUserSettings(folder.Path) { Option = ActivationHideOption.IfMoreThen7daysLeft, Flag = false, Names = new[] { "a", "b" } };
                settings.SaveToStorage();

                var loaded = new TestUserSettings(folder.Path);
                loaded.LoadFromStorage();

                Assert.Equal(ActivationHideOption.IfMoreThen7daysLeft, loaded.Option);
                Assert.False(loaded.Flag);
                Assert.Equal(new[] { "a", "b" }, loaded.Names);
                // Saving writes exactly one *.Settings.xml file under the users' settings folder.
                Assert.Single(Directory.GetFiles(Path.Combine(folder.Path, UserSettingsBase.UsersSettingsFolderName), "*.Settings.xml"));
            }
        }

        [Fact]
        public void AppSettingsRememberManuallyRemovedProducts()
        {
            using (var folder = new TempFolder())
            {
                var settings = new AppSettingsManager("Shell", folder.Path) { ManuallyRemovedProducts = new[] { "TextLabels" }.ToList() };
                settings.SaveToStorage();

                var loaded = new AppSettingsManager("Shell", folder.Path);
                loaded.LoadFromStorage();

                Assert.Equal(new[] { "TextLabels" }, loaded.ManuallyRemovedProducts);
                // IsAppStoreDisabled was never set and reads back false.
                Assert.False(loaded.IsAppStoreDisabled);
            }
        }
    }
}
