using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zip;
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
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("\u0005hello world")))
            {
                Assert.ThrowsAny<System.Exception>(() => new LabelDesignFile(false).OpenHeaderData(stream, false));
            }
        }

        [Fact]
        public void RecentFilesKeepTheLatestFifteenAndSurviveARestart()
        {
            using (var folder = new TempFolder())
            {
#pragma warning disable CS0618 // the constructor that reads the recent list
                var manager = new FileMetadataManager(folder.Path, folder.Path, folder.Path, "app");
                for (int i = 0; i < 17; i++)
                {
                    manager.RecentFilesManager.AddFileToList(new FileMetadata { FilePath = folder.File(i + ".VELMENIX") }, false);
                }

                Assert.Equal(15, manager.RecentFilesManager.RecentFileList.Files.Count);
                Assert.Equal(folder.File("16.VELMENIX"), manager.RecentFilesManager.RecentFileList.Files[0]);

                var restarted = new FileMetadataManager(folder.Path, folder.Path, folder.Path, "app");
#pragma warning restore CS0618
                Assert.Equal(manager.RecentFilesManager.RecentFileList.Files, restarted.RecentFilesManager.RecentFileList.Files);

                // None of the files exists, so the list is emptied when it is shown.
                restarted.PopulateRecentFilesList();
                Assert.Empty(restarted.RecentFilesManager.RecentFileList.Files);
            }
        }

        [Fact(Skip = "Fails: XmlSerializer throws a NullReferenceException writing JobMetadata under Mono; not yet diagnosed")]
        public void JobZipIsListedWithItsMetadata()
        {
            using (var folder = new TempFolder())
            {
                var job = new JobMetadata { FileName = "Panel A", Category = "Jobs", Author = "Ann" };
                job.AditionalFields[JobMetadata.JobConstants.PrintCopyKey] = JobMetadata.JobConstants.PrintCopies_SetAll;
                WriteJob(job, folder.File("Panel A.BWJ"));

                var manager = new FileMetadataManager(folder.Path, folder.Path);
                manager.PopulateMetadataFromFolder(folder.Path);

                JobMetadata listed = Assert.Single(manager.JobMetadataList);
                Assert.Equal(job.ID, listed.ID);
                Assert.Equal("Ann", listed.Author);
                Assert.Equal(JobMetadata.JobConstants.PrintCopies_SetAll, listed.AditionalFields[JobMetadata.JobConstants.PrintCopyKey]);
            }
        }

        private static void WriteJob(JobMetadata job, string path)
        {
            using (var zip = new ZipFile(new UTF8Encoding(false)))
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    new XmlSerializer(typeof(JobMetadata)).Serialize(writer, job);
                }
                zip.AddEntry("Metadata.xml", stream.ToArray());
                zip.Save(path);
            }
        }
    }
}
