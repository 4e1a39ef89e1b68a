using System;
using System.IO;
using System.Linq;
using PrintEngine.LabelPartsDB;
using TORVOVO.ManageParts.App;
using TORVOVO.ManageParts.App.Services;
using TORVOVO.ManageParts.App.ViewModels;
using Xunit;

namespace ManageParts.Tests
{
    /// <summary>
    /// The custom parts list as its page runs it: the header box checks every part, Delete removes the checked parts
    /// from CustomParts.xml, and a row's Edit hands that part to the menu's editor.
    /// </summary>
    public class CustomPartsListTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own locator, folder
        /// and CustomParts.xml, and disposes them after.
        /// </summary>
        private readonly TestLocator _locator = new TestLocator();
        private readonly string _customPartsFile;

        public CustomPartsListTests()
        {
            _customPartsFile = Path.Combine(_locator.Folder, "CustomParts.xml");
            var customParts = new CustomPartsDatabase(_customPartsFile);
            foreach (var name in new[] { "Cable Tag", "Wire Marker", "Panel Label" })
            {
                customParts.Parts.Add(new LabelPartInfo { Id = Guid.NewGuid(), Name = name });
            }
            // The parts are saved, then read back, so the instance bound below holds them as the
            // file stores them.
            customParts.Save();
            customParts.Load();

            _locator.Kernel.Bind<CustomPartsDatabase>().ToConstant(customParts);
            _locator.Kernel.Bind<PartsDatabase>().ToConstant(new PartsDatabase());
            _locator.Kernel.Bind<ApplicationSettings>().ToConstant(new ApplicationSettings("ManagePartsTests") { HasImportedLabelMark5Parts = true, HasImportedLabelMark6Parts = true });
            _locator.Kernel.Bind<IApplicationMessageService>().ToConstant(new YesMessages());
            _locator.Kernel.Bind<PartListsManager>().ToConstant(new PartListsManager(_locator.Folder));
        }

        public void Dispose() => _locator.Dispose();

        [Fact]
        public void CheckAllThenDeleteSavesOnlyTheUncheckedPartAndEditHandsOnTheRow()
        {
            var list = new CustomPartsViewModel();
            list.LoadParts();
            // Delete stays disabled while no part is checked.
            Assert.False(list.DeleteCommand.CanExecute(null));

            // The header box flips AreAllSelected before its command runs.
            list.AreAllSelected = true;
            list.CheckUnCheckAllCommand.Execute(null);
            Assert.All(list.ItemsSource, part => Assert.True(part.IsChecked));

            var kept = list.ItemsSource.Single(part => part.PartName == "Wire Marker");
            kept.IsChecked = false;
            // Unchecking a single part clears the header box.
            Assert.False(list.AreAllSelected);

            list.DeleteCommand.Execute(null);

            // A fresh database reads the file, so this checks what Delete saved and not the bound
            // in-memory list.
            var saved = new CustomPartsDatabase(_customPartsFile);
            saved.Load();
            Assert.Equal(new[] { "Wire Marker" }, saved.Parts.Select(part => part.Name));
            Assert.Equal(new[] { kept }, list.ItemsSource);

            PartViewModel edited = null;
            // OnEditAction returns the handler rather than being it. The handler given here
            // records whichever row view model it receives.
            list.OnEditAction = () => part => edited = part;
            // The command takes the model as its parameter, yet the handler must get the row
            // itself.
            kept.EditCommand.Execute(kept.Model);
            Assert.Same(kept, edited);
        }

        private sealed class YesMessages : IApplicationMessageService
        {
            public void ShowMessage(object sender, string message)
            {
            }

            public void ShowError(object sender, string message)
            {
            }

            /// <summary>
            /// Every question is answered yes, so any confirmation asked before a delete goes
            /// ahead.
            /// </summary>
            public bool? ShowQuestion(object sender, string message) => true;

            public string[] OpenFileDialog(string filter, bool multiselect) => new string[0];
        }
    }
}
