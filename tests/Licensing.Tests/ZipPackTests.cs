using System.IO;
using System.Text;
using Ionic.Zip;
using TORVOVO.Licensing.Presentation;
using Xunit;

namespace Licensing.Tests
{
    public class ZipPackTests
    {
        [Fact]
        public void ExtractsTheEntryButNoFileOutsideTheTargetFolder()
        {
            // A folder unique to each run, so files left by another run cannot decide the checks
            // on the escaped file.
            var root = Path.Combine(Path.GetTempPath(), "zippack-" + System.Guid.NewGuid().ToString("N"));
            // The target sits two levels below root. Once its "app/" prefix is dropped, the
            // escaping entry would resolve to root/escaped.txt.
            var target = Path.Combine(root, "addins", "app");
            Directory.CreateDirectory(root);
            try
            {
                var stream = new MemoryStream();
                using (var zip = new ZipFile())
                {
                    zip.AddEntry("app/bin/app.dll", Encoding.UTF8.GetBytes("binary"));
                    zip.AddEntry("app/../../escaped.txt", Encoding.UTF8.GetBytes("outside"));
                    zip.AddEntry("pack.xml", Encoding.UTF8.GetBytes("<Pack><Item Entry=\"app\" /></Pack>"));
                    zip.Save(stream);
                }

                // The archive keeps the escaping name as it is.
                stream.Position = 0;
                using (var check = ZipFile.Read(stream))
                    Assert.Contains(check.Entries, e => e.FileName == "app/../../escaped.txt");

                using (var pack = new ZipPack(stream))
                {
                    pack.ExtractFiles("app", target);

                    Assert.Equal("binary", File.ReadAllText(Path.Combine(target, "bin", "app.dll")));
                    Assert.False(File.Exists(Path.Combine(root, "escaped.txt")));
                    // The search covers the whole tree under root, so a copy written anywhere
                    // below it, including inside the target, fails the test.
                    Assert.Empty(Directory.GetFiles(root, "escaped.txt", SearchOption.AllDirectories));
                    Assert.Equal("Pack", pack.GetPackMetadata().Document.Root.Name.LocalName);
                }
            }
            finally
            {
                // Removes the whole tree even when an assertion has failed.
                Directory.Delete(root, true);
            }
        }
    }
}
