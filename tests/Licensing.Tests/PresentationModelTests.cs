using System;
using System.Linq;
using TORVOVO.Presentation;
using Xunit;

namespace Licensing.Tests
{
    public class PresentationModelTests
    {
        [Fact]
        public void PrinterNameFollowsTheDisplayRules()
        {
            var windows = new PrinterComboBoxModel { PrinterName = "Office Laser", DriverName = "Laser Driver" };
            // A Windows printer shows its own name, not the driver name.
            Assert.Equal("Office Laser", windows.PrinterNameWithIndex);

            var named = new PrinterComboBoxModel { IsDirectPrinter = true, PrinterName = "p1", DriverName = "BP-9", UserDefinedPrinterName = "Dock 3", Location = "10.0.0.5" };
            // A direct printer shows the driver name, followed by the user-defined name in
            // brackets when there is one.
            Assert.Equal("BP-9 [Dock 3]", named.PrinterNameWithIndex);

            var noLocation = new PrinterComboBoxModel { IsDirectPrinter = true, PrinterName = "p2", DriverName = "BP-9" };
            // With nothing to add, the driver name stands alone.
            Assert.Equal("BP-9", noLocation.PrinterNameWithIndex);

            var discovered = new PrinterComboBoxModel { IsDirectPrinter = true, PrinterName = "BP-9-0042._pdl-datastream._tcp.local", DriverName = "BP-9", Location = "X" };
            // A discovered name ending in "._pdl-datastream._tcp.local" contributes its first
            // label and wins over Location.
            Assert.Equal("BP-9 [BP-9-0042]", discovered.PrinterNameWithIndex);

            var located = new PrinterComboBoxModel { IsDirectPrinter = true, PrinterName = "p3", DriverName = "BP-9", Location = "Hall B" };
            // Otherwise Location fills the brackets.
            Assert.Equal("BP-9 [Hall B]", located.PrinterNameWithIndex);
        }

        [Fact]
        public void PrinterGroupsAndSpecialPrinters()
        {
            var none = new PrinterComboBoxModel { PrinterId = PrinterComboBoxModel.NOPRINTER_GUID, DriverName = PrinterComboBoxModel.NOPRINTER_NAME };
            Assert.Equal(PrinterComboBoxGroup.NoPrinter, none.PrinterGroupId);

            Assert.Equal(PrinterComboBoxGroup.MySystemPrinters, new PrinterComboBoxModel { PrinterName = "x" }.PrinterGroupId);
            // Syranex printers are grouped by status: online goes to MyPrinters, offline to
            // OtherSyranexPrinters. Any other printer goes to MySystemPrinters.
            Assert.Equal(PrinterComboBoxGroup.MyPrinters, new PrinterComboBoxModel { IsSyranex = true, Status = PrinterStatus.Online }.PrinterGroupId);
            Assert.Equal(PrinterComboBoxGroup.OtherSyranexPrinters, new PrinterComboBoxModel { IsSyranex = true, Status = PrinterStatus.Offline }.PrinterGroupId);

            Assert.True(new PrinterComboBoxModel { PrinterId = PrinterComboBoxModel.PRINTTOFILE_GUID }.IsPrintToFilePrinter());
        }

        [Fact]
        public void CultureNames()
        {
            // Chinese culture names get fixed display names, and the code is matched regardless of
            // case.
            Assert.Equal("中文(简体)", CultureHelper.GetCustomDisplayName("zh-CN"));
            Assert.Equal("中文(繁体)", CultureHelper.GetCustomDisplayName("ZH-tw"));

            var german = CultureHelper.GetCultureViewModel("de-DE");
            Assert.Equal("de-DE", german.Name);
            Assert.StartsWith("Deutsch", german.DisplayName);

            var countries = CultureHelper.CountryNames;
            // US is marked opt-out; DE is not.
            Assert.True(countries.Single(c => c.IsoCode == "US").IsOptOut);
            Assert.False(countries.Single(c => c.IsoCode == "DE").IsOptOut);
            Assert.Equal("Singapore", countries.Single(c => c.IsoCode == "SG").LocalizedName);
        }
    }
}
