using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using PrintEngine.Printing;
using TORVOVO.BatchPrint.App;
using TORVOVO.Common.Components;
using Xunit;

namespace BatchPrint.Tests
{
    // Job 4: a job package (.BWJ) saved as the save page saves it and opened as the open page opens it.
    public class JobPackageTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty folder,
        /// which Dispose removes.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "bp-tests-" + Guid.NewGuid().ToString("N"));

        public JobPackageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // An IOException, such as one from a file still held open, leaves the folder behind
            // instead of failing the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void NewJobIsSavedAndOpenedWithItsFilesAndQuantities()
        {
            // A new job tab's model (JobContainerViewModel.AddNewJob names it), one file, the "set all"
            // quantity (JobView's radio button and PrintQuantityForAllChanged), then what SaveJob sets.
            var job = new JobModel();
            job.JobMetadata.FileName = "Print Job 1";
            // Nothing is written at OriginalFilePath, so the label file is absent when the job is
            // opened. The last assertion relies on that.
            var file = new JobFileItem { FileName = "Panel", OriginalFilePath = Path.Combine(_folder, "gone.VELMENIX"), ApplicationName = "Custom", Quantity = 3 };
            file.PrintOptions.LabelCopies = 3;
            file.PrintOptions.Collate = true;
            file.PrintOptions.LabelsToPrint = LabelsToPrint.Range;
            // Start is after end on purpose: the package keeps the range as given, and the test
            // reads back 4 and 2 unchanged.
            file.PrintRange.StartLabel = 4;
            file.PrintRange.EndLabel = 2;
            job.JobMetadata.Files.Add(file);
            job.JobMetadata.AditionalFields[JobMetadata.JobConstants.PrintQuantityKey] = "3";
            job.JobMetadata.AditionalFields[JobMetadata.JobConstants.PrintCopyKey] = JobMetadata.JobConstants.PrintCopies_SetAll;
            job.JobMetadata.Application = "BatchPrint";
            // The date is stored as text in the invariant "F" pattern, which keeps seconds, so
            // LastSaveDateTime must parse back to exactly the same moment.
            job.JobMetadata.LastSaveDate = new DateTime(2026, 12, 1, 8, 30, 0).ToString("F", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            job.JobMetadata.FilePath = Path.Combine(_folder, "Print Job 1.BWJ");

            var manager = new JobPackManager();
            manager.Save(job.JobMetadata);

            // The package was moved: it opens under the path where it is found.
            string moved = Path.Combine(_folder, "Moved.BWJ");
            // The file is moved after saving, so the FilePath read back must come from where it
            // was opened, not from the saved metadata.
            File.Move(job.JobMetadata.FilePath, moved);
            JobMetadata opened = manager.Open(moved);

            Assert.Equal(job.JobMetadata.ID, opened.ID);
            Assert.Equal(moved, opened.FilePath);
            Assert.Equal("Print Job 1", opened.FileName);
            // Author is never set, yet it reads back as an empty string, not null.
            Assert.Equal(string.Empty, opened.Author);
            Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0), opened.LastSaveDateTime);
            Assert.Equal("3", opened.AditionalFields[JobMetadata.JobConstants.PrintQuantityKey]);
            Assert.Equal(JobMetadata.JobConstants.PrintCopies_SetAll, opened.AditionalFields[JobMetadata.JobConstants.PrintCopyKey]);
            JobFileItem read = Assert.Single(opened.Files);
            Assert.Equal(file.ID, read.ID);
            Assert.Equal(file.OriginalFilePath, read.OriginalFilePath);
            Assert.Equal(3, read.Quantity);
            Assert.Equal(LabelsToPrint.Range, read.PrintOptions.LabelsToPrint);
            Assert.True(read.PrintOptions.Collate);
            Assert.Equal(4, read.PrintRange.StartLabel);
            Assert.Equal(2, read.PrintRange.EndLabel);
            // The label file is gone from disk: it stays unopened, and the job leaves it out.
            Assert.Null(read.LabelDesignFile);
        }

        [Fact]
        public void WhatIsNotAJobPackageOpensAsNothing()
        {
            // Open returns null in all three cases: a missing file, a file that is not a zip, and
            // a zip without the metadata entry. None of them throws.
            var manager = new JobPackManager();
            Assert.Null(manager.Open(Path.Combine(_folder, "missing.BWJ")));

            string notZip = Path.Combine(_folder, "text.BWJ");
            File.WriteAllText(notZip, "not a package");
            Assert.Null(manager.Open(notZip));

            string noMetadata = Path.Combine(_folder, "empty.LMJ");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("Other.xml", Encoding.UTF8.GetBytes("<x/>"));
                zip.Save(noMetadata);
            }
            Assert.Null(manager.Open(noMetadata));
        }

        [Fact]
        public void LockedPackageIsReadableButOnlyRewrittenAfterUnlocking()
        {
            var metadata = new JobMetadata { FileName = "Locked", Application = "BatchPrint", FilePath = Path.Combine(_folder, "Locked.BWJ") };
            var manager = new JobPackManager();
            manager.Save(metadata);

            // As an open tab holds it (OpenJobs, SaveJob).
            JobFileLocker.Instance.LockJobFile(metadata.FilePath);
            try
            {
                // The lock still lets the package be opened for reading, but another writer gets
                // an IOException.
                Assert.Equal(metadata.ID, manager.Open(metadata.FilePath).ID);
                Assert.ThrowsAny<IOException>(() => File.WriteAllText(metadata.FilePath, "other writer"));
            }
            finally
            {
                // The lock lives in a shared singleton. Releasing it in finally keeps a failed
                // assertion from leaving the file locked for the Save below and for Dispose.
                JobFileLocker.Instance.UnLockJobFile(metadata.FilePath);
            }

            metadata.FileName = "Unlocked";
            manager.Save(metadata);
            Assert.Equal("Unlocked", manager.Open(metadata.FilePath).FileName);
        }

        [Fact]
        public void OpenPageListsRecentJobsCategoriesAndSearches()
        {
            // The list behind the open and delete pages (OpenJobsViewModel, DeleteJobsViewModel).
            var model = new ItemModel<JobItem, JobMetadata>();
            model.AllItems.Add(Item("Pipes", "Plant", "2026-01-02", keywords: "valve"));
            model.AllItems.Add(Item("Panels", "Office", "2026-03-04"));
            // An unparseable date and a lower-case category give sorting and filtering their edge
            // cases.
            model.AllItems.Add(Item("Cables", "plant", "not a date"));

            // Newest first by LastSaveDate; the entry whose date cannot be parsed comes last.
            model.SetRecent();
            Assert.Equal(new[] { "Panels", "Pipes", "Cables" }, model.DisplayItems.Select(x => x.Metadata.FileName));

            // Category matching ignores case: "PLANT" picks both "Plant" and "plant".
            model.CurrentCategory = "PLANT";
            model.SetByCategory();
            Assert.Equal(new[] { "Pipes", "Cables" }, model.DisplayItems.Select(x => x.Metadata.FileName));

            model.DisplayItems[1].IsChecked = true;
            Assert.Equal("Cables", Assert.Single(model.SelectedItems).Metadata.FileName);

            // Search ignores case and matches keywords, since no name contains "valve". Afterwards
            // no item counts as selected, though "Cables" was checked.
            model.SetBySearch("VALVE");
            Assert.Equal("Pipes", Assert.Single(model.DisplayItems).Metadata.FileName);
            Assert.Empty(model.SelectedItems);
            // Blank search text shows no items, not all of them.
            model.SetBySearch("  ");
            Assert.Empty(model.DisplayItems);
        }

        private static JobItem Item(string name, string category, string lastSave, string keywords = "")
        {
            return new JobItem { Metadata = new JobMetadata { FileName = name, Category = category, LastSaveDate = lastSave, Keywords = keywords } };
        }
    }
}
