/*
 * Holds a list of per-zone formatting entries for a label and converts it to and from a small XML
 * form. Create reads a ZoneProperties element and turns each Zone child into a
 * DocumentZoneProperties entry. ToXmlString writes the same attribute set back in list order.
 * Entries are keyed by a nullable zone id and a side index. GetZoneProperties and
 * AddZoneProperties look up or add entries by that pair, and IsUsingSeparateProperties compares
 * each entry with the one keyed by a null id and side -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using System.IO;
using System.Globalization;

namespace PrintEngine.UDF.Logic
{
    public class DocumentLabelProperties
    {
        #region Constructors

        public DocumentLabelProperties()
        {
            // The list starts empty, so Create and the lookups can add to it and scan it without a
            // null check.
            ZoneProperties = new List<DocumentZoneProperties>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the ZoneProperties collection.
        /// </summary>
        /// <value>The ZoneProperties collection.</value>
        public List<DocumentZoneProperties> ZoneProperties { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Parse a text to alignment.
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        private static VerticalAlignment ParseAlignment(string alignment)
        {
            // Comparison is exact and case-sensitive against the enum names. Any other text,
            // including "top", "Stretch" or the empty string from a missing attribute, falls
            // through to Center.
            if (alignment == VerticalAlignment.Top.ToString())
            {
                return VerticalAlignment.Top;
            }
            else if (alignment == VerticalAlignment.Bottom.ToString())
            {
                return VerticalAlignment.Bottom;
            }

            return VerticalAlignment.Center;
        }

        /// <summary>
        /// Creates an object from an xml string.
        /// </summary>
        /// <param name="xmlString">The xml string used to construct the object.</param>
        public static DocumentLabelProperties Create(string xmlString)
        {
            DocumentLabelProperties ret = new DocumentLabelProperties();

            // Null or empty input gives an object with no zones rather than an error.
            if (string.IsNullOrEmpty(xmlString))
            {
                return ret;
            }

            // Any exception inside is swallowed, such as malformed XML or an attribute that fails
            // to parse. Zones added before the failing one stay in the result, so a bad third Zone
            // gives a list of two.
            try
            {
                using (StringReader stringReader = new StringReader(xmlString))
                {
                    XPathDocument xpathDoc = new XPathDocument(stringReader);
                    XPathNavigator nav = xpathDoc.CreateNavigator();
                    // MoveToFollowing finds the first ZoneProperties element anywhere in the
                    // document, not only at the root. If there is none, the result stays empty.
                    if (nav.MoveToFollowing("ZoneProperties", string.Empty))
                    {
                        foreach (XPathNavigator childNav in nav.SelectChildren(XPathNodeType.Element))
                        {
                            // Child element names match regardless of case, and other children are
                            // skipped.
                            if (String.Compare(childNav.Name, "Zone", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // The default constructor sets FontFamily and SideIndex, but the
                                // attribute reads below overwrite both. GetAttribute returns an
                                // empty string for a missing attribute, so FontFamily becomes
                                // empty while the numeric and boolean parses throw.
                                DocumentZoneProperties props = new DocumentZoneProperties();

                                props.FontFamily = childNav.GetAttribute("FontFamily", string.Empty);

                                string value = childNav.GetAttribute("FontSize", string.Empty);
                                // double.Parse uses the current culture, the same one ToXmlString
                                // writes with. Group separators are not accepted, so a string saved
                                // under a culture that uses "," as the decimal separator fails under
                                // another culture, e.g. "10,5" read where "." is the separator.
                                props.FontSize = double.Parse(value, NumberStyles.Float);

                                value = childNav.GetAttribute("IsAutoFit", string.Empty);
                                // bool.Parse accepts the "True" and "False" text that ToXmlString
                                // writes, ignoring case and surrounding white space.
                                props.IsAutoFit = bool.Parse(value);

                                value = childNav.GetAttribute("IsWireMarked", string.Empty);
                                props.IsWireMarked = bool.Parse(value);

                                value = childNav.GetAttribute("LineCount", string.Empty);
                                props.LineCount = int.Parse(value);

                                value = childNav.GetAttribute("Rotation", string.Empty);
                                props.Rotation = double.Parse(value, NumberStyles.Float);

                                value = childNav.GetAttribute("SideIndex", string.Empty);
                                props.SideIndex = int.Parse(value);

                                value = childNav.GetAttribute("VerticalAlignment", string.Empty);
                                props.VerticalAlignment = ParseAlignment(value);

                                value = childNav.GetAttribute("ZoneInfoId", string.Empty);
                                // ToXmlString writes a null ZoneInfoId as an empty attribute, and
                                // this check lets it read back as null. A non-empty value that is
                                // not a valid Guid throws, which ends parsing as described above.
                                if (value != System.String.Empty)
                                {
                                    props.ZoneInfoId = new Guid(value);
                                }

                                ret.ZoneProperties.Add(props);
                            }
                        }
                    }
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Serializes the current object to an xml string.
        /// </summary>
        /// <returns></returns>
        public string ToXmlString()
        {
            string xml = string.Empty;

            using (StringWriter stringWriter = new StringWriter())
            {
                // No XML declaration is written, so the result starts directly with the
                // ZoneProperties element. An empty list gives a single empty ZoneProperties
                // element.
                XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

                xmlTextWriter.WriteStartElement("ZoneProperties");
                foreach (DocumentZoneProperties props in this.ZoneProperties)
                {
                    xmlTextWriter.WriteStartElement("Zone");
                    // FontFamily must be non-null here, since ToString is called on it.
                    xmlTextWriter.WriteAttributeString("FontFamily", props.FontFamily.ToString());
                    xmlTextWriter.WriteAttributeString("FontSize", props.FontSize.ToString());
                    xmlTextWriter.WriteAttributeString("IsAutoFit", props.IsAutoFit.ToString());
                    xmlTextWriter.WriteAttributeString("IsWireMarked", props.IsWireMarked.ToString());
                    xmlTextWriter.WriteAttributeString("LineCount", props.LineCount.ToString());
                    xmlTextWriter.WriteAttributeString("Rotation", props.Rotation.ToString());
                    xmlTextWriter.WriteAttributeString("SideIndex", props.SideIndex.ToString());
                    xmlTextWriter.WriteAttributeString("VerticalAlignment", props.VerticalAlignment.ToString());
                    // A null ZoneInfoId formats as an empty string, which Create reads back as no
                    // id.
                    xmlTextWriter.WriteAttributeString("ZoneInfoId", props.ZoneInfoId.ToString());
                    xmlTextWriter.WriteEndElement();
                }
                xmlTextWriter.WriteEndElement();

                // Closing flushes the writer, so stringWriter holds the complete markup before it
                // is read.
                xmlTextWriter.Close();

                xml = stringWriter.ToString();
            }

            return xml;
        }

        /// <summary>
        /// Get zone properties applicable to the given zone id and side.
        /// </summary>
        /// <param name="zoneInfoId"></param>
        /// <param name="sideIndex"></param>
        /// <param name="createIfNotExist"></param>
        public DocumentZoneProperties GetZoneProperties(Guid? zoneInfoId = null, int sideIndex = -1, bool createIfNotExist = false)
        {
            // With createIfNotExist the lookup goes through AddZoneProperties, which returns the
            // existing match or appends a new one, so this path never returns null.
            if (createIfNotExist)
            {
                return AddZoneProperties(zoneInfoId, sideIndex);
            }

            foreach (DocumentZoneProperties props in ZoneProperties)
            {
                // Both parts of the key must match. A null zoneInfoId matches only entries whose
                // id is also null, and the first match in list order wins. Calling with no
                // arguments finds the entry keyed by null and -1.
                if (zoneInfoId == props.ZoneInfoId && sideIndex == props.SideIndex)
                {
                    return props;
                }
            }

            return null;
        }

        /// <summary>
        /// Add new zone properties to given properties collection. If zone properties already exist, they will be returned instead.
        /// </summary>
        /// <param name="zoneInfoId"></param>
        /// <param name="sideIndex"></param>
        /// <returns>Zone properties object.</returns>
        public DocumentZoneProperties AddZoneProperties(Guid? zoneInfoId, int sideIndex)
        {
            // This call uses the default createIfNotExist of false, so it does not recurse back
            // into AddZoneProperties.
            DocumentZoneProperties zoneProperties = GetZoneProperties(zoneInfoId, sideIndex);
            if (zoneProperties != null)
            {
                return zoneProperties;
            }

            // The new entry starts with the defaults set by DocumentZoneProperties.Initialize,
            // plus the given key.
            DocumentZoneProperties newProperties = new DocumentZoneProperties(zoneInfoId, sideIndex);
            ZoneProperties.Add(newProperties);

            return newProperties;
        }

        /// <summary>
        /// Return if the object has individual properties for different sides.
        /// </summary>
        /// <returns></returns>
        public bool IsUsingSeparateProperties()
        {
            bool separateProperties = false;

            // An empty list counts as not using separate properties.
            if (ZoneProperties.Count == 0)
            {
                return separateProperties;
            }

            // The entry keyed by a null id and side -1 is the reference. It is null when no such
            // entry exists.
            DocumentZoneProperties sameSideProperties = GetZoneProperties(null, -1);
            foreach (DocumentZoneProperties props in ZoneProperties)
            {
                // Only formatting values are compared, not identifiers. With no reference entry,
                // HasEquivalentProperties returns false for every entry, so any non-empty list
                // gives true. Example: a reference with FontSize 10 and a side 1 entry with
                // FontSize 12 gives true.
                if (!Object.ReferenceEquals(props, sameSideProperties) && !props.HasEquivalentProperties(sameSideProperties))
                {
                    separateProperties = true;
                    break;
                }
            }

            return separateProperties;
        }

        #endregion Methods
    }
}
