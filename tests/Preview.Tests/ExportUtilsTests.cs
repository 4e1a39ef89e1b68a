using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ExportUDF;
using Xunit;

namespace Preview.Tests
{
    public class ExportUtilsTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, deleted with its contents in Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "PreviewTests_" + Guid.NewGuid().ToString("N"));

        public ExportUtilsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static Stream StreamOf(string text)
        {
            var stream = new MemoryStream(Encoding.ASCII.GetBytes(text));
            // Left at its end, as an exporter leaves it.
            stream.Seek(0, SeekOrigin.End);
            return stream;
        }

        [Fact]
        public void SaveToFileAddsTheExtensionAndWritesTheWholeStream()
        {
            Assert.True(ExportUtils.SaveToFile(StreamOf("label"), Path.Combine(_dir, "out"), ".pdf"));
            // An extension already there in other case is kept: kept.PDF gets no second .pdf.
            Assert.True(ExportUtils.SaveToFile(StreamOf("again"), Path.Combine(_dir, "kept.PDF"), ".pdf"));

            // The streams were left at their end, yet the whole text is written, so SaveToFile
            // rewinds before copying.
            Assert.Equal("label", File.ReadAllText(Path.Combine(_dir, "out.pdf")));
            Assert.Equal("again", File.ReadAllText(Path.Combine(_dir, "kept.PDF")));
        }

        [Theory]
        [InlineData("relative.pdf")]
        [InlineData("   ")]
        public void SaveToFileRefusesPathsItCannotPlace(string path)
        {
            // A relative path or a blank one gives false instead of throwing.
            Assert.False(ExportUtils.SaveToFile(StreamOf("x"), path, ".pdf"));
        }

        [Fact]
        public void SaveToFilesNumbersOneFilePerStream()
        {
            var streams = new List<Stream> { StreamOf("first"), StreamOf("second") };

            // The number goes before the extension and starts at 1: label.png gives label1.png and
            // label2.png.
            Assert.True(ExportUtils.SaveToFiles(streams, Path.Combine(_dir, "label.png"), ".png"));

            Assert.Equal("first", File.ReadAllText(Path.Combine(_dir, "label1.png")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(_dir, "label2.png")));
        }
    }
}
