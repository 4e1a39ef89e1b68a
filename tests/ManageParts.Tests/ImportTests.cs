using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PrintEngine.LabelPartsDB;
using TORVOVO.ManageParts.App;
using TORVOVO.ManageParts.App.Services;
using TORVOVO.ManageParts.App.SharedControls;
using TORVOVO.ManageParts.App.ViewModels;
using TORVOVO.Presentation;
using Xunit;

namespace ManageParts.Tests
{
    /// <summary>
    /// Custom parts import (ImportViewModel), run as the progress dialog runs it once it is shown (DoImport), with the
    /// user's Skip and Replace answers for a part whose name is taken. The dialog and its content are WPF: a stand-in
    /// dialog takes their place (its content is never read by the import's steps).
    /// </summary>
    public class ImportTests : IDisposable
    {
        private readonly TestLocator _locator = new TestLocator();
        private readonly Messages _messages = new Messages();
        private readonly string _customPartsFile;
        private readonly LabelPartInfo _existing;

        public ImportTests()
        {
            _customPartsFile = Path.Combine(_locator.Folder, "CustomParts.xml");
            var customParts = new CustomPartsDatabase(_customPartsFile);
            // The width marks the existing part: 10000 after the import means it was kept, and
            // 20000 means it was replaced.
            _existing = new LabelPartInfo { Id = Guid.NewGuid(), Name = "Cable Tag", Width = 10000 };
            customParts.Parts.Add(_existing);
            customParts.Save();
            customParts.Load();

            var settings = new ApplicationSettings("ManagePartsTests") { HasImportedLabelMark5Parts = true, HasImportedLabelMark6Parts = true };
            _locator.Kernel.Bind<CustomPartsDatabase>().ToConstant(customParts);
            _locator.Kernel.Bind<PartsDatabase>().ToConstant(new PartsDatabase());
            _locator.Kernel.Bind<ApplicationSettings>().ToConstant(settings);
            _locator.Kernel.Bind<IApplicationMessageService>().ToConstant(_messages);
            _locator.Kernel.Bind<PartListsManager>().ToConstant(new PartListsManager(_locator.Folder));
        }

        public void Dispose() => _locator.Dispose();

        /// <summary>
        /// Every call writes to the same import.xml, so a later call in a test overwrites the
        /// earlier file.
        /// </summary>
        private string ImportFile(params LabelPartInfo[] parts)
        {
            var path = Path.Combine(_locator.Folder, "import.xml");
            var database = new CustomPartsDatabase(path);
            foreach (var part in parts)
            {
                database.Parts.Add(part);
            }
            database.Save();
            return path;
        }

        /// <summary>
        /// ImportFilePaths and DoImport are non-public. If either is renamed, GetProperty or
        /// GetMethod returns null and the test fails at run time with a NullReferenceException, not
        /// at compile time.
        /// </summary>
        private static void Import(ImportViewModel import, params string[] files)
        {
            typeof(ImportViewModel).GetProperty("ImportFilePaths", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(import, files);
            typeof(ImportViewModel).GetMethod("DoImport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(import, null);
        }

        private CustomPartsViewModel LoadedCustomParts()
        {
            var view = new CustomPartsViewModel();
            view.LoadParts();
            view.Import.ProgressDialog = new StandInDialog();
            return view;
        }

        /// <summary>
        /// Read through a fresh database so each check sees the file, not the bound instance.
        /// </summary>
        private IEnumerable<LabelPartInfo> SavedParts()
        {
            var saved = new CustomPartsDatabase(_customPartsFile);
            saved.Load();
            return saved.Parts;
        }

        [Fact]
        public void ANameClashWaitsForTheUserAndSkipKeepsTheExistingPart()
        {
            var view = LoadedCustomParts();
            // "CABLE TAG" differs from the existing "Cable Tag" only in case, and the import still
            // treats it as a clash.
            var clash = new LabelPartInfo { Id = Guid.NewGuid(), Name = "CABLE TAG", Width = 20000 };
            var added = new LabelPartInfo { Id = Guid.NewGuid(), Name = "Wire Marker" };

            Import(view.Import, ImportFile(clash, added));

            // Nothing is written while the clash is open.
            Assert.True(view.Import.HasConflicts);
            Assert.False(string.IsNullOrEmpty(view.Import.CurrentConflict));
            // "Wire Marker", which comes after the clash in the file, is not written yet either.
            Assert.Single(SavedParts());

            view.Import.SkipCommand.Execute(null);

            Assert.False(view.Import.HasConflicts);
            Assert.True(view.Import.IsComplete);
            Assert.Equal(new[] { "Cable Tag", "Wire Marker" }, SavedParts().Select(p => p.Name).OrderBy(n => n));
            // Width 10000 shows that Skip kept the existing part and dropped the imported one.
            Assert.Equal(10000, SavedParts().Single(p => p.Name == "Cable Tag").Width);
            Assert.Contains(view.ItemsSource, item => item.PartName == "Wire Marker");
            Assert.True(view.Import.DialogResult);
            // Only the completion message was shown, with no error before it.
            Assert.Equal(new[] { TORVOVO.ManageParts.App.Resources.LocalizedResources.ImportProgress_CompletedText }, _messages.Shown);
        }

        [Fact]
        public void ReplaceTakesTheImportedPartInPlaceOfTheExistingOne()
        {
            var view = LoadedCustomParts();
            // With Replace, the imported part's lower-case name is the one listed afterwards.
            var clash = new LabelPartInfo { Id = Guid.NewGuid(), Name = "cable tag", Width = 20000 };

            Import(view.Import, ImportFile(clash));
            view.Import.ReplaceCommand.Execute(null);

            Assert.Equal(1, view.Import.Progress);
            var saved = SavedParts().ToArray();
            // A single part holding width 20000: the import replaced the existing part instead of
            // adding a second one.
            Assert.Equal(new[] { 20000 }, saved.Select(p => p.Width));
            Assert.Equal("cable tag", view.ItemsSource.Single().PartName);
        }

        [Fact]
        public void SkippingTheOnlyPartImportsNothingAndAnUnreadableFileIsReported()
        {
            var view = LoadedCustomParts();
            Import(view.Import, ImportFile(new LabelPartInfo { Id = Guid.NewGuid(), Name = "Cable Tag" }));
            view.Import.SkipCommand.Execute(null);

            // When every part is skipped, the run reports nothing imported rather than completion.
            Assert.Equal(new[] { TORVOVO.ManageParts.App.Resources.LocalizedResources.ImportProgress_NoItemsImported }, _messages.Shown);
            Assert.Single(SavedParts());

            _messages.Shown.Clear();
            var broken = Path.Combine(_locator.Folder, "broken.xml");
            // Truncated XML that the database cannot parse.
            File.WriteAllText(broken, "<Parts");
            Import(view.Import, broken);

            // The read error comes first, with the file's path, and the nothing-imported message
            // follows it.
            Assert.Equal(new[] { $"Could not read file '{broken}'", TORVOVO.ManageParts.App.Resources.LocalizedResources.ImportProgress_NoItemsImported }, _messages.Shown);
        }

        [Fact]
        public void AFileWithNoPartsDoesNotStopTheFilesAfterIt()
        {
            var view = LoadedCustomParts();
            var empty = Path.Combine(_locator.Folder, "empty.xml");
            // A file that exists but holds no parts.
            new CustomPartsDatabase(empty).Save();

            Import(view.Import, empty, ImportFile(new LabelPartInfo { Id = Guid.NewGuid(), Name = "Wire Marker" }));

            Assert.Equal(new[] { "Cable Tag", "Wire Marker" }, SavedParts().Select(p => p.Name).OrderBy(n => n));
        }

        private sealed class StandInDialog : IModalDialog<ImportProgressDialog>
        {
            public ImportProgressDialog DialogContent => null;

            public string Title { get; set; }

            public bool? DialogResult { get; set; }

            /// <summary>
            /// Gives back whatever result the import set, without waiting for the user.
            /// </summary>
            public bool? ShowDialog() => DialogResult;

            public void Close()
            {
            }
        }

        private sealed class Messages : IApplicationMessageService
        {
            /// <summary>
            /// Messages and errors go into one list, so a test can check both their text and their
            /// order.
            /// </summary>
            public readonly List<string> Shown = new List<string>();

            public void ShowMessage(object sender, string message) => Shown.Add(message);

            public void ShowError(object sender, string message) => Shown.Add(message);

            public bool? ShowQuestion(object sender, string message) => true;

            public string[] OpenFileDialog(string filter, bool multiselect) => new string[0];
        }
    }
}
