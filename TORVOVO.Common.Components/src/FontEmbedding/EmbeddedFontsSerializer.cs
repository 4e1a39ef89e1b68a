/*
 * Converts lists of EmbeddedFont to and from an XML string, and loads and unloads their font files
 * in process memory. SerializeToXml writes an EmbeddedFonts root with one EmbeddedFont child per
 * font, holding FontName, EmbeddedFontType and FontFile elements. DeserializeFromXml reads that
 * shape back and also accepts the fields as attributes or a lone EmbeddedFont root.
 * InstallFontsToMemory turns each FontFile into a handle through FontEmbeddingHelper, and
 * RemoveFontsFromMemory takes that handle list back, releases each handle and empties the list.
 * Per-font failures are logged with Trace and skipped rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace TORVOVO.Common.Components.FontEmbedding
{
    /// <summary>
    /// Manual XML serializer/deserializer for EmbeddedFont collections.
    /// </summary>
    public static class EmbeddedFontsSerializer
    {
        /// <summary>
        /// Serializes a list of embedded fonts to an XML string
        /// </summary>
        public static string SerializeToXml(List<EmbeddedFont> embeddedFonts)
        {
            // A null or empty list gives an empty string, not an empty EmbeddedFonts element, and
            // DeserializeFromXml maps that empty string back to an empty list.
            if (embeddedFonts == null || embeddedFonts.Count == 0)
                return string.Empty;

            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb))
            using (var writer = XmlWriter.Create(sw, new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = true,
                Encoding = Encoding.UTF8
            }))
            {
                writer.WriteStartElement("EmbeddedFonts");
                foreach (var font in embeddedFonts)
                {
                    writer.WriteStartElement("EmbeddedFont");
                    // Null names and files are written as empty elements. A font with an empty
                    // FontName is still written, but DeserializeFromXml drops it on the way back.
                    writer.WriteElementString("FontName", font.FontName ?? string.Empty);
                    // The enum is stored by its name, for example Installable, which Enum.TryParse
                    // turns back into the value on read.
                    writer.WriteElementString("EmbeddedFontType", font.EmbeddedFontType.ToString());
                    writer.WriteElementString("FontFile", font.FontFile ?? string.Empty);
                    writer.WriteEndElement(); // EmbeddedFont
                }
                writer.WriteEndElement(); // EmbeddedFonts
            }

            // The string is read after the using blocks dispose the writer, so all buffered output
            // has been flushed into sb.
            return sb.ToString();
        }

        /// <summary>
        /// Deserializes an XML string to a list of embedded fonts.
        /// Supports both child-element format (as produced by SerializeToXml) and attribute format.
        /// </summary>
        public static List<EmbeddedFont> DeserializeFromXml(string xmlData)
        {
            var result = new List<EmbeddedFont>();
            if (string.IsNullOrEmpty(xmlData))
                return result;

            try
            {
                // Malformed XML throws XmlException here, which is caught below.
                var doc = XDocument.Parse(xmlData);
                if (doc.Root == null)
                    return result;

                // Iterate EmbeddedFont elements — could be root or children
                var elements = doc.Root.Name.LocalName == "EmbeddedFont"
                    ? new[] { doc.Root }
                    : doc.Root.Elements().Where(e => e.Name.LocalName == "EmbeddedFont");

                foreach (var element in elements)
                {
                    // Try child elements first, fall back to attributes
                    string GetChildValue(string name) =>
                        element.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

                    string GetAttrValue(string name) =>
                        element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

                    // Child elements win over attributes, so <EmbeddedFont
                    // FontName="A"><FontName>B</FontName></EmbeddedFont> yields B. An empty child
                    // element yields an empty string rather than null, so it does not fall through
                    // to the attribute.
                    var fontName = GetChildValue("FontName") ?? GetAttrValue("FontName");
                    // Four sources are tried in order: the EmbeddedFontType child, the Type child,
                    // the EmbeddedFontType attribute, then the Type attribute.
                    var typeVal = GetChildValue("EmbeddedFontType") ?? GetChildValue("Type")
                                  ?? GetAttrValue("EmbeddedFontType") ?? GetAttrValue("Type");
                    var fontFile = GetChildValue("FontFile") ?? GetAttrValue("FontFile") ?? string.Empty;

                    // Installable is used when no type is given. If TryParse fails, it sets
                    // fontType to the enum's zero value instead. It is case-sensitive and also
                    // accepts numeric text such as "1".
                    var fontType = EmbeddedFontType.Installable;
                    if (!string.IsNullOrEmpty(typeVal))
                        Enum.TryParse(typeVal, out fontType);

                    // Entries without a name are skipped, so the result can be shorter than the
                    // number of EmbeddedFont elements.
                    if (!string.IsNullOrEmpty(fontName))
                        result.Add(new EmbeddedFont(fontName, fontType, fontFile));
                }
            }
            catch (XmlException)
            {
                // Any entries gathered before the error are dropped, so bad XML yields an empty
                // list instead of an exception. Other exception types still propagate.
                result.Clear();
            }

            return result;
        }

        /// <summary>
        /// Installs all embedded fonts to memory and returns the list of font handles
        /// </summary>
        public static List<IntPtr> InstallFontsToMemory(List<EmbeddedFont> embeddedFonts)
        {
            var handles = new List<IntPtr>();
            if (embeddedFonts == null)
                return handles;

            foreach (var font in embeddedFonts)
            {
                try
                {
                    // Each font is installed on its own. A zero handle is left out and an
                    // exception is logged, so one bad file does not stop the rest.
                    var handle = FontEmbeddingHelper.InstallFontToMemory(font.FontFile);
                    if (handle != IntPtr.Zero)
                        handles.Add(handle);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning(
                        $"Failed to install embedded font '{font.FontName ?? "(unknown)"}': {ex.Message}");
                }
            }

            // The list can hold fewer handles than fonts given, and only these handles can later
            // be released.
            return handles;
        }

        /// <summary>
        /// Removes all embedded fonts from memory
        /// </summary>
        public static void RemoveFontsFromMemory(List<IntPtr> fontHandles)
        {
            if (fontHandles == null)
                return;

            foreach (var handle in fontHandles)
            {
                try
                {
                    // A failed removal is logged and the loop moves on to the next handle.
                    FontEmbeddingHelper.RemoveFontFromMemory(handle);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning(
                        $"Failed to remove font from memory (handle {handle}): {ex.Message}");
                }
            }

            // Emptying the caller's list makes a repeated call do nothing, since each handle has
            // already been passed for removal once.
            fontHandles.Clear();
        }
    }
}
