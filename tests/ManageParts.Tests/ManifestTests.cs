using TORVOVO.Core.Application;
using TORVOVO.ManageParts.App;
using Xunit;

namespace ManageParts.Tests
{
    public class ManifestTests
    {
        /// <summary>The shell lists the app from its MWApp.xml and activates the add-in whose [AddIn] name is that id.</summary>
        [Fact]
        public void TheManifestBesideTheAddInNamesTheAddIn()
        {
            var folder = System.AppDomain.CurrentDomain.BaseDirectory;

            var info = ApplicationInfo.Load(folder, "en-US");

            Assert.Equal(ManagePartsApp.APPLICATION_ID, info.Id);
            Assert.Equal("Application", info.ApplicationType);
        }
    }
}
