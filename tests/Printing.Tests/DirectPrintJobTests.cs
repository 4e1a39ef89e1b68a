using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks.Dataflow;
using PiclNetworkPrinter;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.DirectPrint;
using PrintEngine.PrinterServices.PICL;
using PrintEngine.Printing;
using PrintEngine.Printing.Direct;
using PrintEngine.Printing.Direct.Streaming;
using Xunit;

namespace Printing.Tests
{
    /// <summary>
    /// PICL models of the shipped PrinterData.xml, known as manually defined network printers on 127.0.0.4 (Connectivity.Tests
    /// takes 127.0.0.1's ports 9100 and 9101), found through the DIRECT_PRINT discovery as the apps find them.
    /// </summary>
    public class DirectPrintJobTests : IDisposable
    {
        private const string Host = "127.0.0.4";
        private readonly Printers _printers;

        public DirectPrintJobTests()
        {
            // CodeBase is a URI; LocalPath turns it into the test assembly's folder. That folder
            // is both the install location and where the known-printers file lives.
            string folder = Path.GetDirectoryName(new Uri(typeof(DirectPrintJobTests).Assembly.CodeBase).LocalPath);
            string knownPrinters = Path.Combine(folder, "SyranexInstalledDirectPrinters.xml");
            // Deleted first, so the file holds only the two printers added below and no entries
            // from an earlier run.
            File.Delete(knownPrinters);
            new DirectPrintMethodDiscovery().AddPrinterWithoutHostname("Counter M611", Host, knownPrinters);
            new DirectPrintMethodDiscovery().AddPrinterWithoutHostname("Counter I4311", Host, knownPrinters);
            // Set before the services start and Printers is built, so both read this folder. The
            // printers then appear under their names with " - direct" added.
            Printers.InstallLocation = folder;
            Printers.StartPrinterDiscoveryServices();
            _printers = new Printers();
            _printers.RefreshInstalledPrinters(new Dictionary<string, object>(), PrinterConnections.ANY, RefreshInstalledPrintersMode.EnumPrintersOnly);
        }

        public void Dispose()
        {
            // Resets the static state so other test classes start without these services or this
            // location.
            Printers.StopPrinterDiscoveryServices();
            Printers.InstallLocation = null;
        }

        [Fact]
        public void PiclModelsGetTheirPrinterWithAResolutionAndAGenerator()
        {
            var m611 = Assert.IsType<m611Printer>(_printers.GetPrinterInterface("Counter M611 - direct"));
            Assert.Equal(300, m611.PrinterInfo.PMInformation.DeviceXUPI);
            var i4311 = (DirectPrintMethodInformation)Assert.IsType<I4311Printer>(_printers.GetPrinterInterface("Counter I4311 - direct")).PrinterInfo.PMInformation;
            Assert.IsType<JSONPrintDataGenerator1>(Activator.CreateInstance(Type.GetType(i4311.PrintTimeSettings.PrintDataPrinterLanguageGeneratorType)));
        }

        [Fact]
        public void AStoredJobReachesThePrinterAfterTheLock()
        {
            var log = new BlockingCollection<string>();
            using (var standIn = new PiclPrinter(Host, 9102, new Dictionary<string, string>(), Path.Combine(Path.GetTempPath(), "Printing.Tests." + Guid.NewGuid().ToString("N")), 9100, 9101) { Log = log.Add })
            {
                standIn.Start();
                var m611 = _printers.GetPrinterInterface("Counter M611 - direct");
                // Mono refuses the receive flag that older network chips are read with: the lock answer is read as a new chip's.
                ((DirectPrintMethodInformation)m611.PrinterInfo.PMInformation).DirectPrintInterface.IsNewWifiChipPrinter = true;

                new Type1DirectPrintProcessor().PrintToPrinterAsVELMENIXFile(new PrintOptions { SelectedPrinter = m611, LabelPartInfo = new LabelPartInfo() }, new MemoryStream(new byte[] { 1, 2, 3 }));

                // Take blocks for the first line, which must grant the lock before any job
                // arrives. The job line is then awaited for up to 5000 ms.
                Assert.StartsWith("Lock granted", log.Take());
                Assert.True(log.TryTake(out string kept, 5000));
                // The kept file's path follows " kept as ", which is 9 characters long.
                byte[] job = File.ReadAllBytes(kept.Substring(kept.IndexOf(" kept as ") + 9));
                // The job ends with the value 3 in four bytes, matching the three payload bytes,
                // and then the payload itself.
                Assert.Equal(new byte[] { 3, 0, 0, 0, 1, 2, 3 }, job.Skip(job.Length - 7));
            }
        }

        [Fact]
        public void AStreamedPageThatIsNotWholeChunksReachesThePrinterOnce()
        {
            var log = new BlockingCollection<string>();
            using (var standIn = new PiclPrinter(Host, 9102, new Dictionary<string, string>(), Path.Combine(Path.GetTempPath(), "Printing.Tests." + Guid.NewGuid().ToString("N")), 9100, 9101) { Log = log.Add })
            {
                standIn.Start();
                var m611 = _printers.GetPrinterInterface("Counter M611 - direct");
                var directPrint = ((DirectPrintMethodInformation)m611.PrinterInfo.PMInformation).DirectPrintInterface;
                directPrint.IsNewWifiChipPrinter = true;
                // The filter accepts every page.
                var block = new StreamPrintJobBlock(page => true, m611.PrinterInfo.DriverName) { PrinterName = m611.PrinterInfo.Name, DirectPrinterInterface = directPrint };
                Assert.True(block.OpenConnection());

                // Written in chunks of 64 bytes: one whole chunk, then the 36 bytes left.
                byte[] page = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
                // With at most 64 bytes per write, the 100-byte page goes out as 64 + 36.
                // Comparing the whole file shows no chunk was dropped or sent twice.
                block.Post(new PageToStream { RenderData = new DirectRenderData { m_nWritePortMaxBytecount = 64, PrintJobOutputStream = new MemoryStream(page) } });
                block.Complete();
                // Complete comes before the wait, or Completion would never finish. The wait is
                // bounded at 15 s and the connection is closed only after it.
                Assert.True(block.Completion.Wait(TimeSpan.FromSeconds(15)));
                block.CloseConnection();

                Assert.StartsWith("Lock granted", log.Take());
                Assert.True(log.TryTake(out string kept, 5000));
                Assert.Equal(page, File.ReadAllBytes(kept.Substring(kept.IndexOf(" kept as ") + 9)));
            }
        }
    }
}
