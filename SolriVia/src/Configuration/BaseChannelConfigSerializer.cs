/*
 * Converts channel configuration between XML elements in a "cc"-prefixed namespace and
 * ChannelConfig objects, while derived classes supply the root tag name and the top-level
 * Deserialize and Serialize. Each Read helper looks up one child element by XPath through
 * NamespaceResolver and copies its attributes into the given config. Most of them fall back to
 * defaults or leave values unchanged when the element is absent. WriteConfig builds the root
 * element with status and identity attributes, then appends whatever each supplied delegate
 * returns, so a Write helper that returns null leaves its element out. Work and error folder paths
 * are made absolute on read, relative to a root given by the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SimpleChannels.Utilities;
using System.Xml.XPath;

namespace SolriVia.Configuration
{
  public abstract class BaseChannelConfigSerializer : BaseXmlSerializer
  {
    protected abstract string RootTagName { get; }

    public abstract ChannelConfig Deserialize(XElement element);

    public abstract XElement Serialize(ChannelConfig config);

    protected BaseChannelConfigSerializer(string nsPrefix, string ns)
      : base(nsPrefix, ns)
    {
    }

    protected void ReadChannel(XElement element, ChannelConfig config)
    {
      // displayName is optional, and when it is missing ChannelName keeps the value config already
      // had.
      XAttribute attribute = element.Attribute(XName.Get("displayName"));
      if (attribute != null)
      {
        config.ChannelName = attribute.Value;
      }
      // The enabled attribute is required here, because reading .Value of a missing attribute
      // throws.
      config.IsEnabled = XmlConvert.ToBoolean(element.Attribute(XName.Get("enabled")).Value);
      // Short-circuiting means active is parsed only for enabled channels, so a disabled channel
      // reads as inactive even with active="true" and may omit the attribute.
      config.IsActive = config.IsEnabled && XmlConvert.ToBoolean(element.Attribute(XName.Get("active")).Value);
      // Only PrintChannel elements get these derived flags, and computing them can write missing
      // attributes back into element.
      if (element.Name.LocalName == "PrintChannel")
      {
        config.IsPartiallyConfigured = DeterminePartiallyConfiguredValue(element, config);
        config.HasEverStarted = DetermineHasEverStartedValue(element, config);
      }
      // A missing or unparsable channelID becomes 0 instead of failing the whole read.
      try
      {
        config.ChannelId = XmlConvert.ToUInt32(element.Attribute(XName.Get("channelID")).Value);
      }
      catch
      {
        config.ChannelId = 0u;
      }
      // Likewise, a missing or malformed channelGuid becomes Guid.Empty.
      try
      {
        config.ChannelGuid = XmlConvert.ToGuid(element.Attribute(XName.Get("channelGuid")).Value);
      }
      catch
      {
        config.ChannelGuid = Guid.Empty;
      }
    }

    protected void ReadWatchFolder(XNode root, ChannelConfig config)
    {
      // The WatchFolder element and its path and fileFilter attributes are required, while a
      // missing shouldGenerateReprints leaves the config value unchanged.
      XElement element = root.XPathSelectElement(string.Format("./{0}:{1}", "cc", "WatchFolder"), NamespaceResolver);
      config.WatchFolderPath = element.Attribute("path").Value;
      config.WatchFileFilter = element.Attribute("fileFilter").Value;
      if (element.Attribute("shouldGenerateReprints") != null)
        config.ShouldGenerateReprints = XmlConvert.ToBoolean(element.Attribute("shouldGenerateReprints").Value);
    }

    protected void ReadDefinitionOption(XElement root, ChannelConfig config)
    {
      // With no DefinitionStep element the option defaults to LocalWatchFolder, but an element
      // whose attribute is missing or not an enum name keeps the existing value.
      XElement element = root.XPathSelectElement(string.Format("./{0}:{1}", "cc", "DefinitionStep"), this.NamespaceResolver);
      if (element != null)
      {
        XAttribute attribute = element.Attribute("selectedDefinitionOption");
        DefinitionOption result;
        if (attribute != null && Enum.TryParse<DefinitionOption>(attribute.Value, out result))
          config.SelectedDefinitionOption = result;
      }
      else
        config.SelectedDefinitionOption = DefinitionOption.LocalWatchFolder;
    }

    protected void ReadNetworkConfiguration(XElement root, ChannelConfig config)
    {
      XElement element = root.XPathSelectElement(string.Format("./{0}:{1}", "cc", "NetworkConfiguration"), this.NamespaceResolver);
      // Each attribute is copied only if present, so absent ones leave the existing config values.
      if (element != null)
      {
        XAttribute ipAddressAttribute = element.Attribute("ipAddress");
        XAttribute portNumberAttribute = element.Attribute("portNumber");
        if (ipAddressAttribute != null)
          config.IPAddress = ipAddressAttribute.Value;
        if (portNumberAttribute == null)
          return;
        config.PortNumber = portNumberAttribute.Value;
      }
    }

    protected void ReadEPlanSampleCategory(XElement root, ChannelConfig config)
    {
      XElement element = root.XPathSelectElement(string.Format("./{0}:{1}", "cc", nameof (EPlanSampleCategory)), this.NamespaceResolver);
      // A missing element, a missing attribute or an unknown enum name all leave
      // EPlanSampleCategory as it was.
      if (element == null)
        return;
      XAttribute attribute = element.Attribute("ePlanSampleCategory");
      EPlanSampleCategory result;
      if (attribute == null || !Enum.TryParse<EPlanSampleCategory>(attribute.Value, out result))
        return;
      config.EPlanSampleCategory = result;
    }

    protected void ReadErrorFolder(XNode root, ChannelConfig config, string relativePathRoot)
    {
      XElement element = root.XPathSelectElement(string.Format("./{0}:{1}", "cc", "ErrorFolder"), NamespaceResolver);
      // Without an ErrorFolder element the default folder name is used, then resolved against
      // relativePathRoot like any relative path.
      string path = element != null ? element.Attribute("path").Value : Constants.DefaultErrorFolderName;
      config.ErrorFolderPath = BaseChannelConfigSerializer.ResolveFolderPath(path, relativePathRoot);
    }

    protected void ReadSuccessFolder(XNode root, ChannelConfig config)
    {
      XElement element = root.XPathSelectElement(string.Format("./{0}:{1}", "cc", "SuccessFolder"), this.NamespaceResolver);
      // The success path is stored exactly as written, without resolving, and is empty when the
      // element is absent.
      config.SuccessFolderPath = element != null ? element.Attribute("path").Value : string.Empty;
    }

    protected void ReadWorkFolder(XNode root, ChannelConfig config, string rootForRelativePath)
    {
      XElement element = root.XPathSelectElement(string.Format("./{0}:{1}", "cc", "WorkFolder"), this.NamespaceResolver);
      string workFolderPath = element != null ? element.Attribute("path").Value : string.Empty;
      // An empty path stays empty, so no work folder is implied; any other path is made absolute
      // against rootForRelativePath.
      config.InternalWorkFolderPath = string.IsNullOrEmpty(workFolderPath) ? workFolderPath : BaseChannelConfigSerializer.ResolveFolderPath(workFolderPath, rootForRelativePath);
    }

    /// <summary>
    /// The content delegates run in order and their results are appended after the identity
    /// attributes, and a null result adds nothing.
    /// </summary>
    protected XElement WriteConfig(ChannelConfig config, params Func<ChannelConfig, object>[] content)
    {
      XElement xelement = new XElement(this.Namespace.GetName(this.RootTagName), new XAttribute("partiallyConfigured", XmlConvert.ToString(config.IsPartiallyConfigured)), new XAttribute("hasEverStarted", XmlConvert.ToString(config.HasEverStarted)), new XAttribute("enabled", XmlConvert.ToString(config.IsEnabled)), new XAttribute("active", XmlConvert.ToString(config.IsActive)));
      if (!string.IsNullOrWhiteSpace(config.ChannelName))
        xelement.Add(new XAttribute("displayName", config.ChannelName));
      xelement.Add(new XAttribute("channelID", config.ChannelId));
      xelement.Add(new XAttribute("channelGuid", config.ChannelGuid.ToString()));
      xelement.Add(content.Select(f => f(config)));
      return xelement;
    }

    protected XElement WriteDefinitionOption(ChannelConfig config)
    {
      return new XElement(this.Namespace.GetName("DefinitionStep"), new XAttribute("selectedDefinitionOption", config.SelectedDefinitionOption));
    }

    protected XElement WriteNetworkConfiguration(ChannelConfig config)
    {
      return new XElement(this.Namespace.GetName("NetworkConfiguration"), new XAttribute("ipAddress", config.IPAddress), new XAttribute("portNumber", config.PortNumber));
    }

    protected XElement WriteEPlanSampleCategory(ChannelConfig config)
    {
      return new XElement(this.Namespace.GetName(nameof (EPlanSampleCategory)), new XAttribute("ePlanSampleCategory", config.EPlanSampleCategory));
    }

    protected XElement WriteWatchFolder(ChannelConfig config)
    {
      return new XElement(this.Namespace.GetName("WatchFolder"), new XAttribute("path", config.WatchFolderPath), new XAttribute("fileFilter", config.WatchFileFilter), new XAttribute("shouldGenerateReprints", config.ShouldGenerateReprints));
    }

    protected XElement WriteErrorFolder(ChannelConfig config)
    {
      // The element is left out when the path equals the watch folder's default error subfolder,
      // since ReadErrorFolder falls back to that default name when the element is missing.
      if (string.IsNullOrWhiteSpace(config.ErrorFolderPath) || this.IsDefaultErrorFolder(config.WatchFolderPath, config.ErrorFolderPath))
        return null;
      return new XElement(this.Namespace.GetName("ErrorFolder"), new XAttribute("path", config.ErrorFolderPath));
    }

    private bool IsDefaultErrorFolder(string watchFolderPath, string errorFolderPath)
    {
      // A relative error path is first combined with watchFolderPath, so relative and absolute
      // spellings of the same folder compare equal, ignoring case.
      string resolvedErrorFolderPath = BaseChannelConfigSerializer.ResolveFolderPath(errorFolderPath, watchFolderPath);
      string defaultErrorFolderPath = Path.Combine(watchFolderPath, Constants.DefaultErrorFolderName);
      return string.Equals(resolvedErrorFolderPath, defaultErrorFolderPath, StringComparison.InvariantCultureIgnoreCase);
    }

    protected XElement WriteSuccessFolder(ChannelConfig config)
    {
      if (string.IsNullOrWhiteSpace(config.SuccessFolderPath))
        return null;
      return new XElement(this.Namespace.GetName("SuccessFolder"), new XAttribute("path", config.SuccessFolderPath));
    }

    protected XElement WriteWorkFolder(ChannelConfig config)
    {
      if (string.IsNullOrWhiteSpace(config.InternalWorkFolderPath))
        return null;
      return new XElement(this.Namespace.GetName("WorkFolder"), new XAttribute("path", config.InternalWorkFolderPath));
    }

    protected static string ResolveFolderPath(string path, string parentPath)
    {
      // Rooted paths are kept as they are and relative ones are combined with parentPath, so "out"
      // under C:\data becomes C:\data\out; FullName then normalises segments such as "..".
      path = !Path.IsPathRooted(path) ? Path.Combine(parentPath, path) : path;
      path = new DirectoryInfo(path).FullName;
      return path;
    }

    private bool DetermineHasEverStartedValue(XElement element, ChannelConfig config)
    {
      // When hasEverStarted is absent it is taken from IsEnabled, which ReadChannel sets before
      // calling this, and written back into element so the XML carries it from then on.
      XAttribute xattribute = element.Attribute(XName.Get("hasEverStarted"));
      if (xattribute != null)
        return XmlConvert.ToBoolean(xattribute.Value);
      bool isEnabled = config.IsEnabled;
      element.SetAttributeValue(XName.Get("hasEverStarted"), XmlConvert.ToString(isEnabled));
      return isEnabled;
    }

    public bool DeterminePartiallyConfiguredValue(XElement element, ChannelConfig config)
    {
      // An explicit partiallyConfigured attribute wins; otherwise the Defaults/Printer element,
      // required on this path, decides, and an empty printer name means partially configured.
      XAttribute xattribute = element.Attribute(XName.Get("partiallyConfigured"));
      if (xattribute != null)
        return XmlConvert.ToBoolean(xattribute.Value);
      XElement xelement = element.XPathSelectElement(string.Format("./{0}:{1}/{0}:{2}", "cc", "Defaults", "Printer"), this.NamespaceResolver);
      config.PrinterName = xelement.Attribute("name").Value;
      bool isPartiallyConfigured = string.IsNullOrEmpty(config.PrinterName);
      element.SetAttributeValue(XName.Get("partiallyConfigured"), XmlConvert.ToString(isPartiallyConfigured));
      // A channel with a printer name gets enabled="true" in the XML, but config.IsEnabled, which
      // was read earlier, is not updated here.
      if (!isPartiallyConfigured)
        element.SetAttributeValue(XName.Get("enabled"), XmlConvert.ToString(true));
      return isPartiallyConfigured;
    }
  }
}
