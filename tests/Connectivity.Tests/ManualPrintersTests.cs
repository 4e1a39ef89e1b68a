using System.IO;
using System.Linq;
using System.Xml.Linq;
using PrintersDiscovery;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>
    /// Manually defined printers live in the file that relativeManualPrintersPath names (App.config). Listing them needs
    /// the started watcher, whose start calls Dispatcher.Invoke(Action), which Mono's WindowsBase lacks: only the file
    /// edits run here.
    /// </summary>
    public class ManualPrintersTests
    {
        [Fact]
        public void EntriesAreAddedUpdatedAndRemovedInTheFile()
        {
            string file = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(ManualPrintersTests).Assembly.CodeBase).LocalPath), "Syranex.ManualPrinters.xml");
            File.Delete(file);

            Assert.True(ManualDeviceWatcher.AddOrUpdateManualPrinterEntry("BBP12", "Front desk", "10.0.0.9", "Front"));
            Assert.True(ManualDeviceWatcher.AddOrUpdateManualPrinterEntry("BBP12", "front DESK", StandInPrinter.Address, "Front"));
            Assert.True(ManualDeviceWatcher.AddOrUpdateManualPrinterEntry("i7100", "Warehouse", StandInPrinter.Address, "Dock"));
            Assert.True(ManualDeviceWatcher.RemovePrinter("Warehouse"));
            Assert.False(ManualDeviceWatcher.RemovePrinter("Nowhere"));

            XElement entry = XElement.Load(file).Element("ManualPrinterEntries").Elements("ManualPrinterEntry").Single();
            Assert.Equal("front DESK", (string)entry.Attribute("PrinterName"));
            Assert.Equal(StandInPrinter.Address, (string)entry.Attribute("HostNameOrIpAddress"));
            Assert.Equal("BBP12", (string)entry.Attribute("DriverName"));
        }

        [Fact]
        public void EditsLeaveAnEntryMissingItsHostInTheFile()
        {
            string file = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(ManualPrintersTests).Assembly.CodeBase).LocalPath), "Syranex.ManualPrinters.xml");
            File.Delete(file);
            Assert.True(ManualDeviceWatcher.AddOrUpdateManualPrinterEntry("BBP12", "Front desk", "10.0.0.9", "Front"));
            Assert.True(ManualDeviceWatcher.AddOrUpdateMetadataPrinterEntry(new DirectPrinterData("METADATA") { PrinterName = "Lab printer" }));
            XElement root = XElement.Load(file);
            root.Element("ManualPrinterEntries").Add(new XElement("ManualPrinterEntry", new XAttribute("PrinterName", "Back office"), new XAttribute("DriverName", "BBP12")));
            root.Save(file);
            var kept = new[] { "Front desk", "Back office" };

            bool added = ManualDeviceWatcher.AddOrUpdateManualPrinterEntry("i7100", "Warehouse", StandInPrinter.Address, "Dock");
            Assert.Equal(kept, XElement.Load(file).Element("ManualPrinterEntries").Elements("ManualPrinterEntry").Select(e => (string)e.Attribute("PrinterName")));
            Assert.False(added);

            bool metadataAdded = ManualDeviceWatcher.AddOrUpdateMetadataPrinterEntry(new DirectPrinterData("METADATA") { PrinterName = "Dock printer" });
            bool metadataRemoved = ManualDeviceWatcher.RemoveMetadataPrinter("Lab printer");
            Assert.Equal(kept, XElement.Load(file).Element("ManualPrinterEntries").Elements("ManualPrinterEntry").Select(e => (string)e.Attribute("PrinterName")));
            Assert.False(metadataAdded);
            Assert.False(metadataRemoved);
        }

        [Fact]
        public void MetadataEntryIsWrittenToANewFile()
        {
            string file = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(ManualPrintersTests).Assembly.CodeBase).LocalPath), "Syranex.ManualPrinters.xml");
            File.Delete(file);

            Assert.True(ManualDeviceWatcher.AddOrUpdateMetadataPrinterEntry(new DirectPrinterData("METADATA") { PrinterName = "Lab printer" }));

            XElement metadata = XElement.Load(file).Element("MetadataPrinterEntries");
            Assert.NotNull(metadata);
            Assert.Single(metadata.Elements());
        }
    }
}
