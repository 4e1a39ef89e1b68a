using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zip;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using TORVOVO.Common.Components;
using Xunit;

namespace CommonComponents.Tests
{
    // Jobs 2 and 3: the label file header, the recent files list and the .BWJ job zip.
    public class LabelFileAndMetadataTests
    {
        [Fact]
        public void NotALabelFileIsRefused()
        {
            // In the length-prefixed form that Version1Header writes, the leading 5 would make
            // "hello" the header tag, which is not the label file tag.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("\u0005hello world")))
            {
                // ThrowsAny accepts any exception type, so which one is thrown is not pinned here.
                Assert.ThrowsAny<System.Exception>(() => new LabelDesignFile(false).OpenHeaderData(stream, false));
            }
        }

        [Fact]
        public void Version1HeaderIsReadWithItsPartNameMended()
        {
            // A version-1 file's header is read alone (no design thumbnail, so no WPF type is loaded),
            // then made into the file's metadata as FileMetadataManager does.
            string part = new LabelPartInfo { Name = "Cable label (M21-750-499)" }.GetBasicDataXmlString();
            var file = new LabelDesignFile(false);

            file.OpenHeaderData(Version1Header("PartInfo", part, "Name", "Panel", "Author", "Ann"), true);
            FileMetadata metadata = LabelDesignFile.CreateFileMetadataFromLabelFile(file);

            Assert.Equal("Panel", metadata.FileName);
            Assert.Equal("Ann", metadata.Author);
            Assert.Equal("M21-750-499", metadata.PartInfo.Name);
            // The stream carried no file id, yet the header has one after reading.
            Assert.True(file.HeaderData.ContainsKey(LabelDesignFile.HeaderKeyLabelDesignFileId));
            // Without PartInfo, opening with false throws FileLoadException.
            Assert.Throws<FileLoadException>(() => new LabelDesignFile(false).OpenHeaderData(Version1Header("Name", "Panel"), false));
        }

        private static MemoryStream Version1Header(params string[] keysAndValues)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // BinaryWriter writes each string with a length prefix followed by UTF-8 text, and the
            // tag comes first.
            writer.Write("brcudfbin");
            // The pair count is written as a 4-byte Int32. An odd number of items would count one
            // short yet still write the last one.
            writer.Write(keysAndValues.Length / 2);
            foreach (string text in keysAndValues)
            {
                writer.Write(text);
            }
            writer.Flush();
            // Rewound so the reader starts at the tag.
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void RecentFilesKeepTheLatestFifteenAndSurviveARestart()
        {
            using (var folder = new TempFolder())
            {
#pragma warning disable CS0618 // the constructor that reads the recent list
                // The constructor marked obsolete is the one that loads the saved recent list, so
                // both managers use it.
                var manager = new FileMetadataManager(folder.Path, folder.Path, folder.Path, "app");
                // Seventeen adds against a cap of fifteen: the two oldest, 0 and 1, drop off, and
                // 16 comes first.
                for (int i = 0; i < 17; i++)
                {
                    manager.RecentFilesManager.AddFileToList(new FileMetadata { FilePath = folder.File(i + ".VELMENIX") }, false);
                }

                Assert.Equal(15, manager.RecentFilesManager.RecentFileList.Files.Count);
                Assert.Equal(folder.File("16.VELMENIX"), manager.RecentFilesManager.RecentFileList.Files[0]);

                // A second manager on the same folders stands for a restart and must read the same
                // list in the same order.
                var restarted = new FileMetadataManager(folder.Path, folder.Path, folder.Path, "app");
#pragma warning restore CS0618
                Assert.Equal(manager.RecentFilesManager.RecentFileList.Files, restarted.RecentFilesManager.RecentFileList.Files);

                // None of the files exists, so the list is emptied when it is shown.
                restarted.PopulateRecentFilesList();
                Assert.Empty(restarted.RecentFilesManager.RecentFileList.Files);
            }
        }

        [Fact]
        public void SavedJobIsListedAndItsMetadataRewrittenOnACategoryRename()
        {
            using (var folder = new TempFolder())
            {
                // As BatchPrint's save: the job zip is written, then handed to the manager. WriteXml
                // needs FileName, FilePath, Author, Keywords, Category and Application set.
                var job = new JobMetadata
                {
                    FileName = "Panel A", FilePath = folder.File("Panel A.BWJ"), Category = "Jobs",
                    Author = "Ann", Keywords = string.Empty, Application = "BatchPrint",
                };
                // An additional field is set to show that the rename keeps it.
                job.AditionalFields[JobMetadata.JobConstants.PrintCopyKey] = JobMetadata.JobConstants.PrintCopies_SetAll;
                WriteJob(job, job.FilePath);
                var manager = new FileMetadataManager(folder.Path, folder.Path);
                // The manager lists the very instance passed in, not a copy, as Assert.Same
                // checks.
                manager.AddNewFileMetadata(job);
                Assert.Same(job, Assert.Single(manager.JobMetadataList));

                // The rename rewrites the job's Metadata.xml through the manager's own writer.
                string error = null;
                Assert.True(manager.RenameCategory("Jobs", "Panels", ref error));

                // Read back as the folder scan does (FileMetadataManager.ProcessFile; that method
                // itself is not compiled by Mono's JIT: it reads OpenControlsViewModel's folders, a
                // class with WPF-typed fields).
                JobMetadata read = ReadJob(job.FilePath);
                Assert.Equal(job.ID, read.ID);
                Assert.Equal("Panels", read.Category);
                Assert.Equal("Ann", read.Author);
                Assert.Equal(JobMetadata.JobConstants.PrintCopies_SetAll, read.AditionalFields[JobMetadata.JobConstants.PrintCopyKey]);
            }
        }

        [Fact]
        public void CopiedMetadataKeepsItsThumbnailWhenTheSourceDropsIt()
        {
            var source = new FileMetadata { FilePath = "Panel.VELMENIX", LabelThumbnail = new MemoryStream(new byte[] { 1, 2, 3 }) };
            var copy = new FileMetadata();
            // CopyTo must give the copy a stream of its own for it to outlive the source's
            // removal.
            source.CopyTo(copy);

            source.RemoveLabelThumbnail();

            // The copy held the same stream before, so this read threw ObjectDisposedException.
            copy.LabelThumbnail.Position = 0;
            Assert.Equal(1, copy.LabelThumbnail.ReadByte());
        }

        [Fact]
        public void JobFileOptionsAreReadBackAsSavedInAnotherCulture()
        {
            var job = new JobMetadata
            {
                FileName = "Panel A", FilePath = "Panel A.BWJ", Category = "Jobs",
                Author = "Ann", Keywords = string.Empty, Application = "BatchPrint",
            };
            var file = new JobFileItem { FileName = "Panel A", OriginalFilePath = "Panel A.VELMENIX", ApplicationName = "app", Quantity = 1 };
            file.PrintOptions.PrintAdjustmentHorizontal = 0.5;
            file.PrintOptions.DefaultPrinterPartAdjustmentRotation = 90;
            // The setting is flipped from its default so that a value which was not read back
            // cannot pass by chance.
            file.PrintOptions.PostPrintUsePrinterSettings = !file.PrintOptions.PostPrintUsePrinterSettings;
            job.Files.Add(file);

            // Saved on a machine that writes "0,5", opened on one that reads "0.5".
            CultureInfo culture = CultureInfo.CurrentCulture;
            var stream = new MemoryStream();
            try
            {
                // Serialized under de-DE and read under en-US, so any culture-dependent number
                // text would fail to read back as 0.5.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                new XmlSerializer(typeof(JobMetadata)).Serialize(stream, job);
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                // Rewound so Deserialize reads the XML just written.
                stream.Position = 0;
                JobFileItem read = Assert.Single(((JobMetadata)new XmlSerializer(typeof(JobMetadata)).Deserialize(stream)).Files);

                Assert.Equal(0.5, read.PrintOptions.PrintAdjustmentHorizontal);
                Assert.Equal(90, read.PrintOptions.DefaultPrinterPartAdjustmentRotation);
                Assert.Equal(file.PrintOptions.PostPrintUsePrinterSettings, read.PrintOptions.PostPrintUsePrinterSettings);
            }
            finally
            {
                // CurrentCulture belongs to the thread. Restoring it in finally keeps a failing
                // assertion from changing the culture for later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        private static void WriteJob(JobMetadata job, string path)
        {
            // UTF8Encoding(false) writes no byte-order mark.
            using (var zip = new ZipFile(new UTF8Encoding(false)))
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before ToArray so all of the XML is flushed into the
                // stream.
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    new XmlSerializer(typeof(JobMetadata)).Serialize(writer, job);
                }
                // This is the entry name that the rename rewrites and ReadJob reads.
                zip.AddEntry("Metadata.xml", stream.ToArray());
                zip.Save(path);
            }
        }

        private static JobMetadata ReadJob(string path)
        {
            using (var zip = new ZipFile(path))
            using (var stream = new MemoryStream())
            {
                zip["Metadata.xml"].Extract(stream);
                // Rewound so Deserialize reads from the start.
                stream.Position = 0;
                return (JobMetadata)new XmlSerializer(typeof(JobMetadata)).Deserialize(stream);
            }
        }
    }
}
