/*
 * Keeps a most-recently-used list of layouts in memory, ordered oldest first, and mirrors it to an
 * XML file. LoadRecentLayouts either creates the file from the current list or replaces the list
 * with the file's Layout entries. UpdateRecentLayouts moves or appends a layout to the end, evicts
 * the oldest entry once MAXRECENTLAYOUTS is reached, and rewrites the whole file through
 * SaveToDisk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace TORVOVO.Core.Layouts
{
    public class RecentLayoutsLibrary : LayoutLibraryBase
    {
        private const int MAXRECENTLAYOUTS = 15;
        public RecentLayoutsLibrary()
        {
            AllLayouts = new List<Layout>();
        }
        public void LoadRecentLayouts(string filePath)
        {
            // If the file path does not exist, then create the file
            // by default 
            if (!File.Exists(filePath))
            {
                SaveToDisk(filePath);
            }
            else
            {
                XmlDocument xmlDoc;

                // FileShare.ReadWrite allows reading while another handle has the file open for
                // writing; setting XmlResolver to null stops the reader from resolving external
                // DTDs or entities.
                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    xmlDoc = new XmlDocument();
                    using (var reader = new XmlTextReader(fs))
                    {
                        reader.XmlResolver = null;
                        xmlDoc.Load(reader);
                    }
                }
                // The list is cleared only after the document has loaded, so a malformed file
                // throws and leaves the previous list intact.
                ClearData();
                ParseXmlDoc(xmlDoc);
            }
        }

        public void SaveToDisk(string filePath)
        {
            // Also thrown for an empty string.
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");

            var doc = new XmlDocument();
            var declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(declaration);

            var nodeLayoutsLibrary = doc.CreateElement("LayoutsLibrary");
            doc.AppendChild(nodeLayoutsLibrary);

            var versionAttribute = doc.CreateAttribute("FileSchemaVersion");
            versionAttribute.Value = "1.0";
            nodeLayoutsLibrary.Attributes.Append(versionAttribute);

            var nodeLayouts = doc.CreateElement("Layouts");
            nodeLayoutsLibrary.AppendChild(nodeLayouts);

            foreach (var layout in AllLayouts)
                layout.SaveToXml(doc, nodeLayouts);

            XmlTextWriter xtw = null;
            try
            {
                // XmlTextWriter creates or overwrites the file, and the finally block closes it
                // even when writing fails.
                xtw = new XmlTextWriter(filePath, Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;
                doc.WriteTo(xtw);
                xtw.Flush();
            }
            finally
            {
                if (xtw != null)
                {
                    xtw.Close();
                }
            }
        }

        public void UpdateRecentLayouts(Layout target, string filePath)
        {
            if (target == null) return;

            // For example, with 15 entries and the target absent, entry 0 (the oldest) is dropped
            // and the target is appended; if the target is present, its old entry is removed and
            // the target goes to the end, so the count stays the same.
            if (AllLayouts.Any(l => l?.Id == target?.Id))
            {
                foreach (var layout in AllLayouts)
                {
                    if (layout.Id == target.Id)
                    {
                        // Breaking immediately after Remove stops the enumeration of a list that
                        // has changed, which would otherwise throw.
                        AllLayouts.Remove(layout);
                        break;
                    }
                }
                AllLayouts.Add(target);
            }
            else if (AllLayouts.Count < MAXRECENTLAYOUTS)
            {
                AllLayouts.Add(target);
            }
            else
            {
                AllLayouts.RemoveAt(0);
                AllLayouts.Add(target);
            }
            SaveToDisk(filePath);
        }
        /// <summary>
        /// Skips a layout whose Id is already listed unless overwriteExistingEntries is set, in
        /// which case the stored entry is replaced and moved to the end; the only caller here uses
        /// the default of false.
        /// </summary>
        private void ParseXmlDoc(XmlDocument xmlDoc, bool overwriteExistingEntries = false)
        {
            if (!ValidateLibraryContents(xmlDoc)) return;

            XmlNodeList nodes = xmlDoc.SelectNodes("./LayoutsLibrary/Layouts/Layout");

            foreach (XmlNode node in nodes)
            {
                Layout item = new Layout();
                item.LoadFromXml(node, this);

                if (!this.AllLayouts.Any(l => l.Id.Equals(item.Id)))
                {
                    this.AllLayouts.Add(item);
                }
                else if (overwriteExistingEntries)
                {
                    var existingLayout = this.AllLayouts.FirstOrDefault(l => l.Id.Equals(item.Id));
                    this.AllLayouts.Remove(existingLayout);
                    this.AllLayouts.Add(item);
                }
            }
        }

        private void ClearData()
        {
            AllLayouts = new List<Layout>();
        }

        /// <summary>
        /// Requires a LayoutsLibrary root with a Layouts child; otherwise nothing is parsed and the
        /// list stays empty after ClearData.
        /// </summary>
        private bool ValidateLibraryContents(XmlDocument xmlDoc)
        {
            XmlNode nodeLayoutsLibrary = xmlDoc.SelectSingleNode("./LayoutsLibrary");
            if (nodeLayoutsLibrary == null) return false;

            XmlNode nodeLayouts = xmlDoc.SelectSingleNode("./LayoutsLibrary/Layouts");
            if (nodeLayouts == null) return false;

            return true;
        }
    }
}
