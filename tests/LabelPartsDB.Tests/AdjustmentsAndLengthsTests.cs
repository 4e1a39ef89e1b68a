using System;
using System.IO;
using System.Xml;
using PrintEngine.LabelPartsDB;
using Xunit;

namespace LabelPartsDB.Tests
{
    public class AdjustmentsAndLengthsTests
    {
        private static readonly Guid BBP72 = new Guid("d6ef27b2-01fe-476d-b930-11cf6d5737fd");

        [Fact]
        public void LabelLengths_GetLengthInfoForPrinter_MatchesAllThreeKeys()
        {
            using (var data = new TempData())
            {
                var db = new LabelLengthsDatabase();
                db.Load(data["PrinterLengthInfoDB.xml"]);

                // An entry matches only when printer id, colour-object count and ribbon type all
                // agree. The same printer gives 20 or 40 depending on the other two keys.
                Assert.Equal(20, db.GetLengthInfoForPrinter(BBP72, NumberOfColorObjects.ColorTag, RibbonType.Thermal).MaxLength);
                Assert.Equal(40, db.GetLengthInfoForPrinter(BBP72, NumberOfColorObjects.None, RibbonType.Monochrome).MaxLength);
                // A combination with no entry gives null, with no fallback to another entry of the
                // printer.
                Assert.Null(db.GetLengthInfoForPrinter(BBP72, NumberOfColorObjects.Four, RibbonType.YmckColor));
                // A file of another kind is rejected with InvalidDataException.
                Assert.Throws<InvalidDataException>(() => db.Load(data["SyranexMWParts.xml"]));
            }
        }

        [Fact]
        public void LabelMark_ParsePartInfo_ScalesInchesAndMapsSensorType()
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<lm:adjustment xmlns:lm='urn:lm' driver='{d6ef27b2-01fe-476d-b930-11cf6d5737fd}'>" +
                           "<lm:width>1.5</lm:width><lm:margintop>0.25</lm:margintop><lm:sensortype>1</lm:sensortype></lm:adjustment>");
            var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("lm", "urn:lm");

            // Inch values are scaled by 10000: 1.5 becomes 15000 and 0.25 becomes 2500. An absent
            // element stays 0, and sensortype 1 maps to Gap.
            var adjustment = LabelMarkPrinterAdjustment.ParsePartInfo(xmlDoc.DocumentElement, nsmgr);

            Assert.Equal(15000, adjustment.Width);
            Assert.Equal(2500, adjustment.MarginTop);
            Assert.Equal(0, adjustment.Height);
            Assert.Equal(PartSensorType.Gap, adjustment.SensorType);
            // The exact type is the base PrinterAdjustment, not a subclass.
            Assert.Equal(typeof(PrinterAdjustment), adjustment.GetType());
        }

        [Fact]
        public void DefaultAdjustments_FindByPrinterKeyAndYNumber_PreferringTheConnection()
        {
            using (var data = new TempData())
            {
                var db = DefaultPrinterPartAdjustmentsDatabase.Load(data["DefaultPrinterPartAdjustment.xml"]);
                // This lookup is keyed by the full printer name plus the Y number.
                var adjustment = db.GetDefaultPrinterPartAdjustment("Syranex BBP72", "1234567");

                Assert.Equal(-50, adjustment.VerticalAdjustment);
                Assert.Equal("B33-25-423", adjustment.PartName);
                Assert.Null(db.GetDefaultPrinterPartAdjustment("Syranex BBP72", "0000000"));
                // With no "BBP72|Direct" entry yet, the direct lookup returns the very same object
                // as the driver entry.
                Assert.Same(adjustment, db.GetDefaultPrinterPartAdjustmentForDirectOrDriver("BBP72", true, "1234567"));

                var direct = new DefaultPrinterPartAdjustment { YNumber = "1234567", PartName = "B33-25-423", HorizontalAdjustment = 9 };
                // Direct entries are keyed "printer|Direct". Once one exists, a direct lookup
                // prefers it (9) while the driver lookup still gives 100.
                db.Adjustments.Add("BBP72|Direct", new System.Collections.Generic.List<DefaultPrinterPartAdjustment> { direct });
                db.SaveAs(data["saved.xml"]);
                var reloaded = DefaultPrinterPartAdjustmentsDatabase.Load(data["saved.xml"]);
                Assert.Equal(9, reloaded.GetDefaultPrinterPartAdjustmentForDirectOrDriver("BBP72", true, "1234567").HorizontalAdjustment);
                Assert.Equal(100, reloaded.GetDefaultPrinterPartAdjustmentForDirectOrDriver("BBP72", false, "1234567").HorizontalAdjustment);

                // A missing file loads as an empty database rather than throwing.
                Assert.Empty(DefaultPrinterPartAdjustmentsDatabase.Load(data["missing.xml"]).Adjustments);
            }
        }
    }
}
