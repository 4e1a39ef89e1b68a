using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using PrintEngine.UDF.DataAdapters;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme;
using TORVOVO.Common.Components.FontEmbedding;
using LayoutAdjustments;
using Xunit;

namespace CommonComponents.Tests
{
    // Jobs 5 and 6: font subsetting and the embedded fonts list; fractions, the pitch of a new
    // terminal block, the M811J language, part offsets and the data import scheme file.
    public class FontsAndUtilitiesTests
    {
        // From Debian's fonts-dejavu-core.
        private const string DejaVuSans = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        [Fact]
        public void SubsetKeepsAValidSmallerTrueTypeFont()
        {
            // The font must exist at that path; without it ReadAllBytes throws and the test fails
            // rather than being skipped.
            byte[] font = File.ReadAllBytes(DejaVuSans);

            byte[] subset = TrueTypeSubsetter.Subset(font, new[] { (int)'A', (int)'B', (int)'C' });

            // Only glyf (three quarters of this font) and cmap shrink: glyph ids are kept, so hmtx,
            // loca, post, kern and GPOS stay whole (about a quarter of the font in all).
            Assert.NotNull(subset);
            // A third of the original size is the bound that the glyf and cmap savings must beat.
            Assert.True(subset.Length < font.Length / 3);
            Assert.Equal(new byte[] { 0, 1, 0, 0 }, new[] { subset[0], subset[1], subset[2], subset[3] });
            // The whole file sums to 0xB1B0AFBA once head.checkSumAdjustment is set.
            uint sum = 0;
            // The loop reads whole 4-byte words, so the subset's length must be a multiple of
            // four; otherwise subset[i + 3] is out of range.
            for (int i = 0; i < subset.Length; i += 4)
            {
                // Words are big-endian, and the uint sum wraps modulo 2^32 as the checksum rule
                // expects.
                sum += (uint)(subset[i] << 24 | subset[i + 1] << 16 | subset[i + 2] << 8 | subset[i + 3]);
            }
            Assert.Equal(0xB1B0AFBAu, sum);
            // Bytes that start with a collection tag instead of a single font yield null, not an
            // exception.
            Assert.Null(TrueTypeSubsetter.Subset(Encoding.ASCII.GetBytes("ttcf and more bytes"), new[] { 65 }));
        }

        [Fact]
        public void EmbeddedFontsRoundTrip()
        {
            // A null FontFile is written so that it can be shown to read back as an empty string.
            var fonts = new List<EmbeddedFont>
            {
                new EmbeddedFont { FontName = "DejaVu Sans", EmbeddedFontType = EmbeddedFontType.Editable, FontFile = "AAEC" },
                new EmbeddedFont { FontName = "Other", EmbeddedFontType = EmbeddedFontType.PrintAndPreview, FontFile = null },
            };

            List<EmbeddedFont> read = EmbeddedFontsSerializer.DeserializeFromXml(EmbeddedFontsSerializer.SerializeToXml(fonts));

            Assert.Equal(2, read.Count);
            Assert.Equal("DejaVu Sans", read[0].FontName);
            Assert.Equal(EmbeddedFontType.Editable, read[0].EmbeddedFontType);
            Assert.Equal("AAEC", read[0].FontFile);
            Assert.Equal(EmbeddedFontType.PrintAndPreview, read[1].EmbeddedFontType);
            Assert.Equal(string.Empty, read[1].FontFile);

            // An unknown type reads as Installable; a font without a name is dropped.
            List<EmbeddedFont> odd = EmbeddedFontsSerializer.DeserializeFromXml(
                "<EmbeddedFonts><EmbeddedFont><FontName>A</FontName><EmbeddedFontType>Nope</EmbeddedFontType></EmbeddedFont><EmbeddedFont><FontFile>x</FontFile></EmbeddedFont></EmbeddedFonts>");
            Assert.Equal(EmbeddedFontType.Installable, Assert.Single(odd).EmbeddedFontType);
        }

        [Fact]
        public void CharactersOfARunWithoutItsOwnFontAreCollectedForTheDocumentFont()
        {
            // "AB" takes the document's font: its run and paragraph name none (a font written
            // without a family reads back as "").
            var value = new PrintEngine.UDF.RichTextDocument { Font = new PrintEngine.UDF.UdfFont("DejaVu Sans", 12) };
            var paragraph = new PrintEngine.UDF.RichTextParagraph { Font = new PrintEngine.UDF.UdfFont(string.Empty, 12) };
            paragraph.Runs.Add(new PrintEngine.UDF.RichTextRun { Font = new PrintEngine.UDF.UdfFont(string.Empty, 12), Text = "AB" });
            value.Paragraphs.Add(paragraph);
            var region = new PrintEngine.UDF.Region { Width = 2, Height = 1 };
            var design = new PrintEngine.UDF.Design();
            design.AddRegion(region);
            region.AddLabelEntity(new PrintEngine.UDF.RichTextEntity { Value = value }, 0);

            // Only the font name asked for matters, and the characters are expected in the order
            // they appear.
            Assert.Equal(new[] { 'A', 'B' }, FontEmbeddingHelper.GetUsedCharactersForFont(design, "DejaVu Sans"));
        }

        [Theory]
        [InlineData("3/4", 0.75)]
        [InlineData("1/64", 0.015625)]
        [InlineData("abc", 0)]
        public void FractionValue(string text, double expected)
        {
            // Values are compared to 6 decimal places; 1/64 is exactly 0.015625. Text that is not
            // a fraction reads as 0 rather than throwing.
            Assert.Equal(expected, new Fraction(text).Value, 6);
        }

        /// <summary>
        /// Region matters for Chinese (TW and CN differ) but not for German (de-AT gives german). A
        /// culture with no mapping falls back to english.
        /// </summary>
        [Theory]
        [InlineData("de-AT", "german")]
        [InlineData("zh-TW", "tradchinese")]
        [InlineData("zh-CN", "simchinese")]
        [InlineData("ar-SA", "english")]
        public void M811JLanguage(string culture, string expected)
        {
            Assert.Equal(expected, M811JLanguageMapper.GetM811JLanguageCode(new CultureInfo(culture)));
        }

        [Fact]
        public void NewTerminalBlockPitchIsGivenInTheAskedUnit()
        {
            var block = new TerminalBlockPiece();
            block.SetPitch(1, PrintEngine.LabelEditor.RulerUnit.Inches);
            var blocks = new System.Collections.ObjectModel.ObservableCollection<TerminalBlockPiece> { block };

            Assert.Equal(1, TerminalBlockUtilities.GetNewBlockPitchValue(blocks, PrintEngine.LabelEditor.RulerUnit.Inches), 6);
            // The same pitch converted: 1 inch is 25.4 mm.
            Assert.Equal(25.4, TerminalBlockUtilities.GetNewBlockPitchValue(blocks, PrintEngine.LabelEditor.RulerUnit.MetricMillimeters), 6);
        }

        [Fact]
        public void PartOffsetsAreReadFromTheLayoutAdjustmentFile()
        {
            using (var folder = new TempFolder())
            {
                string path = folder.File("LayoutAdjustment.xml");
                // The unknown Other element is ignored, and a part without WithoutRotation leaves
                // that property null.
                File.WriteAllText(path,
                    "<Parts><Part><PartName>M21-375-499</PartName><WithRotation><Offset OffsetX=\"3\" OffsetY=\"-2\"/></WithRotation></Part><Other/></Parts>");

                var offsets = new PartsOverrideOffset(path);
                offsets.Load();

                PartOffset part = Assert.Single(offsets.PartOffsets);
                Assert.Equal("M21-375-499", part.PartName);
                Assert.Equal(3, part.WithRotation.OffsetX);
                Assert.Equal(-2, part.WithRotation.OffsetY);
                Assert.Null(part.WithoutRotation);
            }
        }

        // Load validates against an XSD read through WPF's Application.GetResourceStream, which
        // does not run here; the written file is checked instead.
        [Fact]
        public void DataImportSchemeIsWrittenAsVersion2()
        {
            var scheme = new DataImportScheme("AdvancedImport")
            {
                Author = "Ann",
                Description = "Cables",
                DataSourceType = DatabaseType.Text,
                Database = "cables.csv",
                SelectedTable = new PrintEngine.UDF.Databinding.DataSourceTableMetadata("cables.csv", string.Empty),
                NumberOfCopies = 2,
            };

            using (var stream = new MemoryStream())
            {
                DataImportSchemeSerializer.Save(scheme, stream);
                var xml = new XmlDocument();
                // Encoding.GetString keeps a byte-order mark as U+FEFF, which LoadXml rejects
                // before the root element. Trimming accepts output with or without one.
                xml.LoadXml(Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));

                XmlElement root = xml.DocumentElement;
                Assert.Equal("DataImport", root.Name);
                Assert.Equal("2.0", root.GetAttribute("FileSchemaVersion"));
                Assert.Equal("Ann", root.GetAttribute("Author"));
                // The enum is written by name.
                Assert.Equal("Text", ((XmlElement)root.SelectSingleNode("DataSourceType")).GetAttribute("Name"));
                // NumberOfCopies is written as the LabelCopies attribute of LabelData.
                Assert.Equal("2", ((XmlElement)root.SelectSingleNode("LabelData")).GetAttribute("LabelCopies"));
            }
        }
    }
}
