using System.Runtime.Serialization;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterServices;
using TORVOVO.NetworkPrinters.App;
using Xunit;

namespace NetworkPrinters.Tests
{
    /// <summary>
    /// The online state the USB list gives each upgradable printer, read from the status its print method reports.
    /// The view model needs the running app to be built, so the check is called on an instance made without its
    /// constructor.
    /// </summary>
    public class UsbPrinterOnlineStatusTests
    {
        [Theory]
        [InlineData(PrinterStatus.Offline, false)]
        [InlineData(PrinterStatus.NormalOtherMedia, true)]
        [InlineData(PrinterStatus.NotAvailable, true)]
        [InlineData(PrinterStatus.Error, true)]
        public void OfflineStatusIsTheOnlyOneShownOffline(PrinterStatus status, bool expectedOnline)
        {
            var viewModel = (UsbPrintersViewModel)FormatterServices.GetUninitializedObject(typeof(UsbPrintersViewModel));
            var printer = new PiclLitePackageTests.PiclLitePrinter("M511", null) { PrinterInfo = new PrinterInformation { Status = status } };

            Assert.Equal(expectedOnline, viewModel.GetPrinterOnlineStatus(printer));
        }
    }
}
