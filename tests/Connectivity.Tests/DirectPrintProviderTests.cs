using System;
using System.Collections.Generic;
using System.IO;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.DirectPrint;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>
    /// The DIRECT_PRINT print method over the discovery services that PrinterData.xml names, started as the programs
    /// start them. Under Mono only the network (Bonjour) service runs, from the printers it found before: the manual one
    /// needs Dispatcher.Invoke, the USB one WPF. Its printer list is the file that AddPrinterWithoutHostname writes.
    /// </summary>
    public class DirectPrintProviderTests
    {
        [Fact]
        public void RefreshListsTheNetworkPrinterAndItsInformationComesFromPrinterData()
        {
            string folder = Path.GetDirectoryName(new Uri(typeof(DirectPrintProviderTests).Assembly.CodeBase).LocalPath);
            string knownPrinters = Path.Combine(folder, "SyranexInstalledDirectPrinters.xml");
            File.Delete(knownPrinters);
            DirectPrintMethodDiscovery discovery = new DirectPrintMethodDiscovery();
            discovery.AddPrinterWithoutHostname("Counter BBP12", StandInPrinter.Address, knownPrinters);
            discovery.AddPrinterWithoutHostname("Counter XYZ", StandInPrinter.Address, knownPrinters);
            DiscoveryServiceMethodManager.StartPrinterDiscoveryServices();
            try
            {
                discovery.RefreshInstalledPrinters(PrinterConnections.PC_DirectUsb, RefreshInstalledPrintersMode.EnumPrintersOnly, new Dictionary<string, object>());
                Assert.Empty(discovery.InstalledPrinters);

                // The printer of unknown model is left out.
                discovery.RefreshInstalledPrinters(PrinterConnections.ANY, RefreshInstalledPrintersMode.EnumPrintersOnly, new Dictionary<string, object>());
                Assert.Equal("Counter BBP12 - direct", Assert.Single(discovery.InstalledPrinters).PrinterName);

                PrinterInformation information = discovery.CreatePrinterInformation("Counter BBP12 - direct", "");
                Assert.Equal("BBP12", information.DriverName);
                Assert.Equal(PrintMethodType.EnumComDirectPrint, information.PrintMethodType);
                Assert.Equal(300, information.DeviceXUPI);
                Assert.True(information.IsNetworkPrinter);
                // The model's colour page length makes it a colour printer.
                Assert.True(information.SupportsColor);

                DirectPrintMethodInformation direct = Assert.IsType<DirectPrintMethodInformation>(information.PMInformation);
                direct.GetNetworkPrinterInfo(out string hostName, out int portNumber);
                Assert.Equal(StandInPrinter.Address, hostName);
                Assert.Equal(0, portNumber);
                Assert.Equal(0.25, direct.PageSizeExtents.MinPageLength);
                Assert.Equal(8192, direct.MaxPortWriteByteCount);
                Assert.Equal(0xFF0000, direct.SpotColorRibbons["Red"]);
                Assert.Null(direct.FullColorRibbons);
                Assert.Equal("PrintEngine.Printing.Direct.VglRlePrintDataGenerator1, PrintEngine.Printing.Direct", direct.PrintTimeSettings.PrintDataPrinterLanguageGeneratorType);
            }
            finally
            {
                DiscoveryServiceMethodManager.StopPrinterDiscoveryServices();
                File.Delete(knownPrinters);
            }
        }
    }
}
