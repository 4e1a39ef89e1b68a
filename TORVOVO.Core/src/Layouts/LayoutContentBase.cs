using System.Collections.Generic;
using System.Xml;

namespace TORVOVO.Core.Layouts
{
    /// <summary>
    /// An entry of the layout library with a numeric ID and a text per culture, stored as
    /// &lt;Name ID="n"&gt;&lt;Localization CultureName="en-US"&gt;text&lt;/Localization&gt;...&lt;/Name&gt;.
    /// </summary>
    public abstract class LayoutContentBase
    {
        public int Id { get; set; }

        public Dictionary<string, string> Localizations { get; } = new Dictionary<string, string>();

        /// <summary>Throws if ID is missing or not an integer; the first text of a culture wins.</summary>
        public void LoadFromXml(XmlNode xmlNode)
        {
            Id = XmlConvert.ToInt32(xmlNode.Attributes["ID"].Value);

            foreach (XmlNode localizationNode in xmlNode.ChildNodes)
            {
                var culture = localizationNode.Attributes?["CultureName"]?.Value;
                if (culture != null && !Localizations.ContainsKey(culture))
                {
                    Localizations.Add(culture, localizationNode.InnerText);
                }
            }
        }

        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            var element = xmlDoc.CreateElement(GetType().Name);
            element.SetAttribute("ID", XmlConvert.ToString(Id));

            foreach (var localization in Localizations)
            {
                var localizationElement = xmlDoc.CreateElement("Localization");
                localizationElement.SetAttribute("CultureName", localization.Key);
                localizationElement.InnerText = localization.Value;
                element.AppendChild(localizationElement);
            }

            parentNode.AppendChild(element);
        }
    }
}
