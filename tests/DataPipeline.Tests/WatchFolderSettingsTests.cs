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
    }
}
