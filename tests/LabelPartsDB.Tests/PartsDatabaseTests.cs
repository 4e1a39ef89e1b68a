using System;
using System.IO;
using System.Linq;
using PrintEngine.Common.Framework;
using PrintEngine.LabelPartsDB;
using Xunit;

namespace LabelPartsDB.Tests
{
    /// <summary>
    /// Works on a copy of the shipped data (PrintEngine.LabelPartsDB/data) in a temporary folder.
    /// </summary>
    public sealed class TempData : IDisposable
    {
        /// <summary>
        /// Copies every shipped XML file into a new folder per instance. Saves and binary caches
        /// therefore never touch the shipped data or another test's files.
        /// </summary>
        public TempData()
        {
            Folder = Path.Combine(Path.GetTempPath(), "LabelPartsDB.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // The data folder must sit next to the test assembly.
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            foreach (var file in Directory.GetFiles(source, "*.xml"))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
        }

        public string Folder { get; }

        public string this[string fileName] => Path.Combine(Folder, fileName);

        public void Dispose()
        {
            // The recursive delete also removes files the tests created, such as saved.xml and
            // .bin caches.
            Directory.Delete(Folder, true);
        }
    }

    public class PartsDatabaseTests
    {
        private static readonly Guid BBP72 = new Guid("d6ef27b2-01fe-476d-b930-11cf6d5737fd");

        [Fact]
        public void Factory_CombinesMainAndCustomParts_AndAnswersLookups()
        {
            using (var data = new TempData())
            {
                var custom = new CustomPartsDatabase(data["CustomParts.xml"]);
                custom.Load();
                var customPart = new LabelPartInfo(Guid.NewGuid()) { Name = "MyPart", Width = 20000, Height = 10000 };
                customPart.PrinterTypes.Add(new PrinterTypeInfo(BBP72, "BBP72"));
                custom.Parts.Add(customPart);
                custom.Save();

                // The combined database holds the 2 shipped parts plus the custom one (2 + 1 = 3).
                // PartsDB alone keeps only the shipped 2.
                var factory = new PartsDBFactory(data["SyranexMWParts.xml"], data["partsdb.optimized.xml"], data["CustomParts.xml"]);
                var combined = factory.CombinedPartsDB;

                Assert.Equal(3, combined.Parts.Count);
                Assert.Equal(2, factory.PartsDB.Parts.Count);
                Assert.True(combined.GetLabelPartByName("MyPart").IsCustom);

                string yNumber;
                // With false, a related part's name also matches. The main part is returned,
                // together with that related part's Y number. Passing true restricts the match, so
                // the same name gives null.
                var byRelatedName = combined.GetLabelPartByName("b33-25-423-yl", false, out yNumber);
                Assert.Equal("B33-25-423", byRelatedName.Name);
                Assert.Equal("7654321", yNumber);
                Assert.Null(combined.GetLabelPartByName("b33-25-423-yl", true));

                // Y number and printer must both match. A known Y number asked for on a printer
                // the part does not list gives null.
                Assert.Equal("B33-25-423", combined.GetLabelPartByYNumberAndPrinterName("7654321", "Syranex BBP72").Name);
                Assert.Null(combined.GetLabelPartByYNumberAndPrinterName("2000000", "Syranex i7100"));
                Assert.Null(combined.GetLabelPartByYNumberAndPrinterName("7654321", "Syranex M611"));

                // All three parts, the custom one included, list the BBP72 printer type.
                Assert.Equal(3, combined.GetLabelPartsByPrinterId(BBP72).Count());
                // The BBP72 Plus id also finds the parts of the printer type named BBP72.
                Assert.Equal(3, combined.GetLabelPartsByPrinterId(Constants.BBP72PlusPrinterID).Count());

                Assert.Equal(100, factory.DefaultPPAdjustmentsDatabase.GetDefaultPrinterPartAdjustment("Syranex BBP72", "1234567").HorizontalAdjustment);
            }
        }

        [Fact]
        public void Load_WithAppPath_WritesBinaryCacheThatReadsBackTheSameParts()
        {
            using (var data = new TempData())
            {
                var first = new PartsDatabase();
                // Passing an app path makes Load write a binary cache named after it, with ".bin"
                // appended.
                first.Load(data["SyranexMWParts.xml"], data["app.xml"]);
                Assert.True(File.Exists(data["app.xml.bin"]));
                var binWritten = File.GetLastWriteTimeUtc(data["app.xml.bin"]);
                // The pause lets a rewrite of the cache show up as a later write time.
                System.Threading.Thread.Sleep(50);

                var second = new PartsDatabase();
                second.Load(data["SyranexMWParts.xml"], data["app.xml"]);

                // The valid cache is read, not written again.
                Assert.Equal(binWritten, File.GetLastWriteTimeUtc(data["app.xml.bin"]));

                var part = second.GetLabelPartByName("B33-25-423");
                // Parts read from the cache keep their order and their links. Family and printer
                // type are the same objects the database lists, and related parts, colours, zones
                // and orientation survive.
                Assert.Equal(first.Parts.Select(p => p.Name), second.Parts.Select(p => p.Name));
                Assert.Equal(5000, part.Height);
                Assert.Equal(PartSensorType.Gap, part.SensorType);
                Assert.Same(second.GetLabelFamilyInfoById(LabelFamilyInfo.DieCutPartFamilyId), part.FamilyInfo);
                Assert.Same(second.GetPrinterTypeInfoById(BBP72), part.PrinterTypes[0]);
                Assert.Equal("Yellow", part.RelatedParts[1].Color.Name);
                Assert.Equal(9000, part.Zones.Single().Width);
                Assert.Equal(LabelOutputOrientation.Landscape, second.GetLabelPartByName("B30C-1000-595").OutputOrientation);
            }
        }

        [Fact]
        public void Load_RejectsOtherFilesAndSchemaVersions()
        {
            using (var data = new TempData())
            {
                var db = new PartsDatabase();
                // A file of another kind is refused.
                Assert.Throws<InvalidDataException>(() => db.Load(data["PrinterLengthInfoDB.xml"]));

                // Schema version 2.0 is refused, with a message for the user.
                File.WriteAllText(data["v2.xml"], "<PartsDatabase FileSchemaVersion=\"2.0\" />");
                var ex = Assert.Throws<InvalidDataException>(() => db.Load(data["v2.xml"]));
                Assert.False(string.IsNullOrEmpty(ex.Message));
            }
        }

        [Fact]
        public void CustomParts_SaveAndLoad_RoundTripsPartsAndAdjustments()
        {
            using (var data = new TempData())
            {
                var path = data["Custom.xml"];
                var db = new CustomPartsDatabase(path);
                // Loading a custom file that does not exist creates it.
                db.Load();
                Assert.True(File.Exists(path));

                var part = new LabelPartInfo(Guid.NewGuid()) { Name = "Custom 1", Width = 12000, Height = 3000, OutputOrientation = LabelOutputOrientation.Landscape };
                part.AddZone(new LabelZoneInfo(Guid.NewGuid(), "Zone1") { Width = 1000, Height = 500, Shape = ZoneShape.Ellipse });
                db.Parts.Add(part);
                db.StandardPartsAdjustments.Add(new PrinterPartAdjustment { PartId = part.Id, PartName = "Custom 1", PrinterName = "BBP72", HorizontalAdjustment = 7, Priority = 1 });
                db.Save();
                // The database's own save does not count as an outside change.
                Assert.False(db.CustomPartsFileWasChanged);

                var reloaded = new CustomPartsDatabase(path);
                reloaded.Load();

                Assert.True(reloaded.Contains(part.Id));
                Assert.False(reloaded.Contains(Guid.NewGuid()));
                var loaded = reloaded.Parts.Single();
                Assert.Equal(LabelOutputOrientation.Landscape, loaded.OutputOrientation);
                Assert.Equal(ZoneShape.Ellipse, loaded.Zones.Single().Shape);
                Assert.Equal(7, reloaded.StandardPartsAdjustments.Single().HorizontalAdjustment);

                // Any later write to the file, even one space, is reported as a change.
                File.AppendAllText(path, " ");
                Assert.True(reloaded.CustomPartsFileWasChanged);
            }
        }

        [Fact]
        public void MetaDatabase_LoadsPrinterTypesWithoutParts()
        {
            using (var data = new TempData())
            {
                // LoadMetaDB reads printer types and families, not parts.
                var meta = MetaPartsDatabase.LoadMetaDB(data["SyranexMWParts.xml"]);

                Assert.Equal(3, meta.PrinterTypes.Count);
                Assert.Equal(2, meta.Families.Count);
                Assert.Equal(BBP72, meta.GetPrinterTypeInfoByName("Syranex BBP72 300dpi").Id);
                // A name with a resolution suffix and a short lower-case name both resolve.
                // Whitespace alone gives null.
                Assert.True(meta.GetPrinterTypeInfoByName("bbp35").CanPrintFullColor);
                Assert.Null(meta.GetPrinterTypeInfoByName(" "));
                Assert.Equal("i7100", meta.GetPrinterTypeInfoById(new Guid("6f8ba579-0cc2-4023-a88a-bd01a13fe10a")).Name);
            }
        }
    }
}
