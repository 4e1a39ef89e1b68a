using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TORVOVO.Core.Layouts
{
    /// <summary>
    /// One layout file of the library, stored as
    /// &lt;Layout ID="..." FileName="..."&gt; with &lt;LayoutCategory ID="n"/&gt;,
    /// &lt;SearchTerm ID="n"/&gt; and &lt;AssociatedLayoutPack ID="pack"/&gt; children (the layout
    /// manager removes those children by ID when a pack is uninstalled).
    /// </summary>
    public class Layout
    {
        private const string CategoryElement = "LayoutCategory";
        private const string SearchTermElement = "SearchTerm";
        private const string PackElement = "AssociatedLayoutPack";

        public string Id { get; set; }

        public string FileName { get; set; }

        public List<LayoutCategory> LayoutCategories { get; } = new List<LayoutCategory>();

        public List<SearchTerm> SearchTerms { get; } = new List<SearchTerm>();

        public List<string> AssociatedLayoutPackIds { get; } = new List<string>();

        /// <summary>
        /// Categories and search terms are taken from the library's lists by ID, so a layout shares
        /// those objects with the library; an ID the library lacks gets an entry of its own.
        /// </summary>
        public void LoadFromXml(XmlNode node, LayoutLibraryBase library)
        {
            Id = node.Attributes["ID"]?.Value;
            FileName = node.Attributes["FileName"]?.Value;

            foreach (XmlNode child in node.ChildNodes)
            {
                var id = child.Attributes?["ID"]?.Value;
                if (id == null) continue;

                switch (child.Name)
                {
                    case CategoryElement:
                        var categoryId = XmlConvert.ToInt32(id);
                        LayoutCategories.Add(library?.AllLayoutCategories?.FirstOrDefault(c => c.Id == categoryId)
                                             ?? new LayoutCategory { Id = categoryId });
                        break;
                    case SearchTermElement:
                        var termId = XmlConvert.ToInt32(id);
                        SearchTerms.Add(library?.AllSearchTerms?.FirstOrDefault(t => t.Id == termId)
                                        ?? new SearchTerm { Id = termId });
                        break;
                    case PackElement:
                        if (!AssociatedLayoutPackIds.Contains(id)) AssociatedLayoutPackIds.Add(id);
                        break;
                }
            }
        }

        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            var element = xmlDoc.CreateElement("Layout");
            element.SetAttribute("ID", Id);
            if (FileName != null) element.SetAttribute("FileName", FileName);

            foreach (var category in LayoutCategories) AppendReference(xmlDoc, element, CategoryElement, XmlConvert.ToString(category.Id));
            foreach (var term in SearchTerms) AppendReference(xmlDoc, element, SearchTermElement, XmlConvert.ToString(term.Id));
            foreach (var packId in AssociatedLayoutPackIds) AppendReference(xmlDoc, element, PackElement, packId);

            parentNode.AppendChild(element);
        }

        private static void AppendReference(XmlDocument xmlDoc, XmlElement parent, string name, string id)
        {
            var child = xmlDoc.CreateElement(name);
            child.SetAttribute("ID", id);
            parent.AppendChild(child);
        }
    }
}
