using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using PrintEngine.PrinterServices.PICL.PiclPrinter;
using Xunit;

namespace PrinterServices.Tests
{
    public class TarOperationsTests
    {
        /// <summary>
        /// PutNextEntry writes the header, which carries the size, so Size is set to the byte count
        /// first.
        /// </summary>
        private static void AddEntry(TarOutputStream tar, string name, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            var entry = TarEntry.CreateTarEntry(name);
            entry.Size = bytes.Length;
            tar.PutNextEntry(entry);
            tar.Write(bytes, 0, bytes.Length);
            tar.CloseEntry();
        }

        [Fact]
        public void ExtractKeepsEntriesInsideTheFolderAndSkipsOnesThatLeaveIt()
        {
            var root = Path.Combine(Path.GetTempPath(), "PrinterServices.Tests." + Guid.NewGuid().ToString("N"));
            var target = Path.Combine(root, "out");
            Directory.CreateDirectory(target);
            try
            {
                var tarPath = Path.Combine(root, "package.tar");
                // Disposing the stream finishes the archive and closes the file before it is
                // extracted.
                using (var tar = new TarOutputStream(File.Create(tarPath), Encoding.ASCII))
                {
                    AddEntry(tar, "header.json", "{\"version\":\"1\"}");
                    // This entry would land in root, beside the target folder; the test checks
                    // that nothing is written there.
                    AddEntry(tar, "../escaped.txt", "outside");
                    AddEntry(tar, "firmware/image.bin", "image");
                }

                new TarOperations().ExtractTarByEntry(tarPath, target, false);

                Assert.Equal("{\"version\":\"1\"}", File.ReadAllText(Path.Combine(target, "header.json")));
                Assert.Equal("image", File.ReadAllText(Path.Combine(target, "firmware", "image.bin")));
                Assert.False(File.Exists(Path.Combine(root, "escaped.txt")));
            }
            finally
            {
                // Deleting root also removes anything that escaped the target folder.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void CreateTarGZStoresTheFolderTreeRelativeToIt()
        {
            var root = Path.Combine(Path.GetTempPath(), "PrinterServices.Tests." + Guid.NewGuid().ToString("N"));
            var source = Path.Combine(root, "logs");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            try
            {
                var tgz = Path.Combine(root, "logs.tgz");
                new TarOperations().CreateTarGZ(tgz, source);

                using (var tar = new TarInputStream(new GZipInputStream(File.OpenRead(tgz)), Encoding.ASCII))
                {
                    // Reads at most 100 entries and stops at the first null, which marks the end
                    // of the archive. Directories are dropped and a leading '/' is trimmed, so
                    // names compare relative to the folder.
                    var names = Enumerable.Range(0, 100).Select(_ => tar.GetNextEntry()).TakeWhile(e => e != null)
                        .Where(e => !e.IsDirectory).Select(e => e.Name.TrimStart('/')).OrderBy(n => n).ToArray();
                    Assert.Equal(new[] { "a.txt", "sub/b.txt" }, names);
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
