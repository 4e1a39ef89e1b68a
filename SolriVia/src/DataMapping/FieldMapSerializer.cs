/*
 * Converts a FieldMap to and from a FieldMap XML element that holds three lists: ColumnSources
 * with name and index, EntityTargets with key, and Bindings that pair a source name with a target
 * key. Reading first builds the source and target lists. It then resolves each Binding by exact
 * name and key and keeps only the pairs where both are found. The XmlNode overloads wrap the
 * XElement methods and copy the XML through a reader or a writer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SimpleChannels.Utilities;

namespace SolriVia.DataMapping
{
	public class FieldMapSerializer
	{
		private readonly XNamespace _namespace;
		/// <summary>
		/// Binds the chosen prefix to the URI so that the prefixed XPath queries in Deserialize
		/// resolve when the caller supplies no resolver.
		/// </summary>
		private readonly IXmlNamespaceResolver _defaultNsResolver;
		private readonly string _nsPrefix;

		public FieldMapSerializer(string nsPrefix, string nsUri)
		{
			_namespace = nsUri;
			_nsPrefix = nsPrefix;

			XmlNamespaceManager nsResolver = new XmlNamespaceManager(new NameTable());
			nsResolver.AddNamespace(nsPrefix, nsUri);
			_defaultNsResolver = nsResolver;
		}

		public FieldMapSerializer() : this("cc", "uri://SyranexCorp/DataAutomation/ChannelConfig/2015-04-24") { }

		public XElement SerializeAsXElement(FieldMap map)
		{
			ThrowIf.Argument.IsNull(map, "map");

			XElement element = new XElement(_namespace.GetName("FieldMap"));
			// Both branches emit all three containers; for an empty map the containers simply have
			// no children.
			if (map.Count > 0)
				element.Add(new XElement(_namespace.GetName("ColumnSources"), SerializeColumnSources(map)),
					new XElement(_namespace.GetName("EntityTargets"), SerializeEntityTargets(map)),
					new XElement(_namespace.GetName("Bindings"), SerializeBindings(map)));
			else
				element.Add(new XElement(_namespace.GetName("ColumnSources")),
					new XElement(_namespace.GetName("EntityTargets")),
					new XElement(_namespace.GetName("Bindings"), SerializeBindings(map)));
			return element;
		}

		private IEnumerable<XElement> SerializeColumnSources(FieldMap map)
		{
			return map.Sources.Select(source => new XElement(_namespace.GetName("ColumnSource"),
				new XAttribute("name", source.Name),
				new XAttribute("index", source.Index)));
		}

		private IEnumerable<XElement> SerializeEntityTargets(FieldMap map)
		{
			// Only EntityTarget keys are listed here, while SerializeBindings writes every
			// binding. A binding to another kind of target, such as PropertyTarget, therefore
			// finds no target when it is read back and is dropped.
			return map.Targets.OfType<EntityTarget>()
				.Select(target => new XElement(_namespace.GetName("EntityTarget"), new XAttribute("key", target.Key)));
		}

		private IEnumerable<XElement> SerializeBindings(IEnumerable<Binding> bindings)
		{
			return bindings.Select(binding => new XElement(_namespace.GetName("Binding"),
				new XAttribute("source", binding.Source.Name),
				new XAttribute("target", binding.Target.Key)));
		}

		public XmlNode Serialize(FieldMap map, XmlDocument doc = null)
		{
			ThrowIf.Argument.IsNull(map, "map");

			doc = doc ?? new XmlDocument();
			// XmlDocument.ReadNode builds the node in doc's context without inserting it, so the
			// caller must append it.
			using (var writer = SerializeAsXElement(map).CreateReader())
			{
				return doc.ReadNode(writer);
			}
		}

		public FieldMap Deserialize(XmlNode node, IXmlNamespaceResolver resolver = null)
		{
			ThrowIf.Argument.IsNull(node, "node");

			var doc = new XDocument();
			using (var writer = doc.CreateWriter())
			{
				node.WriteTo(writer);
			}
			return Deserialize(doc.Root, resolver);
		}

		public FieldMap Deserialize(XElement element, IXmlNamespaceResolver resolver = null)
		{
			ThrowIf.Argument.IsNull(element, "element");
			// Only the local name is checked here. The children are found through the resolver's
			// prefix, so a resolver that binds the prefix to another URI matches nothing and
			// yields an empty map.
			ThrowIf.Xml.TagLocalNameIsInvalid(element, "FieldMap");

			resolver = resolver ?? _defaultNsResolver;
			// Filtering before projecting ensures that both attributes exist and that index
			// parses, so Convert.ToInt32 cannot fail: an index of 3 passes, while abc drops the
			// element.
			var sources = element.XPathSelectElements(
				string.Format("./{0}:{1}/{0}:{2}", _nsPrefix, "ColumnSources", "ColumnSource"),
				resolver)
				.Where(IsColumnSourceElementValid)
				.Select(e => new ColumnSource
				{
					Name = e.Attribute("name").Value,
					Index = System.Convert.ToInt32(e.Attribute("index").Value)
				}).ToList();

			var targets = element.XPathSelectElements(
				string.Format("./{0}:{1}/{0}:{2}", _nsPrefix, "EntityTargets", "EntityTarget"),
				resolver)
				.Where(IsEntityTargetElementValid)
				.Select(e => new EntityTarget(e.Attribute("key").Value))
				.ToList();

			var fieldMap = new FieldMap();
			foreach (var bindingElement in element.XPathSelectElements(
				string.Format("./{0}:{1}/{0}:{2}", _nsPrefix, "Bindings", "Binding"),
				resolver).Where(IsBindingElementValid))
			{
				// Matching is ordinal and case-sensitive, and when several sources share a name,
				// the first one wins.
				var source = sources.FirstOrDefault(s => string.Equals(bindingElement.Attribute("source").Value, s.Name));
				var target = targets.FirstOrDefault(t => string.Equals(bindingElement.Attribute("target").Value, t.Key));
				if (source != null && target != null)
				{
					// If two Binding elements name the same target, this Add throws, since
					// FieldMap allows only one source per target.
					fieldMap.Add(source, target);
				}
			}
			return fieldMap;
		}

		private static bool IsBindingElementValid(XElement bindingElement)
		{
			return bindingElement.Name.LocalName == "Binding"
				&& bindingElement.Attribute("source") != null
				&& bindingElement.Attribute("target") != null;
		}

		private static bool IsEntityTargetElementValid(XElement targetElement)
		{
			return targetElement.Name.LocalName == "EntityTarget" && targetElement.Attribute("key") != null;
		}

		private static bool IsColumnSourceElementValid(XElement sourceElement)
		{
			if (sourceElement.Name.LocalName != "ColumnSource"
				|| sourceElement.Attribute("name") == null)
				return false;

			var attr = sourceElement.Attribute("index");
			int index;
			return attr != null && int.TryParse(attr.Value, out index);
		}
	}
}
