/*
 * Reads and writes a converter channel's settings as a ConvertChannel XML element, using the base
 * class for the shared channel attributes and folder elements. Deserialize checks the element's
 * local name against RootTagName, then fills a new ChannelConfig in a fixed order and finishes
 * with the Converter element. Serialize passes the folder writers and WriteConverter to
 * WriteConfig, which emits their elements in that order.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using SimpleChannels.Utilities;

namespace SolriVia.Configuration
{
  public class ConvertChannelConfigSerializer : BaseChannelConfigSerializer
  {
    public ConvertChannelConfigSerializer(string nsPrefix, string ns)
      : base(nsPrefix, ns)
    {
    }

    protected override string RootTagName => "ConvertChannel";

    /// <summary>
    /// The read order matters: the error and work folders resolve relative paths against the
    /// WatchFolderPath that ReadWatchFolder has just set.
    /// </summary>
    public override ChannelConfig Deserialize(XElement element)
    {
      ThrowIf.Argument.IsNull(element, nameof (element));
      ThrowIf.Xml.TagLocalNameIsInvalid(element, this.RootTagName);
      ChannelConfig config = new ChannelConfig(this.RootTagName);
      // ReadChannel only works out partiallyConfigured and hasEverStarted for PrintChannel
      // elements, so here both flags keep the new config's values, though WriteConfig still writes
      // them.
      this.ReadChannel(element, config);
      this.ReadWatchFolder(element, config);
      this.ReadErrorFolder(element, config, config.WatchFolderPath);
      this.ReadSuccessFolder(element, config);
      this.ReadWorkFolder(element, config, config.WatchFolderPath);
      this.ReadConverter(element, config);
      return config;
    }

    public override XElement Serialize(ChannelConfig config)
    {
      ThrowIf.Argument.IsNull(config, nameof (config));
      // No DefinitionStep, NetworkConfiguration or EPlanSampleCategory element is written,
      // matching Deserialize, which reads none of them.
      return this.WriteConfig(config, this.WriteWatchFolder, this.WriteErrorFolder, this.WriteSuccessFolder, this.WriteWorkFolder, this.WriteConverter);
    }

    private void ReadConverter(XElement element, ChannelConfig config)
    {
      XElement converterElement = element.XPathSelectElement(string.Format("./{0}:{1}", "cc", "Converter"), this.NamespaceResolver);
      config.ConverterPath = converterElement.Attribute("path").Value;
      config.ConverterFile = converterElement.Attribute("filename").Value;
      // Converter, its path and filename attributes, and its Arguments child are all required; if
      // any is missing, reading throws a NullReferenceException.
      XElement argumentsElement = element.XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", "cc", "Converter", "Arguments"), this.NamespaceResolver);
      config.ConverterArguments = argumentsElement.Value;
    }

    private XElement WriteConverter(ChannelConfig config)
    {
      // Arguments is written as element text, so null arguments give an empty Arguments element
      // that reads back as an empty string.
      return new XElement(this.Namespace.GetName("Converter"), new XAttribute("path", config.ConverterPath), new XAttribute("filename", config.ConverterFile), new XElement(this.Namespace.GetName("Arguments"), config.ConverterArguments));
    }
  }
}
