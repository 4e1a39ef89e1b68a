/*
 * Loads the editor configuration XML once and looks up entries by type id. The path defaults to
 * Editor.xml beside the assembly's code base, and any assignment to EditorConfigPath marks the
 * cache stale so that the next GetConfigEntry parses the file again. The path may be a plain file
 * path or a WPF pack URI, which is read through Application resource or remote streams. Each Entry
 * element becomes a ConfigEntry, and each of its child elements becomes an EntryInfo with its
 * options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using System.Xml.Linq;

namespace PrintEngine.UDF
{
    public static class ConfigUtility
    {
        private static IList<ConfigEntry> s_configEntries;
        private static bool s_reloadConfigFile;
        private static string _editorConfigPath;

        static ConfigUtility()
        {
            s_configEntries = null;

            // The backing field has no initializer, so this holds when the type is first
            // initialized; assigning through the property also sets the reload flag.
            if (EditorConfigPath == null)
            {
                Assembly executingAssem = Assembly.GetExecutingAssembly();
                // CodeBase is a URI, and LocalPath turns it into a file path whose directory gets
                // \Editor.xml appended.
                var uri = new Uri(executingAssem.CodeBase);
                ConfigUtility.EditorConfigPath = Path.GetDirectoryName(uri.LocalPath) + @"\Editor.xml";
            }
        }

        public static string EditorConfigPath
        {
            get { return _editorConfigPath; }
            set
            {
                _editorConfigPath = value;
                s_reloadConfigFile = true;
            }
        }

        /// <summary>
        /// Reads configuration entry for given type
        /// </summary>
        /// <param name="typeId">type id</param>
        /// <returns>Config entry instance, null if not found</returns>
        public static ConfigEntry GetConfigEntry(Guid typeId)
        {
            // Loads lazily on first use and again after any path change. The flag is cleared only
            // after a load returns, so a load that throws is attempted again on the next call.
            if (s_configEntries == null || s_reloadConfigFile)
            {
                LoadConfigEntriesFromFile();
                s_reloadConfigFile = false;
            }

            var entries = s_configEntries.Where(p => p.TypeId == typeId);

            // When several entries share a TypeId, the first in document order wins; no match
            // gives null.
            return entries.Count() == 0 ? null : entries.First();
        }

        /// <summary>
        /// Assigns through the property, so the next lookup reloads the file.
        /// </summary>
        public static void ResetEditorConfigPathToDefault()
        {
            Assembly executingAssem = Assembly.GetExecutingAssembly();
            var uri = new Uri(executingAssem.CodeBase);
            ConfigUtility.EditorConfigPath = Path.GetDirectoryName(uri.LocalPath) + @"\Editor.xml";
        }

        /// <summary>
        /// Loads the config entries from the editor config file
        /// </summary>
        private static void LoadConfigEntriesFromFile()
        {
            if (EditorConfigPath == null)
                return;

            List<ConfigEntry> entries = new List<ConfigEntry>();

            XDocument doc = new XDocument();

            // Pack URIs with the application authority are read from resources built into the
            // application; any other pack URI is fetched with GetRemoteStream.
            if (EditorConfigPath.StartsWith("pack://"))
            {
                Uri configUri = new Uri(EditorConfigPath);

                StreamResourceInfo xmlStreamInfo;

                if (EditorConfigPath.Contains("application:"))
                {
                    xmlStreamInfo = Application.GetResourceStream(configUri);
                }
                else
                {
                    xmlStreamInfo = Application.GetRemoteStream(configUri);
                }
                StreamReader sr = new StreamReader(xmlStreamInfo.Stream);
                doc = XDocument.Load(sr);
            }
            else
            {
                doc = XDocument.Load(EditorConfigPath);
            }

            // Descendants matches Entry elements at any depth, not only directly under the root.
            var entryList = from Entry in doc.Descendants("Entry")
                            select Entry;

            foreach (XElement entryElement in entryList)
            {
                ConfigEntry entry = new ConfigEntry();

                // Description and TypeId are required: a missing attribute makes .Value throw, and
                // TypeId must parse as a Guid. Assembly may be absent, in which case it stays
                // null.
                entry.Description = entryElement.Attribute("Description").Value;
                entry.TypeId = new Guid(entryElement.Attribute("TypeId").Value);
                entry.Assembly = entryElement.Attribute("Assembly") != null ? entryElement.Attribute("Assembly").Value : null;

                // Every child element becomes an EntryInfo whatever its name, and each one needs a
                // ClassName attribute.
                var infoList = from entryInfo in entryElement.Elements()
                               select entryInfo;

                foreach (XElement infoElement in infoList)
                {
                    EntryInfoOptions options = new EntryInfoOptions();

                    if (infoElement.Element("Options") != null)
                    {
                        var optionsEntryList = from Options in infoElement.Element("Options").Elements("Option")
                                               select Options;

                        foreach (XElement option in optionsEntryList)
                        {
                            // Both key and value attributes are required, and Add throws on a key
                            // repeated within one Options element.
                            options.Add(option.Attribute("key").Value, option.Attribute("value").Value);
                        }
                    }

                    EntryInfo info = new EntryInfo(entry, options);

                    info.EntryName = infoElement.Name.LocalName;
                    info.ClassName = infoElement.Attribute("ClassName").Value;
                    info.Assembly = infoElement.Attribute("Assembly") != null ? infoElement.Attribute("Assembly").Value : null;

                    // Only these six names fill a named slot. If a name appears twice, the later
                    // element takes the slot, while both remain in Infos.
                    switch (infoElement.Name.LocalName)
                    {
                        case "Tool":
                            entry.ToolInfo = info;
                            break;
                        case "Entity":
                            entry.EntityInfo = info;
                            break;
                        case "Renderer":
                            entry.RendererInfo = info;
                            break;
                        case "Shape":
                            entry.ShapeInfo = info;
                            break;
                        case "ShapePreview":
                            entry.ShapePreviewInfo = info;
                            break;
                        case "PrintRenderer":
                            entry.PrintRendererInfo = info;
                            break;
                        default:
                            break;
                    }

                    entry.Infos.Add(info);
                }

                entries.Add(entry);
            }

            // The cache is replaced only after the whole file has parsed, so an exception leaves
            // the previous entries in place.
            s_configEntries = entries;
        }
    }
}
