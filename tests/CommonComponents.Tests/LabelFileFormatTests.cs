using System.Collections.Generic;
using System.IO;
using System.Windows;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Obsolete;
using TORVOVO.Common.Components;
using Xunit;

namespace CommonComponents.Tests
{
    // The label file's format as the apps write it and read it back: through LabelDesignFile.
    public class LabelFileFormatTests
    {
        [Fact]
        public void LabelsAndTemplatesAreMarkedAsTheCompatibilityFixUpReadsThem()
        {
            // A new file is marked as a label; setting IsTemplate swaps the FileFormat header to
            // the template marker, and IsTemplate is read back from that marker.
            var file = new LabelDesignFile(false);
            Assert.Equal(TORVOVO.Compatibility.Constants.VELMENIXFile, file.HeaderData["FileFormat"]);

            file.IsTemplate = true;
            Assert.Equal(TORVOVO.Compatibility.Constants.VELMENIXTemplate, file.HeaderData["FileFormat"]);
            Assert.True(file.IsTemplate);
        }

        // A version-1 label file (marker "brcudfbin") with a legacy data section.
        [Fact]
        public void Version1FileWithLegacyDataOpens()
        {
            using (var folder = new TempFolder())
            {
                var region = new Region { Width = 2, Height = 1 };
                var design = new Design();
                design.AddRegion(region);
                region.AddLabelEntity(new RectangleEntity { Position = new Point(0.25, 0.5), Width = 1, Height = 0.25 }, 0);
                // The part info travels as an XML string in the "PartInfo" header entry.
                string part = new LabelPartInfo { Name = "B-427" }.GetBasicDataXmlString();
                string path = folder.File("Panel.VELMENIX");
                // Header arguments are key, value pairs.
                File.WriteAllBytes(path, Version1File(design, "PartInfo", part, "FileFormat", "TORVOVO", "Name", "Panel"));

                var file = new LabelDesignFile(path);

                Assert.Equal("Panel", file.Name);
                Assert.Equal("B-427", file.PartInfo.Name);
                Assert.False(file.IsTemplate);
                // The rectangle and its position are only read back if the stores after the legacy
                // data section are still found.
                var rectangle = Assert.IsType<RectangleEntity>(Assert.Single(file.UDFDesign.FirstSide.LabelEntities));
                Assert.Equal(new Point(0.25, 0.5), rectangle.Position);
            }
        }

        private class LoadedSubWizardStore : SubWizardStore
        {
            public LoadedSubWizardStore(byte[] data)
            {
                StoreStream = new MemoryStream(data);
            }
        }

        // A version-1 file's sub-wizard of a type this build does not read is stepped over by its length.
        [Fact]
        public void SubWizardOfUnknownTypeIsSteppedOver()
        {
            var first = new Region();
            var second = new Region();
            var design = new Design();
            design.AddRegion(first);
            design.AddRegion(second);
            var stream = new MemoryStream();
            var writer = new UdfBinaryWriter(stream);
            // Placeholder for the store's total length. It is patched once every entry is written.
            writer.Write(0u);
            foreach (var region in new[] { first, second })
            {
                writer.Write(region.ID);
                // Each entry holds the region id, the payload length, the type and the payload.
                // With two entries, stepping over the first must land exactly on the second's id.
                writer.Write(3u);
                writer.Write((uint)SubWizardType.Fusebox);
                writer.Write(new byte[] { 1, 2, 3 });
            }
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write((uint)stream.Length);

            new LoadedSubWizardStore(stream.ToArray()).BuildFromStore(new UdfSerializationContext { UdfSchemaVersion = 14 }, design);

            Assert.Null(first.SubWizardInfo);
            Assert.Null(second.SubWizardInfo);
        }

        // The current writer's stores behind the version-1 marker, with an empty legacy data store (the
        // regions' ids and no tables) where a version-1 writer put it: after the objects, before the
        // application data.
        private static byte[] Version1File(Design design, params string[] header)
        {
            var stream = new MemoryStream();
            var headerData = new Dictionary<string, string>();
            for (int i = 0; i < header.Length; i += 2)
            {
                headerData.Add(header[i], header[i + 1]);
            }
            // The current writer's layout is the marker string, a header count, key and value
            // strings, then the stores.
            new UdfSerializer().Serialize(stream, design, headerData);

            stream.Position = 0;
            var reader = new BinaryReader(stream);
            reader.ReadString();
            // Each header entry is two strings, so the count is doubled.
            for (int count = reader.ReadInt32() * 2; count > 0; count--)
            {
                reader.ReadString();
            }
            long index = stream.Position;
            byte[] stores = reader.ReadBytes((int)(stream.Length - index));
            // The uint at byte 40 of the stores is taken as the offset where the application data
            // begins, relative to the start of the stores.
            int appData = (int)System.BitConverter.ToUInt32(stores, 40);
            // The index's data-store offset is only read as "there is one".
            System.Array.Copy(System.BitConverter.GetBytes((uint)appData), 0, stores, 36, 4);

            var file = new MemoryStream();
            var writer = new BinaryWriter(file);
            writer.Write("brcudfbin");
            writer.Write(headerData.Count);
            foreach (KeyValuePair<string, string> item in headerData)
            {
                writer.Write(item.Key);
                writer.Write(item.Value);
            }
            writer.Write(stores, 0, appData);
            // The legacy section's length counts its own 4 bytes, the 4-byte region count and 16
            // bytes per region id. One region gives 4 + 4 + 16 = 24.
            writer.Write(4 + 4 + 16 * design.Regions.Count);
            writer.Write(design.Regions.Count);
            foreach (Region item in design.Regions)
            {
                writer.Write(item.ID.ToByteArray());
            }
            // The application data and everything after it follow the legacy section unchanged.
            writer.Write(stores, appData, stores.Length - appData);
            return file.ToArray();
        }
    }
}
