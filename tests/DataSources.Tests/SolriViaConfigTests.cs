using System.IO;
using System.Xml.Serialization;
using SolriVia;
using SolriVia.Config;
using Xunit;

namespace DataSources.Tests
{
    public class SolriViaConfigTests
    {
        /// <summary>
        /// Every nested object is set to a non-default value, so the round trip and the clone
        /// checks can tell copies from defaults.
        /// </summary>
        private static ChannelConfigDto NewChannel()
        {
            var channel = new ChannelConfigDto
            {
                ChannelName = "Line 1",
                ChannelId = 3,
                EPlanSampleCategory = EPlanSampleCategory.Cables,
                SelectedDefinitionOption = DefinitionOption.LocalWatchFolder,
                InletConfig = new WatchFolderFileInletConfigDto
                {
                    WatchFolderPath = "in",
                    WatchFileFilter = "*.csv",
                    AdapterSettings = new TextDelimitedAdapterSettingsDto { Delimiter = ';', Encapsulator = '"' },
                    ExcelAdapterSettings = new ExcelDataReaderAdapterDto { DatabaseFile = "parts.xlsx" },
                },
            };
            channel.FieldMap.Add(new BindingDto { Source = "Code", Index = 0, Target = "PartNumber" });
            channel.ConfigMessages.Add("ready");
            return channel;
        }

        /// <summary>
        /// The serializer is built for T. An instance passed as its base type is written through
        /// that base type.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            var writer = new StringWriter();
            serializer.Serialize(writer, value);
            return (T)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        /// <summary>
        /// The inlet goes through its base type, as [XmlInclude] prepares it. (ChannelConfigDto as a
        /// whole is refused by XmlSerializer: its template override maps are a Dictionary.)
        /// </summary>
        [Fact]
        public void InletAndFieldMapSurviveXmlSerializer()
        {
            var channel = NewChannel();

            // IsType proves that the derived inlet type came back, not just the base type.
            var inlet = Assert.IsType<WatchFolderFileInletConfigDto>(RoundTrip<InletConfigDtoBase>(channel.InletConfig));
            Assert.Equal("*.csv", inlet.WatchFileFilter);
            Assert.Equal(';', inlet.AdapterSettings.Delimiter);
            Assert.Equal('"', inlet.AdapterSettings.Encapsulator);
            Assert.Equal("parts.xlsx", inlet.ExcelAdapterSettings.DatabaseFile);

            var binding = Assert.Single(RoundTrip(channel.FieldMap));
            Assert.Equal("Code", binding.Source);
            Assert.Equal("PartNumber", binding.Target);
        }

        [Fact]
        public void CloneIsDeep()
        {
            var channel = NewChannel();
            // An override map is added so the clone also has to copy the dictionary and its lists.
            channel.TemplateOverrideFieldMaps.Add("small.udf", new FieldMapDto { new BindingDto { Source = "Code", Target = "Text1" } });
            var clone = channel.Clone();

            // Each part of the clone is changed. The original keeps its values only if the field
            // map, inlet settings, override maps and messages were all copied.
            clone.FieldMap[0].Target = "Other";
            ((WatchFolderFileInletConfigDto)clone.InletConfig).AdapterSettings.Delimiter = ',';
            clone.TemplateOverrideFieldMaps.TemplateOverrideMappings["small.udf"].Clear();
            clone.ConfigMessages.Clear();

            Assert.Equal("PartNumber", channel.FieldMap[0].Target);
            Assert.Equal(';', ((WatchFolderFileInletConfigDto)channel.InletConfig).AdapterSettings.Delimiter);
            Assert.Equal(1, channel.TemplateOverrideFieldMaps.Count());
            Assert.Single(channel.ConfigMessages);
        }
    }
}
