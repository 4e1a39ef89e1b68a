using System;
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
            var printer = new UsbPrinter { PrinterInfo = new PrinterInformation { Status = status } };

            Assert.Equal(expectedOnline, viewModel.GetPrinterOnlineStatus(printer));
        }

        private class UsbPrinter : IUpgradablePrinter
        {
            public string Name { get; set; }
            public PrinterInformation PrinterInfo { get; set; }
            public IPrintMethodInteraction IPrintMethodInteraction { get; set; }
            public SyranexPrinterInformation SyranexPrinterInfo { get; set; }
            public bool IsBidirectional => true;
            public IBidirectionalInformation BidirectionalInfo => null;
            public IBidirectionalInformation BidirectionalInfoWithRetry => null;
            public string AppInvoking { get; set; }
            public string PrinterName { get; set; }
            public string Location { get; set; }
            public string SerialNumber { get; set; }
            public string LastError { get; set; }
            public string FirmwareVersion => null;
            public string LabelLibraryVersion => null;
            public string FWUpgradeFileType { get; set; }
            public string YBUpgradeFileType { get; set; }
            public int PrinterDpi => 300;
            public void SendUpgradePackage(string upgradePackage, UpgradeTypeEnum upgradeTypeEnum, bool isBcsUsbPrinter) => throw new NotSupportedException();
            public bool IsOnlyAbleToUpdateLabelLibrary() => false;
            public bool IsOnlyAbleToUpdateFirmware() => false;
        }
    }
}
