/*
 * Converts one print channel between its ChannelConfig form and an XML element. Deserialize checks
 * the root tag and runs a fixed series of section readers that fill a single ChannelConfig in
 * place. Serialize hands a list of section writers to the base class, each building one child
 * element from the config. The shown readers find their element by XPath with the "cc" prefix
 * through NamespaceResolver, so the order of sections in the XML does not matter to them. Field
 * maps, including the per-template override maps, are handled by separate FieldMapSerializer
 * instances.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using SolriVia.DataMapping;
using SolriVia.WpfControls;
using PrintEngine.UDF.DataAdapters;
using SimpleChannels.Utilities;
using System.Xml.XPath;

namespace SolriVia.Configuration
{
    public class PrintChannelConfigSerializer : BaseChannelConfigSerializer
    {
        /// <summary>
        /// When true, each override template path is written both as one full path and as separate
        /// directory and file-name attributes; when false, only the full path is written.
        /// </summary>
        private readonly bool _useSeparatePathAndFileName;

        /// <summary>
        /// The local name that Deserialize requires on its input element and that is passed to the
        /// new ChannelConfig.
        /// </summary>
        protected override string RootTagName
        {
            get { return "PrintChannel"; }
        }

        public PrintChannelConfigSerializer(string nsPrefix, string ns, bool useSeparatePathAndFileName = false) : base(nsPrefix, ns)
        {
            _useSeparatePathAndFileName = useSeparatePathAndFileName;
        }

        public override ChannelConfig Deserialize(XElement element)
        {
            ThrowIf.Argument.IsNull(element, "element");
            ThrowIf.Xml.TagLocalNameIsInvalid(element, RootTagName);

            // Every reader below writes into this one object, so a later reader can depend on
            // values that earlier readers stored.
            var config = new ChannelConfig(RootTagName);
            ReadChannel(element, config);
            ReadWatchFolder(element, config);
            // The WatchFolderPath argument is evaluated when this call runs, after
            // ReadWatchFolder. Moving this call or the next one above ReadWatchFolder would pass
            // whatever WatchFolderPath held before that reader ran.
            ReadWorkFolder(element, config, config.WatchFolderPath);
            ReadErrorFolder(element, config, config.WatchFolderPath);
            ReadSuccessFolder(element, config);
            ReadAdapterSettings(element, config);
            ReadDefaults(element, config);
            ReadControlVariables(element, config);
            ReadFieldMap(element, config);
            ReadTemplateOverrideFieldMaps(element, config);
            ReadDefinitionOption(element, config);
            ReadNetworkConfiguration(element, config);
            ReadEPlanSampleCategory(element, config);
            return config;
        }

        public override XElement Serialize(ChannelConfig config)
        {
            ThrowIf.Argument.IsNull(config, "config");
            // The writers are listed in a different order than the readers in Deserialize. The
            // shown readers locate their sections by name, so this order does not affect reading
            // those sections back.
            return WriteConfig(config,
                WriteWatchFolder,
                WriteErrorFolder,
                WriteSuccessFolder,
                WriteWorkFolder,
                WriteDefaults,
                WriteControlVariables,
                WriteAdapterSettings,
                WriteFieldMap,
                WriteTemplateOverrideFieldMap,
                WriteDefinitionOption,
                WriteNetworkConfiguration,
                WriteEPlanSampleCategory);
        }

        private void ReadFieldMap(XElement root, ChannelConfig config)
        {
            // Only a direct FieldMap child of the channel element is matched. Field maps nested
            // inside override entries are read separately by ReadTemplateOverrideFieldMaps.
            var fieldMap = root.XPathSelectElement(string.Format("./{0}:{1}", "cc", Xml.TagName.FieldMap),
                NamespaceResolver);
            FieldMapSerializer serializer = new FieldMapSerializer("cc", "uri://SyriNia/DataAutomation/ChannelConfig/2015-04-24");
            config.FieldMap = serializer.Deserialize(fieldMap);
        }

        private void ReadTemplateOverrideFieldMaps(XElement root, ChannelConfig config)
        {
            // Any exception in this block ends the read without reporting it. Entries added before
            // the failure stay in the config, and the rest of Deserialize continues.
            try
            {
                var tofmNodes = root.XPathSelectElements(string.Format("./{0}:{1}/{0}:{2}", "cc", Xml.TagName.TemplateOverrideFieldMaps, Xml.TagName.OverrideFieldMap),
                    NamespaceResolver);
                if (tofmNodes == null)
                {
                    return;
                }

                // Each override entry is paired with its own FieldMap child, which is deserialized
                // before the template path is checked.
                foreach (XElement tofmNode in tofmNodes)
                {
                    var fieldMap = tofmNode.XPathSelectElement(string.Format("./{0}:{1}", "cc", Xml.TagName.FieldMap),
                        NamespaceResolver);
                    FieldMapSerializer serializer = new FieldMapSerializer("cc", "uri://SyriNia/DataAutomation/ChannelConfig/2015-04-24");
                    FieldMap overrideFieldMap = serializer.Deserialize(fieldMap);

                    var templateFilepathNode = tofmNode.XPathSelectElement(string.Format("./{0}:{1}", "cc", Xml.TagName.OverrideTemplateFilepath), NamespaceResolver);
                    // An entry with no OverrideTemplateFilepath element is skipped, even though
                    // its field map has already been read.
                    if (templateFilepathNode != null)
                    {
                        string fullTemplatePath;
                        var filepathAttribute = templateFilepathNode.Attribute(Xml.FilepathAttributeName);
                        // A full filepath attribute takes precedence over path and file name, so
                        // files written in either mode by WriteTemplateOverrideFieldMap read back
                        // the same key. For example, path "C:\T" and filename "a.lbl" combine to
                        // "C:\T\a.lbl". If both attributes are missing, the result is an empty
                        // string.
                        if (filepathAttribute != null)
                        {
                            fullTemplatePath = filepathAttribute.Value;
                        }
                        else
                        {
                            var pathAttribute = templateFilepathNode.Attribute(Xml.PathAttributeName);
                            var filenameAttribute = templateFilepathNode.Attribute(Xml.FilenameAttributeName);

                            string path = pathAttribute?.Value ?? string.Empty;
                            string filename = filenameAttribute?.Value ?? string.Empty;
                            fullTemplatePath = Path.Combine(path, filename);
                        }

                        config.TemplateOverrideFieldMaps.Add(fullTemplatePath, overrideFieldMap);
                    }
                }
            }
            catch { }
        }

        private void ReadDefaults(XElement root, ChannelConfig config)
        {
            var sampleData = root.XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", "cc", Xml.TagName.Defaults, Xml.TagName.SampleData),
                NamespaceResolver);
            // Sample data is optional: a missing element leaves both values empty. If the element
            // is present, both its path and file name attributes are read.
            if (sampleData != null)
            {
                config.InputSamplePath = sampleData.Attribute(Xml.PathAttributeName).Value;
                config.InputSampleFile = sampleData.Attribute(Xml.FilenameAttributeName).Value;
            }
            else //none configured
            {
                config.InputSamplePath = string.Empty;
                config.InputSampleFile = string.Empty;
            }

            var template = root.XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", "cc", Xml.TagName.Defaults, Xml.TagName.Template),
                NamespaceResolver);
            // Unlike sample data, Template, LabelCount and Printer are read without a presence
            // check, so these elements and their attributes must exist.
            config.TemplatePath = template.Attribute(Xml.PathAttributeName).Value;
            config.TemplateFile = template.Attribute(Xml.FilenameAttributeName).Value;

            var labelCount = root.XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", "cc", Xml.TagName.Defaults, Xml.TagName.LabelCount),
                NamespaceResolver);
            // XmlConvert parses culture-invariantly, so "3" gives 3, and a non-integer text throws
            // a FormatException.
            config.DefaultLabelCount = XmlConvert.ToInt32(labelCount.Attribute(Xml.ValueAttributeName).Value);

            var printer = root.XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", "cc", Xml.TagName.Defaults, Xml.TagName.Printer),
                NamespaceResolver);
            var duplex = printer.XPathSelectElement(string.Format("./{0}:{1}", "cc", Xml.TagName.TwoSidedInfo),
                NamespaceResolver);

            config.PrinterName = printer.Attribute(Xml.NameAttributeName).Value;
            config.PrinterFriendlyName = printer.Attribute(Xml.FriendlyNameAttributeName)?.Value ?? string.Empty;
            // Each printer flag is false when its attribute is missing. XmlConvert.ToBoolean
            // accepts only "true", "false", "1" or "0", so any other text throws.
            config.ReverseOrder = printer.Attribute(Xml.ReverseOrderAttributeName) != null &&
                                  XmlConvert.ToBoolean(printer.Attribute(Xml.ReverseOrderAttributeName).Value);
            config.SeparatorAtStart = printer.Attribute(Xml.SeparatorAtStartAttributeName) != null &&
                                      XmlConvert.ToBoolean(printer.Attribute(Xml.SeparatorAtStartAttributeName).Value);
            config.SeparatorAtEnd = printer.Attribute(Xml.SeparatorAtEndAttributeName) != null &&
                                    XmlConvert.ToBoolean(printer.Attribute(Xml.SeparatorAtEndAttributeName).Value);
            config.VerifyInstalledPart = printer.Attribute(Xml.VerifyInstalledPartAttributeName) != null &&
                                         XmlConvert.ToBoolean(printer.Attribute(Xml.VerifyInstalledPartAttributeName).Value);
            // Without a TwoSidedInfo child, the two duplex values keep what the config already
            // held. With the child present, both attributes are required.
            if (duplex != null)
            {
                config.PrinterDuplicateData =
                    XmlConvert.ToBoolean(duplex.Attribute(Xml.DuplicateToSide2AttributeName).Value);
                config.PrinterSide2Reverse =
                    XmlConvert.ToBoolean(duplex.Attribute(Xml.PrintSide2InReverseAttributeName).Value);
            }
        }

        private void ReadControlVariables(XElement root, ChannelConfig config)
        {
            var printerOverride = root.XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", "cc", Xml.TagName.ControlVariables, Xml.TagName.PrinterOverride),
                NamespaceResolver);
            // Each of the three overrides is optional. A missing element or column-name attribute
            // leaves the matching config property unchanged.
            if (printerOverride != null)
            {
                var columnName = printerOverride.Attribute(Xml.ColumnNameAttributeName);
                if (columnName != null)
                {
                    config.PrinterColumnName = columnName.Value;
                }
            }

            var labelCountOverride = root.XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", "cc", Xml.TagName.ControlVariables, Xml.TagName.LabelCountOverride),
                NamespaceResolver);
            if (labelCountOverride != null)
            {
                var columnName = labelCountOverride.Attribute(Xml.ColumnNameAttributeName);
                if (columnName != null)
                {
                    config.LabelCountColumnName = columnName.Value;
                }
            }

            var templateOverride = root.XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", "cc", Xml.TagName.ControlVariables, Xml.TagName.TemplateOverride),
                NamespaceResolver);
            if (templateOverride != null)
            {
                var columnName = templateOverride.Attribute(Xml.ColumnNameAttributeName);
                if (columnName != null)
                {
                    config.TemplateColumnName = columnName.Value;
                }
                var useSelectedTemplateList = templateOverride.Attribute(Xml.UseSelectedTemplateListAttributeName);
                // An explicit attribute wins. Without one, the flag is forced to false only when a
                // template column name is set, which can include a value held before this reader
                // ran. Otherwise the flag keeps its existing value.
                if (useSelectedTemplateList != null)
                {
                    config.UseSelectedTemplateList = XmlConvert.ToBoolean(useSelectedTemplateList.Value);
                }
                else if (!string.IsNullOrEmpty(config.TemplateColumnName))
                {
                    config.UseSelectedTemplateList = false;
                }
            }
        }

        private void ReadAdapterSettings(XElement root, ChannelConfig config)
        {
            var settings = root.XPathSelectElement(string.Format("./{0}:{1}", "cc", Xml.TagName.AdapterSettings),
                NamespaceResolver);
            // With no AdapterSettings element, every adapter setting keeps the value it had when
            // ChannelConfig was constructed.
            if (settings == null)
            {
                return;
            }

            var hasHeaderRow = settings.Attribute(Xml.HasHeaderRowAttributeName);
            if (hasHeaderRow != null)
            {
                // One header flag feeds both the delimited-text settings and the Excel settings.
                // WriteAdapterSettings writes only one of them back.
                config.AdapterSettings.HasHeaderRow = XmlConvert.ToBoolean(hasHeaderRow.Value);
                config.ExcelAdapterSettings.IsFirstRowHeader = XmlConvert.ToBoolean(hasHeaderRow.Value);
            }

            var delimiter = settings.Attribute(Xml.DelimiterAttributeName);
            if (delimiter != null)
            {
                // XmlConvert.ToChar needs exactly one character, so an empty or multi-character
                // delimiter throws.
                config.AdapterSettings.Delimiter = XmlConvert.ToChar(delimiter.Value);
            }

            var encapsulator = settings.Attribute(Xml.EncapsulatorAttributeName);
            if (encapsulator != null)
            {
                // WriteAdapterSettings writes an empty string when there is no encapsulator.
                // ToChar rejects that string, and the catch turns it back into null, so "no
                // encapsulator" survives a round trip.
                try
                {
                    config.AdapterSettings.Encapsulator = XmlConvert.ToChar(encapsulator.Value);
                }
                catch
                {
                    config.AdapterSettings.Encapsulator = null;
                }
            }
        }

        private XElement WriteAdapterSettings(ChannelConfig config)
        {
            // A null encapsulator is written as an empty attribute, which ReadAdapterSettings maps
            // back to null.
            var encapsulator = config.AdapterSettings.Encapsulator.HasValue ? config.AdapterSettings.Encapsulator.Value.ToString() : string.Empty;
            // The Excel header flag is written when an Excel database file is set; otherwise the
            // delimited-text flag is used. This single value is later read into both settings.
            var hasHeaderRow = config.ExcelAdapterSettings.DatabaseFile != null
                ? config.ExcelAdapterSettings.IsFirstRowHeader
                : config.AdapterSettings.HasHeaderRow;
            return new XElement(Namespace.GetName(Xml.TagName.AdapterSettings),
                new XAttribute(Xml.HasHeaderRowAttributeName, XmlConvert.ToString(hasHeaderRow)),
                new XAttribute(Xml.DelimiterAttributeName, XmlConvert.ToString(config.AdapterSettings.Delimiter)),
                new XAttribute(Xml.EncapsulatorAttributeName, encapsulator));
        }

        private XElement WriteDefaults(ChannelConfig config)
        {
            // SampleData is always written, even with empty path and file name. Reading it back
            // therefore yields empty strings rather than taking the missing-element branch.
            return new XElement(Namespace.GetName(Xml.TagName.Defaults),
                new XElement(Namespace.GetName(Xml.TagName.Template),
                    new XAttribute(Xml.PathAttributeName, config.TemplatePath),
                    new XAttribute(Xml.FilenameAttributeName, config.TemplateFile)),
                new XElement(Namespace.GetName(Xml.TagName.SampleData),
                    new XAttribute(Xml.PathAttributeName, config.InputSamplePath),
                    new XAttribute(Xml.FilenameAttributeName, config.InputSampleFile)
                ),
                new XElement(Namespace.GetName(Xml.TagName.LabelCount),
                    new XAttribute(Xml.ValueAttributeName, XmlConvert.ToString(config.DefaultLabelCount))),
                WritePrinterTag(config));
        }

        private XElement WritePrinterTag(ChannelConfig config)
        {
            // The boolean flags are always written, so on reading they come back with the same
            // values instead of falling back to the false default for a missing attribute.
            var printer = new XElement(Namespace.GetName(Xml.TagName.Printer),
                    new XAttribute(Xml.NameAttributeName, config.PrinterName),
                    new XAttribute(Xml.FriendlyNameAttributeName, config.PrinterFriendlyName ?? string.Empty),
                    new XAttribute(Xml.ReverseOrderAttributeName, config.ReverseOrder),
                    new XAttribute(Xml.SeparatorAtStartAttributeName, config.SeparatorAtStart),
                    new XAttribute(Xml.SeparatorAtEndAttributeName, config.SeparatorAtEnd),
                    new XAttribute(Xml.VerifyInstalledPartAttributeName, config.VerifyInstalledPart));
            // TwoSidedInfo is written when either duplex value is set, and an unset value is
            // written as false. For example, duplicate true with reverse unset writes
            // reverse="false", which reads back as false rather than unset.
            if (config.PrinterDuplicateData.HasValue || config.PrinterSide2Reverse.HasValue)
            {
                printer.Add(new XElement(Namespace.GetName(Xml.TagName.TwoSidedInfo),
                    new XAttribute(Xml.DuplicateToSide2AttributeName, config.PrinterDuplicateData.HasValue ? config.PrinterDuplicateData.Value : false),
                    new XAttribute(Xml.PrintSide2InReverseAttributeName, config.PrinterSide2Reverse.HasValue ? config.PrinterSide2Reverse.Value : false)));
            }

            return printer;
        }

        private XElement WriteControlVariables(ChannelConfig config)
        {
            var controlVariablesNode = new XElement(Namespace.GetName(Xml.TagName.ControlVariables));
            // Whitespace-only column names are omitted here. ControlVariables itself is always
            // written, even when it is empty.
            if (!string.IsNullOrWhiteSpace(config.PrinterColumnName))
            {
                controlVariablesNode.Add(new XElement(Namespace.GetName(Xml.TagName.PrinterOverride),
                    new XAttribute(Xml.ColumnNameAttributeName, config.PrinterColumnName)));
            }

            if (!string.IsNullOrWhiteSpace(config.LabelCountColumnName))
            {
                controlVariablesNode.Add(new XElement(Namespace.GetName(Xml.TagName.LabelCountOverride),
                    new XAttribute(Xml.ColumnNameAttributeName, config.LabelCountColumnName)));
            }

            if (!string.IsNullOrWhiteSpace(config.TemplateColumnName))
            {
                // UseSelectedTemplateList is written only together with a template column name. If
                // there is no column name, the flag is not saved.
                controlVariablesNode.Add(new XElement(Namespace.GetName(Xml.TagName.TemplateOverride),
                    new XAttribute(Xml.ColumnNameAttributeName, config.TemplateColumnName),
                    new XAttribute(Xml.UseSelectedTemplateListAttributeName, config.UseSelectedTemplateList)));
            }

            return controlVariablesNode;
        }

        private XElement WriteFieldMap(ChannelConfig config)
        {
            // The prefix and namespace match those used by ReadFieldMap, so the element written
            // here is found again by that reader.
            var serializer = new FieldMapSerializer("cc", "uri://SyriNia/DataAutomation/ChannelConfig/2015-04-24");
            
            return serializer.SerializeAsXElement(config.FieldMap);
        }
        
        private XElement WriteTemplateOverrideFieldMap(ChannelConfig config)
        {
            var root = new XElement(Namespace.GetName(Xml.TagName.TemplateOverrideFieldMaps));
            // The override maps are written only when the selected template list is in use.
            // Otherwise an empty container is emitted and any stored override maps are not saved.
            if (config.UseSelectedTemplateList)
            {
                foreach (var item in config.TemplateOverrideFieldMaps.TemplateOverrideMappings)
                {
                    var node = new XElement(Namespace.GetName(Xml.TagName.OverrideFieldMap));

                    if (_useSeparatePathAndFileName)
                    {
                        // For example, "C:\T\a.lbl" gives path "C:\T" and file "a.lbl".
                        // GetDirectoryName returns null for a root path, so the path falls back to
                        // empty.
                        string templatePath = Path.GetDirectoryName(item.Key) ?? string.Empty;
                        string templateFile = Path.GetFileName(item.Key);
                        node.Add(new XElement(Namespace.GetName(Xml.TagName.OverrideTemplateFilepath),
                            new XAttribute(Xml.FilepathAttributeName, item.Key),
                            new XAttribute(Xml.PathAttributeName, templatePath),
                            new XAttribute(Xml.FilenameAttributeName, templateFile)
                            ));
                    }
                    else
                    {
                        node.Add(new XElement(Namespace.GetName(Xml.TagName.OverrideTemplateFilepath),
                            new XAttribute(Xml.FilepathAttributeName, item.Key)));
                    }

                    var serializer = new FieldMapSerializer("cc", "uri://SyriNia/DataAutomation/ChannelConfig/2015-04-24");
                    var fieldmapElement = serializer.SerializeAsXElement(item.Value);

                    node.Add(fieldmapElement);

                    root.Add(node);
                }
            }

            return root;
        }
    }
}
