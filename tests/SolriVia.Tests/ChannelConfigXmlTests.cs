using System;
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
        public void ConfigWrittenAsMarkup_IsValidBySchema_AndReadsBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "solrivia-config");
            var serializer = new ZalvirelConfigSerializer();

            XDocument written = serializer.Serialize(CreateConfig(folder));
            ZalvirelConfig read = serializer.Deserialize(XDocument.Parse(written.ToString()), LoadSchema());

            Assert.Equal(2, read.Count);
            var print = read.Single(c => c.XmlTagName == "PrintChannel");
            Assert.Equal("Labels", print.ChannelName);
            Assert.Equal("Printer 1", print.PrinterName);
            Assert.Equal("Printer", print.PrinterColumnName);
            Assert.Equal(2, print.DefaultLabelCount);
            Assert.Equal(Path.Combine(folder, "Error"), print.ErrorFolderPath);
            Assert.Equal("text-1", print.FieldMap.Single().Target.Key);
            var convert = read.Single(c => c.XmlTagName == "ConvertChannel");
            Assert.Equal("convert.exe", convert.ConverterFile);
            Assert.Equal("\"$(FilePath)\"", convert.ConverterArguments);
        }

        [Fact]
        public void ConfigMissingConverter_IsRejectedBySchema()
        {
            var serializer = new ZalvirelConfigSerializer();
            XDocument written = serializer.Serialize(CreateConfig(Path.GetTempPath()));
            written.Descendants(XName.Get("Converter", Ns)).Remove();

            Assert.Throws<XmlSchemaValidationException>(() => serializer.Deserialize(written, LoadSchema()));
        }
    }
}
