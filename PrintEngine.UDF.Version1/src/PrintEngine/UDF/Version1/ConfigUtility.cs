/*
 * Loads an XML configuration of Entry elements lazily and looks entries up by type id. Setting
 * EditorConfigPath only raises a reload flag. The next GetConfigEntry call then reparses the
 * source and replaces the cached list. The source is read from a WPF pack URI through
 * Application.GetRemoteStream, or from a plain file path. Each Entry becomes a ConfigEntry, and
 * each element below it becomes an EntryInfo that points back to that entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PrintEngine.UDF.Version1
{
    public static class ConfigUtility
    {
        public static string EditorConfigPath
        {
            get
            {
                return _editorConfigPath;
            }

            set
            {
                _editorConfigPath = value;
                // The file is not read here; the flag makes the next lookup reload it, even when
                // the path is unchanged.
                s_reloadConfigFile = true;
            }
        }

        public static ConfigEntry GetConfigEntry(Guid typeId)
        {            
            if (s_configEntries == null || s_reloadConfigFile)
            {
                LoadConfigEntriesFromFile();

                // The flag is cleared even when loading returned early because no path was set.
                s_reloadConfigFile = false;
            }

            var configEntryCollection = s_configEntries.Where(p => p.TypeId == typeId);
            // When several entries share a type id, the first one in file order wins; when none
            // matches, null is returned.
            return configEntryCollection.Count() == 0 ? null : configEntryCollection.First();            
        }

        private static void LoadConfigEntriesFromFile()
        {
            if (EditorConfigPath == null)
                return;

            List<ConfigEntry> list = new List<ConfigEntry>();

            XDocument doc = new XDocument();
            // Pack URIs cannot be opened by XDocument.Load, so they are resolved as application
            // resources and read through a stream.
            if (EditorConfigPath.StartsWith("pack://"))
            {
                Uri configPageUri = new Uri(EditorConfigPath);

                System.Windows.Resources.StreamResourceInfo sri = System.Windows.Application.GetRemoteStream(configPageUri);

                System.IO.StreamReader sreader = new System.IO.StreamReader(sri.Stream);

                doc = XDocument.Load(sreader);
            }
            else
            {
                doc = XDocument.Load(EditorConfigPath);
            }

            // Descendants finds Entry elements at any depth, not only direct children of the root.
            var entries = from descendant in doc.Descendants("Entry")
                          select descendant;

            foreach (var entry in entries)
            {
                ConfigEntry configEntry = new ConfigEntry();

                // Description and TypeId are required: a missing attribute throws when Value is
                // read, and a TypeId that is not in a Guid format throws a FormatException.
                configEntry.Description = entry.Attribute("Description").Value;
                configEntry.TypeId = new Guid(entry.Attribute("TypeId").Value);
                configEntry.Assembly = entry.Attribute("Assembly") != null ? entry.Attribute("Assembly").Value : null;

                // Rows include elements nested at any depth below the entry, and every one of them
                // must carry a ClassName attribute.
                var rows = from r in entry.Descendants()
                           select r;

                foreach (var row in rows)
                {
                    EntryInfo entryInfo = new EntryInfo(configEntry);
                    entryInfo.EntryName = row.Name.LocalName;
                    entryInfo.ClassName = row.Attribute("ClassName").Value;
                    entryInfo.Assembly = row.Attribute("Assembly") != null ? row.Attribute("Assembly").Value : null;

                    // Names outside the five cases still get an EntryInfo and land in Infos. A
                    // repeated name overwrites the dedicated property with the later row, while
                    // both rows stay in Infos.
                    switch (row.Name.LocalName)
                    {
                        case "Tool": configEntry.ToolInfo = entryInfo; break;
                        case "Entity": configEntry.EntityInfo = entryInfo; break;
                        case "Renderer": configEntry.RendererInfo = entryInfo; break;
                        case "Shape": configEntry.ShapeInfo = entryInfo; break;
                        case "ShapePreview": configEntry.ShapePreviewInfo = entryInfo; break;
                    }

                    configEntry.Infos.Add(entryInfo);
                }

                list.Add(configEntry);
            }

            // The cache is replaced only after the whole document parsed, so an exception part way
            // through leaves the previous list in place.
            s_configEntries = list;
        }

        static IList<ConfigEntry> s_configEntries = null;
        static bool s_reloadConfigFile;

        private static string _editorConfigPath = null;
    }
}
