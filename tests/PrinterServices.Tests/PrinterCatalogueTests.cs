using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterServices;
using Xunit;

namespace PrinterServices.Tests
{
    /// <summary>
    /// A Printers catalogue over the shipped PrinterData.xml whose DIRECT_PRINT method is the test discovery.
    /// </summary>
    public sealed class Catalogue : IDisposable
    {
        /// <summary>
        /// Copies the shipped PrinterData.xml into a fresh temp folder, points DIRECT_PRINT at
        /// TestDirectDiscovery and puts a TESTDRIVER provider first in PrinterProviders.
        /// </summary>
        public Catalogue(bool restrictToTestDriver = false)
        {
            Folder = Path.Combine(Path.GetTempPath(), "PrinterServices.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string shipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrinterData.xml"));
            File.WriteAllText(Path.Combine(Folder, "PrinterData.xml"), shipped.Replace(
                "PrintEngine.PrinterServices.DirectPrint.DirectPrintMethodDiscovery, PrintEngine.PrinterServices.DirectPrint",
                typeof(TestDirectDiscovery).AssemblyQualifiedName).Replace(
                "<PrinterProviders>",
                "<PrinterProviders><PrinterProvider Name=\"TESTDRIVER\" Type=\"" + typeof(TestDriverPrinter).AssemblyQualifiedName + "\" />"));
            // A PrinterProviders.xml beside PrinterData.xml cuts the installed providers down to
            // the ones it lists.
            if (restrictToTestDriver)
            {
                File.WriteAllText(Path.Combine(Folder, "PrinterProviders.xml"), "<drivers><driver Name=\"TESTDRIVER\" /></drivers>");
            }

            // InstallLocation is static and is read when Printers is built, so it is set first.
            // Known is static as well and is cleared so printers from an earlier test never show
            // up here.
            Printers.InstallLocation = Folder;
            TestDirectDiscovery.Known.Clear();
            Printers = new Printers();
        }

        public string Folder { get; }

        public Printers Printers { get; }

        public void Dispose()
        {
            // The static state is reset before the folder goes, so no later catalogue reads a
            // deleted location.
            Printers.InstallLocation = null;
            TestDirectDiscovery.Known.Clear();
            Directory.Delete(Folder, true);
        }
    }

    public class PrinterCatalogueTests
    {
        [Fact]
        public void ProvidersFromPrinterDataBuildTheDriversPrinterAndOthersGetAGenericOne()
        {
            using (var catalogue = new Catalogue())
            {
                Assert.Contains("TESTDRIVER", catalogue.Printers.InstalledPrinterProviderNames);
                // The driver lookup ignores case: "TestDriver" finds the TESTDRIVER provider. Any
                // other driver gets a GenericPrinter, and an empty name throws
                // ArgumentNullException.
                Assert.IsType<TestDriverPrinter>(catalogue.Printers.GetPrinterFromDriverName("TestDriver"));
                Assert.IsType<GenericPrinter>(catalogue.Printers.GetPrinterFromDriverName("SomeOtherDriver"));
                Assert.Equal(typeof(GenericPrinter), catalogue.Printers.GetPrinterTypeFromDriverName("SomeOtherDriver"));
                Assert.Throws<ArgumentNullException>(() => catalogue.Printers.GetPrinterTypeFromDriverName(""));
            }
        }

        [Fact]
        public void PrinterProvidersFileKeepsOnlyTheDriversItLists()
        {
            using (var catalogue = new Catalogue(restrictToTestDriver: true))
            {
                Assert.Equal(new[] { "TESTDRIVER" }, catalogue.Printers.InstalledPrinterProviderNames);
            }
        }

        [Fact]
        public void DirectPrintDiscoveryFillsTheCatalogueAndGivesEachPrinterItsDriversObject()
        {
            using (var catalogue = new Catalogue())
            {
                var printers = catalogue.Printers;
                TestDirectDiscovery.Known.Add(new TestNetworkPrinter("Label printer 1", "TestDriver", "127.0.0.1", PiclSupportType.DIRECT));
                TestDirectDiscovery.Known.Add(new TestNetworkPrinter("Label printer 2", "J4000", "127.0.0.1", PiclSupportType.NONE));

                // The test discovery reports only what is in Known, so the printers are added
                // before the refresh.
                printers.RefreshInstalledPrinters(new Dictionary<string, object>());
                Assert.IsType<WindowsDriverMethodDiscovery>(printers.GetPrintMethodDiscovery("WINDOWS_DRIVER"));
                Assert.Equal(new[] { "Label printer 1", "Label printer 2" }, printers.GetDiscoveredPrinterNames("DIRECT_PRINT"));
                Assert.Empty(printers.GetDiscoveredPrinterNames("WINDOWS_DRIVER"));
                Assert.Equal("J4000", printers.GetPrintDriverName("Label printer 2"));

                // The name lookup ignores case, but the printer keeps the name it was asked for. A
                // second lookup in another case gives the same instance.
                var printer = printers.GetPrinterInterface("label printer 1");
                var testPrinter = Assert.IsType<TestDriverPrinter>(printer);
                Assert.Equal("label printer 1", testPrinter.Name);
                Assert.Equal("TestDriver", testPrinter.PrinterInfo.DriverName);
                Assert.True(testPrinter.PrinterInfo.IsNetworkPrinter);
                Assert.Same(printer, printers.GetPrinterInterface("Label printer 1"));
                Assert.Null(printers.GetPrinterInterface("Not discovered"));

                // Monitoring follows the discovered PiclSupportType: DIRECT can be monitored, NONE
                // cannot.
                Assert.True(printers.CanThisPrinterBeMonitored("Label printer 1"));
                Assert.False(printers.CanThisPrinterBeMonitored("Label printer 2"));

                // A fresh look at the direct-print printers drops the one that went away and adds the new one.
                TestDirectDiscovery.Known.RemoveAt(0);
                TestDirectDiscovery.Known.Add(new TestNetworkPrinter("Label printer 3", "J5000", "127.0.0.1", PiclSupportType.NONE));
                // Only printer 1 is expected in removed. Printers 2 and 3 remain, in no guaranteed
                // order, hence the OrderBy. WINDOWS_DRIVER cannot be freshened this way and
                // throws.
                printers.FreshenInstalledPrinters("DIRECT_PRINT", "DIRECT_PRINT.Manual", new Dictionary<string, object>(), out var existing, out var added, out var removed);
                Assert.Equal(new[] { "Label printer 1" }, removed.ConvertAll(p => p.PrinterName));
                Assert.Equal(new[] { "Label printer 2", "Label printer 3" }, printers.GetDiscoveredPrinterNames("DIRECT_PRINT").OrderBy(n => n));
                Assert.Throws<InvalidOperationException>(() => printers.FreshenInstalledPrinters("WINDOWS_DRIVER", "x", null, out existing, out added, out removed));
            }
        }
    }
}
