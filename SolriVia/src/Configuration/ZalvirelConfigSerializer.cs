/*
 * Loads and saves the whole channel configuration document. Loading reads the XML from a file or
 * stream with DTDs prohibited, can validate it against a schema, reads the root attributes, and
 * then passes each print and convert channel element to its own serializer. Saving groups the
 * channels by tag name into a new document root that carries the channel limit. One shared
 * instance of each channel serializer is created in the constructor and reused for every channel.
 */
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

namespace SolriVia.Configuration
{
    public class ZalvirelConfigSerializer : BaseXmlSerializer
    {
        private readonly ConvertChannelConfigSerializer _convertSerializer;
        private readonly PrintChannelConfigSerializer _printSerializer;

        public ZalvirelConfigSerializer(bool useSeparatePathAndFileName = false)
            : base("cc", "uri://SyriNia/DataAutomation/ChannelConfig/2015-04-24")
        {
           
            // The separate path and file-name option applies only to print channels. The convert
            // serializer is built without it.
            _printSerializer = new PrintChannelConfigSerializer("cc",
                "uri://SyriNia/DataAutomation/ChannelConfig/2015-04-24",
                useSeparatePathAndFileName);
            _convertSerializer = new ConvertChannelConfigSerializer("cc", "uri://SyriNia/DataAutomation/ChannelConfig/2015-04-24");
        }

        public ZalvirelConfig Deserialize(string configPath, XmlSchema schema = null)
        {
            using (var stream = File.Open(configPath, FileMode.Open, FileAccess.Read))
            {
                // The schema argument is passed on, so this path validates when one is given.
                return Deserialize(stream, schema);
            }
        }

        public ZalvirelConfig Deserialize(Stream stream, XmlSchema schema = null)
        {
            // DTD processing is prohibited and no resolver is set, so the document cannot pull in
            // external entities or files. Whitespace-only text is dropped while loading.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
            XDocument document;
            using (var reader = XmlReader.Create(stream, settings))
            {
                document = XDocument.Load(reader);
            }
            return Deserialize(document, schema);
        }

        public ZalvirelConfig Deserialize(XDocument document, XmlSchema schema = null, bool upgradedCustomer = false)
        {
            SimpleChannels.Utilities.ThrowIf.Argument.IsNull(document, "document");
            if (schema != null)
            {
                var schemas = new XmlSchemaSet();
                schemas.Add(schema);
                // The namespace check runs before validation. A root element in a different
                // namespace is rejected with a message naming the schema's target namespace,
                // instead of being passed to schema validation.
                if (document.Root != null && !schema.TargetNamespace.Equals(document.Root.Name.NamespaceName, System.StringComparison.InvariantCulture))
                {
                    throw new XmlSchemaValidationException(string.Format(Properties.Resources.XMLSchemaExceptionText +
                        "[{0}]", schema.TargetNamespace)
                        );
                }

                // With a null event handler, Validate throws an XmlSchemaValidationException at
                // the first validation error.
                document.Validate(schemas, null);
            }

            var tagNode = document.XPathSelectElement(string.Format("/{0}:{1}", "cc", Xml.TagName.Config),
                NamespaceResolver);
            if (tagNode == null)
            {
                throw new InvalidDataException(Properties.Resources.ZalvirelConfigSerializer_Deserialize_NoConfigTagFound);
            }
            var maxChannelCountAttribute = tagNode.Attribute("max-allowed");
            var enableTemplateOverrideByRowAttribute = tagNode.Attribute(Xml.EnableTemplateOverrideByRowAttributeName);

            // A max-allowed value of exactly 30 marks the customer as upgraded.
            if (maxChannelCountAttribute != null && XmlConvert.ToInt32(maxChannelCountAttribute.Value) == 30)
            {
                upgradedCustomer = true;
            }

            var config = new ZalvirelConfig();
            config.EnableTemplateOverrideByRow = enableTemplateOverrideByRowAttribute != null && XmlConvert.ToBoolean(enableTemplateOverrideByRowAttribute.Value);

            // A max-allowed attribute is used as written in both branches, so the upgraded flag
            // only chooses the default when the attribute is absent: 30 if upgraded, otherwise 5.
            if (upgradedCustomer)
            {
                config.MaxChannelCount = maxChannelCountAttribute != null ? XmlConvert.ToInt32(maxChannelCountAttribute.Value) : 30;
            }
            else
            {
                config.MaxChannelCount = maxChannelCountAttribute != null ? XmlConvert.ToInt32(maxChannelCountAttribute.Value) : 5;
            }

            // Print channels come first. Union drops any item that compares equal to one already
            // yielded. The Select queries are lazy, so channel elements are parsed here, while
            // AddRange enumerates them.
            config.AddRange(Enumerable.Empty<ChannelConfig>()
                .Union(DeserializePrintChannels(document))
                .Union(DeserializeConvertChannels(document)));

            return config;
        }

        public XDocument Serialize(ZalvirelConfig config)
        {
            // Tag names are compared without regard to case. A channel whose tag is neither print
            // nor convert is left out of the saved document.
            var printChannels = config.Where(cfg => string.Equals(cfg.XmlTagName, Xml.TagName.PrintChannel, System.StringComparison.OrdinalIgnoreCase))
                .Select(cfg => _printSerializer.Serialize(cfg));
            var convertChannels = config.Where(cfg => string.Equals(cfg.XmlTagName, Xml.TagName.ConvertChannel, System.StringComparison.OrdinalIgnoreCase))
                .Select(cfg => _convertSerializer.Serialize(cfg));

            var mainNode = new XElement(Namespace.GetName(Xml.TagName.Config), printChannels, convertChannels);
            // max-allowed is always written, so a reload takes the limit from the attribute rather
            // than from the 5 or 30 defaults.
            mainNode.Add(new XAttribute("max-allowed", config.MaxChannelCount));
            if (config.EnableTemplateOverrideByRow)
            {
                mainNode.Add(new XAttribute(Xml.EnableTemplateOverrideByRowAttributeName, true));
            }
            return new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                mainNode
                );
        }

        private System.Collections.Generic.IEnumerable<ChannelConfig> DeserializeConvertChannels(XNode document)
        {
            // The "//" axis matches channel elements at any depth in the document, not only direct
            // children of the Config root.
            var xpath = string.Format("//{0}:{1}", "cc", Xml.TagName.ConvertChannel);
            var elements = document.XPathSelectElements(xpath, NamespaceResolver);
            return elements.Select(element => _convertSerializer.Deserialize(element));
        }

        private System.Collections.Generic.IEnumerable<ChannelConfig> DeserializePrintChannels(XNode document)
        {
            var xpath = string.Format("//{0}:{1}", "cc", Xml.TagName.PrintChannel);
            var elements = document.XPathSelectElements(xpath, NamespaceResolver);
            return elements.Select(element => _printSerializer.Deserialize(element));
        }
    }
}
