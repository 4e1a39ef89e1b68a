using System.IO;
using System.Reflection;
using TORVOVO.DataPipeline.App.ChannelSetup;
using TORVOVO.DataPipeline.App.Channels;
using Xunit;

namespace DataPipeline.Tests
{
    public class WatchFolderSettingsTests
    {
        [Fact]
        public void ChannelWithoutConfigGetsTheFirstFileTypeAndNoReprints()
        {
            var vm = new WatchFolderSettingsViewModel { Config = new ChannelConfigExDto(null, false) };

            Assert.Equal("txt", vm.FileExtension);
            Assert.False(vm.ShouldGenerateReprints);
        }

        [Fact]
        public void RelativeFolderSameAsTheOtherIsReportedInsteadOfThrowing()
        {
            // The setters map drives through mpr.dll, which Mono lacks, so both typed folders are put in place directly.
            var vm = new WatchFolderSettingsViewModel();
            foreach (string field in new[] { "_watchFolderPath", "_successFolderPath" })
            {
                typeof(WatchFolderSettingsViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, "labels");
            }

            Assert.NotNull(vm.ValidateWatchAndSuccessFolderPaths());
        }

        [Fact]
        public void WatchFolderMovedOffTheSuccessFolderLetsSaveAgain()
        {
            string successFolder = Path.GetTempPath();
            string watchFolder = Directory.CreateDirectory(Path.Combine(successFolder, "watch")).FullName;
            var vm = new WatchFolderSettingsViewModel { FileExtension = "txt", UseSuccessFolder = true, SuccessFolderPath = successFolder };

            vm.WatchFolderPath = successFolder;
            Assert.False(vm.SaveChangesCommand.CanExecute(null));
            vm.WatchFolderPath = watchFolder;

            Assert.True(vm.SaveChangesCommand.CanExecute(null));
        }
    }
}
