using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using SolriVia;
using SolriVia.Configuration;
using SolriVia.DataMapping;
using Xunit;

namespace SolriVia.Tests
{
    public class ChannelConfigXmlTests
    {
        private const string Ns = "uri://SyriNia/DataAutomation/ChannelConfig/2015-04-24";

        private static XmlSchema LoadSchema()
        {
            // Read from the embedded resource SolriVia.ChannelConfigSchema.xsd. If the resource is
            // renamed, no stream is found and loading the schema fails.
            using (var stream = typeof(ZalvirelConfigSerializer).Assembly.GetManifestResourceStream("SolriVia.ChannelConfigSchema.xsd"))
            {
                return XmlSchema.Read(stream, null);
            }
        }

        private static ZalvirelConfig CreateConfig(string folder)
        {
            var print = new ChannelConfig("PrintChannel")
            {
                ChannelName = "Labels",
                ChannelId = 1,
                ChannelGuid = Guid.NewGuid(),
                IsEnabled = true,
                IsActive = true,
                WatchFolderPath = folder,
                WatchFileFilter = "*.csv",
                TemplatePath = folder,
                TemplateFile = "part.bwt",
                PrinterName = "Printer 1",
                DefaultLabelCount = 2,
                PrinterColumnName = "Printer",
                InputSamplePath = string.Empty,
                InputSampleFile = string.Empty,
            };
            print.FieldMap.Add(new ColumnSource { Name = "Part", Index = 0 }, new EntityTarget("text-1"));

            // The convert channel watches its own "convert" subfolder and sets no ChannelName.
            var convert = new ChannelConfig("ConvertChannel")
            {
                ChannelId = 2,
                IsEnabled = true,
                WatchFolderPath = Path.Combine(folder, "convert"),
                WatchFileFilter = "*.txt",
                ConverterPath = folder,
                ConverterFile = "convert.exe",
                ConverterArguments = "\"$(FilePath)\"",
            };
            return new ZalvirelConfig { print, convert };
        }

        [Fact]
        public void Registrar_WritesConfigListAsMarkup_ReadsItBackBySchema_AndFindsTwoChannelsOnOneFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "solrivia-config-" + Guid.NewGuid().ToString("N"));
            string configPath = Path.Combine(Path.GetTempPath(), "solrivia-config-" + Guid.NewGuid().ToString("N") + ".xml");
            // Registrar.GetInstance is shared across tests, so each channel here uses an id that
            // no other test uses.
            var registrar = Registrar.GetInstance();
            ZalvirelConfig written = CreateConfig(folder);
            written.Single(c => c.XmlTagName == "ConvertChannel").ChannelId = 1101;
            registrar.WriteConfigListAsMarkup(configPath, written.ToList());

            List<ChannelConfig> read = registrar.CreateConfigList(configPath);

            Assert.Equal(2, read.Count);
            var print = read.Single(c => c.XmlTagName == "PrintChannel");
            Assert.Equal("Labels", print.ChannelName);
            Assert.Equal("Printer 1", print.PrinterName);
            Assert.Equal("Printer", print.PrinterColumnName);
            Assert.Equal(2, print.DefaultLabelCount);
            // No ErrorFolderPath was written, yet reading sets it to the watch folder's Error
            // subfolder.
            Assert.Equal(Path.Combine(folder, "Error"), print.ErrorFolderPath);
            Assert.Equal("text-1", print.FieldMap.Single().Target.Key);
            var convert = read.Single(c => c.XmlTagName == "ConvertChannel");
            Assert.Equal("convert.exe", convert.ConverterFile);
            Assert.Equal("\"$(FilePath)\"", convert.ConverterArguments);

            // A second channel on the running convert channel's folder and filter is refused.
            List<uint> ids = registrar.CreateChannelIdList(new[] { convert });
            registrar.StartChannels(ids);
            try
            {
                var other = new ChannelConfig("ConvertChannel")
                {
                    ChannelId = 1102,
                    ChannelName = "Other",
                    IsEnabled = true,
                    WatchFolderPath = convert.WatchFolderPath,
                    WatchFileFilter = convert.WatchFileFilter,
                };
                // A conflict does not throw. The config is disabled and gets exactly one message.
                registrar.CheckChannelForConflicts(new List<ChannelConfig> { other });

                Assert.False(other.IsEnabled);
                Assert.StartsWith("Duplicate watch folder", Assert.Single(other.ConfigMessages));
            }
            finally
            {
                // Teardown runs in finally, so a failed assert does not leave the channel watching
                // its folder.
                registrar.TearDownChannels(ids);
                File.Delete(configPath);
            }
        }

        [Fact]
        public void ConfigMissingConverter_IsRejectedBySchema_AndAMissingConfigFileIsAnArgumentError()
        {
            var serializer = new ZalvirelConfigSerializer();
            XDocument written = serializer.Serialize(CreateConfig(Path.GetTempPath()));
            // Dropping every Converter element makes the convert channel invalid against the
            // schema.
            written.Descendants(XName.Get("Converter", Ns)).Remove();

            Assert.Throws<XmlSchemaValidationException>(() => serializer.Deserialize(written, LoadSchema()));

            string missing = Path.Combine(Path.GetTempPath(), "solrivia-missing-" + Guid.NewGuid().ToString("N") + ".xml");
            // A missing file is an ArgumentException that names the path.
            var error = Assert.Throws<ArgumentException>(() => Registrar.GetInstance().CreateConfigList(missing));
            Assert.Contains(missing, error.Message);
        }
    }
}
