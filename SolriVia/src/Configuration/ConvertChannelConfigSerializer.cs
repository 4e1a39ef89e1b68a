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
      ThrowIf.Argument.IsNull((object) element, nameof (element));
      ThrowIf.Xml.TagLocalNameIsInvalid(element, this.RootTagName);
      ChannelConfig config = new ChannelConfig(this.RootTagName);
      this.ReadChannel(element, config);
      this.ReadWatchFolder((XNode) element, config);
      this.ReadErrorFolder((XNode) element, config, config.WatchFolderPath);
      this.ReadSuccessFolder((XNode) element, config);
      this.ReadWorkFolder((XNode) element, config, config.WatchFolderPath);
      this.ReadConverter(element, config);
      return config;
    }

    public override XElement Serialize(ChannelConfig config)
    {
      ThrowIf.Argument.IsNull((object) config, nameof (config));
      return this.WriteConfig(config, new Func<ChannelConfig, object>(this.WriteWatchFolder), new Func<ChannelConfig, object>(this.WriteErrorFolder), new Func<ChannelConfig, object>(this.WriteSuccessFolder), new Func<ChannelConfig, object>(this.WriteWorkFolder), new Func<ChannelConfig, object>(this.WriteConverter));
    }

    private void ReadConverter(XElement element, ChannelConfig config)
    {
      XElement xelement1 = ((XContainer) element).XPathSelectElement(string.Format("./{0}:{1}", (object) "cc", (object) "Converter"), this.NamespaceResolver);
      config.ConverterPath = xelement1.Attribute((XName) "path").Value;
      config.ConverterFile = xelement1.Attribute((XName) "filename").Value;
      // Converter, its path and filename attributes, and its Arguments child are all required; if
      // any is missing, reading throws a NullReferenceException.
      XElement xelement2 = ((XContainer) element).XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", (object) "cc", (object) "Converter", (object) "Arguments"), this.NamespaceResolver);
      config.ConverterArguments = xelement2.Value;
    }

    private XElement WriteConverter(ChannelConfig config)
    {
      return new XElement(this.Namespace.GetName("Converter"), (object) new XAttribute((XName) "path", (object) config.ConverterPath), (object) new XAttribute((XName) "filename", (object) config.ConverterFile), (object) new XElement(this.Namespace.GetName("Arguments"), (object) config.ConverterArguments));
    }
  }
}
