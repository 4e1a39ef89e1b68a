using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Tar;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.Configuration;
using TORVOVO.DataPipeline.App.Services;
using TORVOVO.DataPipeline.App.Services.BdpPackage;
using Xunit;

namespace DataPipeline.Tests
{
    public class DataPipelineTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DataPipelineTests_" + Guid.NewGuid().ToString("N"));

        public DataPipelineTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task ChannelServiceRefreshHoldsTheOnePrintChannelAndHandsOutClones()
        {
            var service = new ChannelService();
            await service.RefreshAsync();

            Assert.Equal(1u, service.MaxChannelCount);
            Assert.True(service.EnableTemplateOverrideByRow);
            var config = service.GetChannelConfig(1000);
            Assert.NotNull(config);
            Assert.NotSame(config, service.GetChannelConfig(1000));
            Assert.Single(service.ChannelConfigs);
            Assert.Null(service.GetChannelConfig(1));
        }

        [Fact]
        public void ChannelDescriptionShowsTheWatchFolderOfItsConfig()
        {
            var config = new SolriVia.ChannelConfig("PrintChannel") { ChannelId = 1000, WatchFolderPath = Path.Combine(_folder, "Incoming") };

            var channel = new ChannelViewModel(new ChannelService(), new ChannelConfigExDto(config, false));

            Assert.Equal("Incoming", channel.ChannelStatusDescription);
        }

        [Fact]
        public void ConfigFileNameKeepsTheDisplayNameAndShortId()
        {
            var fileName = DataPipelinePathHelper.BuildConfigFileName(" Line_1/ cables ", "0A1b2C3d");

            Assert.Equal("Line_1 cables_0A1b2C3d.xml", fileName);
            Assert.True(DataPipelinePathHelper.TryParseConfigFileName(Path.GetFileNameWithoutExtension(fileName), out var name, out var id));
            Assert.Equal("Line_1 cables", name);
            Assert.Equal("0a1b2c3d", id);
            Assert.False(DataPipelinePathHelper.TryParseConfigFileName("Line 1_0A1b2C3", out _, out _));
            Assert.True(DataPipelinePathHelper.TryParseConfigFileName("_0a1b2c3d", out _, out _));
        }

        [Fact]
        public void BdpPackageHoldsTheConfigTemplatesAndTheirHashes()
        {
            var configPath = Path.Combine(_folder, "Channel_0a1b2c3d.xml");
            File.WriteAllText(configPath, "<ChannelConfig />");
            var templatePath = Path.Combine(_folder, "cables.bwt");
            File.WriteAllBytes(templatePath, new byte[] { 1, 2, 3 });
            var packagePath = Path.Combine(_folder, "out", "Channel.bdp");

            new BdpPackageService().CreatePackage(new BdpPackageSource { ChannelConfigFilePath = configPath, TemplateFilePaths = new[] { templatePath } }, packagePath);

            var entries = ReadTar(packagePath);
            Assert.Equal(new[] { "bradyid", "manifest.md5", "ChannelConfig.xml", "templates/cables.bwt" }, entries.Keys.ToArray());
            Assert.Equal("<ChannelConfig />", Encoding.UTF8.GetString(entries["ChannelConfig.xml"]));
            var manifest = Encoding.UTF8.GetString(entries["manifest.md5"]).Split('\n');
            Assert.Equal(new[]
            {
                Md5(entries["bradyid"]) + " bradyid",
                Md5(entries["ChannelConfig.xml"]) + " ChannelConfig.xml",
                Md5(new byte[] { 1, 2, 3 }) + " templates/cables.bwt",
            }, manifest);
        }

        [Fact]
        public void BdpPackageIsNotWrittenWhenATemplateIsMissing()
        {
            var configPath = Path.Combine(_folder, "Channel.xml");
            File.WriteAllText(configPath, "<ChannelConfig />");
            var packagePath = Path.Combine(_folder, "Channel.bdp");

            Assert.Throws<FileNotFoundException>(() => new BdpPackageService().CreatePackage(
                new BdpPackageSource { ChannelConfigFilePath = configPath, TemplateFilePaths = new[] { Path.Combine(_folder, "gone.bwt") } }, packagePath));
            Assert.False(File.Exists(packagePath));
        }

        private static Dictionary<string, byte[]> ReadTar(string path)
        {
            var entries = new Dictionary<string, byte[]>();
            using (var stream = File.OpenRead(path))
            using (var tar = new TarInputStream(stream, Encoding.UTF8))
            {
                TarEntry entry;
                while ((entry = tar.GetNextEntry()) != null)
                {
                    using (var content = new MemoryStream())
                    {
                        tar.CopyEntryContents(content);
                        entries.Add(entry.Name, content.ToArray());
                    }
                }
            }

            return entries;
        }

        private static string Md5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
            }
        }
    }
}
