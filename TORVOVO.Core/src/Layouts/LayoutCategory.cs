/*
 * Loads and saves a layout category element: its numeric ID, the layout pack it belongs to, and
 * per-culture names kept in the inherited Localizations dictionary. When a loaded element has no
 * AssociatedLayoutPackId, LoadFromXml writes one into the source node, using the caller's entry
 * value or, when that is empty, a pack name looked up from the category ID. SaveToXml writes the
 * same shape back and fills in the pack ID the same way when none is stored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TORVOVO.Core.Layouts
{
    public class LayoutCategory : LayoutContentBase
    {
        public string AssociatedLayoutPackId { get; set; }

        public void LoadFromXml(XmlNode xmlNode, XmlDocument xmlDoc, string entry = null, string filePath = null)
        {
            // Throws when the ID attribute is missing or is not an integer.
            this.Id = XmlConvert.ToInt32(xmlNode.Attributes["ID"].Value);

            // One time update to populate the AssociatedLayoutPackId attribute in the categories xml
            if (!string.IsNullOrEmpty(xmlNode.Attributes["AssociatedLayoutPackId"]?.Value))
            {
                AssociatedLayoutPackId = xmlNode.Attributes["AssociatedLayoutPackId"]?.Value;
            }
            else
            {
                // The attribute is created from xmlDoc, so xmlDoc must be the document that owns
                // xmlNode, or Append throws.
                XmlAttribute layoutPackIdAttr = xmlDoc.CreateAttribute("AssociatedLayoutPackId");
                if (string.IsNullOrEmpty(entry))
                {
                    // Only the node receives the looked-up value here and the
                    // AssociatedLayoutPackId property is left unchanged, so SaveToXml performs the
                    // lookup again; an ID with no mapping yields an empty attribute.
                    layoutPackIdAttr.Value = OldLayoutPackAssociatedLayoutPackIdUpdate();
                    xmlNode.Attributes.Append(layoutPackIdAttr);
                }
                else // New install of LayoutPacks or a single Layout
                {
                    layoutPackIdAttr.Value = entry;
                    AssociatedLayoutPackId = entry;
                    xmlNode.Attributes.Append(layoutPackIdAttr);
                }
            }

            if (xmlNode.HasChildNodes)
            {
                foreach (XmlNode entryNode in xmlNode.ChildNodes)
                {
                    // Every child node must be an element with a CultureName attribute, or this
                    // line throws; for a given culture the first entry is kept and later
                    // duplicates are ignored.
                    string culture = entryNode.Attributes.GetNamedItem("CultureName").Value;
                    string localization = entryNode.InnerText;
                    if (culture != null && !this.Localizations.ContainsKey(culture))
                    {
                        this.Localizations.Add(culture, localization);
                    }
                }
            }
        }

        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            // The element name comes from the runtime type, so a subclass is saved under its own
            // type name rather than LayoutCategory.
            string name = this.GetType().Name;
            var element = xmlDoc.CreateElement(name);

            var idAttr = xmlDoc.CreateAttribute("ID");
            idAttr.Value = this.Id.ToString();
            element.Attributes.Append(idAttr);

            var layoutPackIdAttr = xmlDoc.CreateAttribute("AssociatedLayoutPackId");
            if (!string.IsNullOrEmpty(this.AssociatedLayoutPackId)) // New Scenario regarding uninstalling LayoutPacks
            {
                layoutPackIdAttr.Value = this.AssociatedLayoutPackId.ToString();
            }
            else
            {
                // For example, ID 248 is saved as BasicSignsRev2, and an ID with no mapping is
                // saved as an empty attribute.
                layoutPackIdAttr.Value = OldLayoutPackAssociatedLayoutPackIdUpdate(); // Default if there is no LayoutPackID
            }
            element.Attributes.Append(layoutPackIdAttr);

           


            foreach (KeyValuePair<string, string> entry in this.Localizations)
            {
                var localizationElement = xmlDoc.CreateElement("Localization");

                var langAttr = xmlDoc.CreateAttribute("CultureName");
                langAttr.Value = entry.Key;
                localizationElement.Attributes.Append(langAttr);

                localizationElement.InnerText = entry.Value;
                element.AppendChild(localizationElement);
            }

            parentNode.AppendChild(element);
        }

        // Assume there is not a LayoutPackId associated with the current Id
        private string OldLayoutPackAssociatedLayoutPackIdUpdate()
        {
            // Maps a fixed set of category IDs to pack names; every other ID returns an empty
            // string.
            switch (this.Id)
            {
                case 5:
                    return "BasicSigns";
                case 248:
                    return "BasicSignsRev2";
                case 225:
                    return "EnergySourceIsolation";
                case 240:
                    return "EnergySourceIsolationRev2";
                case 220:
                    return "EquipmentID";
                case 149:
                    return "IIARPipemarking";
                case 61:
                    return "HazWaste";
                case 97:
                    return "LockoutTags";
                case 96:
                    return "PadlockLabels";
                case 104:
                    return "MachineSignageEMEA";
                case 101:
                    return "FireExtinguishers";
                case 103:
                    return "ISOPipemarking";
                case 246:
                    return "InspectionLabels";
                default:
                    return string.Empty;
            }
        }
    }
}
