using System.IO;
using System.Linq;
using System.Text;
using PrintEngine.Common;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.Printing.Direct;
using Xunit;

namespace Printing.Tests
{
    /// <summary>The printer-language encoders of the direct print path, written onto a MemoryStream.</summary>
    public class PrinterLanguageEncoderTests
    {
        private static byte[] Bytes(System.Action<Stream> write)
        {
            using (var stream = new MemoryStream())
            {
                write(stream);
                return stream.ToArray();
            }
        }

        [Fact]
        public void VglRleJobIsWrittenAsEscapeCommands()
        {
            byte[] job = Bytes(s =>
            {
                VglRleCommands.SendEscX(s);
                VglRleCommands.SendEscC(s);
                VglRleCommands.SendEscM(s, EndOfJobCutOption.CutBeforeAndAfter);
                VglRleCommands.SendEscZ(s, 300);
                VglRleCommands.SendEscG67(s, 3);
                s.Write(new byte[] { 0xAA, 0xBB, 0xCC }, 0, 3);
                VglRleCommands.SendRibbonColorChange(s, true, 1, false, 0x00FF0000);
                VglRleCommands.SendEscE(s);
                VglRleCommands.SendEscD(s);
            });

            Assert.Equal(new byte[]
            {
                0x1B, (byte)'X', 0, 0x1B, (byte)'C', 0, 0x1B, (byte)'M', 2, 0,
                0x1B, (byte)'Z', 0x2C, 0x01, 0x1B, (byte)'g', 3, 0, 0xAA, 0xBB, 0xCC,
                0x1B, (byte)'R', 0x1B, (byte)'F', 0x03, 0xFF, 0, 0, 0,
                0x1B, 0x45, 0x1B, (byte)'D',
            }, job);
        }

        [Theory]
        [InlineData(EndOfJobCutOption.CutAfter, 1)]
        [InlineData(EndOfJobCutOption.CutBefore, 0)]
        [InlineData(EndOfJobCutOption.EndOfJob, 0)]
        public void EscMCarriesTheCutMode(EndOfJobCutOption cut, byte mode)
        {
            Assert.Equal(new byte[] { 0x1B, (byte)'M', mode, 0 }, Bytes(s => VglRleCommands.SendEscM(s, cut)));
        }

        [Fact]
        public void VglStxJobHeaderCarriesNameCutModeAndCounts()
        {
            byte[] header = Bytes(s =>
            {
                VglStxCommands.SendPrintJobName(s, "Job");
                VglStxCommands.SendStxM(s, EndOfJobCutOption.CutAfterEveryUlticket);
                VglStxCommands.SendStxD(s, 25);
                VglStxCommands.SendDotRow(s, new byte[] { 9, 1, 2, 9 }, 1, 2);
                VglStxCommands.SendLineRepeat(s, 7);
            });

            Assert.Equal(new byte[] { 2, 75, 0, 10 }.Concat(Encoding.ASCII.GetBytes("Job\r"))
                .Concat(new byte[] { 2, 77, 2 })
                .Concat(new byte[] { 2, 68 }).Concat(Encoding.ASCII.GetBytes("+0025"))
                .Concat(new byte[] { 128, 2, 1, 2 })
                .Concat(new byte[] { 0, 0, 0xFF, 7 }), header);
            Assert.Equal(new byte[] { 2, 77, 1 }, Bytes(s => VglStxCommands.SendStxM(s, EndOfJobCutOption.None)));
        }

        [Fact]
        public void ADefaultJobHasNoJobName()
        {
            var generator = new VglRlePrintDataGenerator5();
            byte[] job = Bytes(s =>
            {
                var renderData = new DirectRenderData { Options = new PrintOptions { LabelPartInfo = new LabelPartInfo { Name = "M6-1-342" } }, PrintJobOutputStream = s };
                generator.PrintJobStart(renderData, false);
                generator.PrintJobEnd(renderData);
            });

            Assert.Empty(job);
        }

        [Fact]
        public void ACutFromTheOriginStartsWithItsAbsolutePoint()
        {
            var generator = new JSONCutDataGenerator1();
            var renderData = new DirectRenderData { xUPI = 300, yUPI = 300, fPageWidth = 2, fPageHeight = 1 };
            generator.CutPageStart(renderData);
            generator.CutPath(renderData, new[] { new System.Drawing.Point(150, 150), new System.Drawing.Point(200, 150) }, 2, false);
            generator.CutPath(renderData, new[] { new System.Drawing.Point(0, 0), new System.Drawing.Point(100, 0), new System.Drawing.Point(100, 100) }, 3, false);

            Assert.Equal(new short[] { 150, 150, 50, 0 }, generator.XYCuts[0]);
            Assert.Equal(new short[] { 0, 0, 100, 0, 0, 100 }, generator.XYCuts[1]);
        }

        [Fact]
        public void ASpooledColorPanelSendsItsLinesOnce()
        {
            var job = new MemoryStream();
            var renderData = new DirectRenderData { PdplGenerator = new VglRlePrintDataGenerator2(), PrintJobOutputStream = job };
            var panel = new ColorPanel(renderData, 0, 16, false);
            panel.SetPixel(0, 0x80);
            panel.NextLine(renderData, 16, 1);
            bool sent = false;

            Assert.True(panel.SpoolPanel(renderData, true, 1, false, false, false, false, ref sent));
            long firstPage = job.Length;
            panel.SpoolPanel(renderData, true, 1, false, false, false, false, ref sent);

            Assert.NotEqual(0, firstPage);
            Assert.Equal(firstPage, job.Length);
        }

        /// <summary>Keeps the byte counts that run-length lines announce.</summary>
        private class RunLengthCounts : IPrintDataPrinterLanguageGenerator
        {
            public readonly System.Collections.Generic.List<int> Announced = new System.Collections.Generic.List<int>();
            public void StartRunLengthLine(Stream destStream, int nByteCount) { Announced.Add(nByteCount); }
            public PrinterLanguageImageType PrinterLanguageImageTypeSupported() { return PrinterLanguageImageType.RLE; }
            public bool SupportsLineRepeat() { return false; }
            public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true) { }
            public void PrintPageStart(DirectRenderData renderData) { }
            public void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData) { }
            public void PrintJobEnd(DirectRenderData renderData) { }
            public void SendEmptyLines(Stream destStream, int nEmptyLineCount) { }
            public void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount) { }
            public void SendLineRepeat(Stream destStream, int nRepeatCount) { }
            public void SetRibbonColor(Stream destStream, bool bOverPrint, int nPromptType, bool bPrintInOrderSent, int nPanelColor) { }
            public void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData) { }
            public bool RequiresSingleLabelPrintJobs() { return false; }
            public IPrintDataPrinterLanguageGenerator Clone(bool createNewPrintPageAndLayers = false) { return this; }
        }

        [Fact]
        public void ALineStartingBlackAnnouncesTheRunBytesItWrites()
        {
            var generator = new RunLengthCounts();
            var renderData = new DirectRenderData { PdplGenerator = generator, PrintJobOutputStream = new MemoryStream() };
            var panel = new ColorPanel(renderData, 0, 48, false);
            for (int i = 0; i < 6; i++)
                panel.SetPixel(i, 0xFF);

            panel.NextLine(renderData, 48, 1);

            // 48 black pixels after an empty white run go out as one run byte.
            Assert.Equal(new[] { 1 }, generator.Announced);
        }
    }
}
