/*
 * Keeps a library of layouts, layout categories and search terms in three lists, loads it from a
 * layouts XML file, merges more XML from streams into it and writes it back out. LoadLibrary
 * replaces the whole content, while MergeInto adds to what is already held, and both hand the
 * parsed document to ParseXmlDoc. ParseXmlDoc reads categories and search terms before layouts,
 * and each layout is given this library while it loads. Entries are matched by Id, so a repeated
 * Id is either skipped or replaced, depending on the update flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace TORVOVO.Core.Layouts
{

    public class LayoutLibrary : LayoutLibraryBase
    {
        /// <summary>
        /// Set only by Expire. Nothing in this class sets it back, so a later LoadLibrary refills
        /// the lists but the flag stays true.
        /// </summary>
        public bool IsExpired { get; private set; }

        public LayoutLibrary()
        {
            // The lists start empty rather than null, so the Any checks in ParseXmlDoc and the
            // loops in SaveToDisk work before anything is loaded.
            AllLayoutCategories = new List<LayoutCategory>();
            AllSearchTerms = new List<SearchTerm>();
            AllLayouts = new List<Layout>();
        }

        /// <summary>
        /// Loads up a layouts library from the file path provided.
        /// </summary>
        /// <param name="filePath">The path to the layouts library xml file.</param>
        public bool LoadLibrary(string filePath)
        {
            // A missing file returns false and leaves the current lists untouched.
            if (!File.Exists(filePath))
                return false;

            try
            {
                XmlDocument xmlDoc;
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    xmlDoc = new XmlDocument();

                    using (XmlTextReader reader = new XmlTextReader(fs))
                    {
                        // A null resolver stops the reader from fetching external resources such
                        // as DTDs or external entities while loading.
                        reader.XmlResolver = null;
                        xmlDoc.Load(reader);
                    }
                }
                // The lists are cleared only after the XML has parsed, so malformed XML throws
                // first and the old content survives. If validation then fails, the lists stay
                // empty and true is still returned.
                ClearData();
                ParseXmlDoc(xmlDoc);
            }
            catch (Exception)
            {
                // An exception thrown inside ParseXmlDoc also lands here, possibly after some
                // entries were already added.
                return false;
            }

            return true;
        }

        public void Expire()
        {
            IsExpired = true;
            ClearData();
        }

        /// <summary>
        /// Unlike LoadLibrary, nothing is cleared and exceptions reach the caller. The entry value
        /// is passed only to category loading.
        /// </summary>
        public void MergeInto(Stream stream, bool updateExistingEntries, string entry = null)
        {
            XmlDocument doc = new XmlDocument();
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
                reader.XmlResolver = null;
                doc.Load(reader);
            }
            ParseXmlDoc(doc, updateExistingEntries, entry);
        }

        public void SaveToDisk(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

            xmlDoc.AppendChild(xmldecl);
            XmlElement root = xmlDoc.CreateElement("LayoutsLibrary");
            xmlDoc.AppendChild(root);

            // The schema version is written but never checked by ValidateLibraryContents.
            XmlAttribute attr = xmlDoc.CreateAttribute("FileSchemaVersion");
            attr.Value = "1.0";
            root.Attributes.Append(attr);

            // All three container elements are written even when their lists are empty, so the
            // saved file passes ValidateLibraryContents on reload.
            XmlElement admin = xmlDoc.CreateElement("Layouts");
            root.AppendChild(admin);
            foreach (Layout layout in AllLayouts)
                layout.SaveToXml(xmlDoc, admin);

            admin = xmlDoc.CreateElement("LayoutCategories");
            root.AppendChild(admin);
            foreach (LayoutCategory category in AllLayoutCategories)
                category.SaveToXml(xmlDoc, admin);

            admin = xmlDoc.CreateElement("SearchTerms");
            root.AppendChild(admin);
            foreach (SearchTerm searchTerm in AllSearchTerms)
                searchTerm.SaveToXml(xmlDoc, admin);

            XmlTextWriter xmlTextWriter = null;
            try
            {
                // Creates or overwrites the file at filePath. The finally block closes the writer
                // even when writing throws.
                xmlTextWriter = new XmlTextWriter(filePath, Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;
                xmlDoc.WriteTo(xmlTextWriter);
                xmlTextWriter.Flush();
            }
            finally
            {
                xmlTextWriter?.Close();
            }
        }

        private void ParseXmlDoc(XmlDocument xmlDoc, bool updateExistingEntries=false, string entry=null)
        {
            if (!ValidateLibraryContents(xmlDoc))
                return;

            // Categories and search terms are parsed before layouts, so they are already in the
            // lists when each layout loads.
            XmlNodeList categories = xmlDoc.SelectNodes("./LayoutsLibrary/LayoutCategories/LayoutCategory");

            foreach (XmlNode catNode in categories)
            {
                var layoutCat = new LayoutCategory();

                layoutCat.LoadFromXml(catNode, xmlDoc, entry, null);
                // For a repeated Id, the new entry is dropped unless updateExistingEntries is set.
                // With the flag set, the old entry is replaced and the new one moves to the end,
                // so [A, B] merged with B' gives [A, B']. The same rule applies to a duplicate Id
                // within one document.
                if (!AllLayoutCategories.Any(c => c.Id.Equals(layoutCat.Id)))
                {
                    AllLayoutCategories.Add(layoutCat);
                }
                else if (updateExistingEntries)
                {
                    LayoutCategory cat = AllLayoutCategories.FirstOrDefault(c => c.Id.Equals(layoutCat.Id));
                    AllLayoutCategories.Remove(cat);
                    AllLayoutCategories.Add(layoutCat);
                }
            }

            XmlNodeList searchTerms = xmlDoc.SelectNodes("./LayoutsLibrary/SearchTerms/SearchTerm");

            foreach (XmlNode searchTermNode in searchTerms)
            {
                var searchTerm = new SearchTerm();
                searchTerm.LoadFromXml(searchTermNode);
                if (!AllSearchTerms.Any(t => t.Id.Equals(searchTerm.Id)))
                {
                    AllSearchTerms.Add(searchTerm);
                }
                else if (updateExistingEntries)
                {
                    SearchTerm term = AllSearchTerms.FirstOrDefault(t => t.Id.Equals(searchTerm.Id));
                    AllSearchTerms.Remove(term);
                    AllSearchTerms.Add(searchTerm);
                }
            }

            XmlNodeList layoutNodes = xmlDoc.SelectNodes("./LayoutsLibrary/Layouts/Layout");

            foreach (XmlNode layoutNode in layoutNodes)
            {
                var layout = new Layout();

                layout.LoadFromXml(layoutNode, this);
                if (!AllLayouts.Any(l => l.Id.Equals(layout.Id)))
                {
                    AllLayouts.Add(layout);
                }
                else if (updateExistingEntries)
                {
                    // Every layout with the matching Id is removed, not just the first one.
                    List<Layout> layoutsToRemove = AllLayouts.Where(l => l.Id.Equals(layout.Id)).ToList();
                    foreach (Layout l in layoutsToRemove)
                    {
                        // The pack Ids and categories of each replaced layout are copied onto the
                        // new one, so an update keeps the old associations. Category matching uses
                        // LayoutCategory's equality.
                        foreach (string pId in l.AssociatedLayoutPackIds)
                        {
                            if (!layout.AssociatedLayoutPackIds.Contains(pId))
                            {
                                layout.AssociatedLayoutPackIds.Add(pId);
                            }
                        }
                        foreach (LayoutCategory cat in l.LayoutCategories)
                        {
                            if (!layout.LayoutCategories.Contains(cat))
                            {
                                layout.LayoutCategories.Add(cat);
                            }
                        }
                        AllLayouts.Remove(l);
                    }
                    AllLayouts.Add(layout);
                }
            }
        }

        private void ClearData()
        {
            // New lists are assigned rather than cleared, so any reference to the old lists taken
            // elsewhere keeps its former contents.
            AllLayoutCategories = new List<LayoutCategory>();
            AllSearchTerms = new List<SearchTerm>();
            AllLayouts = new List<Layout>();
        }

        private bool ValidateLibraryContents(XmlDocument xmlDoc)
        {
            // The root element and all three container elements must be present; otherwise
            // ParseXmlDoc adds nothing.
            XmlNode layoutsLibNode = xmlDoc.SelectSingleNode("./LayoutsLibrary");
            if (layoutsLibNode == null)
                return false;

            XmlNode layoutCatNode = xmlDoc.SelectSingleNode("./LayoutsLibrary/LayoutCategories");
            XmlNode searchTermNode = xmlDoc.SelectSingleNode("./LayoutsLibrary/SearchTerms");
            XmlNode layoutsNode = xmlDoc.SelectSingleNode("./LayoutsLibrary/Layouts");

            if (layoutCatNode == null || searchTermNode == null || layoutsNode == null)
                return false;

            return true;
        }
    }
}
