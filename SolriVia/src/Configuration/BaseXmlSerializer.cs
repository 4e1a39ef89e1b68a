/*
 * Supplies derived XML serializers with the shared target namespace for building element names and
 * a resolver that maps the given prefix to it for XPath queries.
 */
using System.Xml;
using System.Xml.Linq;

namespace SolriVia.Configuration
{
    public abstract class BaseXmlSerializer
    {
        protected readonly XNamespace Namespace;
        protected readonly IXmlNamespaceResolver NamespaceResolver;

        protected BaseXmlSerializer(string nsPrefix, string ns)
        {
            Namespace = ns;
            var nsManager = new XmlNamespaceManager(new NameTable());
            nsManager.AddNamespace(nsPrefix, ns);
            NamespaceResolver = nsManager;
        }
    }
}
